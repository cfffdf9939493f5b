/*
 * Parses the downloaded NR question and reply text on a worker thread and hands the results to
 * DatosScript. IniciarHilo must be called before Start so the thread has both objects. The thread
 * writes DatosScript's preguntasNRPreg, preguntasNRRpta and respuestasNR, and DatosScript reads
 * them only after this job's Update reports it done.
 */
using UnityEngine;
using System.Collections.Generic;

public class DatosNoRepetidosScript : ThreadedJob {


	private ConectandoPHPScript php;
	private Dictionary<int, RespuestasScript[]> respuestasNR;
	private int[] preguntasNRPreg;
	private string[] preguntasNRRpta;
	private DatosScript datos;

	public void IniciarHilo(ConectandoPHPScript phpN, DatosScript datosN){
		php = phpN;
		datos = datosN;
	}

	#region implemented abstract members of ThreadedJob

	protected override void ThreadFunction ()
	{
		int i = 0;
		// The Length - 1 bounds skip the piece after the last Ç. A record "12*hola" gives code 12
		// and text hola.
		string[] preguntasStr = php.textosOnline.ESdatosPreguntasNR.Split (new string[]{ "Ç" }, System.StringSplitOptions.None);
		preguntasNRPreg = new int[preguntasStr.Length - 1];
		preguntasNRRpta = new string[preguntasStr.Length - 1];
		for (i = 0; i < preguntasStr.Length - 1; i++) {
			string[] divStr = preguntasStr [i].Split (new string[]{ "*" }, System.StringSplitOptions.None);
			preguntasNRPreg [i] = int.Parse (divStr [0]);
			preguntasNRRpta [i] = divStr [1];
		}
		string[] respuestasStr = php.textosOnline.ESdatosRespuestasNR.Split (new string[]{ "Ç" }, System.StringSplitOptions.None);
		RespuestasScript[] arrRespuestasScript = new RespuestasScript[respuestasStr.Length - 1];
		for (i = 0; i < respuestasStr.Length - 1; i++) {
			string[] divStr = respuestasStr [i].Split (new string[]{ "*" }, System.StringSplitOptions.None);
			// Reply fields are reply code, question code, text: "3*12*hi" becomes code 3, question
			// 12, text hi.
			arrRespuestasScript [i] = new RespuestasScript (int.Parse (divStr [0]), divStr [2], int.Parse (divStr [1]));
		}
		respuestasNR = new Dictionary<int, RespuestasScript[]> ();
		for (i = 0; i < preguntasNRPreg.Length; i++) {
			List<RespuestasScript> respTemp = new List<RespuestasScript> ();
			for (int e = 0; e < arrRespuestasScript.Length; e++) {
				if (preguntasNRPreg [i] == arrRespuestasScript [e].codigoPregunta) {
					respTemp.Add (arrRespuestasScript [e]);
				}
			}
			// Dictionary.Add throws if a question code appears twice.
			respuestasNR.Add (preguntasNRPreg [i], respTemp.ToArray ());
		}
		Debug.Log ("Datos no repetidos");
		datos.preguntasNRPreg = preguntasNRPreg;
		datos.preguntasNRRpta = preguntasNRRpta;
		datos.respuestasNR = respuestasNR;
	}

	protected override void OnFinished ()
	{
		Debug.Log ("terminoDistribuir");
	}

	#endregion

}
