// Stand-in for Unity's player loop: frames on simulated time (one fixed step of Time.fixedDeltaTime each), coroutines, scene loads and quit, driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<GameObject> destroyQueue = new List<GameObject>();
		internal static bool quitRequested;
		static string pendingScene;

		/// <summary>Builds the scene that the scripts ask for; the host sets it.</summary>
		public static Action<string> SceneBuilder;
		public static bool QuitRequested { get { return quitRequested; } }
		/// <summary>A coroutine waits for a request or for another coroutine.</summary>
		public static bool Loading { get { return coroutines.Any(c => !c.done && (c.waitFor is WWW || c.waitFor is Coroutine)); } }
		public static IEnumerable<GameObject> Objects { get { return objects.ToList(); } }

		internal static void LoadScene(string name) { pendingScene = name; }

		public static MethodInfo Method(Type type, string name)
		{
			return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		/// <summary>Calls a message such as Update or OnApplicationPause on every active script that has it; an IEnumerator result runs as a coroutine. An exception is logged and the frame goes on, as in Unity.</summary>
		public static void SendMessage(string message, params object[] args)
		{
			foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
			{
				Send(b, message, args);
			}
		}

		public static void Send(MonoBehaviour b, string message, params object[] args)
		{
			MethodInfo m = Method(b.GetType(), message);
			if (m != null && m.GetParameters().Length == args.Length && b.gameObject.activeInHierarchy)
			{
				object result;
				try
				{
					result = m.Invoke(b, args);
				}
				catch (TargetInvocationException e)
				{
					Debug.Log("Exception in " + b.GetType() + "." + message + ": " + e.InnerException);
					return;
				}
				if (result is IEnumerator routine)
				{
					b.StartCoroutine(routine);
				}
			}
		}

		public static void Run(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / Time.fixedDeltaTime) && !quitRequested; i++)
			{
				Frame();
			}
		}

		/// <summary>One frame: Awake and Start of new scripts, FixedUpdate, Update, the coroutines that may go on, destroys, then a scene load that was asked for.</summary>
		public static void Frame()
		{
			Time.frameCount++;
			foreach (MonoBehaviour b in Behaviours().Where(b => !b.awoken))
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			foreach (Animator a in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Animator>()).Where(a => !a.entered).ToList())
			{
				a.Play("Default");
			}
			SendMessage("FixedUpdate");
			Resume(c => c.waitFor is WaitForFixedUpdate);
			SendMessage("Update");
			Resume(c => !(c.waitFor is WaitForFixedUpdate));
			foreach (GameObject go in destroyQueue.SelectMany(Tree).ToList())
			{
				objects.Remove(go);
				go.transform.SetParent(null, false);
			}
			destroyQueue.Clear();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				Clear();
				SceneBuilder(scene);
			}
		}

		static IEnumerable<GameObject> Tree(GameObject go)
		{
			return new[] { go }.Concat(go.transform.children.SelectMany(c => Tree(c.gameObject)));
		}

		public static void Clear()
		{
			objects.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			quitRequested = false;
		}

		static void Resume(Func<Coroutine, bool> kind)
		{
			foreach (Coroutine c in coroutines.ToList().Where(c => !c.done && kind(c) && Ready(c)))
			{
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static bool Ready(Coroutine c)
		{
			if (c.frame >= Time.frameCount)
			{
				return false;
			}
			if (c.waitFor is WaitForSeconds)
			{
				return Time.time >= c.resumeAt - 0.0001f;
			}
			if (c.waitFor is Coroutine inner)
			{
				return inner.done;
			}
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { owner = owner, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		/// <summary>Runs the coroutine to its next wait; a nested IEnumerator runs in place, a WWW is waited for.</summary>
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.Log("Exception in a coroutine of " + c.owner.GetType() + ": " + e);
					c.done = true;
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					c.done = c.done || c.stack.Count == 0;
					continue;
				}
				c.waitFor = top.Current;
				if (top.Current is IEnumerator nested)
				{
					c.stack.Push(nested);
					continue;
				}
				if (top.Current is WaitForSeconds wait)
				{
					c.resumeAt = Time.time + wait.seconds;
				}
				if (top.Current is WWW www)
				{
					www.Wait();
				}
				c.frame = Time.frameCount;
				return;
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}
