// The host's part, a stand-in for the Unity player and the sign-in (neither can be had here): it starts the game's server stand-in,
// loads the signed-in session, builds each scene from its script, runs frames and carries out typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.SceneManagement;

public static class Player
{
	public static GameServer Server;
	public static TextWriter Out = Console.Out;
	static GameObject pressed;
	/// <summary>The objects a scene starts with hidden, that its script shows when they are wanted.</summary>
	static Dictionary<string, string[]> Hidden = new Dictionary<string, string[]>
	{
		{ "examword", new[] { "bPass" } },
		{ "exam", new[] { "pRecordList" } },
		{ "study", new[] { "pInfo", "pBack", "pMemShowU", "pMemCover", "pMenuCover" } },
	};

	/// <summary>Starts a fresh server stand-in and session, then opens the first scene with Init (study on the current book's first lesson).</summary>
	public static void Start(string scene)
	{
		Server?.Dispose();
		Server = new GameServer();
		Global.Server = Server.Url;
		Global.VoiceServer = Server.Url.TrimEnd('/');
		Application.version = "2.1.5";
		Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
		if (Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		LoadSession(Path.Combine(AppContext.BaseDirectory, "session.json"));
		Engine.Clear();
		Engine.SceneBuilder = name => { Out.WriteLine("scene: " + name); Build(name); };
		if (scene == "study")
		{
			OpenLesson(AppData.LessonList.First(l => l.BookId == Global.User.CurrentBookId).LessonId);
		}
		Build(scene);
		new GameObject("Init").AddComponent<Init>();
		Step();
	}

	/// <summary>The sign-in stand-in's answer: each top-level key names a static field of Global or AppData.</summary>
	static void LoadSession(string file)
	{
		JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
		{
			FieldInfo f = typeof(Global).GetField(p.Name) ?? typeof(AppData).GetField(p.Name);
			f.SetValue(null, p.Value.Deserialize(f.FieldType, options));
		}
	}

	/// <summary>One object per public field of the scene's script, named after the field, plus what the script finds by name.</summary>
	static void Build(string scene)
	{
		Type script = typeof(Global).Assembly.GetType(scene);
		if (script == null)
		{
			return;
		}
		Fill(new GameObject(scene).AddComponent(script), false);
		Fill(new GameObject("ModalPanel").AddComponent<ModalPanel>(), true);
		Fill(new GameObject("ModalWaitting").AddComponent<ModalWaitting>(), true);
		foreach (string name in Hidden.GetValueOrDefault(scene, new string[0]))
		{
			GameObject.Find(name).SetActive(false);
		}
		if (scene == "quit")
		{
			new GameObject("EndAudio").AddComponent<AudioSource>();
		}
		if (scene == "study")
		{
			foreach (string name in new[] { "tSen", "tWord", "pWord" })
			{
				GameObject.Find(name).AddComponent<Button>();
			}
			GameObject.Find("sA").AddComponent<Animator>();
		}
	}

	/// <summary>With nest, the objects after the first (the panel) are its children.</summary>
	static void Fill(Component script, bool nest)
	{
		GameObject panel = null;
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
		{
			GameObject go = f.FieldType == typeof(Button) ? MakeButton(f.Name) : new GameObject(f.Name);
			f.SetValue(script, f.FieldType == typeof(GameObject) ? go : go.GetComponent<Button>() ?? (object)go.AddComponent(f.FieldType));
			if (nest && panel != null)
			{
				go.transform.SetParent(panel.transform, false);
			}
			panel = panel ?? go;
		}
	}

	/// <summary>A UI button: its own Image, a label Text and a ProceduralImage background.</summary>
	static GameObject MakeButton(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Image>();
		go.AddComponent<Button>();
		new GameObject("Text").AddComponent<Text>().transform.SetParent(go.transform, false);
		new GameObject("Image").AddComponent<ProceduralImage>().transform.SetParent(go.transform, false);
		return go;
	}

	/// <summary>Two frames, so that a scene asked for loads and starts, then more while the scripts wait for the server.</summary>
	static void Step()
	{
		Engine.Frame();
		Engine.Frame();
		for (int i = 0; i < 100 && Engine.Loading; i++)
		{
			Engine.Frame();
		}
	}

	/// <summary>"MemItem#1" is the second active object of that name.</summary>
	static GameObject Find(string name)
	{
		string[] parts = name.Split('#');
		GameObject[] found = Engine.Objects.Where(o => o.name == parts[0] && o.activeInHierarchy).ToArray();
		int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
		return index < found.Length ? found[index] : throw new ArgumentException("no active object named " + name);
	}

	static FieldInfo Field(string path, out object owner)
	{
		string[] parts = path.Split('.');
		FieldInfo f = typeof(Global).Assembly.GetType(parts[0]).GetField(parts[1]);
		owner = null;
		for (int i = 2; i < parts.Length; i++)
		{
			owner = f.GetValue(owner);
			f = owner.GetType().GetField(parts[i]);
		}
		return f;
	}

	public static void Command(string line)
	{
		string[] w = line.Trim().Split(' ');
		string rest = w.Length > 2 ? string.Join(" ", w.Skip(2)) : "";
		Out.WriteLine("> " + line);
		try
		{
			switch (w[0])
			{
				case "load":
					SceneManager.LoadScene(w[1]);
					Step();
					break;
				case "click":
					Click(Find(w[1]));
					Step();
					break;
				case "select":
					Find(w[1]).GetComponent<Dropdown>().value = int.Parse(w[2]);
					Step();
					break;
				case "type":
					Find(w[1]).GetComponent<InputField>().text = rest;
					Step();
					break;
				case "key":
					foreach (char letter in w[1])
					{
						Input.inputString = letter.ToString();
						Input.anyKey = Input.anyKeyDown = true;
						Engine.Frame();
						Input.inputString = "";
						Input.anyKey = Input.anyKeyDown = false;
					}
					Step();
					break;
				case "wait":
					Engine.Run(float.Parse(w[1]));
					Step();
					break;
				case "pause":
				case "resume":
					Engine.SendMessage("OnApplicationPause", w[0] == "pause");
					Step();
					break;
				case "set":
					FieldInfo f = Field(w[1], out object owner);
					f.SetValue(owner, f.FieldType == typeof(DateTime) ? DateTime.Parse(rest) : Convert.ChangeType(rest, f.FieldType));
					break;
				case "get":
					object value = Field(w[1], out object from).GetValue(from);
					Out.WriteLine(w[1] + " = " + (value is IEnumerable list && !(value is string) ? string.Join(",", list.Cast<object>()) : value));
					break;
				case "lesson":
					OpenLesson(int.Parse(w[1]));
					break;
				case "add":
					Add(w[1]);
					Step();
					break;
				case "mouse":
					Mouse(float.Parse(w[1]), float.Parse(w[2]), w.Length > 3 ? w[3] : "", w.Length > 4 ? w[4] : null);
					break;
				case "show":
					Show();
					break;
				default:
					Out.WriteLine("unknown command: " + w[0]);
					break;
			}
		}
		catch (Exception e)
		{
			Out.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
		}
		if (Engine.QuitRequested)
		{
			Out.WriteLine("application quit");
		}
	}

	/// <summary>A Button is clicked when it is interactable; a Toggle is switched on.</summary>
	static void Click(GameObject go)
	{
		Button button = go.GetComponent<Button>();
		if (button != null)
		{
			if (!button.interactable)
			{
				Out.WriteLine(go.name + " is not interactable");
				return;
			}
			button.onClick.Invoke();
			return;
		}
		// A tap flips a toggle; one in a ToggleGroup only switches on.
		Toggle toggle = go.GetComponent<Toggle>();
		toggle.isOn = toggle.group != null || !toggle.isOn;
	}

	/// <summary>What main does before it opens study: a lesson not begun goes into box 2, its words not complete are to study, the first two words' audio is fetched.</summary>
	static void OpenLesson(int lessonId)
	{
		AppData.LessonInfo lesson = AppData.GetLessonById(lessonId);
		if (lesson.BoxId < 2)
		{
			lesson.BoxId = 2;
		}
		Global.User.CurrentLesson = lesson;
		AppData.StudyWordList.Clear();
		foreach (AppData.LessonInfo.TinyWordInfo word in lesson.WordList)
		{
			if (!lesson.IsWordComplete(word.WordId))
			{
				AppData.StudyWordList.Add(word.WordId);
			}
		}
		WordSort.InitWord(lesson, Global.User.TrueMemoryEngine);
		Sound.WordIdQueue.Clear();
		Sound.WordIdQueue.AddRange(AppData.StudyWordList);
		new GameObject("main").AddComponent<MonoBehaviour>().StartCoroutine(Sound.DownNetAudio(true));
		Step();
		Out.WriteLine("lesson " + lessonId + ": box " + lesson.BoxId + ", " + AppData.StudyWordList.Count + " words to study");
	}

	static void Add(string script)
	{
		if (script == "LogClick")
		{
			MakeButton("LogButton");
			new GameObject("LogClick").AddComponent<LogClick>();
		}
		else if (script == "MouseClickMove")
		{
			new GameObject("MouseClickMove").AddComponent<MouseClickMove>();
		}
		else if (script == "SpriteHide")
		{
			new GameObject("SpriteHide").AddComponent<Animator>().behaviours.Add(new SpriteHide());
		}
	}

	static void Mouse(float x, float y, string action, string target)
	{
		Input.mousePosition = new Vector3(x, y, 0);
		Input.mouseButtons[0] = action == "down" || (Input.mouseButtons[0] && action != "up");
		if (action == "down")
		{
			pressed = Find(target);
			foreach (MonoBehaviour b in pressed.GetComponentsInChildren<MonoBehaviour>())
			{
				Engine.Send(b, "OnMouseDown");
			}
		}
		Step();
		if (pressed != null)
		{
			Out.WriteLine(pressed.name + " at " + pressed.GetComponent<RectTransform>().anchoredPosition);
		}
	}

	/// <summary>The screen: open panels, texts, inputs, toggles on, dropdown choices, buttons not interactable, partly filled images.</summary>
	public static void Show()
	{
		GameObject[] active = Engine.Objects.Where(o => o.activeInHierarchy).ToArray();
		Out.WriteLine("open: " + string.Join(" ", active.Where(o => o.GetComponent<Behaviour>() == null && o.name.StartsWith("p")).Select(o => o.name)));
		foreach (GameObject go in active)
		{
			string name = go.transform.parent == null ? go.name : go.transform.parent.name + "/" + go.name;
			Text text = go.GetComponent<Text>();
			InputField input = go.GetComponent<InputField>();
			Toggle toggle = go.GetComponent<Toggle>();
			Dropdown dropdown = go.GetComponent<Dropdown>();
			Button button = go.GetComponent<Button>();
			Image image = go.GetComponent<Image>();
			if (text != null && text.text != "")
			{
				Out.WriteLine(name + ": " + text.text.Replace("\n", " | "));
			}
			if (input != null)
			{
				Out.WriteLine(name + " [input]: " + input.text);
			}
			if (toggle != null && toggle.isOn)
			{
				Out.WriteLine(name + " [on]");
			}
			if (dropdown != null && dropdown.options.Count > 0)
			{
				Out.WriteLine(name + " [choice]: " + dropdown.options[dropdown.value].text);
			}
			if (button != null && !button.interactable)
			{
				Out.WriteLine(name + " [not interactable]");
			}
			if (image != null && image.fillAmount != 1f)
			{
				Out.WriteLine(name + " [fill]: " + image.fillAmount.ToString("0.00") + " " + image.color);
			}
		}
	}
}
