/*
 * Chooses the language in Awake from the device language and pushes the flag into
 * ConectandoPHPScript, DatosScript and ColocarTextoScript before their Start methods read it.
 * Spanish or Catalan devices get Spanish. Only then are the UI texts replaced and the Spanish ad
 * button shown instead of the English one. In English the texts set in the scene stay as they are.
 */
using UnityEngine;
using UnityEngine.UI;

public class IdiomaScript : MonoBehaviour {

	public ConectandoPHPScript PHP;
	public DatosScript datos;
	public ColocarTextoScript colocarTextos;
	public bool testing;

	//Textos
	public Button botonAdEspanolInicio;
	public Button botonAdInglesInicio;
	public Text textoCargando;
	public Text textoCerrar;
	public Text texto1;
	public Text texto2;
	public Text politica;
	public Text infPlcPregunta;
	public Text infPlcRespuesta;
	public Text saludo;
	public Text iniciarChat;
	public bool espanol;

	void Awake () {
		if(Application.systemLanguage == SystemLanguage.Spanish | Application.systemLanguage == SystemLanguage.Catalan ){
			PHP.espanol = true;
			datos.espanol = true;
			colocarTextos.espanol= true;
			espanol = true;
		}
		// | binds tighter than &&, so this reads testing && (Spanish | Catalan): with testing on,
		// a Spanish or Catalan device goes back to English.
		if(testing && Application.systemLanguage == SystemLanguage.Spanish | Application.systemLanguage == SystemLanguage.Catalan){
			PHP.espanol = false;
			datos.espanol = false;
			colocarTextos.espanol= false;
			espanol = false;
		}

		if (espanol) {
			saludo.text = "¡Guau Guau!";
			politica.text = "Todos los derechos reservados. Difamar, acosar, abusar o infringir de alguna otra forma en una aplicación de terceros, puede hacerlo sujeto de sanciones civiles o penales.";
			infPlcPregunta.text = "Escribe aquí...";
			infPlcRespuesta.text = "Escribe aquí...";
			texto1.text = "Si alguien dice esto:";
			texto2.text = "Cachorro Simi debe responder esto:";
			textoCerrar.text = "¿Quieres Salir del Juego?";
			textoCargando.text = "Cargando...";
			iniciarChat.text = "Iniciar Chat";
			botonAdEspanolInicio.gameObject.SetActive(true);
			botonAdInglesInicio.gameObject.SetActive(false);
		}
	}

}
