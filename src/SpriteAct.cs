using System.Collections.Generic;

/// <summary>
/// The study assistant's queued events: each is an animator state to play and a line to say.
/// </summary>
public class SpriteAct {
	public class SpriteEvent {
		public string ActionName;
		public string Words;
	}

	static Dictionary<string, string[]> Acts = new Dictionary<string, string[]> {
		{ "Welcome", new[] { "Hello", "%nickname%，欢迎回来，今天也一起加油吧！" } },
		{ "Break1", new[] { "Rest", "%nickname%，休息一下吧。" } },
		{ "Break2", new[] { "Rest", "%nickname%，累了就喝口水再继续。" } },
		{ "Break3", new[] { "Rest", "%nickname%，站起来活动一下吧。" } },
		{ "Break4", new[] { "Rest", "%nickname%，休息好了我们再学。" } },
		{ "Tired1", new[] { "Tired", "%nickname%，是不是有点累了？" } },
		{ "Tired2", new[] { "Tired", "%nickname%，注意力不太集中哦。" } },
		{ "Tired3", new[] { "Tired", "%nickname%，放松一下眼睛吧。" } },
		{ "Tired4", new[] { "Tired", "%nickname%，坚持一下，马上就好。" } },
		{ "TiredShort1", new[] { "Tired", "%nickname%，错得有点多，慢一点。" } },
		{ "TiredShort2", new[] { "Tired", "%nickname%，别着急，仔细看看单词。" } },
		{ "TiredShort3", new[] { "Tired", "%nickname%，先记住再回答吧。" } },
		{ "StudyHard30", new[] { "Cheer", "%title%%nickname%，今天已经学习30分钟了！" } },
		{ "StudyHard60", new[] { "Cheer", "%title%%nickname%，今天已经学习1小时了！" } },
		{ "StudyHard120", new[] { "Cheer", "%title%%nickname%，今天已经学习2小时了，真棒！" } },
		{ "StudyHard500", new[] { "Cheer", "%title%%nickname%，不要灰心，错误是最好的老师。" } },
	};
	static Queue<SpriteEvent> Events = new Queue<SpriteEvent>();

	/// <summary>
	/// Queues the named event n times.
	/// </summary>
	public static void AddEvent(string name, int n) {
		for (int i = 0; i < n; i++) {
			Events.Enqueue(new SpriteEvent { ActionName = Acts[name][0], Words = Acts[name][1] });
		}
	}

	/// <summary>
	/// The next queued event, or null.
	/// </summary>
	public static SpriteEvent GetAct() {
		return Events.Count > 0 ? Events.Dequeue() : null;
	}
}
