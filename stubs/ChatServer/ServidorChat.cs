// Replaces the app's server scripts, which can't be had here: a small HttpListener server that
// holds each data set's questions, answers and ratings in memory, loaded at start from the seed
// files beside it. Its prefix takes any host, so it also serves requests sent to it as a proxy.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public class ServidorChat {

	/// <summary>
	/// An answer; its code is its place in the list plus one, and so is a question's.
	/// </summary>
	public class Respuesta {
		public int codigoPregunta;
		public string texto;
		public int positivos;
		public int negativos;
	}

	public class Conjunto {
		public List<string> preguntas = new List<string> ();
		public List<Respuesta> respuestas = new List<Respuesta> ();
	}

	/// <summary>
	/// The myform_hash that every request must carry.
	/// </summary>
	public string hash;
	public Dictionary<string, Conjunto> conjuntos = new Dictionary<string, Conjunto> ();
	private HttpListener oyente = new HttpListener ();

	/// <summary>
	/// Arguments: the port (8080) and the expected hash (the app's).
	/// </summary>
	public static void Main (string[] args) {
		new ServidorChat (args.Length > 0 ? int.Parse (args [0]) : 8080, args.Length > 1 ? args [1] : "FORM_HASH_PLACEHOLDER");
		Thread.Sleep (Timeout.Infinite);
	}

	/// <summary>
	/// Each seed line is a question, normalised as the app leaves it, then its answers, split by |.
	/// </summary>
	public ServidorChat (int puerto, string hashEsperado) {
		hash = hashEsperado;
		foreach (string nombre in new[]{ "SIMEN", "SIMES", "ZTESTSIM" }) {
			Conjunto conjunto = new Conjunto ();
			foreach (string linea in File.ReadAllLines (Path.Combine (AppContext.BaseDirectory, nombre + ".txt"))) {
				string[] partes = linea.Split ('|');
				conjunto.preguntas.Add (partes [0]);
				foreach (string texto in partes.Skip (1)) {
					conjunto.respuestas.Add (new Respuesta { codigoPregunta = conjunto.preguntas.Count, texto = texto });
				}
			}
			conjuntos [nombre] = conjunto;
		}
		oyente.Prefixes.Add ("http://*:" + puerto + "/");
		oyente.Start ();
		Console.WriteLine ("ServidorChat listening on port " + puerto);
		new Thread (Escuchar) { IsBackground = true }.Start ();
	}

	private void Escuchar () {
		while (true) {
			HttpListenerContext contexto = oyente.GetContext ();
			string ruta = contexto.Request.Url.AbsolutePath;
			var (estado, texto, aviso) = Atender (ruta, HttpUtility.ParseQueryString (new StreamReader (contexto.Request.InputStream).ReadToEnd ()));
			Console.WriteLine ("ServidorChat " + ruta + ": " + aviso);
			byte[] bytes = Encoding.UTF8.GetBytes (texto);
			contexto.Response.StatusCode = estado;
			contexto.Response.ContentType = "text/plain; charset=utf-8";
			contexto.Response.OutputStream.Write (bytes, 0, bytes.Length);
			contexto.Response.Close ();
		}
	}

	/// <summary>
	/// Answers with the status, the body and what it did. Loads are under /SIM/, the other scripts
	/// at the root. The first batch holds the older half of the questions by code, the second the
	/// rest.
	/// </summary>
	private (int, string, string) Atender (string ruta, NameValueCollection form) {
		Match script = Regex.Match (ruta, @"^/(SIM/)?(SIMEN|SIMES|ZTESTSIM)(\w+)\.php$");
		string nombre = script.Groups [3].Value;
		if (!script.Success || script.Groups [1].Success != nombre.StartsWith ("cargar")) {
			return (404, "no such script", "no such script");
		}
		if (form ["myform_hash"] != hash) {
			return (403, "wrong myform_hash", "refused, wrong myform_hash");
		}
		Conjunto conjunto = conjuntos [script.Groups [2].Value];
		int mitad = (conjunto.preguntas.Count + 1) / 2;
		Func<int, bool> enLote = c => c > 0 && c <= conjunto.preguntas.Count && (c <= mitad) == nombre.EndsWith ("CR");
		int codigo;
		switch (nombre) {
		case "cargarPreguntasCR":
		case "cargarPreguntasNR":
			int[] lote = Enumerable.Range (1, conjunto.preguntas.Count).Where (enLote).ToArray ();
			return (200, string.Concat (lote.Select (c => c + "*" + conjunto.preguntas [c - 1] + "Ç")), lote.Length + " questions sent");
		case "cargarRespuestasCR":
		case "cargarRespuestasNR":
			int[] respuestas = Enumerable.Range (1, conjunto.respuestas.Count).Where (c => enLote (conjunto.respuestas [c - 1].codigoPregunta)).ToArray ();
			return (200, string.Concat (respuestas.Select (c => c + "*" + conjunto.respuestas [c - 1].codigoPregunta + "*" + conjunto.respuestas [c - 1].texto + "Ç")), respuestas.Length + " answers sent");
		case "insertarPreguntas":
			codigo = conjunto.preguntas.IndexOf (form ["pregunta"]) + 1;
			if (codigo == 0) {
				conjunto.preguntas.Add (form ["pregunta"]);
				codigo = conjunto.preguntas.Count;
			}
			return (200, codigo.ToString (), "question " + codigo + " is " + form ["pregunta"]);
		case "insertarRespuestas":
			conjunto.respuestas.Add (new Respuesta { codigoPregunta = int.Parse (form ["codigo"]), texto = form ["respuesta"] });
			return (200, string.Empty, "new answer " + conjunto.respuestas.Count + " to question " + form ["codigo"] + ": " + form ["respuesta"]);
		case "actualizarRespuestasPos":
		case "actualizarRespuestasNeg":
			codigo = int.Parse (form ["codigo"]);
			if (codigo < 1 || codigo > conjunto.respuestas.Count) {
				return (404, "no such answer", "no answer " + codigo);
			}
			Respuesta respuesta = conjunto.respuestas [codigo - 1];
			if (nombre.EndsWith ("Pos")) {
				respuesta.positivos++;
			} else {
				respuesta.negativos++;
			}
			return (200, string.Empty, "answer " + codigo + " has " + respuesta.positivos + " positive, " + respuesta.negativos + " negative");
		}
		return (404, "no such script", "no such script");
	}
}
