/*
 * Raw downloaded bodies. ConectandoPHPScript fills the ES fields in either language, and
 * DatosScript splits them into records.
 */
using UnityEngine;

public class TextosScript : ScriptableObject {

	public string ESdatosPreguntas = string.Empty;
	public string ENdatosPreguntas1 = string.Empty;
	public string ENdatosPreguntas2 = string.Empty;
	public string ESdatosRespuestas = string.Empty;
	public string preguntasUsuarios = string.Empty;
	public string nickUsuario;
	public int codUsuario;
	public string ESdatosPreguntasNR = string.Empty;
	public string ESdatosRespuestasNR = string.Empty;
}
