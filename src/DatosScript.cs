/*
 * Builds the question list and reply dictionary from the text ConectandoPHPScript downloads, and
 * answers typed questions from them. Update waits for both main downloads, parses them on the main
 * thread, then requests the NR lists. When those arrive it runs DatosNoRepetidosScript on a
 * thread, and once that job reports done it merges the job's dictionary and questions into the
 * main ones. cargarRespuesta matches the normalized question exactly against the stored text and
 * returns a random reply or the localized fallback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class DatosScript : MonoBehaviour {

	public ConectandoPHPScript php;
	private PreguntasScript[] preguntas;
	private Dictionary<int, RespuestasScript[]> respuestasD;
	public Dictionary<int, RespuestasScript[]> respuestasNR;
	public string respuestaNoHay;
	public bool llenoPreguntas;
	public int codigoRespuesta;
	public string textoPregunta;
	public bool espanol;
	public int numrespuestas;
	private DatosNoRepetidosScript datosNoRepetidos;
	public RectTransform cargandoEntrePreguntas;
	public int[] preguntasNRPreg;
	public string[] preguntasNRRpta;
	/// <summary>
	/// Starts true so the NR step waits. Update sets it false only after the main lists are parsed.
	/// </summary>
	private bool llenoPreguntasNR = true;

	void Start () {
		if (espanol) {
			respuestaNoHay = "No sé que responder, enseñame";
		} else {
			respuestaNoHay = "I don't know what to answer, teach me";
		}
	}

	void Update () {
		// Runs once, because llenoPreguntas stays true afterwards. ColocarTextoScript reads that
		// flag to leave the loading screen.
		if (!llenoPreguntas & php.llenoPreguntas & php.llenoRespuestas) {
			llenarPreguntasRespuestas ();
			llenoPreguntas = true;
			llenoPreguntasNR = false;
			php.cargarPreguntasNR ();
			php.cargarRespuestasNR ();
		}
		if (!llenoPreguntasNR & php.llenoPreguntasNR & php.llenoRespuestasNR) {
			datosNoRepetidos = new DatosNoRepetidosScript ();
			datosNoRepetidos.IniciarHilo (php, this);
			datosNoRepetidos.Start ();
			llenoPreguntasNR = true;
		}
		if (datosNoRepetidos != null) {
			// The merge runs on the main thread once the job's Update returns true. Adding throws
			// if an NR question code already exists in the main dictionary.
			if (datosNoRepetidos.Update ()) {
				cargandoEntrePreguntas.gameObject.SetActive (true);
				foreach (KeyValuePair<int, RespuestasScript[]> respuesta in respuestasNR) {
					respuestasD.Add (respuesta.Key, respuesta.Value);
				}
				List<PreguntasScript> preguntasTemp = new List<PreguntasScript> ();
				for (int i = 0; i < preguntas.Length; i++) {
					preguntasTemp.Add (preguntas [i]);
				}
				// NR questions are appended after the main ones, so cargarRespuesta's first-match
				// search prefers a main question with the same text.
				for (int i = 0; i < preguntasNRPreg.Length; i++) {
					PreguntasScript temp = ScriptableObject.CreateInstance ("PreguntasScript") as PreguntasScript;
					temp.codigo = preguntasNRPreg [i];
					temp.pregunta = preguntasNRRpta [i];
					preguntasTemp.Add (temp);
				}
				preguntas = preguntasTemp.ToArray ();
				datosNoRepetidos = null;
				cargandoEntrePreguntas.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Records are split on Ç and fields on *, and the piece after the last Ç is skipped. Each
	/// question gets an entry, possibly an empty array, so a matched question never misses its key.
	/// </summary>
	void llenarPreguntasRespuestas(){
		int i = 0;
		string[] preguntasStr = php.textosOnline.ESdatosPreguntas.Split (new string[]{ "Ç" }, StringSplitOptions.None);
		preguntas = new PreguntasScript[preguntasStr.Length - 1];
		for (i = 0; i < preguntasStr.Length - 1; i++) {
			string[] divStr = preguntasStr [i].Split (new string[]{ "*" }, StringSplitOptions.None);
			preguntas [i] = ScriptableObject.CreateInstance("PreguntasScript") as PreguntasScript; 
			preguntas[i].codigo = int.Parse(divStr[0]);
			preguntas [i].pregunta = divStr [1];
		}
		string[] respuestasStr = php.textosOnline.ESdatosRespuestas.Split (new string[]{ "Ç" }, StringSplitOptions.None);
		RespuestasScript[] arrRespuestasScript = new RespuestasScript[respuestasStr.Length - 1];
		for (i = 0; i < respuestasStr.Length - 1; i++) {
			string[] divStr = respuestasStr [i].Split (new string[]{ "*" }, StringSplitOptions.None);
			arrRespuestasScript [i] = new RespuestasScript (int.Parse(divStr[0]),divStr[2],int.Parse(divStr[1]));
		}
		respuestasD = new Dictionary<int, RespuestasScript[]> ();
		for (i = 0; i < preguntas.Length; i++) {
			List<RespuestasScript> respTemp = new List<RespuestasScript> ();
			for (int e = 0; e < arrRespuestasScript.Length; e++) {
				if(preguntas[i].codigo == arrRespuestasScript[e].codigoPregunta){
					respTemp.Add (arrRespuestasScript [e]);
				}
			}
			respuestasD.Add (preguntas [i].codigo, respTemp.ToArray());
		}
	}
		
	/// <summary>
	/// numrespuestas counts every call, and textoPregunta keeps the raw line for the improve
	/// dialog. Matching is exact against stored text, so stored questions must already be in
	/// normalized form: "¿Hola?" is looked up as "hola".
	/// </summary>
	public string cargarRespuesta(string pregunta){
		numrespuestas++;
		textoPregunta = pregunta;
		pregunta = eliminarTildes (pregunta);
		string rpta;
		RespuestasScript [] respuestastemp = null;
		// Reset here so it stays 0 whenever the fallback text is returned.
		codigoRespuesta = 0;
		for (int i = 0; i < preguntas.Length; i++) {
			if(preguntas[i].pregunta == pregunta){
				respuestastemp = respuestasD [preguntas[i].codigo];
				break;
			}
		}
		if (respuestastemp != null) {
			if (respuestastemp.Length > 0) {
				// The integer Range excludes the max, so any index from 0 to Length - 1 can be
				// picked.
				int rng = UnityEngine.Random.Range (0, respuestastemp.Length);
				rpta = respuestastemp [rng].respuesta;
				codigoRespuesta = respuestastemp [rng].codigo;
			} else {
				rpta = respuestaNoHay;
			}
		}else {
			rpta = respuestaNoHay;
		}
		return rpta;
	}

	/// <summary>
	/// Same steps as ColocarTextoScript.eliminarTildes, so questions posted from the dialog and
	/// lookups share one form.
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
}
