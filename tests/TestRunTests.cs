/*
 * Runs the examword test scene for a book or a lesson and checks its scoring, saving and quit
 * flow. It also checks where word and sentence audio are downloaded and cached. Open sets the test
 * kind, book and question count before loading, and Word finds the current answer by matching the
 * shown explanation. Press clicks letter buttons named "b" plus the capital letter.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The test run (examword) and the word audio it fetches.</summary>
public class TestRunTests
{
	static void Open(int count)
	{
		AppData.TestKind = 0;
		AppData.TestBookId = 30100;
		Global.StudyBookNum = count;
		Run.More("load examword");
	}

	static string Word()
	{
		// The shown explanation is the only clue to which word is being asked.
		return AppData.WordList.First(w => w.Explain == Run.Text("tExplain")).Word;
	}

	static void Press(string letters)
	{
		foreach (char c in letters)
		{
			Run.More("click b" + char.ToUpper(c));
		}
	}

	[Fact]
	public void BookTestScoresRightWrongAndTimeoutThenSaves()
	{
		Run.Scene("data");
		AppData.BookTestList.Clear();
		Open(3);
		Assert.StartsWith("程序将对您进行一次测试", Run.Text("tIntro"));
		Run.More("key a");
		string word = Word();
		Assert.Equal(new string('_', word.Length), Run.Text("tWord"));
		Assert.Equal("题目 - 1/3", Run.Text("tCount"));
		Press("zz");
		Run.More("click bBackspace");
		// Two z's followed by one backspace leave a single z before the blanks.
		Assert.Equal("z" + new string('_', word.Length - 1), Run.Text("tWord"));
		Run.More("click bBackspace");
		Press(word);
		Assert.Equal("正确！", Run.Text("tIntro"));
		Run.More("wait 3");
		Press(new string('z', Word().Length));
		Assert.Equal("错误！请看正确答案", Run.Text("tIntro"));
		// The extra 15 second wait lets the third question run out.
		Run.More("wait 3", "wait 15");
		Assert.Equal("超时！请看正确答案", Run.Text("tIntro"));
		Run.More("wait 3");
		// One right out of three gives 33.3 %, which the exam scene later lists as a score of 33.
		Assert.Equal("总计测试单词数量为：3个\n其中正确数量为：1个\n正确率为：33.3 %\n点击屏幕结束测试", Run.Text("tIntro"));
		Assert.Contains("scene: main", Run.More("key a"));
		AppData.TestKind = 0;
		Run.More("load exam");
		Assert.StartsWith("首次测试 ", Run.Text("tBook1"));
		Assert.EndsWith(" 分数 33", Run.Text("tBook1"));
	}

	[Fact]
	public void EndPageSavesOnceAndARefusedSaveStillGoesToMain()
	{
		Run.Scene("data");
		Open(1);
		string output = Run.More("key a", "wait 16", "wait 3", "key aa");
		// Key presses on the end page after the first send exactly one SaveExamBook line.
		Assert.Single(output.Split('\n'), l => l.Contains("SaveExamBook:"));
		Assert.Contains("scene: main", output);
		Open(1);
		Run.More("key a", "wait 16", "wait 3");
		// The save goes to a wrong path on the test server, yet the end page still leads to main.
		Global.Server = Player.Server.Url + "x/";
		Assert.Contains("scene: main", Run.More("key a"));
		AppData.TestKind = 1;
		AppData.TestLessonId = 1;
		Run.More("load examword", "key a", "wait 60");
		Assert.Contains("scene: main", Run.More("key a"));
	}

	[Fact]
	public void QuitConfirmAndPassInDebugMode()
	{
		Run.Scene("data");
		Open(2);
		// The pass button stays hidden unless DebugMode is 1.
		Assert.False(Run.Find("bPass").activeSelf);
		Global.DebugMode = 1;
		Open(2);
		Run.More("key a", "click bQuit");
		Assert.True(Run.Find("pQuit").activeSelf);
		Run.More("click bQuitNo", "click bPass");
		Assert.False(Run.Find("pQuit").activeSelf);
		Assert.Equal("错误！请看正确答案", Run.Text("tIntro"));
		// Using the pass button marks UseShortKey as 1.
		Assert.Equal(1, Global.UserStatus.UseShortKey);
		Assert.Contains("scene: main", Run.More("click bQuit", "click bQuitYes"));
		// DebugMode is a shared global, so it is set back to 0 for later tests.
		Global.DebugMode = 0;
	}

	[Fact]
	public void WordAudioIsCachedInBucketsAndReused()
	{
		Run.Scene("data");
		Open(9);
		string cache = Application.persistentDataPath + "/mp3/normal/kate/";
		// Files go in folders named by id / 100 padded to three digits. Word 1009 goes in 010,
		// sentence 10010 goes in 100, and 12345 goes in 123.
		Assert.True(File.Exists(cache + "word/010/1009.mp3"));
		Assert.True(File.Exists(cache + "sen/100/10010.mp3"));
		Assert.True(File.Exists(cache + "sen/100/10011.mp3"));
		Assert.StartsWith("http://127.0.0.1", AppData.GetWordById(1001).WordAudio.name);
		Open(9);
		// The second open loads the same clips from the local cache instead of the server.
		Assert.StartsWith("file://", AppData.GetWordById(1001).WordAudio.name);
		Assert.StartsWith("file://", AppData.GetWordById(1001).SenList[1].SenAudio.name);
		Global.User.EnableVoiceSlow = 1;
		Assert.Equal("/mp3/slow/kate/sen/123/12345.mp3", Sound.GetSenPath(12345));
		Global.User.EnableVoiceSlow = 0;
	}

	[Fact]
	public void AWordWithoutPathOrAFailedDownloadIsNotCached()
	{
		Run.Scene("data");
		string cache = Application.persistentDataPath + "/mp3/normal/kate/";
		// With apple's entry removed, word 1001 gets no audio, but its sentences are still cached.
		AppData.WordIdList.RemoveAll(w => w.Word == "apple");
		Sound.IsDownComplete = false;
		Run.More("lesson 1");
		Assert.True(Sound.IsDownComplete);
		Assert.Null(AppData.GetWordById(1001).WordAudio);
		Assert.True(File.Exists(cache + "sen/100/10010.mp3"));
		// An unreachable voice server leaves no files for lesson 2.
		Global.VoiceServer = "http://127.0.0.1:1";
		Run.More("lesson 2");
		Assert.False(File.Exists(cache + "word/010/1004.mp3"));
		Assert.False(File.Exists(cache + "sen/100/10040.mp3"));
	}

	[Fact]
	public void LetterSoundsAndVoiceFollowTheVoiceList()
	{
		Run.Scene("data");
		AudioSource audio = new GameObject("audio").AddComponent<AudioSource>();
		Global.User.VoiceEngine = "nancy";
		Sound.LoadChar(audio, "a");
		Assert.Equal("audio/kate/char/a", audio.clip.name);
		Assert.Equal("paul", Sound.LoadCorrectVoice("paul"));
		// "nancy" falls back to "kate", and its letter sounds come from the kate folder, while
		// "paul" is kept as given.
		Assert.Equal("kate", Sound.LoadCorrectVoice("nancy"));
	}
}
