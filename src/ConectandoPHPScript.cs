/*
 * Talks to the chat server with form POSTs through Unity's WWW class, one coroutine per request,
 * each carrying the form hash field. Start creates the TextosScript holder and begins the question
 * and reply downloads. Each download stores its raw body in textosOnline and raises its lleno
 * flag, which DatosScript polls in Update before it asks for the NR lists. Every URL depends on
 * espanol and testing, which IdiomaScript sets in Awake. Load requests retry every five seconds
 * until they succeed, while vote and insert requests are sent once and failures are only logged.
 */
using UnityEngine;
using System.Collections;

public class ConectandoPHPScript : MonoBehaviour 
{
	/// <summary>
	/// Created in Start, so it is null until then. DatosScript reads its strings only after the
	/// matching flag is true.
	/// </summary>
	public TextosScript textosOnline;
	private string carga_url = "http://chatserver.example/SIM/SIMENcargarPreguntas.php";
	private string hash = "FORM_HASH_PLACEHOLDER";
	public bool conectadoAInternet;
	public bool testing;
	/// <summary>
	/// Each flag is set true once by its download coroutine and never reset here.
	/// </summary>
	public bool llenoPreguntas;
	public bool llenoRespuestas;
	public bool llenoPreguntasNR;
	public bool llenoRespuestasNR;
	public bool espanol;

	void Start(){
		textosOnline = ScriptableObject.CreateInstance ("TextosScript") as TextosScript;
		cargarPreguntas ();
		cargarRespuestas();
	}

	/// <summary>
	/// These public wrappers let other scripts start the coroutines without calling StartCoroutine
	/// themselves.
	/// </summary>
	public void cargarPreguntas(){
		StartCoroutine (cargarPregunta ());
	}

	/// <summary>
	/// The URL is rebuilt on every call because carga_url is shared by all the load coroutines.
	/// testing overrides the language.
	/// </summary>
	IEnumerator cargarPregunta(){
		carga_url = "http://chatserver.example/SIM/SIMENcargarPreguntasCR.php";
		if (espanol) {
			carga_url = "http://chatserver.example/SIM/SIMEScargarPreguntasCR.php";
		}
		if (testing) {
			carga_url = "http://chatserver.example/SIM/ZTESTSIMcargarPreguntasCR.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		WWW download = new WWW(carga_url,form);
		// Yielding on a WWW waits until the request has finished.
		yield return download;
		// On error the flag stays false and the load is tried again after a pause, so the loading
		// screen is left once the server answers.
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
			yield return new WaitForSeconds (5);
			// Starts a fresh coroutine, so each retry builds a new form and request.
			cargarPreguntas ();
		}else{
			textosOnline.ESdatosPreguntas = download.text;
			llenoPreguntas = true;
			download.Dispose();
		}
	}

	public void cargarRespuestas(){
		StartCoroutine (cargarRespuesta ());
	}

	/// <summary>
	/// Same load-and-retry pattern as cargarPregunta, for the reply list.
	/// </summary>
	IEnumerator cargarRespuesta(){
		carga_url = "http://chatserver.example/SIM/SIMENcargarRespuestasCR.php";
		if (espanol) {
			carga_url = "http://chatserver.example/SIM/SIMEScargarRespuestasCR.php";
		}
		if (testing) {
			carga_url = "http://chatserver.example/SIM/ZTESTSIMcargarRespuestasCR.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		WWW download = new WWW(carga_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
			yield return new WaitForSeconds (5);
			cargarRespuestas ();
		}else{
			textosOnline.ESdatosRespuestas = download.text;
			llenoRespuestas = true;
			download.Dispose();
		}
	}

	#region Actualizar Respuestas

	/// <summary>
	/// Votes on a reply code. The single letter picks the positive or negative endpoint.
	/// </summary>
	public void ActualizarResPositivo(int codigo){
		StartCoroutine (ActualizarPregunta ("P", codigo));
	}

	public void ActualizarResNegativo(int codigo){
		StartCoroutine (ActualizarPregunta ("N",codigo));
	}

	/// <summary>
	/// Any tipoPregunta other than "P" goes to the negative endpoint. The response body is never
	/// read.
	/// </summary>
	IEnumerator ActualizarPregunta(string tipoPregunta, int codigo){
		string pregunta_url = "http://chatserver.example/SIMENactualizarRespuestasPos.php";
		if (tipoPregunta == "P") {
			pregunta_url = "http://chatserver.example/SIMENactualizarRespuestasPos.php";
			if (espanol) {
				pregunta_url = "http://chatserver.example/SIMESactualizarRespuestasPos.php";
			}
		} else {
			pregunta_url = "http://chatserver.example/SIMENactualizarRespuestasNeg.php";
			if (espanol) {
				pregunta_url = "http://chatserver.example/SIMESactualizarRespuestasNeg.php";
			}
		}
		if (testing) {
			if (tipoPregunta == "P") {
				pregunta_url = "http://chatserver.example/ZTESTSIMactualizarRespuestasPos.php";
			} else {
				pregunta_url = "http://chatserver.example/ZTESTSIMactualizarRespuestasNeg.php";
			}
		}

		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		form.AddField ("codigo",codigo);
		WWW download = new WWW(pregunta_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
		}else{
			download.Dispose();
		}
	}

