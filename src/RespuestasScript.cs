/*
 * One reply record: its own code, its question's code, and the text. CompareTo orders by question
 * code, and a null other sorts first.
 */
using UnityEngine;
using System;

public class RespuestasScript :IComparable<RespuestasScript> {

	public int codigo;
	public int codigoPregunta;
	public string respuesta;

	public RespuestasScript(int codigoNew, string respuestaNew, int codigoPreguntaNew){
		codigo = codigoNew;
		respuesta = respuestaNew;
		codigoPregunta = codigoPreguntaNew;
	}

	public int CompareTo(RespuestasScript other)
	{
		if (other == null)
		{
			return 1;
		}
		return this.codigoPregunta.CompareTo(other.codigoPregunta);
	}
}
