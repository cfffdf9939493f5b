/*
 * One question record: server code and text, filled by DatosScript.
 */
using UnityEngine;

public class PreguntasScript : ScriptableObject {

	public int codigo;
	public string pregunta;
	
}
