// Stand-in for the Unity engine, not the engine: only the members that the app's scripts and the
// example call, plus the host's part (running frames and coroutines, copying prefabs, taps).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine {

	public class Object {
		private string nombre;
		public virtual string name { get { return nombre; } set { nombre = value; } }

		/// <summary>
		/// Copies the original's whole hierarchy with its components. References inside the copy,
		/// listeners included, point at the copy; the copy has no parent.
		/// </summary>
		public static T Instantiate<T> (T original) where T : Object {
			GameObject raiz = original as GameObject ?? (original as Component).gameObject;
			Dictionary<Object, Object> mapa = new Dictionary<Object, Object> ();
			Copiar (raiz, mapa);
			foreach (Object copia in mapa.Values) {
				for (Type tipo = copia.GetType (); tipo != null; tipo = tipo.BaseType) {
					foreach (FieldInfo campo in tipo.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						campo.SetValue (copia, Mapear (campo.GetValue (copia), mapa));
					}
				}
			}
			((GameObject)mapa [raiz]).transform.padre = null;
			return (T)mapa [original];
		}

		private static void Copiar (GameObject obj, Dictionary<Object, Object> mapa) {
			mapa [obj] = (Object)obj.MemberwiseClone ();
			foreach (Component componente in obj.componentes) {
				mapa [componente] = (Object)componente.MemberwiseClone ();
			}
			foreach (Transform hijo in obj.transform.hijos) {
				Copiar (hijo.gameObject, mapa);
			}
		}

		private static object Mapear (object valor, Dictionary<Object, Object> mapa) {
			if (valor is Object obj && mapa.TryGetValue (obj, out Object copia)) {
				return copia;
			}
			if (valor is Delegate accion && accion.Target is Object destino && mapa.TryGetValue (destino, out copia)) {
				return Delegate.CreateDelegate (accion.GetType (), copia, accion.Method);
			}
			if (valor is IList lista && !(valor is Array)) {
				IList nueva = (IList)Activator.CreateInstance (valor.GetType ());
				foreach (object elemento in lista) {
					nueva.Add (Mapear (elemento, mapa));
				}
				return nueva;
			}
			return valor;
		}
	}

	public class GameObject : Object {
		internal List<Component> componentes = new List<Component> ();
		public bool activeSelf { get; private set; } = true;

		/// <summary>
		/// Every object gets a RectTransform, as UI objects do.
		/// </summary>
		public GameObject (string name) {
			this.name = name;
			AddComponent<RectTransform> ();
		}

		public Transform transform { get { return (Transform)componentes [0]; } }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive (bool value) {
			activeSelf = value;
		}

		public T AddComponent<T> () where T : Component, new() {
			T componente = new T ();
			componente.gameObject = this;
			componentes.Add (componente);
			return componente;
		}

		public T GetComponent<T> () {
			return componentes.OfType<T> ().FirstOrDefault ();
		}

		/// <summary>
		/// This object's components first, then its children's, inactive ones included.
		/// </summary>
		public T[] GetComponentsInChildren<T> () {
			return componentes.OfType<T> ().Concat (transform.hijos.SelectMany (hijo => hijo.gameObject.GetComponentsInChildren<T> ())).ToArray ();
		}

		/// <summary>
		/// The host's part: one frame over this hierarchy as Unity runs it. Every Awake of active
		/// objects comes before any Start, Start runs once before the first Update, Update each
		/// frame, then the coroutines that were waiting when the frame began. Tells whether any
		/// coroutine is still waiting.
		/// </summary>
		public bool RunFrame (float deltaTime) {
			Time.deltaTime = deltaTime;
			MonoBehaviour[] activos = GetComponentsInChildren<MonoBehaviour> ().Where (b => b.gameObject.activeInHierarchy).ToArray ();
			var esperando = activos.SelectMany (b => b.rutinas.Select (r => (b, r))).ToArray ();
			foreach (MonoBehaviour b in activos.Where (b => !b.desperto)) {
				b.desperto = true;
				b.Llamar ("Awake");
			}
			foreach (MonoBehaviour b in activos.Where (b => !b.arranco)) {
				b.arranco = true;
				b.Llamar ("Start");
			}
			foreach (MonoBehaviour b in activos) {
				b.Llamar ("Update");
			}
			foreach (var (b, r) in esperando) {
				if (r.Current is WaitForSeconds espera && (espera.segundos -= deltaTime) > 0 || r.Current is WWW descarga && !descarga.isDone) {
					continue;
				}
				if (!r.MoveNext ()) {
					b.rutinas.Remove (r);
				}
			}
			return activos.Any (b => b.rutinas.Count > 0);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T> () {
			return gameObject.GetComponent<T> ();
		}

		public T[] GetComponentsInChildren<T> () {
			return gameObject.GetComponentsInChildren<T> ();
		}
	}

	public class Transform : Component {
		internal Transform padre;
		internal List<Transform> hijos = new List<Transform> ();
		public Vector3 localScale = Vector3.one;
		public Vector3 localPosition;
		public Transform parent { get { return padre; } }
		public int childCount { get { return hijos.Count; } }

		public Transform GetChild (int index) {
			return hijos [index];
		}

		public void SetParent (Transform p) {
			padre?.hijos.Remove (this);
			padre = p;
			p?.hijos.Add (this);
		}
	}

	public class RectTransform : Transform {
		public Rect rect;
	}

	public struct Rect {
		public float height;
	}

	public class MonoBehaviour : Component {
		internal List<IEnumerator> rutinas = new List<IEnumerator> ();
		internal bool desperto, arranco;

		/// <summary>
		/// Runs the routine up to its first yield now, as Unity does; the frames run the rest.
		/// </summary>
		public void StartCoroutine (IEnumerator routine) {
			if (routine.MoveNext ()) {
				rutinas.Add (routine);
			}
		}

		public static void print (object message) {
			Debug.Log (message);
		}

		internal void Llamar (string metodo) {
			GetType ().GetMethod (metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (this, null);
		}
	}

	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance (string className) {
			Type tipo = AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (className)).First (t => t != null);
			return (ScriptableObject)Activator.CreateInstance (tipo);
		}
	}

	public class Sprite : Object {
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 one { get { return new Vector3 (1f, 1f, 1f); } }
		public static Vector3 zero { get { return new Vector3 (); } }

		public static Vector3 operator * (Vector3 a, float d) {
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) {
			t = Math.Clamp (t, 0f, 1f);
			return new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
	}

	public class WaitForSeconds {
		internal float segundos;

		public WaitForSeconds (float seconds) {
			segundos = seconds;
		}
	}

	public class WWWForm {
		internal List<KeyValuePair<string, string>> campos = new List<KeyValuePair<string, string>> ();

		public void AddField (string fieldName, string value) {
			campos.Add (new KeyValuePair<string, string> (fieldName, value));
		}

		public void AddField (string fieldName, int i) {
			AddField (fieldName, i.ToString ());
		}
	}

	/// <summary>
	/// Posts the form for real over HTTP, as UTF-8 application/x-www-form-urlencoded, through the
	/// http_proxy setting when it is set. A coroutine that yields it waits until it is done.
	/// </summary>
	public class WWW : IDisposable {
		private static readonly HttpClient cliente = new HttpClient ();
		private readonly Task envio;
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return envio.IsCompleted; } }

		public WWW (string url, WWWForm form) {
			envio = Enviar (url, form);
		}

		private async Task Enviar (string url, WWWForm form) {
			try {
				HttpResponseMessage respuesta = await cliente.PostAsync (url, new FormUrlEncodedContent (form.campos));
				text = Encoding.UTF8.GetString (await respuesta.Content.ReadAsByteArrayAsync ());
				if (!respuesta.IsSuccessStatusCode) {
					error = (int)respuesta.StatusCode + " " + respuesta.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}

		public void Dispose () {
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Debug {
		public static void Log (object message) {
			Console.WriteLine (message);
		}
	}

	public static class Random {
		private static readonly System.Random azar = new System.Random ();

		public static int Range (int min, int max) {
			return azar.Next (min, max);
		}
	}

	public enum SystemLanguage { English, Spanish, Catalan }

	public static class Application {
		public static event Action quitting;

		/// <summary>
		/// The device language, from LANG.
		/// </summary>
		public static SystemLanguage systemLanguage {
			get {
				string idioma = Environment.GetEnvironmentVariable ("LANG") ?? string.Empty;
				return idioma.StartsWith ("es") ? SystemLanguage.Spanish : idioma.StartsWith ("ca") ? SystemLanguage.Catalan : SystemLanguage.English;
			}
		}

		public static void Quit () {
			Debug.Log ("Application.Quit (stand-in): the app ends");
			quitting?.Invoke ();
		}

		public static void OpenURL (string url) {
			Debug.Log ("Application.OpenURL (stand-in): " + url);
		}
	}
}

namespace UnityEngine.Events {

	public delegate void UnityAction ();

	/// <summary>
	/// A list of listeners, so that Instantiate points a copy's listeners at the copy.
	/// </summary>
	public class UnityEvent : List<UnityAction> {
		public void AddListener (UnityAction call) {
			Add (call);
		}

		public void Invoke () {
			foreach (UnityAction accion in ToArray ()) {
				accion ();
			}
		}
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text = string.Empty;
	}

	public class Image : Component {
		public Sprite sprite;
	}

	public class InputField : Component {
		public string text = string.Empty;
		public bool interactable = true;
	}

	public class Button : Component {
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent ();

		/// <summary>
		/// The host's part: a tap, which does nothing on an inactive or non-interactable button.
		/// </summary>
		public void Click () {
			if (interactable && gameObject.activeInHierarchy) {
				onClick.Invoke ();
			}
		}
	}
}
