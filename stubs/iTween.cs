// Stand-in for the iTween plug-in: Hash, and ValueTo tweening a Vector2 from "from" to "to" over "time" seconds of frames.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Hashtable args;
	float startTime;

	public static Hashtable Hash(params object[] pairs)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			table[pairs[i]] = pairs[i + 1];
		}
		return table;
	}

	/// <summary>Calls "onupdate" on "onupdatetarget" each frame with the eased value and "oncomplete" on "oncompletetarget" at the end.</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.startTime = Time.time;
	}

	void Update()
	{
		float t = Math.Min(1f, (Time.time - startTime) / Convert.ToSingle(args["time"]));
		float k = (string)args["easetype"] == "easeInOutQuint" ? (t < 0.5f ? 16 * t * t * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 5) / 2) : t;
		Vector2 from = (Vector2)args["from"], to = (Vector2)args["to"];
		Call("onupdatetarget", "onupdate", new Vector2(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k));
		if (t >= 1f)
		{
			Destroy(this);
			Call("oncompletetarget", "oncomplete");
		}
	}

	void Call(string target, string method, params object[] values)
	{
		if (args[method] is string name)
		{
			foreach (MonoBehaviour b in ((GameObject)args[target]).GetComponentsInChildren<MonoBehaviour>())
			{
				Engine.Method(b.GetType(), name)?.Invoke(b, values);
			}
		}
	}
}
