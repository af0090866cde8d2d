using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using ELRENEX;

/// <summary>
/// State shared by every scene: the signed-in user, versions, the server addresses, and the calls
/// to the server that several scenes make.
/// </summary>
public class Global {
	public static UserInfo User = new UserInfo();
	public static UserStatusInfo UserStatus = new UserStatusInfo();

	/// <summary>
	/// The game's server and its voice files; both point at this machine.
	/// </summary>
	public static string Server = "http://127.0.0.1/";
	public static string VoiceServer = "http://127.0.0.1";

	public static int MajorVer, MinorVer, RevisionVer;
	public static int DebugMode;
	public static int ClinetType;
	public static string Platform = "";

	/// <summary>
	/// A pause longer than this makes CheckOL restart the program through the quit scene.
	/// </summary>
	public const int MAX_PAUSE_SEC = 1800;
	public static DateTime PauseTime = DateTime.Now;
	/// <summary>
	/// 0 quit by choice, 1 paused too long, 2 signed out or signed in on another device.
	/// </summary>
	public static int IfNeedQuit;
	public static int StudyBookNum;
	public static int FirstNetMem;
	public static List<int> ConvertWordList = new List<int>();

	public static Color ColorButtonBlue = new Color(52f / 255f, 122f / 255f, 240f / 255f, 1.0f);
	public static Color ColorButtonRed = new Color(223f / 255f, 80f / 255f, 96f / 255f, 1.0f);

	public class VoiceInfo {
		public string VoiceName;
	}
	public static List<VoiceInfo> VoiceList = new List<VoiceInfo>();

	/// <summary>
	/// A bought permission on a book, with the days left.
	/// </summary>
	public class BookPer {
		public int BookId;
		public int RemainDay;
		public DateTime ExpireDate;
	}
	public static List<BookPer> BookPerList = new List<BookPer>();

	public static BookPer GetBookPer(int bookId) {
		foreach (BookPer p in BookPerList) {
			if (p.BookId == bookId) {
				return p;
			}
		}
		return null;
	}

	public static void Log(object message) {
		Debug.Log(message);
	}

	public static void Warn(object message) {
		Debug.Log("Warn: " + message);
	}

	public static void Error(object message) {
		Debug.Log("Error: " + message);
	}

