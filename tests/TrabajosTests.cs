/*
 * Starts one chat server per test class on a free port and routes the app's HTTP posts to it
 * through the process-wide default proxy. Each test builds its own Escena, drives it with Ejecutar
 * lines, and checks scene state or the server's in-memory data. Console output is redirected into
 * salida, so tests can assert on printed lines. The server's questions and ratings persist across
 * the class's tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Starts the server replacement on a free port and points the app's requests at it, as
/// http_proxy does for the start.
/// </summary>
public class Servidor {

	public ServidorChat chat;

	public Servidor () {
		// Port 0 lets the system pick a free port, which is released again before the server binds
		// it.
		TcpListener libre = new TcpListener (IPAddress.Loopback, 0);
		libre.Start ();
		int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
		libre.Stop ();
		chat = new ServidorChat (puerto, "FORM_HASH_PLACEHOLDER");
		// WWW posts through HttpClient, which uses this default proxy; the server accepts any
		// host, so proxied requests reach it.
		HttpClient.DefaultProxy = new WebProxy ("http://127.0.0.1:" + puerto);
	}
}

/// <summary>
/// Each job through the scene that the example builds and the taps it makes, with testing on
/// (the ZTESTSIM data) but in the language test; then the rules and error paths they rest on.
/// </summary>
public class TrabajosTests : IClassFixture<Servidor> {

	private ServidorChat chat;
	private ServidorChat.Conjunto prueba;
	private StringWriter salida = new StringWriter ();

	public TrabajosTests (Servidor servidor) {
		chat = servidor.chat;
		prueba = chat.conjuntos ["ZTESTSIM"];
		// xUnit builds the class once for each test, so every test gets a new writer.
		Console.SetOut (salida);
	}

	private static Escena Iniciar () {
		Escena escena = new Escena (true);
		escena.Ejecutar ("/iniciar 0");
		return escena;
	}

	/// <summary>
	/// Bubbles are in order: 0 is the user's line and 1 is the puppy's reply to it.
	/// </summary>
	private static Transform Burbuja (Escena escena, int indice) {
		return escena.colocarTextos.messageParentPanel.GetChild (indice);
	}

	private static string Texto (Escena escena, int indice) {
		return Burbuja (escena, indice).GetComponentsInChildren<Text> () [0].text;
	}

	[Fact]
	public void CargaLasDosTandasYMuestraLosBotonesDeInicio () {
		Escena escena = new Escena (true);
		Assert.True (escena.colocarTextos.botonesInicio.gameObject.activeSelf);
		Assert.False (escena.colocarTextos.textoCargando.gameObject.activeSelf);
		// The loaded question is stored lowercased and without its question mark.
		Assert.Contains ("what color are you", escena.datos.preguntasNRRpta);
		escena.Ejecutar ("/iniciar 0");
		escena.Ejecutar ("What color are you?");
		Assert.Equal ("Brown", Texto (escena, 1));
	}

	/// <summary>
	/// With Catalan, the greeting and reply are Spanish; with testing on and Spanish LANG, the
	/// texts stay English.
	/// </summary>
	[Theory]
	[InlineData ("ca_ES.UTF-8", false, "¡Guau Guau!", "hola", "¡Hola")]
	[InlineData ("es_ES.UTF-8", true, "Woof Woof!", "hello", "Test hello")]
	public void ElIdiomaDelDispositivoEligeTextosYDatos (string idioma, bool testing, string saludo, string pregunta, string respuesta) {
		// LANG is process-wide, so it is restored even if an assertion fails.
		string antes = Environment.GetEnvironmentVariable ("LANG");
		Environment.SetEnvironmentVariable ("LANG", idioma);
		try {
			Escena escena = new Escena (testing);
			escena.Ejecutar ("/iniciar 0");
			escena.Ejecutar (pregunta);
			Assert.Equal (saludo, escena.idioma.saludo.text);
			Assert.StartsWith (respuesta, Texto (escena, 1));
		} finally {
			Environment.SetEnvironmentVariable ("LANG", antes);
		}
	}

	[Fact]
	public void UnBotonDeInicioCierraLaCargaYPoneLosIconos () {
		Escena escena = new Escena (true);
		escena.Ejecutar ("/iniciar 1");
		escena.Ejecutar ("hello");
		Assert.False (escena.colocarTextos.panelCargando.gameObject.activeSelf);
		Assert.Equal ("nino1", Burbuja (escena, 0).GetComponent<Image> ().sprite.name);
		string perro = escena.colocarTextos.pcHabla.GetComponent<Image> ().sprite.name;
		Assert.Contains (perro, new[]{ "perro0", "perro1", "perro2" });
		Assert.Equal (perro, Burbuja (escena, 1).GetComponent<Image> ().sprite.name);
	}

	[Fact]
	public void PreguntarAgregaLasBurbujasYBloqueaElChatHastaCalificar () {
		Escena escena = Iniciar ();
		// An empty line adds no bubble.
		escena.Ejecutar ("");
		Assert.Equal (0, escena.colocarTextos.messageParentPanel.childCount);
		escena.Ejecutar ("hello");
		Assert.Equal ("hello", Texto (escena, 0));
		Assert.Contains (Texto (escena, 1), new[]{ "Test hello one", "Test hello two" });
		Assert.False (escena.colocarTextos.textoEscrito.interactable);
		// The chat field is locked until a rating, so Escribir skips this line and no bubble is
		// added.
		escena.Ejecutar ("who are you");
		Assert.Equal (2, escena.colocarTextos.messageParentPanel.childCount);
		escena.Ejecutar ("/si");
		escena.Ejecutar ("no answer here");
		// Index 3 is the reply to the line sent after the rating unlocked the chat.
		Assert.Equal ("I don't know what to answer, teach me", Texto (escena, 3));
	}

	[Fact]
	public void CalificarEnviaLaNotaDeEsaRespuestaYDesbloqueaElChat () {
		Escena escena = Iniciar ();
		ServidorChat.Respuesta respuesta = prueba.respuestas.Find (r => r.texto == "A test puppy");
		escena.Ejecutar ("who are you");
		escena.Ejecutar ("/si");
		escena.Ejecutar ("/no");
		// The /no after /si changes nothing, because the first rating locked both buttons.
		Assert.Equal ((1, 0), (respuesta.positivos, respuesta.negativos));
		Assert.True (escena.colocarTextos.textoEscrito.interactable);
		escena.Ejecutar ("who are you");
		escena.Ejecutar ("/no");
		Assert.Equal ((1, 1), (respuesta.positivos, respuesta.negativos));
	}

	[Fact]
	public void EnsenarEnviaLaPreguntaYLaSiguienteCargaLaContesta () {
		Escena escena = Iniciar ();
		// With an empty answer, the question is not sent to the server.
		escena.Ejecutar ("/nueva Who made you? | ");
		Assert.DoesNotContain ("who made you", prueba.preguntas);
		// The server uses * and Ç as separators in its load replies; the saved answer still loads
		// back as "The team".
		escena.Ejecutar ("/nueva Who made you? | The *team*Ç ");
		escena.Ejecutar ("/cerrar");
		Assert.False (escena.colocarTextos.nuevaPregunta.gameObject.activeSelf);
		// A new scene runs a fresh load, which now includes the taught question.
		Escena otra = Iniciar ();
		otra.Ejecutar ("who made you");
		Assert.Equal ("The team", Texto (otra, 1));
	}

	[Fact]
	public void MejorarCambiaLaBurbujaEnviaLaRespuestaYBloqueaLasNotas () {
		Escena escena = Iniciar ();
		escena.Ejecutar ("What is this?");
		escena.Ejecutar ("/mejorar A *test*");
		Assert.Equal ("A *test*", Texto (escena, 1));
		MejorarRespuestaScript mejorar = Burbuja (escena, 1).GetComponentsInChildren<MejorarRespuestaScript> () [0];
		Assert.False (mejorar.pos.interactable || mejorar.neg.interactable);
		Assert.True (escena.colocarTextos.textoEscrito.interactable);
		// A question's code is its list index plus one.
		int codigo = prueba.preguntas.IndexOf ("what is this") + 1;
		Assert.Contains (prueba.respuestas, r => r.codigoPregunta == codigo && r.texto == "A test");
	}

	[Fact]
	public void SalirMuestraElAnuncioYElPanelQueCancelarCierraYTerminarAcaba () {
		Escena escena = Iniciar ();
		escena.Ejecutar ("/salir");
		Assert.Contains ("interstitial shown", salida.ToString ());
		Assert.True (escena.colocarTextos.panelCerrar.gameObject.activeSelf);
		escena.Ejecutar ("/cancelar");
		Assert.False (escena.colocarTextos.panelCerrar.gameObject.activeSelf);
		escena.Ejecutar ("/salir");
		escena.Ejecutar ("/terminar");
		Assert.True (escena.termino);
	}

	[Fact]
	public void ElBotonDelAnuncioAbreLaTienda () {
		new Escena (true).Ejecutar ("/anuncio");
		Assert.Contains ("Application.OpenURL (stand-in): market://details?id=com.example.app", salida.ToString ());
	}

	[Fact]
	public void UnaPreguntaQueSoloDifiereEnMayusculasTildesSignosOXdSeEncuentra () {
		Escena escena = Iniciar ();
		escena.Ejecutar ("¡¿WHÓ ARE YOU xD?!");
		Assert.Equal ("A test puppy", Texto (escena, 1));
	}

	[Fact]
	public void MejorarUnaPreguntaQueQuedaVaciaSoloCambiaLaBurbuja () {
		Escena escena = Iniciar ();
		// "?!" reduces to an empty question, so improving it sends no question and leaves the
		// rating buttons unlocked.
		escena.Ejecutar ("?!");
		int preguntas = prueba.preguntas.Count;
		escena.Ejecutar ("/mejorar Nothing");
		Assert.Equal ("Nothing", Texto (escena, 1));
		Assert.Equal (preguntas, prueba.preguntas.Count);
		Assert.True (Burbuja (escena, 1).GetComponentsInChildren<MejorarRespuestaScript> () [0].pos.interactable);
	}

	[Fact]
	public void UnaCargaRechazadaSeReintentaHastaQueElServidorResponde () {
		// The server refuses with 403 until the task restores the hash a second later; the
		// constructor's Esperar keeps running frames while the loads are retried.
		chat.hash = "otro";
		System.Threading.Tasks.Task.Delay (1000).ContinueWith (t => chat.hash = "FORM_HASH_PLACEHOLDER");
		try {
			Escena escena = new Escena (true);
			Assert.Contains ("Error downloading: 403", salida.ToString ());
			Assert.True (escena.colocarTextos.botonesInicio.gameObject.activeSelf);
			Assert.Contains ("what color are you", escena.datos.preguntasNRRpta);
		} finally {
			chat.hash = "FORM_HASH_PLACEHOLDER";
		}
	}
}
