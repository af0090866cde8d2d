/*
 * Holds the signed-in user's books, lessons, words and test records in static lists that every
 * scene shares, and answers lookups on them. Id lookups give the first match or null, and list
 * lookups give a new list that may be empty. Lesson records read from the server fill LessonInBox,
 * which is sorted by box and position and decides which lessons of the current book can be
 * studied. POST sends a request's JSON parameters to the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The books, lessons, words and test records of the signed-in user, and the lookups the scenes
/// make on them.
/// </summary>
public class AppData {
	public class SenInfo {
		public int SenId;
		public string Eng = "";
		public string Chn = "";
		public string Mp3 = "";
		public AudioClip SenAudio;
	}

	/// <summary>
	/// One mnemonic of a word. MemType 1 to 4 and 6 are the built-in kinds, 5 a user's own, 7 a
	/// user's multi-part one.
	/// </summary>
	public class Mnemonic {
		public int Id;
		public string Word = "";
		public string Context = "";
		public int MemType;
		public int UserId;
		public string UserName = "";
		public string NickName = "";
		public bool IsShared;
		public int Used;
		public int OldUsed;
	}

	public class WordInfo {
		public int WordId;
		public string Word = "";
		public string Explain = "";
		public string Ipauk = "";
		public string Ipaus = "";
		public List<SenInfo> SenList = new List<SenInfo>();
		public string WordMp3 = "";
		public AudioClip WordAudio;
		public List<Mnemonic> MemList = new List<Mnemonic>();
		public int UseMemId;
	}

	public class WordIdInfo {
		public string Word = "";
		public int WordId;
		public string Divide = "";
	}

	public class BookInfo {
		public int BookId;
		public string BookName = "";
		public int LexiconId;
		public bool UserPermission;
	}

	/// <summary>
	/// BoxId, StudyLoop, LessonTimer, CompleteWordList and each word's counts are the user's
	/// record: Global.LoadBookRecord overwrites them and Global.SaveLessonRecord posts them back.
	/// </summary>
	public class LessonInfo {
		public class TinyWordInfo {
			public int WordId;
			public int RightTimes;
			public int WrongTimes;
			public int MemId;
		}
		public int LessonId;
		public int BookId;
		public string LessonName = "";
		public int BookPosition;
		public int BookType;
		public int BoxId;
		public int StudyLoop;
		public int LessonTimer;
		public bool AbleStudy;
		public List<TinyWordInfo> WordList = new List<TinyWordInfo>();
		public List<int> DifficultVocabulary = new List<int>();
		public List<int> FocusList = new List<int>();
		public List<int> CompleteWordList = new List<int>();

		public bool IsWordComplete(int wordId) {
			return CompleteWordList.Contains(wordId);
		}
	}

	public class BookTestInfo {
		public int book_id;
		public int test_id;
		public DateTime test_time;
		public int word_num, word_right, explain_num, explain_right, listen_num, listen_right;
		public int valid_exam_sec, total_exam_sec;
	}

	/// <summary>
	/// Adds the lesson id, so GetLessonList can match a record on both book and lesson.
	/// </summary>
	public class LessonTestInfo : BookTestInfo {
		public int lesson_id;
	}

	public static WordInfo CurrentWord;
	public static List<WordInfo> WordList = new List<WordInfo>();
	public static List<WordIdInfo> WordIdList = new List<WordIdInfo>();
	public static List<BookInfo> BookList = new List<BookInfo>();
	public static List<LessonInfo> LessonList = new List<LessonInfo>();
	public static List<BookTestInfo> BookTestList = new List<BookTestInfo>();
	public static List<LessonTestInfo> LessonTestList = new List<LessonTestInfo>();
	public static int BookTestDataHasLoad, LessonTestDataHasLoad;

	/// <summary>
	/// 0 tests a book, 1 a lesson.
	/// </summary>
	public static int TestKind;
	public static int TestLexiconId, TestBookId, TestLessonId;

	/// <summary>
	/// Ids of the lesson's words still to study. WordSort.InitWord copies this list into its own
	/// pending list, so later changes here do not reach an order already running.
	/// </summary>
	public static List<int> StudyWordList = new List<int>();
	/// <summary>
	/// The current book's lessons that have a study record.
	/// </summary>
	public static List<LessonInfo> LessonInBox = new List<LessonInfo>();

	/// <summary>
	/// Each Get...ById gives the first entry with that id, or null when no entry has it.
	/// </summary>
	public static WordInfo GetWordById(int wordId) {
		return WordList.Find(w => w.WordId == wordId);
	}

	public static BookInfo GetBookById(int bookId) {
		return BookList.Find(b => b.BookId == bookId);
	}

	public static LessonInfo GetLessonById(int lessonId) {
		return LessonList.Find(l => l.LessonId == lessonId);
	}

	public static List<BookTestInfo> GetBookList(int bookId) {
		return BookTestList.FindAll(t => t.book_id == bookId);
	}

	public static List<LessonTestInfo> GetLessonList(int bookId, int lessonId) {
		return LessonTestList.FindAll(t => t.book_id == bookId && t.lesson_id == lessonId);
	}

	/// <summary>
	/// The body is the JSON text as UTF-8 bytes, and giving WWW a body makes the request a POST.
	/// </summary>
	public static WWW POST(string url, JSONStr json) {
		return new WWW(url, Encoding.UTF8.GetBytes(json.ToString()));
	}

	/// <summary>
	/// Box first, then the lesson's position in the book.
	/// </summary>
	public static void SortLessonInBox() {
		// For example, (box 2, position 5) comes before (box 3, position 1).
		LessonInBox.Sort((a, b) => a.BoxId != b.BoxId ? a.BoxId.CompareTo(b.BoxId) : a.BookPosition.CompareTo(b.BookPosition));
	}

	/// <summary>
	/// The current book's lessons in a box can be studied, and so can its first lesson not yet
	/// started.
	/// </summary>
	public static void SetLessonAbleStudy() {
		LessonInfo first = null;
		foreach (LessonInfo lesson in LessonList) {
			if (lesson.BookId != Global.User.CurrentBookId) {
				continue;
			}
			// Contains compares references, which works because LessonInBox holds the same objects
			// as LessonList.
			lesson.AbleStudy = LessonInBox.Contains(lesson);
			// Keeps the lesson not in a box with the lowest position. With lesson 1 in a box and
			// lessons 2 and 3 not, lesson 2 is chosen and lesson 3 stays false. If every lesson is
			// in a box, no extra lesson is added.
			if (!lesson.AbleStudy && (first == null || lesson.BookPosition < first.BookPosition)) {
				first = lesson;
			}
		}
		if (first != null) {
			first.AbleStudy = true;
		}
	}

	public static WordIdInfo FindDivideInWordIdList(string word) {
		// Only the argument is lower-cased, so "Apple" finds a stored "apple".
		return WordIdList.Find(w => w.Word == word.ToLower());
	}

	public static Mnemonic FindMemPostByCurrentUser() {
		// Looks in CurrentWord's mnemonic list for the signed-in user's first own mnemonic, or
		// null.
		return CurrentWord.MemList.Find(m => m.MemType == 5 && m.UserId == Global.User.UserId);
	}
}
