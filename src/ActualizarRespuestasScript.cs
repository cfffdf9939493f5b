using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On each rating button of the puppy's reply. Sends the rating of the reply's answer, then locks
/// both rating buttons and unlocks the chat field that ColocandoTexto locked.
/// </summary>
public class ActualizarRespuestasScript : MonoBehaviour {

	public ConectandoPHPScript php;
	public InputField textoEscrito;
	public DatosScript datos;
	public bool positivo;

	public void Actualizar(){
		if (positivo) {
			php.ActualizarResPositivo (datos.codigoRespuesta);
		} else {
			php.ActualizarResNegativo (datos.codigoRespuesta);
		}
		foreach (ActualizarRespuestasScript btn in transform.parent.GetComponentsInChildren<ActualizarRespuestasScript> ()) {
			btn.GetComponent<Button> ().interactable = false;
		}
		textoEscrito.interactable = true;
	}
}
