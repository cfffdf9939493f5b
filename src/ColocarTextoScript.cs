/*
 * Drives the chat screen. Each sent line is shown as a user bubble and answered at once by a
 * bubble holding the reply that DatosScript picks. A dialog for teaching a new question or
 * improving a reply sends cleaned text to ConectandoPHPScript. Start takes both helper components
 * from this same GameObject and shows the loading panel, and Update shows the start buttons on the
 * first frame DatosScript reports its data filled. The send button is disabled while a bubble pair
 * is built and enabled again at the end of buscarRespuesta, but the input field stays locked until
 * an improvement is saved. Panels open and close through one scale coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class ColocarTextoScript : MonoBehaviour
{

	public InputField textoEscrito;
	public GameObject respuestaUsuario;
	public Transform messageParentPanel;
	public GameObject respuestaPC;
	public Button enviarPregunta;
	private string nombreboton;
	public Text nombreDeBotonMejorar;
	public Transform nuevaPregunta;
	public InputField infPregunta;
	public InputField infRespuesta;
	public Button botonOkNueva;
	public Button botonOkMejorar;
	public RectTransform iScroll;
	/// <summary>
	/// Current local Y of the scrolled content. It grows by 220.5 each time a new message pair
	/// would push the content past 780 units high.
	/// </summary>
	private float scrollY = 294.725f;
	public Transform panelCerrar;
	public Transform panelCargando;
	public bool espanol;
	public Transform botonesInicio;
	public Transform textoCargando;
	public Transform imgCargando;
	public CambioIconosScript pcHabla;
	public int numMaxPerros;
	/// <summary>
	/// Set once, so the start-screen switch in Update runs only on the first frame the data is
	/// ready.
	/// </summary>
	private bool cargo;
	/// <summary>
	/// Icon codes set by CerrarPanelCargando: the one the user chose and a random one for the
	/// computer side. Both stay 0 until then.
	/// </summary>
	private int codIconoUsuario;
	private int codIconoPerro;

	private ConectandoPHPScript php;
	private DatosScript datos;

	private Text rptaPC;
	private Button botonPos;
	private Button botonNeg;

	private void Start ()
	{
		nombreboton = "Improve";
		if (espanol) {
			nombreboton = "Mejorar";
		}
		nombreDeBotonMejorar.text = nombreboton;
		php = GetComponent<ConectandoPHPScript> ();
		datos = GetComponent<DatosScript> ();
		panelCargando.gameObject.SetActive (true);
	}

	private void Update ()
	{
		// datos comes from GetComponent in Start and is read every frame, so DatosScript must sit
		// on this same GameObject or Update throws.
		if (!cargo && datos.llenoPreguntas) {
			botonesInicio.gameObject.SetActive (true);
			textoCargando.gameObject.SetActive (false);
			imgCargando.gameObject.SetActive (false);
			cargo = true;
		}
	}

	/// <summary>
	/// An empty input is ignored. The user bubble is built before buscarRespuesta so it sits above
	/// the reply, and the input is cleared only after the question text has been passed on.
	/// </summary>
	public void ColocandoTexto (){
		if (textoEscrito.text != string.Empty) {
			enviarPregunta.interactable = false;
			GameObject clone = Instantiate (respuestaUsuario);
			clone.transform.SetParent (messageParentPanel);
			clone.transform.localScale = Vector3.one;
			Text[] txtspanel = clone.GetComponentsInChildren<Text> ();
			// Every Text child of the user bubble gets the typed line.
			foreach (Text rpta in txtspanel) rpta.text = (textoEscrito.text);
			CambioIconosScript scriptF = clone.GetComponent<CambioIconosScript> ();
			scriptF.codIcono = codIconoUsuario;
			scriptF.CambiarIcono ();

			buscarRespuesta (textoEscrito.text);

			textoEscrito.text = string.Empty;
			textoEscrito.interactable = false;
			// Example: with content 600 high, 600 + 220 = 820 > 780, so the content moves up by
			// 220.5 to keep the newest pair in view. Below the threshold it stays put.
			float nuevaAltura = iScroll.rect.height + 220f;
			if (nuevaAltura > 780f) {
				scrollY = scrollY + 220.5f;
				iScroll.localPosition = new Vector3 (iScroll.localPosition.x, scrollY, iScroll.localPosition.z);
			}
		}
	}

	/// <summary>
	/// Asks DatosScript for a reply and builds the reply bubble. Its vote buttons get the network,
	/// input and data objects, and its improve buttons get this script so they can reopen the
	/// dialog for this bubble.
	/// </summary>
	private void buscarRespuesta(string pregunta){
		string rpta = datos.cargarRespuesta (pregunta);
		GameObject clone = Instantiate (respuestaPC);
		clone.transform.SetParent (messageParentPanel);
		clone.transform.localScale = Vector3.one;
		Text[] txtspanel = clone.GetComponentsInChildren<Text> ();
		foreach (Text spanelText in txtspanel){
			// Only the Text named txtPCRespuesta holds the reply. Any other Text child gets the
			// localized improve caption.
			if (spanelText.name == "txtPCRespuesta") {
				spanelText.text = (rpta);
			} else {
				spanelText.text = nombreboton;
			}
		}
		ActualizarRespuestasScript[] btnScripts = clone.GetComponentsInChildren<ActualizarRespuestasScript> ();
		foreach (ActualizarRespuestasScript btn in btnScripts) {
			btn.php = php;
			btn.textoEscrito = textoEscrito;
			btn.datos = datos;
		}
		MejorarRespuestaScript[] btnMejorarScripts = clone.GetComponentsInChildren<MejorarRespuestaScript> ();
		foreach (MejorarRespuestaScript btn in btnMejorarScripts) {
			btn.colocarTextos = this;
		}
		CambioIconosScript scriptF = clone.GetComponent<CambioIconosScript> ();
		scriptF.codIcono = codIconoPerro;
		scriptF.CambiarIcono ();
		enviarPregunta.interactable = true;
	}

	/// <summary>
	/// Opens the dialog in new-question mode: only the new-question OK button is shown and the
	/// question field is editable.
	/// </summary>
	public void AbrirNuevaPregunta(){
		GoIn (nuevaPregunta.gameObject, 0.2f, 0.2f);
		botonOkNueva.gameObject.SetActive (true);
		botonOkMejorar.gameObject.SetActive (false);
		infPregunta.interactable = true;
	}

	/// <summary>
	/// Clearing rptaPC drops the link to the bubble that an improve session would overwrite.
	/// </summary>
	public void CerrarNuevaPregunta(){
		infPregunta.interactable = true;
		rptaPC = null;
		GoOut (nuevaPregunta.gameObject, 0.2f, 0.0f);
	}

	/// <summary>
	/// Both fields must be filled. The question is normalized the same way lookups are. Ç and * are
	/// stripped from the reply because DatosScript splits the downloaded text on those two
	/// characters.
	/// </summary>
	public void GuardarNuevaPregunta(){
		if (infPregunta.text != string.Empty & infRespuesta.text != string.Empty) {
			string preg = eliminarTildes (infPregunta.text);
			string rpta = infRespuesta.text;
			rpta = rpta.Trim ();
			rpta = rpta.Replace ("Ç", string.Empty);
			rpta = rpta.Replace ("*", string.Empty);
			infPregunta.text = string.Empty;
			infRespuesta.text = string.Empty;
			php.InsertarPreguntas (preg, rpta);
		}
	}

	/// <summary>
	/// Opens the dialog in improve mode for one bubble. The question field is filled with the last
	/// line asked (from DatosScript) and locked. The bubble's Text and vote buttons are kept for
	/// GuardarMejorarPregunta.
	/// </summary>
	public void AbrirMejorarPregunta(Text rptaPCNew, Button pos, Button neg){
		GoIn (nuevaPregunta.gameObject, 0.2f, 0.2f);
		rptaPC = rptaPCNew;
		botonOkNueva.gameObject.SetActive (false);
		botonOkMejorar.gameObject.SetActive (true);
		infPregunta.text = datos.textoPregunta;
		infPregunta.interactable = false;
		botonPos = pos;
		botonNeg = neg;
	}

	/// <summary>
	/// The bubble text changes at once, even if the question normalizes to empty. Only a non-empty
	/// question is posted and disables that bubble's vote buttons. The input field, locked since
	/// ColocandoTexto, is unlocked here before the dialog closes.
	/// </summary>
	public void GuardarMejorarPregunta(){
		if (infRespuesta.text != string.Empty) {
			rptaPC.text = infRespuesta.text;
			string preg = eliminarTildes (infPregunta.text);
			string rpta = infRespuesta.text;
			rpta = rpta.Replace ("Ç", string.Empty);
			rpta = rpta.Replace ("*", string.Empty);
			rpta = rpta.Trim ();
			infPregunta.text = string.Empty;
			infRespuesta.text = string.Empty;
			if (preg != string.Empty) {
				php.InsertarPreguntas (preg, rpta);

				botonPos.interactable = false;
				botonNeg.interactable = false;

				botonPos = null;
				botonNeg = null;
			}
			textoEscrito.interactable = true;
			CerrarNuevaPregunta ();
		}
	}

	/// <summary>
	/// Lowercases, folds accented vowels and ü to plain vowels, removes every "xd", keeps only
	/// letters, digits and whitespace, then trims. Example: "¿Cómo estás? xD" becomes "como estas".
	/// The steps match DatosScript.eliminarTildes.
	/// </summary>
	private string eliminarTildes(string texto){
		string palabra = texto;
		palabra = palabra.ToLower ();
		palabra = palabra.Replace ("á", "a");
		palabra = palabra.Replace ("é", "e");
		palabra = palabra.Replace ("í", "i");
		palabra = palabra.Replace ("ó", "o");
		palabra = palabra.Replace ("ú", "u");
		palabra = palabra.Replace("ü", "u");
		palabra = palabra.Replace ("xd", string.Empty);
		char[] arr = palabra.ToCharArray ();

		arr = Array.FindAll<char> (arr, (c => (char.IsLetterOrDigit (c) || char.IsWhiteSpace (c))));
		palabra = new string (arr);
		return palabra.Trim ();
	}

	/// <summary>
	/// Shows an interstitial through the shared ad object, then scales the exit panel in.
	/// </summary>
	public void SalirJuego(){
		AdmobScript.admob.ShowInterstitial ();
		GoIn (panelCerrar.gameObject, 0.2f, 0.2f);
	}

	public void CancelarSalir(){
		GoOut (panelCerrar.gameObject, 0.2f, 0.0f);
	}

	public void TerminarJuego(){
		Application.Quit ();
	}

	public void PresionarAd(){
		Application.OpenURL("market://details?id=com.example.app");
	}

	/// <summary>
	/// Closing: the scale is reset to one, shrunk to zero over time seconds, then the object is
	/// deactivated.
	/// </summary>
	public void GoOut (GameObject obj, float time, float delay)
	{
		obj.transform.localScale = Vector3.one;
		StartCoroutine (GoInOrOutCorout (obj, 0, time, delay, () => {
			obj.transform.localScale = Vector3.zero;
			obj.SetActive (false);
		}));
	}

	/// <summary>
	/// Opening: starts from scale zero and grows to one. The coroutine activates the object first
	/// so the growth is visible.
	/// </summary>
	public void GoIn (GameObject obj, float time, float delay)
	{
		obj.transform.localScale = Vector3.zero;
		StartCoroutine (GoInOrOutCorout (obj, 1, time, delay, () => {
			obj.transform.localScale = Vector3.one;
			obj.SetActive (true);
		}));
	}

	/// <summary>
	/// Activates obj, waits delay seconds, then moves from the scale it has at that moment to the
	/// target. The Lerp arguments are reversed, so the fraction falls from near 1 to 0 or below.
	/// Vector3.Lerp clamps it, so the last frame lands on the target. Example: time 0.2 at 60 fps
	/// takes about 12 frames. A time of 0 skips the loop.
	/// </summary>
	IEnumerator GoInOrOutCorout (GameObject obj, float scale, float time, float delay, Action callback)
	{
		obj.SetActive (true);
		yield return new WaitForSeconds (delay);

		Vector3 originalScale = obj.transform.localScale;
		Vector3 targetScale = Vector3.one * scale;
		float originalTime = time;
		while (time > 0) {
			time -= Time.deltaTime;
			obj.transform.localScale = Vector3.Lerp (targetScale, originalScale, time / originalTime);
			yield return null;
		}
		if (callback != null) {
			callback ();
		}
	}

	/// <summary>
	/// Receives the user's chosen icon code. The integer Range excludes numMaxPerros, so the
	/// computer icon is 0 to numMaxPerros - 1 and is shown on pcHabla too.
	/// </summary>
	public void CerrarPanelCargando(int nino)
	{
		GoOut (panelCargando.gameObject, 0.2f, 0.0f);
		codIconoUsuario = nino;
		codIconoPerro = UnityEngine.Random.Range (0, numMaxPerros);
		pcHabla.codIcono = codIconoPerro;
		pcHabla.CambiarIcono ();
	}
}
