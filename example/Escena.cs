/*
 * Builds a UI hierarchy under one canvas object, wires the app's scripts to each other and to
 * buttons, and then drives it from console lines. Main hands each line to Ejecutar, which turns it
 * into button taps or typing and then calls Esperar. Esperar runs frames over the canvas until
 * nothing is loading, then Mostrar prints what differs from the previous snapshot kept in visto.
 * The constructor must set every reference before its own Esperar call, because Awake and Start
 * run only inside RunFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The start. Plays the Unity player's part: builds the scene as the scene file would, runs its
/// frames, turns typed lines into typing and taps, and prints what the player sees change.
/// </summary>
public class Escena {

	/// <summary>
	/// Root of every object built here, so one RunFrame over it reaches every active script;
	/// objects under an inactive holder are skipped.
	/// </summary>
	public GameObject canvas = new GameObject ("Canvas");
	public ConectandoPHPScript php;
	public DatosScript datos;
	public ColocarTextoScript colocarTextos;
	public IdiomaScript idioma;
	public Button[] botonesIniciar = new Button[2];
	private Button botonNueva;
	private Button botonCerrarNueva;
	private Button botonSalir;
	private Button botonCancelar;
	private Button botonTerminar;
	public bool termino;
	/// <summary>
	/// The last snapshot Mostrar printed, keyed by panel or bubble name; Mostrar replaces it after
	/// each print.
	/// </summary>
	private Dictionary<string, string> visto = new Dictionary<string, string> ();

	/// <summary>
	/// Plays typed lines until the input ends or the app quits.
	/// </summary>
	public static void Main () {
		Escena escena = new Escena (false);
		string linea;
		while (!escena.termino && (linea = Console.ReadLine ()) != null) {
			escena.Ejecutar (linea);
		}
	}

	/// <summary>
	/// The scene's own texts are the English ones, which IdiomaScript switches. Once built, it runs
	/// frames until the first load is over.
	/// </summary>
	public Escena (bool testing) {
		// Principal is the canvas's first child, so its scripts come first in every Awake, Start
		// and Update pass of RunFrame.
		GameObject principal = Crear<Transform> ("Principal", canvas.transform).gameObject;
		php = principal.AddComponent<ConectandoPHPScript> ();
		datos = principal.AddComponent<DatosScript> ();
		colocarTextos = principal.AddComponent<ColocarTextoScript> ();
		idioma = principal.AddComponent<IdiomaScript> ();
		principal.AddComponent<AdmobScript> ();
		php.testing = testing;
		idioma.testing = testing;
		idioma.PHP = php;
		idioma.datos = datos;
		idioma.colocarTextos = colocarTextos;
		datos.php = php;
		colocarTextos.numMaxPerros = 3;
		Sprite[] ninos = Iconos ("nino", botonesIniciar.Length);
		Sprite[] perros = Iconos ("perro", colocarTextos.numMaxPerros);

		Transform cargando = Crear<Transform> ("PanelCargando", canvas.transform);
		colocarTextos.panelCargando = cargando;
		idioma.saludo = Texto ("Saludo", cargando, "Woof Woof!");
		idioma.textoCargando = Texto ("TextoCargando", cargando, "Loading...");
		colocarTextos.textoCargando = idioma.textoCargando.transform;
		colocarTextos.imgCargando = Crear<Image> ("ImgCargando", cargando).transform;
		// Created inactive, so the start buttons stay hidden until a script activates them.
		colocarTextos.botonesInicio = Crear<Transform> ("BotonesInicio", cargando, false);
		idioma.iniciarChat = Texto ("IniciarChat", colocarTextos.botonesInicio, "Start Chat");
		for (int i = 0; i < botonesIniciar.Length; i++) {
			// Each lambda needs its own copy; capturing the loop variable would hand 2 to
			// CerrarPanelCargando from both buttons.
			int nino = i;
			botonesIniciar [i] = Boton (Crear<Transform> ("Iniciar" + i, colocarTextos.botonesInicio), () => colocarTextos.CerrarPanelCargando (nino));
		}
		idioma.politica = Texto ("Politica", cargando, "All rights reserved. Defaming, harassing, abusing or otherwise infringing in a third party's application may make you subject to civil or criminal penalties.");
		idioma.botonAdInglesInicio = Boton (Crear<Transform> ("AdIngles", cargando), colocarTextos.PresionarAd);
		// This button starts inactive, and Button.Click ignores inactive buttons, so /anuncio taps
		// both ad buttons but only the visible one acts.
		idioma.botonAdEspanolInicio = Boton (Crear<Transform> ("AdEspanol", cargando, false), colocarTextos.PresionarAd);

		colocarTextos.iScroll = Crear<RectTransform> ("Mensajes", canvas.transform);
		// The scroll area and the bubble parent are the same object, so Mostrar and Ejecutar look
		// for bubbles under iScroll.
		colocarTextos.messageParentPanel = colocarTextos.iScroll;
		colocarTextos.textoEscrito = Crear<InputField> ("TextoEscrito", canvas.transform);
		colocarTextos.enviarPregunta = Boton (Crear<Transform> ("Enviar", canvas.transform), colocarTextos.ColocandoTexto);
		colocarTextos.pcHabla = Icono ("PcHabla", canvas.transform, perros);
		botonNueva = Boton (Crear<Transform> ("Nueva", canvas.transform), colocarTextos.AbrirNuevaPregunta);
		botonSalir = Boton (Crear<Transform> ("Salir", canvas.transform), colocarTextos.SalirJuego);
		datos.cargandoEntrePreguntas = Crear<RectTransform> ("CargandoEntrePreguntas", canvas.transform, false);

		Transform nueva = Crear<Transform> ("NuevaPregunta", canvas.transform, false);
		colocarTextos.nuevaPregunta = nueva;
		idioma.texto1 = Texto ("Texto1", nueva, "If someone says this:");
		colocarTextos.infPregunta = Crear<InputField> ("InfPregunta", nueva);
		// Each placeholder is a child of its input field, so a Text lookup on the field finds it.
		idioma.infPlcPregunta = Texto ("Placeholder", colocarTextos.infPregunta.transform, "Write here...");
		idioma.texto2 = Texto ("Texto2", nueva, "The puppy must answer this:");
		colocarTextos.infRespuesta = Crear<InputField> ("InfRespuesta", nueva);
		idioma.infPlcRespuesta = Texto ("Placeholder", colocarTextos.infRespuesta.transform, "Write here...");
		colocarTextos.botonOkNueva = Boton (Crear<Transform> ("OkNueva", nueva), colocarTextos.GuardarNuevaPregunta);
		colocarTextos.botonOkMejorar = Boton (Crear<Transform> ("OkMejorar", nueva), colocarTextos.GuardarMejorarPregunta);
		botonCerrarNueva = Boton (Crear<Transform> ("Cerrar", nueva), colocarTextos.CerrarNuevaPregunta);

		colocarTextos.panelCerrar = Crear<Transform> ("PanelCerrar", canvas.transform, false);
		idioma.textoCerrar = Texto ("TextoCerrar", colocarTextos.panelCerrar, "Do you want to exit the game?");
		botonCancelar = Boton (Crear<Transform> ("Cancelar", colocarTextos.panelCerrar), colocarTextos.CancelarSalir);
		botonTerminar = Boton (Crear<Transform> ("Terminar", colocarTextos.panelCerrar), colocarTextos.TerminarJuego);

		// The prefabs sit under an inactive holder, out of the running scene.
		Transform prefabs = Crear<Transform> ("Prefabs", canvas.transform, false);
		// Instantiate maps references inside a copy onto the copy, so the buttons of a copied
		// bubble act on that bubble.
		CambioIconosScript usuario = Icono ("RespuestaUsuario", prefabs, ninos);
		Crear<Text> ("txtUsuario", usuario.transform);
		colocarTextos.respuestaUsuario = usuario.gameObject;
		CambioIconosScript pc = Icono ("RespuestaPC", prefabs, perros);
		colocarTextos.respuestaPC = pc.gameObject;
		Text txtPC = Crear<Text> ("txtPCRespuesta", pc.transform);
		// Both rating buttons are siblings under pc; Actualizar locks every
		// ActualizarRespuestasScript under its parent, so tapping one locks both.
		Button pos = Calificar (pc.transform, true);
		Button neg = Calificar (pc.transform, false);
		MejorarRespuestaScript mejorar = Crear<MejorarRespuestaScript> ("Mejorar", pc.transform);
		// The delegate's target is mejorar, which Mapear retargets to the copy's
		// MejorarRespuestaScript when a bubble is instantiated.
		Boton (mejorar, mejorar.MejorarBoton);
		colocarTextos.nombreDeBotonMejorar = Texto ("Etiqueta", mejorar.transform, "Improve");
		mejorar.textoRpta = txtPC;
		mejorar.pos = pos;
		mejorar.neg = neg;
		mejorar.adv1 = Crear<Image> ("Adv1", pc.transform);
		mejorar.adv2 = Crear<Image> ("Adv2", pc.transform);

		// Application.Quit invokes this event, which ends Main's loop.
		Application.quitting += () => termino = true;
		Esperar ();
	}

	/// <summary>
	/// The GameObject constructor already adds a RectTransform, so Crear&lt;Transform&gt; and
	/// Crear&lt;RectTransform&gt; return that component instead of adding a second one.
	/// </summary>
	private static T Crear<T> (string nombre, Transform padre, bool activo = true) where T : Component, new() {
		GameObject obj = new GameObject (nombre);
		obj.transform.SetParent (padre);
		obj.SetActive (activo);
		return obj.GetComponent<T> () ?? obj.AddComponent<T> ();
	}

	private static Text Texto (string nombre, Transform padre, string texto) {
		Text componente = Crear<Text> (nombre, padre);
		componente.text = texto;
		return componente;
	}

	/// <summary>
	/// The Button goes on the given component's object; its Click fires the listener only while the
	/// object is active and interactable.
	/// </summary>
	private static Button Boton (Component obj, UnityAction accion) {
		Button boton = obj.gameObject.AddComponent<Button> ();
		boton.onClick.AddListener (accion);
		return boton;
	}

	/// <summary>
	/// positivo picks both the object's name and which rating request Actualizar sends.
	/// </summary>
	private static Button Calificar (Transform padre, bool positivo) {
		ActualizarRespuestasScript calificar = Crear<ActualizarRespuestasScript> (positivo ? "Positivo" : "Negativo", padre);
		calificar.positivo = positivo;
		return Boton (calificar, calificar.Actualizar);
	}

	/// <summary>
	/// Blank placeholder sprites: only their names tell them apart.
	/// </summary>
	private static Sprite[] Iconos (string nombre, int cuantos) {
		// For example, Iconos ("perro", 3) gives sprites named perro0, perro1 and perro2, and
		// Mostrar prints those names.
		return Enumerable.Range (0, cuantos).Select (i => new Sprite { name = nombre + i }).ToArray ();
	}

	/// <summary>
	/// The Image added here is what CambiarIcono sets the sprite on, and what Mostrar reads.
	/// </summary>
	private static CambioIconosScript Icono (string nombre, Transform padre, Sprite[] iconos) {
		CambioIconosScript icono = Crear<CambioIconosScript> (nombre, padre);
		icono.gameObject.AddComponent<Image> ();
		icono.iconos = iconos;
		return icono;
	}

	/// <summary>
	/// Typing into a hidden or locked field does nothing, as on the device.
	/// </summary>
	private static void Escribir (InputField campo, string texto) {
		if (campo.interactable && campo.gameObject.activeInHierarchy) {
			campo.text = texto;
		}
	}

	/// <summary>
	/// One typed line: a command that taps buttons, or else text typed into the chat field and sent.
	/// </summary>
	public void Ejecutar (string linea) {
		// Splits at the first space only: "/nueva Who made you? | The team" gives "/nueva" and the
		// rest. A line with no space gets an empty resto.
		string[] partes = linea.Split (' ', 2);
		string resto = partes.Length > 1 ? partes [1] : string.Empty;
		// The last MejorarRespuestaScript in child order belongs to the newest reply; before any
		// reply it is null, and the ?. calls turn /si, /no and /mejorar into no-ops.
		MejorarRespuestaScript ultima = colocarTextos.messageParentPanel.GetComponentsInChildren<MejorarRespuestaScript> ().LastOrDefault ();
		switch (partes [0]) {
		case "/iniciar":
			// The index must be 0 or 1; any other text makes Parse or the array index throw.
			botonesIniciar [int.Parse (resto)].Click ();
			break;
		case "/si":
			ultima?.pos.Click ();
			break;
		case "/no":
			ultima?.neg.Click ();
			break;
		case "/mejorar":
			ultima?.GetComponent<Button> ().Click ();
			// Frames run between the tap and the typing so that whatever the tap starts has
			// settled; Escribir types only if the field is then shown and unlocked.
			Esperar ();
			Escribir (colocarTextos.infRespuesta, resto);
			colocarTextos.botonOkMejorar.Click ();
			break;
		case "/nueva":
			// "Who made you? | " splits into "Who made you? " and " ", which are trimmed to the
			// question and an empty answer; with no | the answer is empty.
			string[] pregunta = resto.Split ('|');
			botonNueva.Click ();
			Esperar ();
			Escribir (colocarTextos.infPregunta, pregunta [0].Trim ());
			Escribir (colocarTextos.infRespuesta, pregunta.Length > 1 ? pregunta [1].Trim () : string.Empty);
			colocarTextos.botonOkNueva.Click ();
			break;
		case "/cerrar":
			botonCerrarNueva.Click ();
			break;
		case "/salir":
			botonSalir.Click ();
			break;
		case "/cancelar":
			botonCancelar.Click ();
			break;
		case "/terminar":
			botonTerminar.Click ();
			break;
		case "/anuncio":
			idioma.botonAdInglesInicio.Click ();
			idioma.botonAdEspanolInicio.Click ();
			break;
		default:
			// Any other line, an empty one included, is typed into the chat field and sent.
			Escribir (colocarTextos.textoEscrito, linea);
			colocarTextos.enviarPregunta.Click ();
			break;
		}
		Esperar ();
	}

	/// <summary>
	/// Runs frames until nothing loads or moves for two frames running: no coroutine waits and
	/// DatosScript's worker for the second batch is merged. Two, because a finished download
	/// starts the next step only in the following frame.
	/// </summary>
	public void Esperar () {
		// The private field is looked up by name, so it must match DatosScript's field.
		FieldInfo trabajo = typeof (DatosScript).GetField ("datosNoRepetidos", BindingFlags.Instance | BindingFlags.NonPublic);
		for (int quietos = 0; quietos < 2;) {
			// Frames run with 0.05 s each, so a one-second wait takes 20 frames; the 1 ms sleep
			// gives real time to HTTP tasks and the worker, and any busy frame resets the quiet
			// count.
			if (canvas.RunFrame (0.05f) || trabajo.GetValue (datos) != null) {
				quietos = 0;
				Thread.Sleep (1);
			} else {
				quietos++;
			}
		}
		Mostrar ();
	}

	/// <summary>
	/// Prints what changed: each open panel's texts, the puppy's icon, and each new or changed
	/// bubble with its icon and text.
	/// </summary>
	private void Mostrar () {
		Dictionary<string, string> ahora = new Dictionary<string, string> ();
		foreach (Transform panel in new[]{ colocarTextos.panelCargando, colocarTextos.nuevaPregunta, colocarTextos.panelCerrar }) {
			if (panel.gameObject.activeInHierarchy) {
				// Only active texts are joined, with " | " between them, so hidden buttons' labels
				// stay out of a panel's line.
				ahora [panel.name] = string.Join (" | ", panel.GetComponentsInChildren<Text> ().Where (t => t.gameObject.activeInHierarchy).Select (t => t.text));
			}
		}
		ahora ["PcHabla"] = colocarTextos.pcHabla.GetComponent<Image> ().sprite?.name;
		Transform mensajes = colocarTextos.messageParentPanel;
		for (int i = 0; i < mensajes.childCount; i++) {
			// Keys go by child position, so a bubble whose text changes later, as /mejorar does,
			// is printed again.
			ahora ["Burbuja " + i] = mensajes.GetChild (i).GetComponent<Image> ().sprite.name + ": " + mensajes.GetChild (i).GetComponentsInChildren<Text> () [0].text;
		}
		foreach (KeyValuePair<string, string> par in ahora) {
			// A value is printed only when it is new or differs from the last snapshot; keys that
			// vanish, such as a closed panel, print nothing.
			if (par.Value != null && (!visto.TryGetValue (par.Key, out string antes) || antes != par.Value)) {
				Console.WriteLine (par.Key + " - " + par.Value);
			}
		}
		// Because the whole snapshot is replaced, a panel that closes and reopens with the same
		// texts is printed again.
		visto = ahora;
	}
}
