// Stand-in for the AndroidNativeAudio plug-in (a device's sound pool): keeps the loaded ids and reports each play.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays no sound, unlike the plug-in: play only logs the file that was loaded under that id.
/// </summary>
public static class AndroidNativeAudio
{
	static Dictionary<int, string> loaded = new Dictionary<int, string>();
	static int nextId = 1;

	public static int makePool(int maxStreams)
	{
		loaded.Clear();
		return 1;
	}

	public static int load(string audioFile, bool usePersistentDataPath = false, Action<int> callback = null)
	{
		loaded[nextId] = audioFile;
		callback?.Invoke(nextId);
		return nextId++;
	}

	public static int play(int fileId, float leftVolume = 1f, float rightVolume = -1f, int priority = 1, int loop = 0, float rate = 1f)
	{
		if (!loaded.ContainsKey(fileId))
		{
			return -1;
		}
		Debug.Log("native audio plays " + loaded[fileId]);
		return fileId;
	}

	public static void unload(int fileId) { loaded.Remove(fileId); }
	public static void releasePool() { loaded.Clear(); }
}
