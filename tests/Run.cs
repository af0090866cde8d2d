using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start's commands on a fresh session and gives back all it printed.</summary>
public static class Run
{
	public static string Scene(string scene, params string[] commands)
	{
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		Player.Out = output;
		Player.Start(scene);
		foreach (string command in commands)
		{
			Player.Command(command);
		}
		return output.ToString();
	}
}
