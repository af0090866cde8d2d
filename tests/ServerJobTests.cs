/*
 * Tests of the scenes that talk to the in-process GameServer. Each test starts a fresh session
 * with Run.Scene and drives it with text commands such as click, type, select, wait, load, pause
 * and resume. A test sets Global or AppData state, runs the commands, then asserts on the printed
 * log or on objects found by name or tag. Records posted first, by SaveBookTest or
 * Global.SaveLessonRecord, are kept by the server per user id, so a scene loaded later in the same
 * session reads them back. Global.IfNeedQuit and the server's signed-out flag decide which way
 * quit and resume go.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Xunit;

/// <summary>The jobs that talk to the game's server: quit, book choice, the test menu and run, resume.</summary>
public class ServerJobTests
{
	[Fact]
	public void QuitTipFollowsTheFlag()
	{
		// The quit tip is read from IfNeedQuit when the scene loads. After the flag is set to 0,
		// the scene is loaded again in the same session to show the other text.
		Global.IfNeedQuit = 2;
		Run.Scene("quit");
		Assert.Equal("您中断了学习或者在其他设备登录，程序将重启", Run.Text("tTip"));
		Global.IfNeedQuit = 0;
		Run.More("load quit");
		Assert.Equal("您中断的时间过长，程序将重启，请重新登录", Run.Text("tTip"));
	}

	[Fact]
	public void QuitWithFlagOneGoesToLoginWithoutLogout()
	{
		Global.IfNeedQuit = 1;
		// With flag 1, bOk plays the end sound, yet after "wait 2" the login scene has still not
		// opened; it opens only after a further "wait 1".
		string output = Run.Scene("quit", "click bOk", "wait 2");
		Assert.Contains("play nothing on EndAudio", output);
		Assert.DoesNotContain("scene: login", output);
		output = Run.More("wait 1", "load data", "resume");
		Assert.Contains("scene: login", output);
		Assert.DoesNotContain("WaitAndQuit Logout", output);
		// No logout was posted, so the server's UserStore keeps SignedOut false and its checkol
		// answer on resume carries online 1, while the local user still counts as not logged in.
		Assert.Contains("\"online\":1", output);
		Assert.False(Global.User.HasLogin);
	}

	[Fact]
	public void QuitWithFlagZeroLogsOutThenResumeFindsTheUserSignedOut()
	{
		Global.IfNeedQuit = 0;
		// bOk posts userinfo.php logout, which sets the user's SignedOut on the server and answers
		// error 0. The later resume's checkol then gets online 0, which opens quit and sets the
		// flag to 2.
		string output = Run.Scene("quit", "click bOk");
		Assert.Contains("User Logout return - {\"error\":0}", output);
		Assert.Contains("scene: login", output);
		Assert.Contains("scene: quit", Run.More("load data", "resume"));
		Assert.Equal(2, Global.IfNeedQuit);
	}

	[Fact]
	public void ResumeAfterALongPauseOpensQuit()
	{
		Global.IfNeedQuit = 0;
		// PauseTime is set to a fixed past moment so the pause counts as long, and resume opens
		// quit with IfNeedQuit set to 1.
		string output = Run.Scene("exam", "pause", "set Global.PauseTime 2026-01-01 08:00", "resume");
		Assert.Contains("scene: quit", output);
		Assert.Equal(1, Global.IfNeedQuit);
	}

	[Fact]
	public void ResumeSoonWhileSignedInChangesNothing()
	{
		Global.IfNeedQuit = 0;
		// An immediate resume after pause, with the user still signed in on the server, must leave
		// both the scene and the flag alone.
		string output = Run.Scene("book", "pause", "resume");
		Assert.DoesNotContain("scene:", output);
		Assert.Equal(0, Global.IfNeedQuit);
	}

	[Fact]
	public void BookListsTheLevelsAndLoadsTheRecordOfAnotherBook()
	{
		Run.Scene("data");
		// Lesson 4 is saved with box 3 and word 1010 done, and its BoxId is then reset locally.
		// The box and word seen after choosing the other book can therefore only come from the
		// load reply, which returns the records whose book matches the request.
		Global.User.CurrentLesson = AppData.GetLessonById(4);
		Global.User.CurrentLesson.BoxId = 3;
		Global.User.CurrentLesson.CompleteWordList.Add(1010);
		Run.Done(Global.SaveLessonRecord(0, 2));
		Global.User.CurrentLesson.BoxId = 0;
		// EnablePrimary 1 adds the second level to dLexicon's options.
		Global.User.EnablePrimary = 1;
		Run.More("load book");
		Assert.Equal(new[] { "免费", "小学" }, Run.Find("dLexicon").GetComponent<Dropdown>().options.Select(o => o.text));
		Assert.Equal("免费课本一", Run.Text("Name"));
		Assert.True(Run.Find("item0").GetComponent<Toggle>().isOn);
		// item1 is book 30200; bOk loads its records and opens main.
		Assert.Contains("scene: main", Run.More("click item1", "click bOk"));
		Assert.Equal(30200, Global.User.CurrentBookId);
		Assert.Equal(new[] { 4 }, AppData.LessonInBox.Select(l => l.LessonId));
		Assert.Equal(3, AppData.GetLessonById(4).BoxId);
		Assert.True(AppData.GetLessonById(4).IsWordComplete(1010));
		Assert.True(AppData.GetLessonById(4).AbleStudy && AppData.GetLessonById(5).AbleStudy);
	}

	[Fact]
	public void BookOkUnchangedOrCancelGoesToMain()
	{
		// OK with the choice unchanged, and Cancel after picking another book, both return to main
		// without switching book.
		Assert.Contains("scene: main", Run.Scene("book", "click bOk"));
		Assert.Contains("scene: main", Run.More("load book", "click item1", "click bCancel"));
		Assert.Equal(30100, Global.User.CurrentBookId);
	}

	[Fact]
	public void BookLevelWithoutBooksOrAFailedLoadKeepsTheCurrentBook()
	{
		Run.Scene("data");
		Global.User.EnablePrimary = 1;
		// Switching to level 1 before OK still goes to main, but book 30100 and lexicon 3 stay.
		Assert.Contains("scene: main", Run.More("load book", "click item1", "select dLexicon 1", "click bOk"));
		Assert.Equal(new[] { 30100, 3 }, new[] { Global.User.CurrentBookId, Global.User.CurrentLexiconId });
		AppData.LessonInBox.Add(Global.User.CurrentLesson = AppData.GetLessonById(1));
		int[] inBox = AppData.LessonInBox.Select(l => l.LessonId).ToArray();
		Run.More("load book", "click item1");
		// Nothing normally listens on loopback port 1, so that load fails to connect. The second
		// load reaches GameServer as page "x/userstudy.php", which matches no case in Answer and
		// gets error -2. Either way the scene stays, the waiting panel is hidden again, and the
		// book, lexicon, box list and current lesson are as before.
		foreach (string server in new[] { "http://127.0.0.1:1/", Player.Server.Url + "x/" })
		{
			Global.Server = server;
			Assert.DoesNotContain("scene:", Run.More("click bOk"));
			Assert.False(Run.Find("pWaitting").activeInHierarchy);
			Assert.Equal(new[] { 30100, 3 }, new[] { Global.User.CurrentBookId, Global.User.CurrentLexiconId });
			Assert.Equal(inBox, AppData.LessonInBox.Select(l => l.LessonId));
			Assert.Equal(1, Global.User.CurrentLesson.LessonId);
		}
	}

	[Fact]
	public void LoadBookRecordRefusesABadReply()
	{
		// The empty text and the HTML are not JSON, and a reply with error -1 is refused; each of
		// these gives -1. Error 0 with an empty lesson_list gives 0.
		Assert.Equal(-1, Global.LoadBookRecord(""));
		Assert.Equal(-1, Global.LoadBookRecord("<html>"));
		Assert.Equal(-1, Global.LoadBookRecord("{\"error\":-1}"));
		Assert.Equal(0, Global.LoadBookRecord("{\"error\":0,\"lesson_list\":[]}"));
	}

	/// <summary>
	/// Posts one book test straight to userexam.php savebook, where the server appends it to the
	/// user's BookTests. test_id counts the earlier tests of the same book, and the day in
	/// test_time is one more than the tests listed so far, so four calls give days 1 to 4.
	/// test_time is URL-escaped here and unescaped again by the server's Record. The local entry is
	/// added afterwards so that the next call counts this one.
	/// </summary>
	static void SaveBookTest(int bookId, int right, int total)
	{
		JSONStr par = new JSONStr();
		par.Add("act", "savebook");
		par.Add("id", Global.User.UserId.ToString());
		par.Add("pwd", Global.User.PassWord);
		par.Add("book_id", bookId.ToString());
		par.Add("test_id", AppData.BookTestList.Count(t => t.book_id == bookId).ToString());
		par.Add("test_time", WWW.EscapeURL("2026-12-0" + (AppData.BookTestList.Count + 1) + " 10:00:00"));
		par.Add("listen_num", total.ToString());
		par.Add("listen_right", right.ToString());
		Run.Done(AppData.POST(Global.Server + "userexam.php", par));
		AppData.BookTestList.Add(new AppData.BookTestInfo { book_id = bookId });
	}

	[Fact]
	public void BookTabShowsScoresAndHistoryBands()
	{
		Run.Scene("data");
		AppData.BookTestList.Clear();
		// Four tests of book 30100 with 2, 5, 7 and 9 right out of 10. The first shows score 20
		// and the latest 90; the third row's bar is filled to 0.7, that test's share right; and
		// the four scores land in four different colour bands.
		SaveBookTest(30100, 2, 10);
		SaveBookTest(30100, 5, 10);
		SaveBookTest(30100, 7, 10);
		SaveBookTest(30100, 9, 10);
		AppData.TestKind = 0;
		Run.More("load exam");
		Assert.Equal("单词总计9个，请输入题目数量", Run.Text("tStudyNumTip"));
		Assert.Equal("首次测试 2026-12-01 分数 20", Run.Text("tBook1"));
		Assert.Equal("最新测试 2026-12-04 分数 90", Run.Text("tBook2"));
		Run.More("click bBookList");
		GameObject[] rows = GameObject.FindGameObjectsWithTag("RecordItem");
		Assert.Equal(new[] { "第1次测试", "第4次测试" }, new[] { rows[0], rows[3] }.Select(r => r.GetComponentInChildren<Text>().text));
		Assert.Equal(new[] { "#DF5060", "#FDB32A", "#75BF72", "#2DB6FF" }, rows.Select(r => r.GetComponentsInChildren<ProceduralImage>()[2].color.ToString()));
		Assert.Equal(0.7f, rows[2].GetComponentsInChildren<ProceduralImage>()[2].fillAmount, 3);
		// bRecordOk closes the list, so no tagged rows remain active to be found.
		Run.More("click bRecordOk");
		Assert.Empty(GameObject.FindGameObjectsWithTag("RecordItem"));
	}

	[Fact]
	public void BookWithoutPermissionIsTestedOnce()
	{
		Run.Scene("data");
		// One test of book 50300 is on record. Selecting level 1 shows that book, and because the
		// user lacks its permission the notice replaces the latest score and Start is disabled.
		SaveBookTest(50300, 1, 3);
		AppData.TestKind = 0;
		Run.More("load exam", "select dLexicon 1");
		Assert.Equal("小学英语三年级", Run.Text("Name"));
		Assert.Equal("您没有开通该课本权限，已经进行过一次测试，无法再次测试", Run.Text("tBook2"));
		Assert.False(Run.Find("bBookStart").GetComponent<Button>().interactable);
	}

	[Fact]
	public void StartChecksTheCount()
	{
		AppData.TestKind = 0;
		Run.Scene("exam");
		// Text, zero and a count of 10 each show their own modal message.
		foreach (string[] c in new[] { new[] { "abc", "请输入数字" }, new[] { "0", "数字不能为0" }, new[] { "10", "数字过大" } })
		{
			Run.More("type iStudyNum " + c[0], "click bBookStart");
			Assert.Equal(c[1], Run.Text("tModal"));
		}
		// bModal closes the modal before 9 is entered; that count starts the word test and is kept
		// as StudyBookNum.
		Assert.Contains("scene: examword", Run.More("click bModal", "type iStudyNum 9", "click bBookStart"));
		Assert.Equal(9, Global.StudyBookNum);
	}

	[Fact]
	public void LessonTabListsTheLessonsAndOpensTheirTest()
	{
		AppData.TestKind = 1;
		Run.Scene("exam");
		// Items are labelled with the book name and lesson number, so item2 is lesson 3.
		Assert.Equal("免费课本一 - 3", Run.Find("item2").GetComponentInChildren<Text>().text);
		Assert.Equal("本课你还没有进行过测试", Run.Text("tLesson1"));
		// item1 is lesson 2, and its Start opens the word test with TestKind still 1.
		Assert.Contains("scene: examword", Run.More("click item1", "click bLessonStart"));
		Assert.Equal(2, AppData.TestLessonId);
		Assert.Equal(1, AppData.TestKind);
		// Lesson 2 is tested twice, each run answered by key presses around a long wait, so the
		// server's LessonTests holds two records for that book.
		Run.More("key a", "wait 200", "key a", "set AppData.TestKind 1", "load exam", "click item1", "click bLessonStart", "key a", "wait 200", "key a");
		Run.More("set AppData.TestKind 1", "load exam", "click item1", "click bLessonList");
		Assert.Equal(2, GameObject.FindGameObjectsWithTag("RecordItem").Length);
		// The lesson list then shows one tagged row per saved test, and the record view's height
		// is set for those two rows.
		Assert.Equal(440, Run.Find("vRecord").GetComponent<RectTransform>().sizeDelta.y);
	}
}
