/*
 * Loads lessons into the study scene and plays through it with scripted waits, key presses and
 * clicks. Its checks cover the panels shown, the saved box numbers, the drill texts, mnemonics,
 * the menu and the assistant. The Answer and FinishDrills helpers read the current word and the
 * blanked text to type only the missing letters, so a whole lesson can be completed without
 * hard-coding answers. The last test calls WordSort directly to pin its repeat order and remember
 * rule for both engines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The study scene: the learning flow, the end and save, mnemonics, the menu and the assistant.</summary>
public class StudyTests
{
	/// <summary>
	/// The lesson is chosen before the study scene loads, so the scene opens on that lesson.
	/// </summary>
	static string Open(int lessonId)
	{
		return Run.Scene("data", "lesson " + lessonId, "load study");
	}

	static bool Shown(string name)
	{
		return Run.Find(name).activeSelf;
	}

	/// <summary>Types the letters missing from the drill's blanks.</summary>
	static void Answer()
	{
		string shown = Run.Text("tWord");
		AppData.WordInfo w = AppData.CurrentWord;
		// The candidates are the word itself and each sentence with its brackets removed. The
		// first one whose length matches and that agrees at every non-blank position wins. For
		// example, "The grass is _____." matches "The grass is green.".
		string answer = new[] { w.Word }.Concat(w.SenList.Select(s => s.Eng.Replace("[", "").Replace("]", "")))
			.First(a => a.Length == shown.Length && a.Where((c, i) => shown[i] == '_' || shown[i] == c).Count() == a.Length);
		// Only characters at blank positions are typed, so the example above sends "green".
		Run.More("key " + string.Concat(answer.Where((c, i) => shown[i] == '_')));
	}

	static void FinishDrills()
	{
		// Each round waits 1.2 seconds for the next drill, fills it in and presses pass. It
		// repeats until the end panel appears.
		while (!Shown("pEnd"))
		{
			Run.More("wait 1.2");
			Answer();
			Run.More("click bPass");
		}
	}

	[Fact]
	public void BoxTwoFlowEndsSavesAndGoesOnSpelling()
	{
		Open(1);
		Run.More("wait 1.8");
		// After 1.8 seconds, two objects tagged CAnima are expected to exist. After a further 0.7
		// seconds, the show panel must be visible.
		Assert.Equal(2, GameObject.FindGameObjectsWithTag("CAnima").Length);
		Run.More("wait 0.7");
		Assert.True(Shown("pShow"));
		Run.More("click bYes");
		Assert.True(Shown("pExplain"));
		Assert.Equal("n. 苹果", Run.Text("tExplain"));
		Run.More("click bRight");
		Assert.Equal("book", AppData.CurrentWord.Word);
		// After bRight, word 1001 is the only id on the lesson's complete list.
		Assert.Equal(new[] { 1001 }, Global.User.CurrentLesson.CompleteWordList);
		Run.More("wait 1.2", "click bNo");
		Assert.True(Shown("pPass"));
		// Answering no on the second word counts one miss against it.
		Assert.Equal(1, Global.User.CurrentLesson.WordList[1].WrongTimes);
		Run.More("click bPass", "wait 1.2", "wait 5");
		// The extra 5 second wait lets the drill run out and show the timeout text.
		Assert.Equal("超时!", Run.Text("tPass"));
		Run.More("click bPass", "wait 1.2");
		Assert.Equal("cat", AppData.CurrentWord.Word);
		Run.More("click bYes", "click bWrong", "click bPass", "wait 2.5", "click bYes", "click bRight");
		Assert.Equal("cat", AppData.CurrentWord.Word);
		string output = Run.More("wait 1.2", "click bYes", "click bRight");
		// The save sent at the end must move the lesson from box 2 to box 3.
		Assert.Contains("\"box\":\"3\",\"old_box\":\"2\"", output);
		Assert.True(Shown("pEnd") && Shown("bContinue") && !Shown("bEndBack"));
		Assert.StartsWith("您今日使用时间为0分", Run.Text("tEndTip"));
		Assert.Equal(3, Global.User.CurrentBoxId);
		Assert.Equal(new[] { 1 }, AppData.LessonInBox.Select(l => l.LessonId));
		Run.More("click bContinue", "wait 1.2");
		Assert.Equal("请正确拼写单词", Run.Text("tSpell"));
		Answer();
		Assert.Equal("拼写正确", Run.Text("tPass"));
	}

	[Fact]
	public void GuessDrillTakesThreeMissesAndTimesOut()
	{
		Open(2);
		Run.More("wait 1.2");
		Assert.Equal("____", Run.Text("tWord"));
		Run.More("key zzzz");
		// One wrong spelling gives a warning and leaves the blanks empty for another try.
		Assert.Equal("错误一次,请正确拼写", Run.Text("tSpell"));
		Assert.Equal("____", Run.Text("tWord"));
		Run.More("key zzzz", "key zzzz");
		// The third miss reveals the full word in tWord.
		Assert.Equal("<color='red'>错三次，请看上面的正确答案</color>", Run.Text("tPass"));
		Assert.Equal("desk", Run.Text("tWord"));
		// At 29 seconds the spelling panel is still up. After 1.5 more seconds the pass panel
		// appears, and the word that ran out, 1005, counts one miss.
		Run.More("click bPass", "wait 1.2", "wait 29");
		Assert.True(Shown("pSpell"));
		Run.More("wait 1.5");
		Assert.True(Shown("pPass"));
		Assert.Equal(1, AppData.GetLessonById(2).WordList.First(w => w.WordId == 1005).WrongTimes);
	}

	[Fact]
	public void FillDrillBlanksTheBracketsAndTakesBackspace()
	{
		Open(3);
		Run.More("wait 1.2");
		Assert.Equal("The grass is _____.", Run.Text("tWord"));
		Assert.Equal("草是绿色的。", Run.Text("tExplain"));
		Run.More("key gre", "click bBackspace");
		// Backspace removes only the last letter typed, so "gre" becomes "gr".
		Assert.Equal("The grass is gr___.", Run.Text("tWord"));
		Run.More("key een");
		Assert.Equal("拼写正确", Run.Text("tPass"));
		Run.More("click bPass", "wait 1.2");
		Assert.Equal("We live in a big _____.", Run.Text("tWord"));
	}

	[Fact]
	public void KeySoundSpeakInfoAndIdlePrompt()
	{
		Open(2);
		Assert.Contains("native audio plays keydown.mp3", Run.More("wait 1.2", "key d"));
		Run.More("click bKeySound");
		Assert.Equal("study/key_sound_off", Run.Find("bKeySound").GetComponentsInChildren<Image>()[1].overrideSprite.name);
		// With key sound switched off, later key presses play no native audio.
		Assert.DoesNotContain("native audio", Run.More("key e"));
		Assert.Contains("mp3/normal/kate/sen/100/10040.mp3 on Sen1Source", Run.More("click bSpeak1"));
		Run.More("key sk", "click bInfo");
		Assert.True(Shown("pInfo"));
		Run.More("click bInfoBack");
		Assert.False(Shown("pInfo"));
		Run.More("wait 59");
		// The idle prompt is not shown after 59 seconds without input, and it appears once the
		// wait reaches 60.
		Assert.False(Shown("pModal"));
		Run.More("wait 1");
		Assert.True(Shown("pModal"));
		Assert.Equal("您长时间没有操作，计时暂停", Run.Text("tModal"));
		Run.More("click bModal");
		Assert.False(Shown("pModal"));
	}

	[Fact]
	public void BackSavesUnfinishedAndReviewLeavesWithoutSaving()
	{
		Open(1);
		string output = Run.More("click bBack", "click bBackCancel");
		// Cancelling the back dialog sends no save. Confirming it saves the lesson as unfinished
		// in box 2 and goes to main.
		Assert.DoesNotContain("SaveLesson", output);
		output = Run.More("click bBack", "click bBackYes");
		Assert.Contains("\"is_complete\":\"0\",\"box\":\"2\"", output);
		Assert.Contains("scene: main", output);
		Run.More("lesson 4", "load study");
		// Leaving a review with bReview returns to main without saving.
		output = Run.More("click bReview");
		Assert.Contains("scene: main", output);
		Assert.DoesNotContain("SaveLesson", output);
		Run.More("lesson 1", "load study");
		// Port 1 is pointed at to make the save request fail. Confirming back must still reach the
		// main scene.
		Global.Server = "http://127.0.0.1:1/";
		Assert.Contains("scene: main", Run.More("wait 2.5", "click bYes", "click bBack", "click bBackYes"));
	}

	[Theory]
	[InlineData(2, 0, 0, 6)]
	[InlineData(2, 0, 1, 5)]
	[InlineData(3, 0, 0, 6)]
	[InlineData(2, 1, 0, 6)]
	public void EndBackMovesTheLessonOnAndSaves(int lessonId, int bookType, int focus, int box)
	{
		Run.Scene("data");
		AppData.GetLessonById(lessonId).BookType = bookType;
		if (focus == 1)
		{
			AppData.GetLessonById(lessonId).FocusList.Add(1004);
		}
		Run.More("lesson " + lessonId, "load study");
		FinishDrills();
		Assert.True(Shown("bEndBack"));
		Assert.Contains("scene: main", Run.More("click bEndBack"));
		Assert.Equal(box, AppData.GetLessonById(lessonId).BoxId);
		// Leaving through bEndBack clears the user's current lesson.
		Assert.Null(Global.User.CurrentLesson);
	}

	[Fact]
	public void NewLessonInBoxThreeOfBookTypeOneMovesToFour()
	{
		Run.Scene("data");
		// Lesson 4 is placed in box 3 with book type 1, and finishing it is expected to move it
		// only to box 4.
		AppData.GetLessonById(4).BoxId = 3;
		AppData.GetLessonById(4).BookType = 1;
		Run.More("lesson 4", "load study");
		FinishDrills();
		Run.More("click bEndBack");
		Assert.Equal(4, AppData.GetLessonById(4).BoxId);
	}

	[Fact]
	public void MnemonicsShowListPickAndPostYourOwn()
	{
		Open(1);
		Assert.Equal("词素法:", Run.Text("tMemTitle"));
		Assert.Equal("ap + ple", Run.Text("tMemTip"));
		Run.More("wait 2.5", "click bYes", "click bMem", "wait 1");
		// Each MemItem row is reduced to its first text starting with the count label. The add row
		// has no such text and reads "add".
		string[] rows = GameObject.FindGameObjectsWithTag("MemItem").Select(r => r.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => t.StartsWith("采纳数")) ?? "add").ToArray();
		Assert.Equal(new[] { "采纳数: 30", "采纳数: 12", "采纳数: 2", "采纳数: 4", "add" }, rows);
		Run.More("click MemItem#1");
		Assert.Equal("谐音：阿婆", Run.Text("tMemTip"));
		Run.More("click bMem", "wait 1", "click bMem", "wait 1", "click bMem", "wait 1");
		Assert.Equal(501, AppData.CurrentWord.UseMemId);
		Assert.Contains("Wordmem adduse ret: {\"error\":0,\"used\":1}", Run.More("click bRight"));
		// Adopting mnemonic 501, listed with a count of 12, raises its Used count to 13 and stores
		// 501 as the word's MemId.
		Assert.Equal(13, AppData.GetWordById(1001).MemList.First(m => m.Id == 501).Used);
		Assert.Equal(501, Global.User.CurrentLesson.WordList[0].MemId);

		Open(2);
		Run.More("wait 2.5", "click bYes", "click bMem", "wait 1", "click Add", "click toMemU");
		Assert.True(Shown("pMemShowU"));
		// Text made only of spaces is not posted.
		Assert.DoesNotContain("PostMem", Run.More("type iMemU   ", "click bUPost"));
		Assert.Contains("PostMem return: {\"error\":0,\"log_id\":", Run.More("type iMemU 书桌 desk", "click bUPost"));
		AppData.Mnemonic mine = AppData.FindMemPostByCurrentUser();
		// The posted mnemonic becomes the word's current one and is stored as not shared.
		Assert.Equal(new object[] { mine.Id, "书桌 desk", false }, new object[] { AppData.CurrentWord.UseMemId, mine.Context, mine.IsShared });
		Assert.Equal("您的助记法:", Run.Text("tMemTitle"));
		Assert.False(Shown("pMemShowU"));
		Run.More("click Edit");
		Assert.False(Run.Find("toMemU").GetComponent<Toggle>().isOn);
	}

	[Fact]
	public void MenuSlidesWithTheCounts()
	{
		Open(2);
		Run.More("wait 1.2", "key zzzz", "key desk", "click bPass", "wait 1.2", "click bMenu", "wait 1");
		// An open menu sits at y = -130. Closing it moves it to -1078 and shows bMem again.
		Assert.Equal(-130f, Run.Find("dMenu").GetComponent<RectTransform>().anchoredPosition.y);
		Assert.Equal("x", Run.Text("tMenu"));
		Assert.Equal(new[] { "本单词出现0次", "本课单词总计3个", "已有1个单词进入下阶段", "学习进度1 / 3" },
			new[] { "tWordRight1", "tProgress1", "tProgress2", "tProgress3" }.Select(Run.Text));
		// One of three words has moved on, so the progress fill is 1/3.
		Assert.Equal(1f / 3, Run.Find("iProgress").GetComponent<Image>().fillAmount, 3);
		Assert.False(Shown("bMem"));
		Run.More("click bMenu", "wait 1");
		Assert.Equal(-1078f, Run.Find("dMenu").GetComponent<RectTransform>().anchoredPosition.y);
		Assert.True(Shown("bMem"));
		Assert.False(Shown("pMenuCover"));
	}

	[Fact]
	public void AssistantSpeaksEveryTwentyCountedSeconds()
	{
		Open(2);
		Assert.Equal("", Run.Text("tTalk"));
		// The assistant stays silent at first and speaks once 20 seconds have been counted.
		Assert.Contains("animator sA plays Hello", Run.More("wait 20"));
		Assert.Equal("小明，欢迎回来，今天也一起加油吧！", Run.Text("tTalk"));
	}

	[Fact]
	public void WordSortRepeatsWrongWordsAndRemembersByTheEngine()
	{
		AppData.LessonInfo lesson = new AppData.LessonInfo();
		lesson.WordList.AddRange(new[] { 1, 2, 3 }.Select(id => new AppData.LessonInfo.TinyWordInfo { WordId = id }));
		AppData.StudyWordList = new List<int> { 1, 2, 3 };
		WordSort.InitWord(lesson, 0);
		List<int> order = new List<int>();
		// With engine 0, the word answered wrong comes back after the others, giving 1, 2, 3, 1.
		// Once every word is right, GetNextWord returns 0. Word 1 ends with one right and one
		// wrong.
		foreach (bool right in new[] { false, true, true, true })
		{
			order.Add(WordSort.GetNextWord());
			WordSort.SetResult(order.Last(), right);
		}
		Assert.Equal(new[] { 1, 2, 3, 1 }, order);
		Assert.Equal(0, WordSort.GetNextWord());
		Assert.Equal(new[] { 1, 1 }, new[] { lesson.WordList[0].RightTimes, lesson.WordList[0].WrongTimes });

		WordSort.InitWord(lesson, 1);
		WordSort.SetResult(1, true);
		// With engine 1, one right answer is not enough. Word 1 counts as remembered only after
		// its second right answer, and the next word is then 2.
		Assert.False(WordSort.IsWordRemember(1));
		WordSort.SetResult(2, true);
		WordSort.SetResult(3, true);
		Assert.Equal(1, WordSort.GetNextWord());
		WordSort.SetResult(1, true);
		Assert.True(WordSort.IsWordRemember(1));
		Assert.Equal(2, WordSort.GetNextWord());
	}
}
