using System.Collections.Generic;

/// <summary>
/// The order in which study shows the words of a lesson. Pending words are shown in turn; an
/// answered word that is not yet remembered goes back behind the others.
/// </summary>
public class WordSort {
	static AppData.LessonInfo Lesson;
	static int MemoryEngine;
	static List<int> PendingList = new List<int>();
	static Dictionary<int, int> RightInRow = new Dictionary<int, int>();

	/// <summary>
	/// Takes the words to study from AppData.StudyWordList.
	/// </summary>
	public static void InitWord(AppData.LessonInfo lesson, int trueMemoryEngine) {
		Lesson = lesson;
		MemoryEngine = trueMemoryEngine;
		PendingList = new List<int>(AppData.StudyWordList);
		RightInRow.Clear();
	}

	/// <summary>
	/// The next word to show, or 0 when every word is remembered.
	/// </summary>
	public static int GetNextWord() {
		while (PendingList.Count > 0) {
			if (!IsWordRemember(PendingList[0])) {
				return PendingList[0];
			}
			PendingList.RemoveAt(0);
		}
		return 0;
	}

	public static void SetResult(int wordId, bool right) {
		foreach (AppData.LessonInfo.TinyWordInfo w in Lesson.WordList) {
			if (w.WordId == wordId) {
				if (right) {
					w.RightTimes++;
				} else {
					w.WrongTimes++;
				}
			}
		}
		RightInRow[wordId] = right ? RightInRow.GetValueOrDefault(wordId) + 1 : 0;
		PendingList.Remove(wordId);
		if (!IsWordRemember(wordId)) {
			PendingList.Add(wordId);
		}
	}

	/// <summary>
	/// One right answer in a row is enough, two with the true memory engine on.
	/// </summary>
	public static bool IsWordRemember(int wordId) {
		return RightInRow.GetValueOrDefault(wordId) >= (MemoryEngine == 1 ? 2 : 1);
	}
}