	#endregion

	#region insertarPreguntas

	/// <summary>
	/// Two-step insert: the question is posted first and the server's reply body is read as its
	/// code. Only then is the answer posted with that code.
	/// </summary>
	public void InsertarPreguntas(string textoPregunta, string textoRespuesta){
		StartCoroutine (InsertarPregunta (textoPregunta, textoRespuesta));
	}

	IEnumerator InsertarPregunta(string textoPregunta, string textoRespuesta){
		string pregunta_url = "http://chatserver.example/SIMENinsertarPreguntas.php";
		int codigo = 0;
		if (espanol) {
			pregunta_url = "http://chatserver.example/SIMESinsertarPreguntas.php";
		}
		if (testing) {
			pregunta_url = "http://chatserver.example/ZTESTSIMinsertarPreguntas.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		form.AddField ("pregunta",textoPregunta);
		WWW download = new WWW(pregunta_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
		}else{
			// Example: a body of "57" posts the answer under question code 57.
			if (int.TryParse (download.text, out codigo)) {
				InsertarRespuestas (textoRespuesta, codigo);
			} else {
				// A reply that is not a number is no question code: the answer is not posted, and
				// the body is logged.
				Debug.Log (download.text);
			}
			download.Dispose();
		}
	}

	private void InsertarRespuestas(string respuesta, int codigo){
		StartCoroutine (InsertarRespuesta (respuesta, codigo));
	}

	IEnumerator InsertarRespuesta(string respuesta, int codigo){
		string pregunta_url = "http://chatserver.example/SIMENinsertarRespuestas.php";
		if (espanol) {
			pregunta_url = "http://chatserver.example/SIMESinsertarRespuestas.php";
		}
		if (testing) {
			pregunta_url = "http://chatserver.example/ZTESTSIMinsertarRespuestas.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		form.AddField ("respuesta",respuesta);
		form.AddField ("codigo",codigo);
		WWW download = new WWW(pregunta_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
		}else{
			download.Dispose();
		}
	}

	#endregion

	#region PreguntasNoRepetidas

	/// <summary>
	/// Started by DatosScript after the main lists are parsed. The NR text goes to its own fields
	/// and flags.
	/// </summary>
	public void cargarPreguntasNR(){
		StartCoroutine (cargarPreguntaNR ());
	}

	IEnumerator cargarPreguntaNR(){
		carga_url = "http://chatserver.example/SIM/SIMENcargarPreguntasNR.php";
		if (espanol) {
			carga_url = "http://chatserver.example/SIM/SIMEScargarPreguntasNR.php";
		}
		if (testing) {
			carga_url = "http://chatserver.example/SIM/ZTESTSIMcargarPreguntasNR.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		WWW download = new WWW(carga_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
			yield return new WaitForSeconds (5);
			cargarPreguntasNR ();
		}else{
			textosOnline.ESdatosPreguntasNR = download.text;
			llenoPreguntasNR = true;
			download.Dispose();
		}
	}

	public void cargarRespuestasNR(){
		StartCoroutine (cargarRespuestaNR ());
	}

	/// <summary>
	/// Same pattern as cargarPreguntaNR, for the NR replies.
	/// </summary>
	IEnumerator cargarRespuestaNR(){
		carga_url = "http://chatserver.example/SIM/SIMENcargarRespuestasNR.php";
		if (espanol) {
			carga_url = "http://chatserver.example/SIM/SIMEScargarRespuestasNR.php";
		}
		if (testing) {
			carga_url = "http://chatserver.example/SIM/ZTESTSIMcargarRespuestasNR.php";
		}
		WWWForm form = new WWWForm();
		form.AddField("myform_hash", hash);
		WWW download = new WWW(carga_url,form);
		yield return download;
		if(!string.IsNullOrEmpty(download.error)){
			print( "Error downloading: " + download.error);
			download.Dispose();
			yield return new WaitForSeconds (5);
			cargarRespuestasNR ();
		}else{
			textosOnline.ESdatosRespuestasNR = download.text;
			llenoRespuestasNR = true;
			download.Dispose();
		}
	}

	#endregion
}
