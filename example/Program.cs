// The start: dotnet run --project example -- <scene>, then one command a line on standard input (see README.md).
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Player.Start(args.Length > 0 ? args[0] : "book");
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim() != "")
			{
				Player.Command(line);
			}
		}
		Player.Server.Dispose();
	}
}
