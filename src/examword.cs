/*
 * Runs a timed spelling test scene. It picks words: a shuffled sample from a whole book when
 * AppData.TestKind is 0, or every word of one lesson when it is 1. It waits for their audio to
 * download, then builds a page list of one intro page, a question page plus a result page per
 * word, and an end page. ShowPage draws the page at PageId, and the SecCount coroutine counts it
 * down and advances on timeout, while the on-screen keyboard fills the blanks through OnClick and
 * advances on the last blank. Update handles taps on the intro and end pages; the end tap runs
 * SaveExam, which records the result, posts it to the server and returns to the main scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

using Ionic.Zlib;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class examword : MonoBehaviour
{
	public Text tSec;
	public Text tIntro;

	public Text tWord;
	public Text tExplain;
	public Text tCount;
	public GameObject pCount;
	public UnityEngine.UI.ProceduralImage.ProceduralImage iCount;

	public GameObject pQuit;
	public GameObject pBoard;

	/// <summary>
	/// Advanced one second per 1000 ms of FixedUpdate ticks while StartCountExamSec is set, so it
	/// includes result pages and time on the quit panel; ValidExamSec grows only in SecCount on
	/// question pages.
	/// </summary>
	public int TotalExamSec = 0;//总测试时间
	public int ValidExamSec = 0;//单词部分测试时间

	/// <summary>
	/// Non-zero switches on the FixedUpdate time counting; set to 1 on leaving the intro page and
	/// back to 0 when SaveExam starts.
	/// </summary>
	public int StartCountExamSec = 0;
	
	public Button bQuit;
	public Button bQuitYes;
	public Button bQuitNo;
	
	public Button bPlay;
	public Button bPass;

	public Button bA;
	public Button bB;
	public Button bC;
	public Button bD;
	public Button bE;
	public Button bF;
	public Button bG;
	public Button bH;
	public Button bI;
	public Button bJ;
	public Button bK;
	public Button bL;
	public Button bM;
	public Button bN;
	public Button bO;
	public Button bP;
	public Button bQ;
	public Button bR;
	public Button bS;
	public Button bT;
	public Button bU;
	public Button bV;
	public Button bW;
	public Button bX;
	public Button bY;
	public Button bZ;
	public Button bBackspace;
	
	/// <summary>
	/// Start overwrites this with Global.StudyBookNum before the test list is built; it caps how
	/// many words a book test (TestKind 0) samples.
	/// </summary>
	public int TEST_KIND_BOOK_WORD_NUM = 30;//每册书测试单词数量30
	public const int TEST_WAIT_SEC = 15;//测试等待秒数
	public const int TEST_WRONG_CHOICE_NUM = 3;//错误选择的数量
	public const int SHOW_RESULT_SEC = 3;//显示测试结果秒数

	/// <summary>
	/// Used as an index into TestWordList, not as a word id: ShowPage advances it on each result
	/// page.
	/// </summary>
	public static int TestWordId = 0;//当前正在测试的单词Id

	public static int WordNum = 0;//当前册次单词测试数量
	public static int WordRight = 0;//当前册次测试正确数量

	public static int ExplainNum = 0;//当前册次意思测试数量
	public static int ExplainRight = 0;//当前册次意思测试正确数量

	public static int ListenNum = 0;//当前册次听写测试数量
	public static int ListenRight = 0;//当前册次听写测试正确数量

	/// <summary>
	/// Streak of consecutive right answers that picks the praise clip in AnswerRight; AnswerWrong
	/// resets it and Init clears it at scene start.
	/// </summary>
	public static int ContinusRight = 0;

	private int IsPause;//定时器开始/暂停，退出后设为1，重新启动设为0，-1为暂停(用于数据加载中等)
	private int RemainSec;//题目剩余展示时间
	private int RightAnswer;//当前题目正确选项
	/// <summary>
	/// How GenPageInfo masks a question: 1 blanks the word itself, 2 blanks the bracketed parts of
	/// an example sentence, 3 blanks the word where it appears in a sentence without brackets.
	/// </summary>
	private int fillInMode = 1;
	/// <summary>
	/// Scratch lists of start and end positions that GenPageInfo fills for each word; entry j of
	/// each list pairs up into one blank span.
	/// </summary>
	private List<int> senStartIndex = new List<int>();
	private List<int> senEndIndex = new List<int>();
	/// <summary>
	/// Font sizes chosen in ShowPage by the length of the question text: over 120 characters, over
	/// 50, or shorter.
	/// </summary>
	private int MiniSize=30;
	private int MidSize=40;
	private int MaxSize=60;

	/// <summary>
	/// Index into PageList of the page on screen; every step forward increments it before ShowPage
	/// is called.
	/// </summary>
	private int PageId;//当前页码
	public List<PageInfo> PageList = new List<PageInfo>();//页码列表

	private List<int> AllWordList = new List<int>();//本册中所有的单词列表
	private List<int> TestWordList = new List<int>();//本次测试的单词列表

	public AudioSource WordAudio;

	public AudioSource pageAudio;
	/// <summary>
	/// Handle returned by AndroidNativeAudio.load for the key click played on each keyboard press.
	/// </summary>
	private int KeySoundFileId;
	public AudioSource KeyDownAudio;

	private const int MODE_PRESS = 0;//等待选单词
	private const int MODE_WORD = 1;//等待选释义
	private const int MODE_RESULT = 2;//等结果
	private const int MODE_END = 3;//结束

	private const int RESULT_RIGHT = 1;//正确
	private const int RESULT_WRONG = 2;//错误
	private const int RESULT_OUTTIME = 3;//超时
	/// <summary>
	/// Shared character cursor reused as a loop index by GenPageInfo and by OnClick; each sets it
	/// before use.
	/// </summary>
	private int currentIndexOfSen;

	/// <summary>
	/// One step of the test. Word holds the intro text or the masked question, originContent the
	/// full answer, fillContent the masked question as first built so backspace can tell typed
	/// letters from given ones, and audioSource picks the clip: 0 the word recording, 1 or 2 the
	/// recording of example sentence 0 or 1.
	/// </summary>
	public class PageInfo
	{
		public int PageMode;
		public int Sec;
		public int WordId;
		public int audioSource;
		public string Word = "";
		public AppData.WordInfo WordInfo = new AppData.WordInfo();
		public string Explain = "";
		public string originContent = "";
		public string fillContent = "";
	}

	void Start()
	{
		Global.Log("StartTest mode:" + AppData.TestKind + ", testlexiconid - "  + AppData.TestLexiconId + ", testbookid - " + AppData.TestBookId + ", testlessonid - " + AppData.TestLessonId);

		// Initialize
		AndroidNativeAudio.makePool(16); // pool size
		// The key click is loaded once into the native pool made just above; OnClick plays it by
		// this id.
		KeySoundFileId = AndroidNativeAudio.load("keydown.mp3", false);

		Init();

		// Must run before GenerateTestWordList below, which reads this cap.
		TEST_KIND_BOOK_WORD_NUM = Global.StudyBookNum;

		//适配到不用的屏幕尺寸包括平板，1.34 的初始值是测试后效果最好的
		float width=1280;
		float height=720;
		float fBaseRate=1.34f;

		// Aspect-based scale for the keyboard board: height/width is 0.5625, so a 1280x720 screen
		// gives 1280/(720*0.5625) ≈ 3.16, times 1.34 ≈ 4.24; a wider screen yields a
		// proportionally larger value.
		float fixDevice =Screen.width / (Screen.height * (height / width));
		float finalScale = fixDevice*fBaseRate;
		Vector3 scale = new Vector3(finalScale, finalScale, 1);

		pBoard.GetComponent<RectTransform> ().localScale = scale;

		bQuit.onClick.AddListener(OnQuitClick);
		
		bQuitYes.onClick.AddListener(OnQuitYesClick);
		bQuitNo.onClick.AddListener(OnQuitNoClick);
		
		bPlay.onClick.AddListener(OnPlayClick);
		bPass.onClick.AddListener(OnPassClick);
		
		bA.onClick.AddListener(OnAClick);
		bB.onClick.AddListener(OnBClick);
		bC.onClick.AddListener(OnCClick);
		bD.onClick.AddListener(OnDClick);
		bE.onClick.AddListener(OnEClick);
		bF.onClick.AddListener(OnFClick);
		bG.onClick.AddListener(OnGClick);
		bH.onClick.AddListener(OnHClick);
		bI.onClick.AddListener(OnIClick);
		bJ.onClick.AddListener(OnJClick);
		bK.onClick.AddListener(OnKClick);
		bL.onClick.AddListener(OnLClick);
		bM.onClick.AddListener(OnMClick);
		bN.onClick.AddListener(OnNClick);
		bO.onClick.AddListener(OnOClick);
		bP.onClick.AddListener(OnPClick);
		bQ.onClick.AddListener(OnQClick);
		bR.onClick.AddListener(OnRClick);
		bS.onClick.AddListener(OnSClick);
		bT.onClick.AddListener(OnTClick);
		bU.onClick.AddListener(OnUClick);
		bV.onClick.AddListener(OnVClick);
		bW.onClick.AddListener(OnWClick);
		bX.onClick.AddListener(OnXClick);
		bY.onClick.AddListener(OnYClick);
		bZ.onClick.AddListener(OnZClick);
		bBackspace.onClick.AddListener(OnBackspaceClick);

		// The book list must exist before the test list samples from it.
		GenerateAllWordList();
		GenerateTestWordList();

		tIntro.gameObject.SetActive(true);
		tIntro.text = "正在加载数据，请稍候....";
		// -1 keeps Update idle until the first ShowPage after loading sets it to 0.
		IsPause = -1;

		if(Global.DebugMode==1)
		{
			bPass.gameObject.SetActive(true);
		}

		StartCoroutine("LoadCoroutine");
	}

	public void Init()
	{
		ContinusRight = 0;
	}
    
	public IEnumerator LoadCoroutine()
	{
		
		TotalExamSec = 0;
		ValidExamSec = 0;

		Sound.WordIdQueue.Clear();
        
		// Queues each test word id once for Sound.DownNetAudio; a lesson list can hold the same id
		// twice, since GenerateTestWordList does not remove duplicates for TestKind 1.
		foreach (int wId in TestWordList)
        {
            int isIn = 0;
            foreach (int wsId in Sound.WordIdQueue)
            {
                if (wsId == wId)
                {
                    isIn = 1;
                    break;
                }
            }
            if (isIn == 0)
            {
                Sound.WordIdQueue.Add(wId);
            }
        }
        Sound.IsDownComplete = false;
        // Pages are built only after this download coroutine completes.
        yield return StartCoroutine(Sound.DownNetAudio(true));
        

		PageId = 0;
		TestWordId = 0;
		// InitPage lays out pages from TestWordList; ShowPage(0) then draws the intro page, and
		// that first call also switches IsPause from -1 to 0.
		InitPage();
		ShowPage(0);
	}


	/// <summary>
	/// Stops the page clip in every case; only sid 1 restarts it, and not in the book test
	/// (TestKind 0), so PlaySound(0) acts as a plain stop.
	/// </summary>
	private void PlaySound(int sid)
	{
		Global.Log("PlaySound " + sid);

		Sound.Stop(pageAudio);
		if (sid == 1)//听单词测试
		{
			if (AppData.TestKind == 0)
			{
				return;
			}
			Sound.Play(pageAudio);
		}
	}

	private void FixedUpdate()
	{
		// Time counting runs only between the intro tap and SaveExam.
		if (StartCountExamSec == 0)
		{
			return;
		}
		
		tmpMilliSec += 20;//每20ms加20
		// Each FixedUpdate adds 20, so 50 ticks make one counted second; this matches real time at
		// a 0.02 s fixed timestep.
		if (tmpMilliSec >= 1000)
		{
			tmpMilliSec = 0;
			Global.User.TodayExamSec = Global.User.TodayExamSec + 1;
			TotalExamSec = TotalExamSec + 1;
		}
	}

	/// <summary>
	/// Builds the page sequence: intro, then for word k a question page at index 2k+1 and a result
	/// page at 2k+2, then the end page, so n words give 2n+2 pages. PageId and TestWordId advance
	/// in step with this layout.
	/// </summary>
	private void InitPage()
	{
		PageList.Clear();

		PageInfo pf = new PageInfo();
		pf.Sec = 0;
		// Any other TestKind value leaves the intro text empty.
		if(AppData.TestKind==0)
		{
			pf.Word = "程序将对您进行一次测试，\n以判断您对本册书单词的掌握情况。\n题目全部为默写题，提示中文释义，\n使用虚拟键盘拼写单词\n测试过程中您可以随时退出。\n点击屏幕开始测试";
		}
		else if(AppData.TestKind==1)
		{
			pf.Word = "程序将对您进行一次测试，\n以判断您对本课程单词的掌握情况。\n题目全部为听写填空题，\n使用虚拟键盘填入正确答案\n测试过程中您可以随时退出。\n点击屏幕开始测试";
		}
		pf.PageMode = MODE_PRESS;
		PageList.Add(pf);

		for (int i = 0; i < TestWordList.Count; i++)
		{
			pf = GenPageInfo(TestWordList[i]);
			pf.PageMode = MODE_WORD;
			PageList.Add(pf);

			pf = new PageInfo();
			pf.PageMode = MODE_RESULT;
			pf.Sec = SHOW_RESULT_SEC;
			PageList.Add(pf);
		}

		pf = new PageInfo();
		pf.PageMode = MODE_END;
		PageList.Add(pf);
	}

	private void HideAll()
	{
		tSec.gameObject.SetActive(false);
		tIntro.gameObject.SetActive(false);

		tWord.gameObject.SetActive(false);
		tExplain.gameObject.SetActive(false);
		pCount.gameObject.SetActive(false);

		pBoard.gameObject.SetActive(false);
		pQuit.SetActive(false);
	}

	/// <summary>
	/// Counts RemainSec down once per second for the current page, then advances PageId and calls
	/// ShowPage. On a question page it also adds to ValidExamSec, and on timeout it reveals the
	/// answer and records a wrong answer. RemainSec is not reset here, so after ShowQuit stops it,
	/// OnQuitNoClick restarts from the value left.
	/// </summary>
	private IEnumerator SecCount()
	{
		Global.Log("SecCount" + RemainSec);
		while (RemainSec > 0)
		{
			tSec.text = RemainSec.ToString();
			
			// The displayed number does not change during this wait; the per-second countdown
			// resumes after it.
			if (pageAudio.isPlaying == true)
			{
				//等待语音播放结束，动态等待，避免声音过长
				yield return new WaitForSeconds(Sound.Length(pageAudio.clip, 10));
			}
			
			//测试时间统计
			RemainSec--;
			if ((PageList[PageId].PageMode == MODE_WORD))
			{
				ValidExamSec++;
			}

			yield return new WaitForSeconds(1);
		}

		if(PageList[PageId].PageMode==MODE_WORD)//选英文测试超时
		{
			tWord.text=PageList[PageId].originContent;
			AnswerWrong();
		}
		
		// Reached for both page kinds: a question page moves to its result page, and a result page
		// moves to the next question, whose branch in ShowPage ignores the RESULT_OUTTIME
		// argument.
		PageId = PageId + 1;
		ShowPage(RESULT_OUTTIME);
	}

	/// <summary>
	/// Builds the question page for one word. It searches the example sentences: the first
	/// containing '[' gives mode 2, otherwise the first whose bracket-free lowercase text contains
	/// the word gives mode 3 with that occurrence's span. Unbalanced brackets, no matching
	/// sentence, any exception, or the book test (TestKind 0) leave or force mode 1, which masks
	/// the word itself.
	/// </summary>
	private PageInfo GenPageInfo(int wordId)
	{
		string strExplainSen = "";
		string strWordSen = "";
		int audioSource=0;
		PageInfo pf = new PageInfo();
		AppData.WordInfo pWordInfo = AppData.GetWordById(wordId);
		senStartIndex.Clear();
		senEndIndex.Clear();
		fillInMode = 1;
		pf.WordId = wordId;
		pf.WordInfo = pWordInfo;
		
		try
		{

			for(int i=0;i<pWordInfo.SenList.Count;i++)
			{
				GetIndexOfSen(senStartIndex,pWordInfo.SenList[i].Eng,'[');
				GetIndexOfSen(senEndIndex,pWordInfo.SenList[i].Eng,']');
				if (senStartIndex.Count > 0)
				{
					strExplainSen = pWordInfo.SenList[i].Chn;
					strWordSen = pWordInfo.SenList[i].Eng;
					audioSource=i;
					fillInMode=2;
					break;
				}
				else if (pWordInfo.SenList[i].Eng.ToLower().Replace("[", "").Replace("]", "").IndexOf(pWordInfo.Word.ToLower()) != -1)
				{
					senStartIndex.Add(pWordInfo.SenList[i].Eng.ToLower().Replace("[", "").Replace("]", "").IndexOf(pWordInfo.Word.ToLower()));
					senEndIndex.Add(pWordInfo.SenList[i].Eng.ToLower().Replace("[", "").Replace("]", "").IndexOf(pWordInfo.Word.ToLower())+pWordInfo.Word.Length-1);
					// Brackets are stripped from both texts so mode 3 works on plain positions
					// that match the indexes just stored.
					strExplainSen = pWordInfo.SenList[i].Chn.Replace("[", "").Replace("]", "");
					strWordSen = pWordInfo.SenList[i].Eng.Replace("[", "").Replace("]", "");
					audioSource=i;
					fillInMode=3;
					break;
				}
			}
			// 0 means brackets are balanced and not nested; with no sentence found strWordSen is
			// empty and this returns 0, leaving the mode as set.
			if(CheckSenBracket(strWordSen)<0)
			{
				fillInMode=1;
			}
			if(AppData.TestKind==0)
			{
				fillInMode=1;
			}
			
			if(fillInMode==2)
			{
						
				currentIndexOfSen=0;
				for (int j = 0; j < senStartIndex.Count; j++)
				{
					while(currentIndexOfSen<senStartIndex[j])
					{
						pf.Word=pf.Word+strWordSen[currentIndexOfSen].ToString();
						currentIndexOfSen++;
					}
					currentIndexOfSen++;
					while(currentIndexOfSen<senEndIndex[j])
					{
						if(IsLetter(strWordSen[currentIndexOfSen].ToString()))
						{
							pf.Word=pf.Word+"_";
						}else{
							pf.Word=pf.Word+strWordSen[currentIndexOfSen].ToString();
						}
						currentIndexOfSen++;
					}
					
					currentIndexOfSen++;
				}
				while(currentIndexOfSen<strWordSen.Length)
				{
					pf.Word=pf.Word+strWordSen[currentIndexOfSen].ToString();
					currentIndexOfSen++;
				}
				
				pf.Explain = strExplainSen;
				pf.originContent=strWordSen.Replace("[", "").Replace("]", "");
				pf.fillContent=pf.Word;
			
				currentIndexOfSen=0;
				
			}else if(fillInMode==3){
			
				for (int j = 0; j < strWordSen.Length; j++)
				{
					if(IsLetter(strWordSen[j].ToString()))
					{
						if(j>=senStartIndex[0]&&j<=senEndIndex[0])
						{
							pf.Word=pf.Word+"_";
						}else{
							pf.Word=pf.Word+strWordSen[j].ToString();
						}
					}else{
						pf.Word=pf.Word+strWordSen[j].ToString();
					}
				}
				
				pf.Explain = strExplainSen;
				pf.originContent=strWordSen;
				pf.fillContent=pf.Word;
				
				currentIndexOfSen=0;
			}
		}
		catch (Exception esen)
		{
			Global.Error("SetWord" + esen);
			fillInMode=1;
		}



		// Mode 1: letters become '_' and other characters stay. The lesson test keeps the first
		// character as a hint when it is a letter, so "ice-cream" shows "i__-_____" there and
		// "___-_____" in the book test; a one-letter word is shown as a single blank so there is
		// still something to type.
		if(fillInMode==1)
		{
			pf.Word = "";
			if(pWordInfo.Word.Length==1)
			{
				pf.Word ="_";
			}else{
				for (int i = 0; i < pWordInfo.Word.Length; i++)
				{
					if (IsLetter(pWordInfo.Word[i].ToString()))
					{
						if(i==0)
						{
							if(AppData.TestKind==0)
							{
								pf.Word = pf.Word + "_";
							}else{
								pf.Word = pf.Word + pWordInfo.Word[i].ToString();
							}
						}else{
							pf.Word = pf.Word + "_";
						}
					}
					else
					{
						pf.Word = pf.Word + pWordInfo.Word[i].ToString();
					}
				}
			}
			pf.originContent = pWordInfo.Word;
			pf.Explain = pWordInfo.Explain;	
			pf.fillContent=pf.Word;
			
			currentIndexOfSen=0;
		}

		// Mode 1 plays the word recording. Sentences 0 and 1 map to 1 and 2; a sentence at index 2
		// or later matches no branch and keeps the default 0, the word recording.
		if (fillInMode == 1)
		{
			pf.audioSource =0;
		}else if(audioSource==0)
		{
			pf.audioSource =1;
		}else if(audioSource==1)
		{
			pf.audioSource =2;
		}

		return pf;
	}
    /// <summary>
    /// Milliseconds gathered by FixedUpdate toward the next counted second.
    /// </summary>
    int tmpMilliSec;
	
	/// <summary>
	/// Draws the page at PageId. result is read only on a result page, to pick the message; the
	/// answer shown there is whatever the caller left in tWord, since HideAll deactivates objects
	/// without clearing their text.
	/// </summary>
	private void ShowPage(int result = 0)
	{
		
		// The first call after loading restarts Sound.DownNetAudio with false and unlocks Update.
		if (IsPause == -1)//加载完成了
		{
            Sound.IsDownComplete = false;
			StartCoroutine(Sound.DownNetAudio(false));
			IsPause = 0;
		}
		
		
		Global.Log("ShowPage PageId - " + PageId + "/" + PageList.Count + "  TestWordId - " + TestWordId + "/" + TestWordList.Count + "  result - " + result);

		if (PageId >= PageList.Count)
		{
			Global.Log("ShowPage: " + PageId + "/" + PageList.Count);
			return;
		}
		
		// Stopping by name ends the countdown of the page being left, so at most one SecCount
		// runs; this works because every start uses the string form.
		StopCoroutine("SecCount");

		HideAll();
		if (PageList[PageId].PageMode == MODE_PRESS)
		{
			tIntro.gameObject.SetActive(true);
			tIntro.text = PageList[PageId].Word;
		}
		else if((PageList[PageId].PageMode == MODE_END))//结束
		{
			tIntro.gameObject.SetActive(true);
			// Only ListenNum and ListenRight change in this scene, so the total is the number of
			// test words. For 20 words with 17 right the rate is 0.85, shown by P1 as about 85.0%;
			// with no words num is 0 and the float division gives NaN instead of throwing.
			int num = WordNum + ExplainNum + ListenNum;
			int right = WordRight + ExplainRight + ListenRight;
			float rate =(float)right /num;
			tIntro.text = "总计测试单词数量为：" + num + "个\n其中正确数量为：" + right + "个\n正确率为：" + rate.ToString("P1")+"\n点击屏幕结束测试";
		}
		else if (PageList[PageId].PageMode == MODE_RESULT)
		{
			//测试结果反馈
			
			AppData.WordInfo pWord = AppData.GetWordById(TestWordList[TestWordId]);
			if (result == RESULT_WRONG)
			{
				tIntro.text = "错误！请看正确答案";
			}else if (result == RESULT_OUTTIME)
			{
				tIntro.text = "超时！请看正确答案";
			}else if (result == RESULT_RIGHT)
			{
				tIntro.text = "正确！";
			}
			// Advanced here, on the result page, so the next question page reads the next word and
			// the progress counter.
			TestWordId = TestWordId + 1;
			
			tIntro.gameObject.SetActive(true);
			tWord.gameObject.SetActive(true);
			pCount.gameObject.SetActive(true);

			// The result page lasts three seconds; tSec stays hidden, so the countdown is not
			// shown.
			RemainSec =SHOW_RESULT_SEC;
			StartCoroutine("SecCount");
			
		}
		else if (PageList[PageId].PageMode == MODE_WORD)
		{
			//新的测试
			PageInfo tp = PageList[PageId];
			
			if (TestWordId >= TestWordList.Count)//如果大于等于单词的数量了，
			{
				return;
			}

			if(tp.Word.Length>120)
			{
				//单词字符串过长，则缩小字体
				tWord.fontSize=MiniSize;
			}else if(tp.Word.Length>50){
				tWord.fontSize=MidSize;
			}else{
				tWord.fontSize=MaxSize;
			}
			
			// Clip picked from the audioSource code GenPageInfo stored.
			if(tp.audioSource == 0)
			{
				pageAudio.clip = tp.WordInfo.WordAudio;
			}else if(tp.audioSource == 1)
			{
				pageAudio.clip = tp.WordInfo.SenList[0].SenAudio;
			}else if(tp.audioSource == 2)
			{
				pageAudio.clip = tp.WordInfo.SenList[1].SenAudio;
			}
			
			PlaySound(1);
			
			tWord.text = tp.Word;

			tExplain.text =tp.Explain;
			PlaySound(1);
				
			RemainSec = TEST_WAIT_SEC;
				
				
			tWord.gameObject.SetActive(true);
				
			tExplain.gameObject.SetActive(true);
				
			tSec.gameObject.SetActive(true);

			// The shown count is 1-based: the third of 20 words shows "3/20" and fills the bar to
			// 0.15.
			int tempW = TestWordId + 1;
			
			tCount.text = "题目 - " + tempW + "/" + TestWordList.Count;
			iCount.fillAmount = (float)tempW / TestWordList.Count;
			pCount.gameObject.SetActive(true);


			
			pBoard.gameObject.SetActive(true);
			StartCoroutine("SecCount");
		}
	}

	/// <summary>
	/// Collects every word id of every lesson in the test book, each id once, in first-seen order
	/// before the shuffle.
	/// </summary>
	private void GenerateAllWordList()
	{
		//本册书的
		foreach (AppData.LessonInfo lesson in AppData.LessonList)
		{
			if (lesson.BookId == AppData.TestBookId)
			{
				foreach (AppData.LessonInfo.TinyWordInfo w in lesson.WordList)
				{
					if(FindWordInAllList(w.WordId)==false)
					{
						AllWordList.Add(w.WordId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the counters and picks the words: the book test shuffles the book's words and takes
	/// the first min(cap, count), so 50 words with a cap of 30 give 30; the lesson test takes all
	/// words of the lesson, shuffled. Any other TestKind leaves the list empty. ListenNum becomes
	/// the list size, which the end page and SaveExam report as the question count.
	/// </summary>
	private void GenerateTestWordList()
	{

		TestWordId = 0;
		TestWordList.Clear();
		WordNum = 0;
		WordRight = 0;
		ExplainNum = 0;
		ExplainRight = 0;
		ListenNum = 0;
		ListenRight = 0;
			
		int listnum=0;
		if(AppData.TestKind==0)
		{
			//随机生成一个单词列表
			if (TEST_KIND_BOOK_WORD_NUM > AllWordList.Count)
			{
				listnum=AllWordList.Count;
			}else{
				listnum=TEST_KIND_BOOK_WORD_NUM;
			}
			
			AllWordList=ReOrder(AllWordList);
			
			for (int i = 0; i < listnum; i++)
			{
				TestWordList.Add(AllWordList[i]);
			}
		}else if(AppData.TestKind==1){
		
			foreach (AppData.LessonInfo.TinyWordInfo w in AppData.GetLessonById(AppData.TestLessonId).WordList)
			{
				TestWordList.Add(w.WordId);
			}
			TestWordList=ReOrder(TestWordList);
		}

		ListenNum = TestWordList.Count;
	}

	/// <summary>
	/// Shuffles by sorting on a random key per element and returns a new list, leaving the input as
	/// it was.
	/// </summary>
	List<int> ReOrder(List<int> list)
	{
		var rnd = new System.Random();
		
		return list.OrderBy(key => rnd.Next()).ToList();
	}

	private bool FindWordInAllList(int wordId)
	{
		foreach (int w in AllWordList)
		{
			if (wordId == w)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stopping the countdown and setting IsPause to 1 freezes the page; OnQuitNoClick undoes both.
	/// </summary>
	private void ShowQuit()
	{
		Global.Log("ShowQuit");

		StopCoroutine("SecCount");
		
		IsPause = 1;
		pQuit.SetActive(true);
	}

	/// <summary>
	/// Handles taps only on the intro and end pages; question and result pages move on through the
	/// keyboard and SecCount.
	/// </summary>
	private void Update()
	{
		if (IsPause == -1)//正在下载详细数据
		{
			return;
		}
		
		if (IsPause == 1)//设置面板显示时参数
		{
			return;
		}

		if ((PageList[PageId].PageMode == MODE_WORD) || (PageList[PageId].PageMode == MODE_RESULT))
		{
			return;
		}

		if (PageList[PageId].PageMode == MODE_PRESS)
		{
			if (Input.anyKeyDown)
			{
				// MODE_PRESS is 0, so this compares the page index with 0 and holds on the intro
				// page, the one MODE_PRESS page InitPage builds; time counting starts with the
				// first tap.
				if (PageId == MODE_PRESS)
				{
					StartCountExamSec = 1;
				}
				
				PageId = PageId + 1;//
				ShowPage();
			}
		}
		else if (PageList[PageId].PageMode == MODE_END)
		{
			//最后一页，下一页会显示错误，因此要特殊处理
			if (Input.anyKeyDown)
			{
				StartCoroutine("SaveExam");
			}
		}

	}

	
	/// <summary>
	/// Saves the finished test and leaves for the main scene on every path. A record is added to
	/// the local list before the request, so it stays whether or not the server accepts it. test_id
	/// is the number of earlier records for the same book, or book and lesson, so the first test
	/// gets 0.
	/// </summary>
	private IEnumerator SaveExam()
	{
		// Update stops here, so further taps on the end page do not save again.
		IsPause = -1;
		pQuit.SetActive(false);
		StartCountExamSec = 0;
		tIntro.gameObject.SetActive(true);
		tIntro.text = "正在保存数据，请稍候....";

		if (AppData.TestKind == 1)//保存测试报告
		{
			AppData.LessonTestInfo ltInfo = new AppData.LessonTestInfo();

			ltInfo.book_id = AppData.TestBookId;
			ltInfo.lesson_id = AppData.TestLessonId;
			List<AppData.LessonTestInfo> ltInfoList = AppData.GetLessonList(AppData.TestBookId, AppData.TestLessonId);
			ltInfo.test_id = ltInfoList.Count;
			ltInfo.test_time = System.DateTime.Now;
			ltInfo.word_num = WordNum;
			ltInfo.word_right = WordRight;
			ltInfo.explain_num = ExplainNum;
			ltInfo.explain_right = ExplainRight;
			ltInfo.listen_num = ListenNum;
			ltInfo.listen_right = ListenRight;
			ltInfo.valid_exam_sec = ValidExamSec;
			ltInfo.total_exam_sec = TotalExamSec;
				
			AppData.LessonTestList.Add(ltInfo);
			

			string req = Global.Server + "userexam.php";

			JSONStr values = new JSONStr();
			values.Add("act", "savelesson");
			values.Add("id", Global.User.UserId.ToString());
			values.Add("pwd", Global.User.PassWord);
			values.Add("book_id", ltInfo.book_id.ToString());
			values.Add("lesson_id", ltInfo.lesson_id.ToString());
			values.Add("test_id", ltInfo.test_id.ToString());
			values.Add("test_time", WWW.EscapeURL(ltInfo.test_time.ToString("yyyy-MM-dd HH:mm:ss")));
			values.Add("word_num", ltInfo.word_num.ToString());
			values.Add("word_right", ltInfo.word_right.ToString());
			values.Add("explain_num", ltInfo.explain_num.ToString());
			values.Add("explain_right", ltInfo.explain_right.ToString());
			values.Add("listen_num", ltInfo.listen_num.ToString());
			values.Add("listen_right", ltInfo.listen_right.ToString());
			values.Add("valid_exam_sec", ltInfo.valid_exam_sec.ToString());
			values.Add("total_exam_sec", ltInfo.total_exam_sec.ToString());

			Global.Log("SaveExamLesson:" + req);
			WWW www =AppData.POST(req, values);

			// An error already set before the wait also ends the save and leaves the scene.
			if (!string.IsNullOrEmpty(www.error))
			{
				Global.Log(www.error);
				Application.LoadLevel("main");
				yield break;
			}

			yield return www;

			Global.Log("SaveExamLesson return - " + www.text);

			if (www.text.Trim() == "" || www.text == null)
			{
				Application.LoadLevel("main");
				yield break;
			}
			
			JSONNode obQuery = JSON.Parse(www.text.Trim());
			// Any non-zero error code, -1 included, leaves at once; 0 falls through to the final
			// scene change.
			int mServerErrorCode = obQuery["error"].AsInt;
			if (mServerErrorCode == -1)
			{
				Application.LoadLevel("main");
				yield break;
			}
			else if (mServerErrorCode != 0)
			{ 
				Application.LoadLevel("main");
				yield break;
			}

			}else if (AppData.TestKind == 0)//保存测试报告

		{
			AppData.BookTestInfo btInfo = new AppData.BookTestInfo();

			btInfo.book_id = AppData.TestBookId;
			List<AppData.BookTestInfo> btInfoList = AppData.GetBookList(AppData.TestBookId);
			btInfo.test_id = btInfoList.Count;
			btInfo.test_time = System.DateTime.Now;
			btInfo.word_num = WordNum;
			btInfo.word_right = WordRight;
			btInfo.explain_num = ExplainNum;
			btInfo.explain_right = ExplainRight;
			btInfo.listen_num = ListenNum;
			btInfo.listen_right = ListenRight;
			btInfo.valid_exam_sec = ValidExamSec;
			btInfo.total_exam_sec = TotalExamSec;
				
			AppData.BookTestList.Add(btInfo);
			

			string req = Global.Server + "userexam.php";

			JSONStr values = new JSONStr();
			values.Add("act", "savebook");
			values.Add("id", Global.User.UserId.ToString());
			values.Add("pwd", Global.User.PassWord);
			values.Add("book_id", btInfo.book_id.ToString());
			values.Add("test_id", btInfo.test_id.ToString());
			values.Add("test_time", WWW.EscapeURL(btInfo.test_time.ToString("yyyy-MM-dd HH:mm:ss")));
			values.Add("word_num", btInfo.word_num.ToString());
			values.Add("word_right", btInfo.word_right.ToString());
			values.Add("explain_num", btInfo.explain_num.ToString());
			values.Add("explain_right", btInfo.explain_right.ToString());
			values.Add("listen_num", btInfo.listen_num.ToString());
			values.Add("listen_right", btInfo.listen_right.ToString());
			values.Add("valid_exam_sec", btInfo.valid_exam_sec.ToString());
			values.Add("total_exam_sec", btInfo.total_exam_sec.ToString());

			Global.Log("SaveExamBook:" + req);
			WWW www =AppData.POST(req, values);

			if (!string.IsNullOrEmpty(www.error))
			{
				Global.Log(www.error);
				Application.LoadLevel("main");
				yield break;
			}

			yield return www;

			Global.Log("SaveExamBook return - " + www.text);

			if (www.text.Trim() == "" || www.text == null)
			{
				Application.LoadLevel("main");
				yield break;
			}
			
			JSONNode obQuery = JSON.Parse(www.text.Trim());
			int mServerErrorCode = obQuery["error"].AsInt;
			if (mServerErrorCode == -1)
			{
				Application.LoadLevel("main");
				yield break;
			}
			else if (mServerErrorCode != 0)
			{ 
				Application.LoadLevel("main");
				yield break;
			}

			}

		// Reached after a server reply with error 0, or when TestKind is neither 0 nor 1.
		Application.LoadLevel("main");

	}

	/// <summary>
	/// Leaves without saving.
	/// </summary>
	private void OnQuitYesClick()
	{
		Application.LoadLevel("main");
	}

	/// <summary>
	/// Resumes after the quit panel: a countdown restarts from the RemainSec left when it was
	/// stopped, while the intro and end pages need nothing more since Update reads taps again.
	/// </summary>
	private void OnQuitNoClick()
	{
		pQuit.SetActive(false);

		IsPause = 0;
		
		if (PageId >= PageList.Count)//如果是最后一个循环
		{
			Application.LoadLevel("main");
		}
		else if ((PageList[PageId].PageMode == MODE_RESULT) || (PageList[PageId].PageMode == MODE_WORD))
		{
			StartCoroutine("SecCount");
		}

	}

	private void OnPlayClick()
	{
		PlaySound(1);
	}

	/// <summary>
	/// Debug button, shown when Global.DebugMode is 1; it gives up the question as a wrong answer.
	/// </summary>
	private void OnPassClick()
	{
		OnClick("pa");
	}

	private void OnQuitClick()
	{
		ShowQuit();
	}

	/// <summary>
	/// Plays a praise clip by streak length (yes, good, excellent, then perfect for the fourth
	/// right answer in a row and later) and counts the answer in ListenRight, the tally the end
	/// page and save use.
	/// </summary>
	private void AnswerRight()
	{
		if (ContinusRight == 0)
		{
			Sound.LoadLocalAudio(WordAudio, "yes");
			Sound.Play(WordAudio);
			ContinusRight += 1;
		}
		else if (ContinusRight == 1)
		{
			Sound.LoadLocalAudio(WordAudio, "good");
			Sound.Play(WordAudio);
			ContinusRight += 1;
		}
		else if (ContinusRight == 2)
		{
			Sound.LoadLocalAudio(WordAudio, "excellent");
			Sound.Play(WordAudio);
			ContinusRight += 1;
		}
		else if (ContinusRight > 2)
		{
			Sound.LoadLocalAudio(WordAudio, "perfect");
			Sound.Play(WordAudio);
			ContinusRight += 1;
		}

		ListenRight += 1;

	}

	/// <summary>
	/// Resets the streak and plays the wrong-answer clip; no counter grows, since wrong answers are
	/// ListenNum minus ListenRight.
	/// </summary>
	private void AnswerWrong()
	{
		ContinusRight = 0;
		Sound.LoadLocalAudio(WordAudio, "oh");
		Sound.Play(WordAudio);
	}

	
	/// <summary>
	/// Each letter button sends "k" plus its lowercase letter; OnClick reads the second character.
	/// </summary>
	private void OnAClick()
	{
		OnClick("ka");
	}

	private void OnBClick()
	{
		OnClick("kb");
	}

	private void OnCClick()
	{
		OnClick("kc");
	}

	private void OnDClick()
	{
		OnClick("kd");
	}

	private void OnEClick()
	{
		OnClick("ke");
	}

	private void OnFClick()
	{
		OnClick("kf");
	}

	private void OnGClick()
	{
		OnClick("kg");
	}

	private void OnHClick()
	{
		OnClick("kh");
	}

	private void OnIClick()
	{
		OnClick("ki");
	}

	private void OnJClick()
	{
		OnClick("kj");
	}

	private void OnKClick()
	{
		OnClick("kk");
	}

	private void OnLClick()
	{
		OnClick("kl");
	}

	private void OnMClick()
	{
		OnClick("km");
	}

	private void OnNClick()
	{
		OnClick("kn");
	}

	private void OnOClick()
	{
		OnClick("ko");
	}

	private void OnPClick()
	{
		OnClick("kp");
	}

	private void OnQClick()
	{
		OnClick("kq");
	}

	private void OnRClick()
	{
		OnClick("kr");
	}

	private void OnSClick()
	{
		OnClick("ks");
	}

	private void OnTClick()
	{
		OnClick("kt");
	}

	private void OnUClick()
	{
		OnClick("ku");
	}

	private void OnVClick()
	{
		OnClick("kv");
	}

	private void OnWClick()
	{
		OnClick("kw");
	}

	private void OnXClick()
	{
		OnClick("kx");
	}

	private void OnYClick()
	{
		OnClick("ky");
	}

	private void OnZClick()
	{
		OnClick("kz");
	}

	private void OnBackspaceClick()
	{
		OnClick("bk");
	}

	/// <summary>
	/// Handles every keyboard and debug button; the two-character code decides the action, and
	/// anything else is ignored.
	/// </summary>
	private void OnClick(string bName)
	{
		if (bName.Length != 2)
		{
			return;
		}else{
			PageInfo tp = PageList[PageId];
			
			if (bName == "bk")
			{
				AndroidNativeAudio.play(KeySoundFileId);
				// Backspace walks from the end to the last character that differs, ignoring case,
				// from fillContent and turns it back into '_'. Letters given as hints match
				// fillContent and are skipped: with template "i__" and text "ic_", index 1 is
				// cleared. With nothing typed no character differs and the text stays.
				currentIndexOfSen=tWord.text.Length-1;
				while(currentIndexOfSen>-1)
				{
					if(tWord.text[currentIndexOfSen].ToString().ToLower()!=tp.fillContent[currentIndexOfSen].ToString().ToLower())
					{
						tWord.text = tWord.text.Substring(0,currentIndexOfSen)+"_"+ tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
						break;
					}
					currentIndexOfSen--;
				}
				
			}else if (bName == "pa")
			{
				// Marks that the shortcut was used, then reveals the answer and counts the
				// question wrong.
				Global.UserStatus.UseShortKey=1;
				tWord.text =tp.originContent;

				AnswerWrong();
				PageId = PageId + 1;
				ShowPage(RESULT_WRONG);
			}
			else
			{
				int c = bName[1];//读取按钮ID，注意，使用数组用法而不是SubString，后者会产生碎片内存
				if ((64 < c) && (c < 91))//大写字母
				{
					c = c + 32;//变小写
				}
				
				//如果是小写字母
				if ((96 < c) && (c < 123))
				{
					AndroidNativeAudio.play(KeySoundFileId);
					// blankNum ends as the count of blanks before this key, because the first
					// blank is counted and then replaced in the same pass; 1 therefore means the
					// key filled the last blank, and 0 means there was none and the key changes
					// nothing.
					int blankNum=0;
					currentIndexOfSen=0;
					while (currentIndexOfSen < tWord.text.Length)
					{
						if (tWord.text[currentIndexOfSen] == '_')
						{
							blankNum=blankNum+1;
							if(blankNum==1)//找到第一个空位就进行替换
							{
							    tWord.text = tWord.text.Substring(0, currentIndexOfSen) + (char)(c) + tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
							}
						}
						
						currentIndexOfSen++;
					}
					
					if(blankNum==1)//没有空位，说明填满了
					{
					    // Stops the page clip before the verdict.
					    PlaySound(0);

					    
					    // Compared ignoring case, then the stored answer replaces the typed text
					    // so the result page shows its original casing: typing "cat" for "Cat"
					    // counts as right.
					    if (tWord.text.ToLower() == tp.originContent.ToLower())
					    {
						    tWord.text=tp.originContent;
						    AnswerRight();
						    PageId = PageId + 1;
						    ShowPage(RESULT_RIGHT);
					    }
					    else
					    {
						    
						    tWord.text=tp.originContent;
						    AnswerWrong();
						    PageId = PageId + 1;
						    ShowPage(RESULT_WRONG);
					    }
					}
				}
			}
			
		}
	}


	/// <summary>
	/// Appends the index of every occurrence of the character; the list is not cleared here, so
	/// GenPageInfo clears it first.
	/// </summary>
	private void GetIndexOfSen(List<int> strSenLeftIndex, string strSen, char charBrack)
	{
		for (int i = 0; i < strSen.Length; i++)
		{
			if (strSen[i] == charBrack)
			{
				strSenLeftIndex.Add(i);
			}
		}
	}

	/// <summary>
	/// Returns 0 when every '[' is closed by a ']' before the next '[', -1 for a nested '[', -2 for
	/// a ']' with no open '[', and -3 for a '[' left open: "a [b] c" gives 0, "a [b [c]]" gives -1.
	/// </summary>
	private int CheckSenBracket(string sen)
	{
		char ch;
		int left = 0;
		for (int i = 0; i < sen.Length; i++)
		{
			ch = sen[i];
			if (ch == '[')
			{
				if (left == 0)
				{
					left = 1;
				}
				else
				{
					return -1;
				}
			}

			if (ch == ']')
			{
				if (left == 1)
				{
					left = 0;
				}
				else
				{
					return -2;
				}
			}
		}

		if (left == 1)
		{
			return -3;
		}

		return 0;

	}

	/// <summary>
	/// True only when the whole string is ASCII letters; callers pass one character, so letters
	/// outside A-Z, such as 'é', are copied into the question instead of blanked.
	/// </summary>
	private bool IsLetter(string input)
	{
		Regex regex = new Regex("^[A-Za-z]+$");
		return regex.IsMatch(input);
	}

	/// <summary>
	/// On resume runs Global.CheckOL as a coroutine; on pause records the time in Global.PauseTime.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		if(!paused)//返回游戏
		{
			StartCoroutine(Global.CheckOL());
		}else{//暂停
			Global.PauseTime=DateTime.Now;
		}
	}
}
