// Stand-in for the Unity engine (it can't be had here): only the UnityEngine members that src/ calls, run by the frame loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		/// <summary>Only prefabs loaded by Resources.Load are instantiated: the copy is built again from the prefab's view.</summary>
		public static Object Instantiate(Object original)
		{
			GameObject prefab = original as GameObject ?? ((Component)original).gameObject;
			// The copy is rebuilt from the prefab's JSON, so runtime changes to the original, such
			// as text, colour or active state, are not carried over, whereas Unity clones an
			// object as it currently is.
			GameObject copy = Resources.Build(prefab.view, true);
			if (original is GameObject)
			{
				return copy;
			}
			int index = prefab.GetComponentsInChildren<Component>().ToList().IndexOf((Component)original);
			return copy.GetComponentsInChildren<Component>()[index];
		}

		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
			{
				Engine.destroyQueue.Add(go);
			}
			else if (obj is Component c)
			{
				// A component is removed at once here, while Unity destroys components, like game
				// objects, only after the current frame's Update.
				c.gameObject.components.Remove(c);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null);
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this && c.methodName == methodName))
			{
				c.done = true;
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this))
			{
				c.done = true;
			}
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal JsonElement view;
		bool active = true;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			// Every object gets a RectTransform here, while Unity's new GameObject has a plain
			// Transform.
			transform = new RectTransform();
			transform.gameObject = this;
			components.Add(transform);
			if (inScene)
			{
				Engine.objects.Add(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		/// <summary>The object's own components first, then its active children's, depth first.</summary>
		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>(components.OfType<T>());
			foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf))
			{
				found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			}
			return found.ToArray();
		}

		public static GameObject Find(string name)
		{
			// Matches the whole name only; Unity's Find also takes a path with '/' between names.
			return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here, whereas Unity throws for it.
			return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
		}
	}

	public class Transform : Component
	{
		public Transform parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			// worldPositionStays is ignored and position is left as is, whereas Unity keeps the
			// world position when it is true.
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
		public Vector2 anchorMin, anchorMax;

		/// <summary>
		/// Here the size is set straight into sizeDelta. Unity sets sizeDelta to the size less the
		/// parent's size times the anchor spread on that axis, which equals the size only when the
		/// anchors meet.
		/// </summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if (axis == Axis.Horizontal)
			{
				sizeDelta.x = size;
			}
			else
			{
				sizeDelta.y = size;
			}
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public override string ToString() { return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1); } }
		/// <summary>
		/// Gives hex red, green and blue and drops alpha, whereas Unity prints RGBA with four float
		/// parts.
		/// </summary>
		public override string ToString() { return "#" + string.Concat(new[] { r, g, b }.Select(c => ((int)Math.Round(c * 255)).ToString("X2"))); }
	}

	public class Sprite : Object { }
	public class RuntimeAnimatorController : Object { }

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		float playUntil = -1;
		public bool isPlaying { get { return Time.time < playUntil; } }
		public void Play() { playUntil = Time.time + (clip == null ? 0 : clip.length); Debug.Log("play " + (clip == null ? "nothing" : clip.name) + " on " + name); }
		public void Stop() { playUntil = -1; }
	}

	public struct AnimatorStateInfo { }

	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>Entering a state (Play, or the default state on the first frame) calls OnStateEnter of the behaviours.</summary>
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		internal bool entered;

		/// <summary>
		/// The behaviours are told at once here, whereas Unity enters the new state at the
		/// animator's next update.
		/// </summary>
		public void Play(string stateName)
		{
			entered = true;
			Debug.Log("animator " + name + " plays " + stateName);
			foreach (StateMachineBehaviour b in behaviours.ToList())
			{
				b.OnStateEnter(this, new AnimatorStateInfo(), 0);
			}
		}
	}

	/// <summary>Prefabs are the JSON views under Resources (name, tag, components, children, text, fontSize); art that isn't here is a blank placeholder named after the path.</summary>
	public static class Resources
	{
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			return (Object)LoadPrefab(path) ?? new RuntimeAnimatorController { name = path };
		}

		public static T Load<T>(string path) where T : Object
		{
			GameObject prefab = LoadPrefab(path);
			// For a path with no asset this returns a new T named after the path, whereas Unity
			// returns null.
			if (prefab == null)
			{
				T placeholder = (T)Activator.CreateInstance(typeof(T));
				placeholder.name = path;
				return placeholder;
			}
			return prefab as T ?? (T)(object)prefab.components.First(c => c is T);
		}

		static GameObject LoadPrefab(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!prefabs.ContainsKey(path) && File.Exists(file))
			{
				prefabs[path] = Build(JsonDocument.Parse(File.ReadAllText(file)).RootElement, false);
			}
			return prefabs.GetValueOrDefault(path);
		}

		internal static GameObject Build(JsonElement view, bool inScene)
		{
			GameObject go = new GameObject(view.GetProperty("name").GetString(), inScene);
			go.view = view;
			if (view.TryGetProperty("tag", out JsonElement tag))
			{
				go.tag = tag.GetString();
			}
			foreach (JsonElement type in view.TryGetProperty("components", out JsonElement list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>())
			{
				Component c = go.AddComponent(typeof(Resources).Assembly.GetTypes().First(t => t.Name == type.GetString()));
				if (c is UI.Text text && view.TryGetProperty("fontSize", out JsonElement size))
				{
					text.fontSize = size.GetInt32();
				}
			}
			foreach (JsonElement child in view.TryGetProperty("children", out JsonElement children) ? children.EnumerateArray() : Enumerable.Empty<JsonElement>())
			{
				Build(child, inScene).transform.SetParent(go.transform, false);
			}
			return go;
		}
	}

	public enum RuntimePlatform { Android }

	public static class Application
	{
		public static string version = "1.0.0";
		public static bool isEditor = false;
		public static string persistentDataPath = Path.GetTempPath();
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
		public static void Quit() { Engine.quitRequested = true; }
	}

	public static class Input
	{
		public static string inputString = "";
		public static bool anyKey, anyKeyDown;
		public static Vector3 mousePosition;
		public static bool[] mouseButtons = new bool[3];
		public static bool GetMouseButton(int button) { return mouseButtons[button]; }
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
	}

	public static class Time
	{
		internal static int frameCount;
		public static float time { get { return frameCount * fixedDeltaTime; } }
		public static float fixedDeltaTime = 0.02f;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("  log: " + message); }
	}

	public class YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}

	/// <summary>A request through HttpClient (POST when given a body) or a file:// read; a yield on it waits until it is done.</summary>
	public class WWW
	{
		static HttpClient client = new HttpClient();
		Task task;
		byte[] data = new byte[0];
		string failure;
		string url;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			task = Task.Run(() => Fetch(postData));
		}

		async Task Fetch(byte[] postData)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					data = File.ReadAllBytes("/" + url.Substring("file://".Length).TrimStart('/'));
					return;
				}
				HttpResponseMessage reply = postData == null ? await client.GetAsync(url) : await client.PostAsync(url, new ByteArrayContent(postData));
				data = await reply.Content.ReadAsByteArrayAsync();
				if (!reply.IsSuccessStatusCode)
				{
					failure = (int)reply.StatusCode + " " + reply.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}

		internal void Wait() { task.Wait(); }
		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? data : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public AudioClip GetAudioClip() { return new AudioClip { name = url }; }
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}
}