	public static string Md5(string s) {
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(s));
		return BitConverter.ToString(hash).Replace("-", "").ToLower();
	}

	/// <summary>
	/// A word counts into today's converted words once.
	/// </summary>
	public static void AddConverWord(int wordId) {
		if (!ConvertWordList.Contains(wordId)) {
			ConvertWordList.Add(wordId);
			User.TodayConvertWord++;
		}
	}

	static JSONStr UserPar(string act) {
		JSONStr par = new JSONStr();
		par.Add("act", act);
		par.Add("id", User.UserId.ToString());
		par.Add("pwd", User.PassWord);
		return par;
	}

	/// <summary>
	/// Posts the current lesson's record: its box (and the box it came from), loop, timer, each
	/// word as "id,right,wrong,mem" joined by ';', and the complete words joined by ','.
	/// </summary>
	public static WWW SaveLessonRecord(int isComplete, int oldBoxId) {
		AppData.LessonInfo lesson = User.CurrentLesson;
		List<string> words = new List<string>();
		foreach (AppData.LessonInfo.TinyWordInfo w in lesson.WordList) {
			words.Add(w.WordId + "," + w.RightTimes + "," + w.WrongTimes + "," + w.MemId);
		}
		JSONStr par = UserPar("saverecord");
		par.Add("book", lesson.BookId.ToString());
		par.Add("lesson", lesson.LessonId.ToString());
		par.Add("is_complete", isComplete.ToString());
		par.Add("box", lesson.BoxId.ToString());
		par.Add("old_box", oldBoxId.ToString());
		par.Add("study_loop", lesson.StudyLoop.ToString());
		par.Add("lesson_timer", lesson.LessonTimer.ToString());
		par.Add("word_list", string.Join(";", words));
		par.Add("complete_list", string.Join(",", lesson.CompleteWordList));
		Log("SaveLessonRecord:" + Server + "userstudy.php");
		return AppData.POST(Server + "userstudy.php", par);
	}

	/// <summary>
	/// Posts today's figures of the user, every Today field under its own name.
	/// </summary>
	public static WWW SaveUserDayStatistic(int n) {
		JSONStr par = UserPar("savestat");
		par.Add("flag", n.ToString());
		foreach (FieldInfo f in typeof(UserInfo).GetFields()) {
			if (f.Name.StartsWith("Today")) {
				par.Add(f.Name, f.GetValue(User).ToString());
			}
		}
		Log("SaveUserDayStatistic:" + Server + "userstudy.php");
		return AppData.POST(Server + "userstudy.php", par);
	}

	/// <summary>
	/// Reads the userstudy.php load reply back onto AppData.LessonList and fills LessonInBox with
	/// the current book's lessons that have a record. Gives -1 for an empty, broken or error reply.
	/// </summary>
	public static int LoadBookRecord(string reply) {
		JSONNode node;
		try {
			node = JSON.Parse(reply.Trim());
		}
		catch (Exception e) {
			Error("LoadBookRecord: " + e.Message);
			return -1;
		}
		if (node["error"].AsInt != 0) {
			Error("LoadBookRecord error - " + reply);
			return -1;
		}
		JSONNode list = node["lesson_list"];
		for (int i = 0; i < list.Count; i++) {
			AppData.LessonInfo lesson = AppData.GetLessonById(list[i]["lesson"].AsInt);
			if (lesson == null) {
				continue;
			}
			lesson.BoxId = list[i]["box"].AsInt;
			lesson.StudyLoop = list[i]["study_loop"].AsInt;
			lesson.LessonTimer = list[i]["lesson_timer"].AsInt;
			lesson.CompleteWordList.Clear();
			foreach (string id in list[i]["complete_list"].Value.Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				lesson.CompleteWordList.Add(int.Parse(id));
			}
			foreach (string w in list[i]["word_list"].Value.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
				string[] v = w.Split(',');
				foreach (AppData.LessonInfo.TinyWordInfo t in lesson.WordList) {
					if (t.WordId == int.Parse(v[0])) {
						t.RightTimes = int.Parse(v[1]);
						t.WrongTimes = int.Parse(v[2]);
						t.MemId = int.Parse(v[3]);
					}
				}
			}
			if (lesson.BookId == User.CurrentBookId && !AppData.LessonInBox.Contains(lesson)) {
				AppData.LessonInBox.Add(lesson);
			}
		}
		return 0;
	}

	/// <summary>
	/// Runs on resume: after too long a pause, or when the server says this user is no longer
	/// signed in on this device, the quit scene restarts the program.
	/// </summary>
	public static IEnumerator CheckOL() {
		if ((DateTime.Now - PauseTime).TotalSeconds > MAX_PAUSE_SEC) {
			Log("CheckOL: paused too long");
			IfNeedQuit = 1;
			SceneManager.LoadScene("quit");
			yield break;
		}
		JSONStr par = UserPar("checkol");
		par.Add("device", Application.platform.ToString() + "-" + Md5(SystemInfo.deviceUniqueIdentifier));
		WWW www = AppData.POST(Server + "userinfo.php", par);
		yield return www;
		Log("CheckOL return - " + www.text);
		if (!string.IsNullOrEmpty(www.error) || www.text.Trim() == "") {
			yield break;
		}
		JSONNode node = JSON.Parse(www.text.Trim());
		if (node["error"].AsInt == 0 && node["online"].AsInt == 0) {
			IfNeedQuit = 2;
			SceneManager.LoadScene("quit");
		}
	}
}
