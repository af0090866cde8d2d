/*
 * Static audio helpers: Play and Stop on an AudioSource that log exceptions, loading of bundled
 * clips from Resources, and a coroutine that fetches word and sentence MP3s. DownNetAudio walks
 * WordIdQueue, builds each cache path with GetWordPath or GetSenPath, downloads missing files from
 * Global.VoiceServer and saves them through CreatFile, or loads cached copies by file URL. Clips
 * and file paths are stored back onto the AppData word and sentence entries, and IsDownComplete is
 * set when the walk ends. The static file field carries the download target from DownNetAudio into
 * CreatFile.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ELRENEX;

public class Sound {
	/// <summary>
	/// Set true once a DownNetAudio loop finishes; nothing in this class sets it back to false.
	/// </summary>
	public static bool IsDownComplete = false;
	/// <summary>
	/// Word ids in the order DownNetAudio handles them; the preload pass takes the first two
	/// entries and the full pass the rest.
	/// </summary>
	public static List<int> WordIdQueue = new List<int>();

    /// <summary>
    /// With no clip loaded it logs a warning instead of playing; any exception is logged rather
    /// than thrown.
    /// </summary>
    public static void Play(AudioSource audio) {
		try {
			if (audio.clip != null) {
				audio.Play();
			} else {
				Global.Warn("play clip is null");
			}
		}
		catch(System.Exception e) {
			Global.Error("Play Error" + e);
		}
	}

	/// <summary>
	/// Stops only when a clip is present and currently playing; otherwise does nothing.
	/// </summary>
	public static void Stop(AudioSource audio) {
		try {
			if (audio.clip != null) {
				if (audio.isPlaying == true) {
					audio.Stop();
				}
			}
		}
		catch(System.Exception e) {
			Global.Error("stop Error" + e);
		}
	}

	/// <summary>
	/// Returns the clip length in seconds, or the fallback f (default 0) when the clip is null.
	/// </summary>
	public static float Length(AudioClip clip, float f = 0) {
		if (clip == null) {
			return f;
		}
		return clip.length;
	}
	

	/// <summary>
	/// Maps the user's voice engine onto one of three bundled voice folders, e.g. nancy loads
	/// audio/kate/char/&lt;c&gt;; an unlisted engine leaves s empty, giving audio//char/&lt;c&gt;.
	/// </summary>
	public static void LoadChar(AudioSource audio, string c) {
		try {
			string s = "";
			if (Global.User.VoiceEngine == "paul") {
				s = "paul";
			}
			else if (Global.User.VoiceEngine == "kate") {
				s = "kate";
			}
			else if (Global.User.VoiceEngine == "bridget") {
				s = "bridget";
			}
			else if (Global.User.VoiceEngine == "emily") {
				s = "bridget";
			}
			else if (Global.User.VoiceEngine == "nancy") {
				s = "kate";
			}
			else if (Global.User.VoiceEngine == "alice") {
				s = "bridget";
			}
			audio.clip = Resources.Load<AudioClip>("audio/" + s + "/char/" + c);
		}
		catch(System.Exception e) {
			Global.Error("LoadChar: " + e);
			audio.clip = null;
		}
    }

	public static void LoadLocalAudio(AudioSource audio, string resName) {
		try {
			audio.clip = Resources.Load<AudioClip>("audio/" + resName);
		}
		catch(System.Exception e) {
			Global.Error("LoadChar: " + e);
			audio.clip = null;
		}
    }

	/// <summary>
	/// Target of the next CreatFile call; DownNetAudio sets it just before each download, so it
	/// must be set before CreatFile runs.
	/// </summary>
	public static FileInfo file;
    /// <summary>
    /// With isPreload true only queue entries 1 and 2 are handled; with false those two are skipped
    /// and the rest handled, so queue [7,8,9] gives 7 and 8 on preload and 9 otherwise.
    /// </summary>
    public static IEnumerator DownNetAudio(bool isPreload) {
		int index = 0;
		foreach (int wordid in WordIdQueue) {
			index++;
			if (isPreload) {
				if (index > 2) {
					break;
				}
			} else {
				if (index == 1 || index == 2) {
					continue;
				}
			}
			AppData.WordInfo w = AppData.GetWordById(wordid);
			string url;

			url = Sound.GetWordPath(w.Word);
			WWW www;
			// A word with no path (not in WordIdList) gets no word audio; its sentences still do.
			if (url != "") {
				// Not cached yet: download from the voice server and save the bytes; already
				// cached: load the local file through a file URL.
				if(!File.Exists(Application.persistentDataPath + url)){
					file = new FileInfo(Application.persistentDataPath + url);
					www = new WWW(Global.VoiceServer + url);
					yield return www;
					if (www.isDone == true && string.IsNullOrEmpty(www.error)) {
						Sound.CreatFile(www.bytes);
					}
				} else {
					www = new WWW("file:///" + Application.persistentDataPath + url);
					yield return www;
				}
				// The path and clip are recorded even when the download failed; only a failed
				// download is not cached.
				w.WordMp3 = Application.persistentDataPath + url;
				w.WordAudio = www.GetAudioClip();
			}

			// Only the first two sentences of a word get audio.
			if (w.SenList.Count > 0) {
				url = Sound.GetSenPath(w.SenList[0].SenId);
				if(!File.Exists(Application.persistentDataPath + url)){
					file = new FileInfo(Application.persistentDataPath + url);
					www = new WWW(Global.VoiceServer + url);
					yield return www;
					if (www.isDone == true && string.IsNullOrEmpty(www.error)) {
						Sound.CreatFile(www.bytes);
					}
				} else {
					www = new WWW("file:///" + Application.persistentDataPath + url);
					yield return www;
				}
				w.SenList[0].Mp3 = Application.persistentDataPath + url;
				w.SenList[0].SenAudio = www.GetAudioClip();
			}

			if (w.SenList.Count > 1) {
				url = Sound.GetSenPath(w.SenList[1].SenId);
				if(!File.Exists(Application.persistentDataPath + url)){
					file = new FileInfo(Application.persistentDataPath + url);
					www = new WWW(Global.VoiceServer + url);
					yield return www;
					if (www.isDone == true && string.IsNullOrEmpty(www.error)) {
						Sound.CreatFile(www.bytes);
					}
				} else {
					www = new WWW("file:///" + Application.persistentDataPath + url);
					yield return www;
				}
				w.SenList[1].Mp3 = Application.persistentDataPath + url;
				w.SenList[1].SenAudio = www.GetAudioClip();
			}
		}
		// Set when the loop ends, on either pass.
		IsDownComplete = true;
	}
		
    /// <summary>
    /// Writes the bytes to whatever FileInfo the static file field holds, creating or overwriting
    /// that file.
    /// </summary>
    public static void CreatFile(byte[] bytes) {
        FileStream f = file.Create();
        f.Write(bytes, 0, bytes.Length);
        f.Close();
        f.Dispose();
    }

	/// <summary>
	/// Finds the lower-cased word in AppData.WordIdList and builds
	/// /mp3/&lt;speed&gt;/&lt;engine&gt;/word/&lt;dir&gt;/&lt;id&gt;.mp3, creating the folder under
	/// persistentDataPath; id 1234 gives folder 12, dir 012, file 1234.mp3.
	/// </summary>
	public static string GetWordPath(string word) {
		try {
			word = word.ToLower();

			int wordId = 0;
			foreach (AppData.WordIdInfo w in AppData.WordIdList) {
				if (w.Word == word) {
					wordId = w.WordId;
					break;
				}
			}

			// An unknown word returns an empty path, which DownNetAudio skips.
			if (wordId == 0) {
				return "";
			}
		
			// Each folder holds 100 ids, zero-padded to three digits; folder numbers of 1000 or
			// more keep all their digits.
			int folderId = wordId / 100;

			string dir = "";
			if (folderId < 10) {
				dir = "00" + folderId.ToString();
			} else if (folderId >= 10 && folderId < 100) {
				dir = "0" + folderId.ToString();
			} else {
				dir = folderId.ToString();
			}

			string s = "normal";
			// Slow audio only when EnableVoiceSlow is exactly 1; any other value means normal
			// speed.
			if (Global.User.EnableVoiceSlow != 0 && Global.User.EnableVoiceSlow == 1) {
				s = "slow";
			}

			string url = "/mp3/" + s + "/" + Global.User.VoiceEngine + "/word/" + dir;
			if(!Directory.Exists (Application.persistentDataPath + url)){
				Directory.CreateDirectory (Application.persistentDataPath + url);
			}

			url = url + "/" + wordId.ToString() + ".mp3";
			return url;
		}
		catch (System.Exception e) {
			// Any failure is logged and yields an empty path, which DownNetAudio treats like an
			// unknown word.
			Global.Error("GetCharacterPath: " + e);
		}
		return "";
	}

    /// <summary>
    /// Same layout as GetWordPath under sen, keyed directly by the sentence id with no lookup;
    /// senId 57 at normal speed gives /mp3/normal/&lt;engine&gt;/sen/000/57.mp3.
    /// </summary>
    public static string GetSenPath(int senId) {
        try {
            int folderId = senId / 100;
            string dir = "";
            if (folderId < 10)
            {
                dir = "00" + folderId.ToString();
            }
            else if (folderId >= 10 && folderId < 100)
            {
                dir = "0" + folderId.ToString();
            }
            else
            {
                dir = folderId.ToString();
            }

            string s = "normal";
            if (Global.User.EnableVoiceSlow != 0 && Global.User.EnableVoiceSlow == 1)
            {
                s = "slow";
            }

            string url = "/mp3/" + s + "/" + Global.User.VoiceEngine + "/sen/" + dir;
			if(!Directory.Exists (Application.persistentDataPath + url)){
				Directory.CreateDirectory (Application.persistentDataPath + url);
			}

			url = url + "/" + senId.ToString() + ".mp3";
            return url;
        }
        catch (System.Exception e) {
            Global.Error("GetSenPath: " + e);
        }
        return "";
    }

	/// <summary>
	/// Returns voice when it names an entry in Global.VoiceList, otherwise the first entry's name,
	/// so the fallback needs a non-empty VoiceList.
	/// </summary>
	public static string LoadCorrectVoice(string voice) {
		foreach (Global.VoiceInfo n in Global.VoiceList) {
			if (voice == n.VoiceName) {
				Global.Log("Sound GetCorrectVoice : " + n.VoiceName);
				return n.VoiceName;
			}
		}
		Global.Log("Sound GetCorrectVoice : " + Global.VoiceList[0].VoiceName);
		return Global.VoiceList[0].VoiceName;
	}
}
