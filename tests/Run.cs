using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start's commands on a fresh session and gives back all it printed.</summary>
public static class Run
{
	static StringWriter output;

	public static string Scene(string scene, params string[] commands)
	{
		output = new StringWriter();
		Console.SetOut(output);
		Player.Out = output;
		Player.Start(scene);
		return More(commands);
	}

	/// <summary>More commands in the same session; gives back what they printed.</summary>
	public static string More(params string[] commands)
	{
		int from = output.ToString().Length;
		foreach (string command in commands)
		{
			Player.Command(command);
		}
		return output.ToString().Substring(from);
	}

	public static void Done(WWW www)
	{
		while (!www.isDone)
		{
			System.Threading.Thread.Sleep(1);
		}
	}

	public static GameObject Find(string name)
	{
		return Engine.Objects.First(o => o.name == name);
	}

	public static string Text(string name)
	{
		return Find(name).GetComponent<Text>().text;
	}
}
