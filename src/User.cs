using System;
using System.Collections.Generic;

namespace ELRENEX {
	/// <summary>
	/// The signed-in user (Global.User): account, settings, purchased levels, the current book and
	/// lesson, and today's and the total study figures.
	/// </summary>
	public class UserInfo {
		public int UserId;
		public string UserName = "";
		public string PassWord = "";
		public string NickName = "";
		public string Title = "";
		public int UserGroup;
		public bool HasLogin;

		public int CurrentLexiconId;
		public int CurrentBookId;
		public int CurrentBoxId;
		public AppData.LessonInfo CurrentLesson;

		public int EnablePrimary, EnableJunior, EnableSenior, EnableCet4, EnableCet6, EnablePost, EnableIelts, EnableToefl;

		public string VoiceEngine = "";
		public int EnableVoiceSlow;
		public int TrueMemoryEngine;
		public int EnableAssistant;
		public string Assistant = "";
		public int EnableMem;
		public int EnableDivide;
		public int EnableAnima;

		public int TodayStudySec, TodayValidSec, TodayExamSec;
		public int TodayWhiteValidSec, TodayYellowValidSec, TodayGreenValidSec, TodayBlueValidSec;
		public int TodayClickTimes, TodayRightClick, TodayWrongClick, TodayYesClick, TodayNoClick, TodayPassClick, TodayCantSpellClick;
		public int TodayShowWord, TodayWrongWord, TodayCompleteWord, TodayConvertWord;

		public int TotalStudySec, TotalValidSec, TotalExamSec, TotalCompleteWord, TotalConvertWord;
	}

	/// <summary>
	/// The running state of this session (Global.UserStatus): the study clock and the assistant's
	/// counters.
	/// </summary>
	public class UserStatusInfo {
		public int UseShortKey;
		public int BackTimerStatus;
		public int BackTimerSec;
		public int BackTimerValidSec;
		public int AssistantTotalTimesInLoop, AssistantErrorTimesInLoop, AssistantYesNoTimesInLoop, AssistantTotalErrorTimes;
		public int AssistantBreakTimes, AssistantTiredTimes, AssistantTiredShortTimes, AssistantStudyHardMode, AssistantErrorToMany;
	}
}
