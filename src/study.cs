/*
 * Runs one vocabulary study session as a state machine kept in StudyState. StatePoint takes the
 * next word from WordSort and shows it in the mode set by Global.User.CurrentBoxId: box 2 shows
 * letter cards and a yes/no check, box 3 asks for a partly blanked spelling, box 4 hides every
 * letter, and box 5 fills blanks in an example sentence. Each answer is reported through
 * WordSort.SetResult and leads to StatePass or to the next StatePoint, until GetNextWord returns 0
 * and StateEnd shows statistics or saves the lesson with the SaveLesson coroutine. FixedUpdate
 * makes a one-second tick that runs the answer countdown, the idle pause and the assistant
 * messages. A slide-up drawer lists mnemonics for the word, keeps the user's pick until the next
 * word starts, and can post the user's own mnemonic to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.Events;
using SimpleJSON;


/// <summary>
/// Unity behaviour for the study scene. Start wires the handlers and calls StatePoint for the first
/// word. Update feeds keyboard input into OnClick, and FixedUpdate drives the per-second timer.
/// From there, control moves between the State* methods and the button handlers below.
/// </summary>
public class study : MonoBehaviour
{
    /// <summary>
    /// Scene widgets assigned in the Inspector. The state methods show and hide these objects
    /// instead of creating them, so a reference left empty throws when its handler or state runs.
    /// </summary>
    public Button bYes;
    public Button bNo;
    public Button bBack;
    public Button bInfo;
    public Button bReview;
    public Button bInfoBack;
    public Button bRight;
    public Button bWrong;
    public Text tFocus;
    public Button bPass;
    public Button bSpeak1;
    public Button bSpeak2;
    public Button bEndBack;
    public Button bContinue;
    public Button bSpell;
    public Button bMem;
    public Button bUClose;
    public Button bUPost;
    public Button bMemU;
    public Toggle toMemU;
    public Text tExplain;
    public GameObject vExplain;
    public Text tSec;
    public Text tSen;
    public Text tSen1Title;
    public Text tEndBack;
    public Text tContinue;
    public Image iMem;
    public Text tMemTitle;
    public Text tMemTip;
    public Text tIpa;
    public Text tEndTip;
    public Text tPass;
    public Text tSpell;
    public InputField iMemU;
    public GameObject pSen;
    public GameObject pPoint;
    public GameObject pAnima;
    public GameObject pShow;
    public GameObject pMain;
    public GameObject pExplain;
    public GameObject pPass;
    public GameObject pSpell;
    public GameObject pWord;
    public GameObject pEnd;
    public GameObject pInfo;
    public GameObject pReview;
    public GameObject pBoard;
    public GameObject dMem;
    public GameObject pMem;
    public GameObject pMemCover;
    public GameObject pMemShow;
    public GameObject pMemShowU;
    public GameObject dMemTop;
    public GameObject dMemBottom;
    public GameObject dMenu;
    public GameObject pMenuCover;
    public Button bMenu;
    public Text tMenu;
    public GameObject sA;
    public Text tTalk;
    public GameObject pBack;
    public Button bBackYes;
    public Button bBackCancel;
    /// <summary>
    /// One button per on-screen letter key. Start routes each one to OnClick as "k" plus the
    /// lowercase letter, the same form that Update builds from typed keyboard input.
    /// </summary>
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
    /// <summary>
    /// Sends "backspace" to OnClick, which turns the last letter the user typed back into a blank.
    /// </summary>
    public Button bBackspace;
    /// <summary>
    /// Toggles keySound and swaps the button icon in OnKeySoundClick.
    /// </summary>
    public Button bKeySound;
    /// <summary>
    /// Content object of the mnemonic list. RefreshMemList parents the items here and sets its
    /// height from MemPanelHeight.
    /// </summary>
    public GameObject vMem;
    /// <summary>
    /// Toggle group that AddItemToMem assigns to every mnemonic item, so only one item can be on at
    /// a time.
    /// </summary>
    public ToggleGroup tgMem;
    /// <summary>
    /// Shows the word or the blank pattern being filled. OnKeyClick and backspace edit its text in
    /// place, so this text is the user's working answer.
    /// </summary>
    public Text tWord;


    /// <summary>
    /// One display segment of a word split by GenDivide. AddCharacter and AddCharacterAnima turn it
    /// into a card of character Texts.
    /// </summary>
    public class DivideInfo
    {
        /// <summary>
        /// Segment text after GenDivide has removed the underline commas and IPA slashes.
        /// </summary>
        public string Divide;
        /// <summary>
        /// 1 when the segment came from inside square brackets. Cards for such segments are drawn
        /// 60 units higher.
        /// </summary>
        public int IsUp;
        /// <summary>
        /// Indices of characters in Divide that get a single underline (SingleLine) or a double
        /// underline (DoubleLine), as found by GenDivide from one or two commas after the
        /// character.
        /// </summary>
        public List<int> SingleLine = new List<int>();
        public List<int> DoubleLine = new List<int>();
        /// <summary>
        /// Inclusive range of character indices covered by Ipa. With both bounds at -1, no index of
        /// the loop falls inside the range, so no character uses the IPA style.
        /// </summary>
        public int IpaStart = -1;
        public int IpaEnd = -1;
        /// <summary>
        /// IPA text drawn above the covered characters. It stays empty when the segment has no
        /// slash group.
        /// </summary>
        public string Ipa = "";
    };

    List<AppData.Mnemonic> NewMemList = new List<AppData.Mnemonic>();
    /// <summary>
    /// Mnemonics in display order, built by RefreshMemList. Item i in the drawer shows MemNList[i],
    /// so OnMemItemClick, CompleteAnima and StatePoint index into this list.
    /// </summary>
    List<AppData.Mnemonic> MemNList = new List<AppData.Mnemonic>();

    /// <summary>
    /// StudyState holds one of the STATE_ constants.
    /// </summary>
    int StudyState=0;
    /// <summary>
    /// POINT is the pointer shown before a word, ANIMA is the letter animation (any key skips it),
    /// SHOW is the yes/no check with a 5-second countdown, EXPLAIN follows a yes, and PASS is the
    /// result screen. SPELL, GUESS and FILL are the typing modes for boxes 3, 4 and 5, and END
    /// follows the last word.
    /// </summary>
    const int STATE_POINT = 1;
    const int STATE_ANIMA = 2;
    const int STATE_SHOW = 3;
    const int STATE_EXPLAIN = 4;
    const int STATE_PASS = 5;
    const int STATE_SPELL = 6;
    const int STATE_GUESS = 7;
    const int STATE_FILL = 8;
    const int STATE_END = 9;

    /// <summary>
    /// Turned on and off by OnKeySoundClick. It controls the native click sound in OnKeyClick and
    /// in backspace handling.
    /// </summary>
    bool keySound = true;
    /// <summary>
    /// Font sizes picked by text length: more than 120 characters uses 30, more than 50 uses 40,
    /// and anything shorter uses 60.
    /// </summary>
    int MiniSize = 30;
    int MidSize = 40;
    int MaxSize =60;
    /// <summary>
    /// Countdown in whole seconds. CheckRemain lowers it once per tick, and 0 means no countdown is
    /// running.
    /// </summary>
    int RemainMS;
    /// <summary>
    /// Set to 1 by StatePoint only when GenDivide parsed the word's divide string. AddWord and
    /// AddWordAnima then build cards from DivideList instead of single characters.
    /// </summary>
    int UseDivide;
    /// <summary>
    /// Seconds since the last OnClick. CheckTime raises it, and OnClick adds it to the daily totals
    /// and resets it. Reaching 60 pauses the session as idle.
    /// </summary>
    int ValidCountSec = 0;

    /// <summary>
    /// Collects FixedUpdate steps until a full second has passed.
    /// </summary>
    int tmpMilliSec;

    /// <summary>
    /// Handle from AndroidNativeAudio.load for the key click. It is unloaded and the pool released
    /// before each scene change.
    /// </summary>
    int KeySoundFileId=0;
    const int KEY_ANY = 600;


    /// <summary>
    /// Segments from the last successful or attempted GenDivide. They are read only while UseDivide
    /// is 1.
    /// </summary>
    List<DivideInfo> DivideList = new List<DivideInfo>();
    /// <summary>
    /// Width of each card built by AddWord, in card order, with spaces counted as BLANK_WIDTH.
    /// AddWordAnima reuses these widths so the animation lines up with the static layout.
    /// </summary>
    List<float> WList = new List<float>();
    /// <summary>
    /// The full correct answer that OnKeyClick compares against, with any brackets removed.
    /// </summary>
    string originContent= "";
    /// <summary>
    /// The starting blank pattern. A wrong attempt restores it, and backspace compares tWord
    /// against it to find which letters the user typed.
    /// </summary>
    string fillContent = "";
    /// <summary>
    /// Complete wrong attempts on the current word. The third one reveals the answer and records a
    /// failure.
    /// </summary>
    int fillErrorTimes = 0;
    /// <summary>
    /// Fill mode chosen in SetWord: 1 blanks the word itself, 2 blanks the bracketed parts of a
    /// sentence, and 3 blanks the word where it appears in a sentence.
    /// </summary>
    int fillInMode = 1;
    /// <summary>
    /// Scratch cursor shared by SetWord, OnKeyClick and backspace handling. Each of them resets it
    /// before use, so it carries no meaning between calls.
    /// </summary>
    int currentIndexOfSen = 0;
    /// <summary>
    /// Positions of '[' and ']' in the chosen sentence, or in mode 3 the first and last index of
    /// the found word. Entry n of each list forms one blank range.
    /// </summary>
    List<int> senStartIndex = new List<int>();
    List<int> senEndIndex = new List<int>();
    /// <summary>
    /// English and Chinese text of the sentence chosen for fill mode. The Chinese text is shown in
    /// place of the definition.
    /// </summary>
    string selectEng = "";
    string selectChn = "";

    public AudioSource KeyDownAudio;
    public AudioSource WordSource, Sen1Source, Sen2Source;
    public AudioSource CharacterSource;
    public Text tProgress1;
    public Text tProgress2;
    public Text tProgress3;
    public ProceduralImage iProgress;
    public Text tWordRight1;
    public Text tWordRight2;
    public ProceduralImage iWordRight;

    /// <summary>
    /// Running layout totals while RefreshMemList places items: each item goes at MemPanelPosition,
    /// then the position moves down and the height grows by that item's size.
    /// </summary>
    float MemPanelHeight;
    float MemPanelPosition;
    /// <summary>
    /// Id of the mnemonic the user picked and that has not yet been counted, or 0 if there is none.
    /// SelectMemIndexInList is its index in MemNList.
    /// </summary>
    int SelectMemId;
    int SelectMemIndexInList;
    /// <summary>
    /// Sentence used by fill mode (0 or 1), or -1 when fill fell back to the plain word. The
    /// "soundword" action plays the matching audio.
    /// </summary>
    int selectEngId;
    int showSenId;
    /// <summary>
    /// Width given to a space between letter cards.
    /// </summary>
    const float BLANK_WIDTH = 30f;
    ModalWaitting modalWaitting;
    ModalPanel modalPanel;
    /// <summary>
    /// 1 while the mnemonic drawer is open. OnMemClick flips it.
    /// </summary>
    int isMemUp;
    public Animator aBoard;
    int isBoardUp;
    int CurrentMemButtonId;
    /// <summary>
    /// 1 while the info menu or the mnemonic drawer is open. Update returns early, so typing cannot
    /// reach the answer behind the panel.
    /// </summary>
    int ShowMemWin;
    /// <summary>
    /// 1 while the info menu is open. OnMenu flips it.
    /// </summary>
    int isMenuUp;
    /// <summary>
    /// Set by PostMem so that the next RefreshMemList adopts the user's own mnemonic as the one in
    /// use.
    /// </summary>
    int SetMyMem;



    /// <summary>
    /// Setup order: load the key sound, scale the keyboard, attach handlers, choose the assistant,
    /// start the audio download, then enter StatePoint for the first word.
    /// </summary>
    void Start()
    {
        // The pool is created before load so the key sound has a slot. SaveLesson and
        // OnReviewClick release it.
        AndroidNativeAudio.makePool(16);
        KeySoundFileId = AndroidNativeAudio.load("keydown.mp3", false,null);

        Global.Log("Study Start func begin - Time : " + Time.time.ToString());
        // Keyboard scale is the screen aspect ratio divided by 0.5625, times 1.34. A 1080x1920
        // screen gives 1080/(1920*0.5625) = 1.0, so the scale is 1.34. A 1080x2340 screen gives
        // about 0.82, so the scale is about 1.10.
        float AdaScreenRate = 0.5625f;
        float AdaFixRate = 1.34f;

        float tScale = Screen.width / (1f * Screen.height * AdaScreenRate) * AdaFixRate;

        Vector3 vBoard = new Vector3(tScale, tScale, 1);
        pBoard.GetComponent<RectTransform>().localScale = vBoard;

        modalPanel = ModalPanel.Instance();
        modalWaitting = ModalWaitting.Instance();
        bYes.onClick.AddListener(OnYesClick);
        bNo.onClick.AddListener(OnNoClick);
        bRight.onClick.AddListener(OnRightClick);
        bWrong.onClick.AddListener(OnWrongClick);
        bPass.onClick.AddListener(OnPassClick);
        bSpell.onClick.AddListener(OnSpellClick);
        bBack.onClick.AddListener(OnBackClick);
        bBackYes.onClick.AddListener(OnBackYesClick);
        bBackCancel.onClick.AddListener(OnBackCancelClick);

        bInfo.onClick.AddListener(OnInfoClick);
        bReview.onClick.AddListener(OnReviewClick);
        bInfoBack.onClick.AddListener(OnInfoBackClick);

        bEndBack.onClick.AddListener(OnEndBackClick);
        bContinue.onClick.AddListener(OnContinueClick);

        bSpeak1.onClick.AddListener(OnSpeak1Click);
        bSpeak2.onClick.AddListener(OnSpeak2Click);
        // Tapping the sentence text plays the first sentence, just like the first speaker button.
        tSen.GetComponent<Button>().onClick.AddListener(OnSpeak1Click);

        bMenu.onClick.AddListener(OnMenu);

        bMem.onClick.AddListener(OnMemClick);
        bUClose.onClick.AddListener(OnUCloseClick);
        bUPost.onClick.AddListener(OnUPostClick);

        // Picks the assistant's animator by name. An unknown name keeps the current controller,
        // and the Welcome event is queued in either case.
        if (Global.User.EnableAssistant == 1)
        {
            if (Global.User.Assistant == "AssistantBobo")
            {
                sA.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("assistant/BoboAnima/bobo") as RuntimeAnimatorController;
            }
            else if (Global.User.Assistant == "AssistantWanzi")
            {
                sA.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("assistant/WanziAnima/wanzi") as RuntimeAnimatorController;
            }
            else if (Global.User.Assistant == "AssistantLily")
            {
                sA.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("assistant/LilyAnima/lily") as RuntimeAnimatorController;
            }

            else if (Global.User.Assistant == "AssistantFuzi")
            {
                sA.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("assistant/FuziAnima/fuzi") as RuntimeAnimatorController;
            }
            SpriteAct.AddEvent("Welcome", 1);

        }


        // With mnemonics disabled the strip is hidden here, and ShowpMem never shows it again.
        if (Global.User.EnableMem == 0)
        {
            pMemShow.SetActive(false);
        }

        //KeyCode.A = 97  A 65
        bA.onClick.AddListener(delegate () { OnClick("ka"); });
        bB.onClick.AddListener(delegate () { OnClick("kb"); });
        bC.onClick.AddListener(delegate () { OnClick("kc"); });
        bD.onClick.AddListener(delegate () { OnClick("kd"); });
        bE.onClick.AddListener(delegate () { OnClick("ke"); });
        bF.onClick.AddListener(delegate () { OnClick("kf"); });
        bG.onClick.AddListener(delegate () { OnClick("kg"); });
        bH.onClick.AddListener(delegate () { OnClick("kh"); });
        bI.onClick.AddListener(delegate () { OnClick("ki"); });

        bJ.onClick.AddListener(delegate () { OnClick("kj"); });
        bK.onClick.AddListener(delegate () { OnClick("kk"); });
        bL.onClick.AddListener(delegate () { OnClick("kl"); });
        bM.onClick.AddListener(delegate () { OnClick("km"); });
        bN.onClick.AddListener(delegate () { OnClick("kn"); });
        bO.onClick.AddListener(delegate () { OnClick("ko"); });
        bP.onClick.AddListener(delegate () { OnClick("kp"); });
        bQ.onClick.AddListener(delegate () { OnClick("kq"); });
        bR.onClick.AddListener(delegate () { OnClick("kr"); });
        bS.onClick.AddListener(delegate () { OnClick("ks"); });

        bT.onClick.AddListener(delegate () { OnClick("kt"); });
        bU.onClick.AddListener(delegate () { OnClick("ku"); });
        bV.onClick.AddListener(delegate () { OnClick("kv"); });
        bW.onClick.AddListener(delegate () { OnClick("kw"); });
        bX.onClick.AddListener(delegate () { OnClick("kx"); });
        bY.onClick.AddListener(delegate () { OnClick("ky"); });
        bZ.onClick.AddListener(delegate () { OnClick("kz"); });
        // Backspace and the letter keys go through OnClick, which adds the idle seconds to the
        // study time before acting on the key.
        bBackspace.onClick.AddListener(delegate () { OnClick("backspace"); });
        bKeySound.onClick.AddListener(OnKeySoundClick);

        // Tapping the card area or the word text plays audio through the "soundword" action. What
        // plays depends on the state.
        pWord.GetComponent<Button>().onClick.AddListener(delegate () { OnClick("soundword"); });
        tWord.GetComponent<Button>().onClick.AddListener(delegate () { OnClick("soundword"); });

        Global.Log("CurrentBoxId " + Global.User.CurrentBoxId.ToString() + " -> CurrentLesson.BoxId " + Global.User.CurrentLesson.BoxId.ToString());
        // The current box follows the lesson's box. AddWordAnima uses it to choose the study mode,
        // and SaveLesson may later change both to 3.
        Global.User.CurrentBoxId = Global.User.CurrentLesson.BoxId;
        // Starts the FixedUpdate timer. CheckTime sets this to 0 on idle and GoOnStudy sets it
        // back to 1.
        Global.UserStatus.BackTimerStatus = 1;

        //Download sound
        Global.Log("=================before Sound.LoadNetAudio() ");

        // Resets the download flag before the coroutine starts. StatePoint runs at once without
        // waiting for the download to finish.
        Sound.IsDownComplete = false;

        StartCoroutine(Sound.DownNetAudio(false));
        StatePoint();
    }

    /// <summary>
    /// Central input funnel. It first adds the seconds since the last input to the daily, per-box
    /// and lesson totals. Then it acts on the code: the one-letter answer codes update the
    /// counters, and "anykey", "soundword", "backspace" and "k"+letter do their actions. Any other
    /// code, such as "mem", "info", "eng 0" or "o", only adds the time.
    /// </summary>
    void OnClick(string bName)
    {
        // Boxes 2 to 5 also feed their own daily total. Any other box id adds only to the overall
        // and lesson timers.
        Global.User.TodayValidSec += ValidCountSec;
        if (Global.User.CurrentLesson.BoxId == 2)
        {
            Global.User.TodayWhiteValidSec += ValidCountSec;
        }
        else if (Global.User.CurrentLesson.BoxId == 3)
        {
            Global.User.TodayYellowValidSec += ValidCountSec;
        }
        else if (Global.User.CurrentLesson.BoxId == 4)
        {
            Global.User.TodayGreenValidSec += ValidCountSec;
        }
        else if (Global.User.CurrentLesson.BoxId == 5)
        {
            Global.User.TodayBlueValidSec += ValidCountSec;
        }

        Global.User.CurrentLesson.LessonTimer += ValidCountSec;
        ValidCountSec = 0;

        // Every answer code calls PlaySound(-1), which stops all three audio sources because no
        // clip id matches -1. Wrong, no and can't-spell answers also count as errors for the
        // assistant.
        if (bName == "w")
        {
            PlaySound(-1);

            Global.User.TodayClickTimes++;
            Global.User.TodayWrongClick++;

            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
        else if (bName == "r")
        {
            PlaySound(-1);

            Global.User.TodayClickTimes++;
            Global.User.TodayRightClick++;
            Global.User.TodayShowWord++;

            Global.UserStatus.AssistantYesNoTimesInLoop++;
        }
        else if (bName == "y")
        {
            PlaySound(-1);

            Global.User.TodayClickTimes++;
            Global.User.TodayYesClick++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
        }
        else if (bName == "n")
        {
            PlaySound(-1);

            Global.User.TodayClickTimes++;
            Global.User.TodayNoClick++;

            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
        else if (bName == "p")
        {
            PlaySound(-1);

            Global.User.TodayClickTimes++;
            Global.User.TodayPassClick++;
            Global.User.TodayShowWord++;
            Global.User.TodayWrongWord++;
        }
        else if (bName == "c")
        {
            // Giving up in guess mode plays the word, which has not been heard in that mode. Other
            // states just stop the audio.
            if (StudyState == STATE_GUESS)
            {
                PlaySound(0);
            }
            else
            {
                PlaySound(-1);
            }

            // Sets the "memorize this word carefully" prompt for the pass screen that follows.
            tPass.text = "请仔细记忆这个单词";
            Global.User.TodayClickTimes++;
            Global.User.TodayCantSpellClick++;

            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
        else if (bName == "s" || bName == "e")
        {
        }
        else if (bName == "anykey")
        {//push any key to next
            // Skips the letter animation. StateShow stops the AddWordAnima coroutine, so no more
            // letters appear.
            pAnima.SetActive(false);
            StateShow();
        }
        else if (bName == "soundword")
        {
            // In fill mode selectEngId picks what plays: -1 plays the word, 0 plays the first
            // sentence, 1 plays the second.
            if (StudyState == STATE_FILL)//fill in sentence
            {
                if (selectEngId == -1)
                {
                    PlaySound(0);
                }
                else if (selectEngId == 0)
                {
                    PlaySound(selectEngId + 1);
                }
                else if (selectEngId == 1)
                {
                    PlaySound(selectEngId + 1);
                }
            }
            else if (StudyState == STATE_GUESS)//guess word
            {
                //nothing to sound
            }
            else
            {
                PlaySound(0);
            }
        }
        else if (bName == "backspace")
        {
            // Backspace works only in the typing states. It walks back from the end to the last
            // character that differs, ignoring case, from fillContent, and resets it to '_'. With
            // fillContent "c__" and tWord "ca_", index 2 matches and index 1 differs, so the text
            // goes back to "c__". Letters given in the pattern always match fillContent, so they
            // are never erased.
            if (StudyState == STATE_SPELL || StudyState == STATE_GUESS || StudyState == STATE_FILL)
            {
                Global.Log("tWord.text:" + tWord.text);

                if (keySound)
                {
                    AndroidNativeAudio.play(KeySoundFileId, 1f, -1f, 1, 0, 1f);
                }
                currentIndexOfSen = tWord.text.Length - 1;
                while (currentIndexOfSen > -1)
                {
                    if (tWord.text[currentIndexOfSen].ToString().ToLower() != fillContent[currentIndexOfSen].ToString().ToLower())
                    {
                        tWord.text = tWord.text.Substring(0, currentIndexOfSen) + "_" + tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
                        break;
                    }
                    currentIndexOfSen--;
                }
            }
        }
        else if (bName.Length == 2)
        {
            // Takes the character after "k". Uppercase codes 65 to 90 get 32 added, so "kA"
            // becomes 97 ('a'). Names longer than two characters, as when several keys arrive in
            // one frame, do not reach this branch.
            int keyCode = bName[1];
            Global.Log("OnClick Studystate " + StudyState.ToString() + " press board key is not null" + keyCode.ToString());

            if (64 < keyCode && keyCode < 91)
            {
                keyCode += 32;
            }
            OnKeyClick(keyCode);
        }
    }

    /// <summary>
    /// Uses the "eng 0" code so the idle time is added before the first sentence plays.
    /// </summary>
    void OnSpeak1Click()
    {
        OnClick("eng 0");
        PlaySound(1);
    }
    void OnSpeak2Click()
    {
        OnClick("eng 1");
        PlaySound(2);
    }

    /// <summary>
    /// Records a correct answer. If WordSort now counts the word as remembered, it is added to the
    /// lesson's complete list and to the converted-word count before the next word.
    /// </summary>
    void OnRightClick()
    {
        OnClick("r");
        WordSort.SetResult(AppData.CurrentWord.WordId, true);
        if (WordSort.IsWordRemember(AppData.CurrentWord.WordId))
        {
            Global.User.CurrentLesson.CompleteWordList.Add(AppData.CurrentWord.WordId);
            Global.AddConverWord(AppData.CurrentWord.WordId);
        }

        StatePoint();
    }

    /// <summary>
    /// Records a failure and stays on the word with the pass screen.
    /// </summary>
    void OnWrongClick()
    {
        OnClick("w");
        tPass.text = "请仔细记忆这个单词";
        WordSort.SetResult(AppData.CurrentWord.WordId, false);
        StatePass();
    }

    /// <summary>
    /// Moves on without calling WordSort.SetResult, so this click adds no right or wrong result.
    /// </summary>
    void OnPassClick()
    {
        OnClick("p");
        StatePoint();
    }
    /// <summary>
    /// "Can't spell": counted as an error, recorded as a failure, then the answer is shown.
    /// </summary>
    void OnSpellClick()
    {
        OnClick("c");
        WordSort.SetResult(AppData.CurrentWord.WordId, false);
        StatePass();
    }

    /// <summary>
    /// Like OnRightClick, but it shows the pass screen instead of moving on. A word remembered in
    /// box 5 also raises today's completed-word count.
    /// </summary>
    void SpellRight() { 
        OnClick("s");
        WordSort.SetResult(AppData.CurrentWord.WordId, true);
        if (WordSort.IsWordRemember(AppData.CurrentWord.WordId))
        {
            Global.User.CurrentLesson.CompleteWordList.Add(AppData.CurrentWord.WordId);
            Global.AddConverWord(AppData.CurrentWord.WordId);
            if (Global.User.CurrentBoxId == 5)
            {
                Global.User.TodayCompleteWord++;
            }
        }
        StatePass();
    }
    /// <summary>
    /// Runs after the third wrong attempt. It records a failure and shows the answer on the pass
    /// screen.
    /// </summary>
    void SpellWrong()
    {
        OnClick("e");
        WordSort.SetResult(AppData.CurrentWord.WordId, false);
        StatePass();
    }


    /// <summary>
    /// Turns off the study panels. StatePoint calls it first and then enables what the next word
    /// needs.
    /// </summary>
    void HideAll()
    {
        Global.Log("Func HideAll");
        pPoint.SetActive(false);
        pAnima.SetActive(false);
        tSec.gameObject.SetActive(false);
        pShow.SetActive(false);
        vExplain.gameObject.SetActive(false);
        pExplain.SetActive(false);
        pPass.SetActive(false);
        pSpell.SetActive(false);
        bBack.gameObject.SetActive(false);
        ShowpMem(false);
        bInfo.gameObject.SetActive(false);
        pWord.SetActive(false);
        pMain.SetActive(false);
        pMem.SetActive(false);
        pEnd.SetActive(false);
        pReview.SetActive(false);
        pBoard.SetActive(false);
        tWord.gameObject.SetActive(false);

    }

    /// <summary>
    /// End of the word queue. A first-round lesson in box 2 is saved and continued in box 3 by
    /// SaveLesson. Any other lesson shows the statistics with a back button, which saves through
    /// OnEndBackClick.
    /// </summary>
    void StateEnd()
    {
        Global.Log("Func StateEnd");
        StudyState = STATE_END;
        HideAll();

        if (Global.User.CurrentBoxId == 2)
        {
            if (Global.User.CurrentLesson.StudyLoop == 0)
            {
                modalWaitting.Show("正在保存数据，请稍候...");
                // Stops the animation and any pending AddMem before the save, so no coroutine from
                // this screen runs during it.
                StopAllCoroutines();
                StartCoroutine(SaveLesson(1));
                return;
            }
        }
        pEnd.SetActive(true);

        float TodayStudyMinute, TodayValidMinute, TodayExamMinute, TotalStudyMinute, TotalValidMinute, TotalExamMinute;
        int TodayWordCount, TotalWordCount;
        float TodayStudyConvert, TotalStudyConvert;
        float TodayValidRate, TotalValidRate;

        // Times are stored in seconds and shown in minutes rounded to one place. Totals add
        // today's values to the stored totals.
        TodayStudyMinute = Global.User.TodayStudySec / 60f;
        TodayValidMinute = Global.User.TodayValidSec / 60f;
        TodayExamMinute = Global.User.TodayExamSec / 60f;

        TotalStudyMinute = (Global.User.TotalStudySec + Global.User.TodayStudySec) / 60f;
        TotalValidMinute = (Global.User.TotalValidSec + Global.User.TodayValidSec) / 60f;
        TotalExamMinute = (Global.User.TotalExamSec + Global.User.TodayExamSec) / 60f;

        TodayWordCount = Global.User.TodayCompleteWord;
        TotalWordCount = Global.User.TotalCompleteWord + Global.User.TodayCompleteWord;

        TodayStudyConvert = 0;
        TotalStudyConvert = 0;

        if (Global.User.TodayStudySec != 0)
        {
            TodayStudyConvert = Global.User.TodayConvertWord * 60f / Global.User.TodayStudySec;
        }
        if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0)
        {
            TotalStudyConvert =(Global.User.TotalConvertWord + Global.User.TodayConvertWord) * 60f / (Global.User.TotalStudySec + Global.User.TodayStudySec);
        }

        // Focus rate is valid time plus exam time over study time. For example, 1200 s valid, 300
        // s exam and 1800 s study give 83.3%. Both rates stay 0 when their study time is 0, which
        // avoids dividing by zero.
        TodayValidRate = 0;
        TotalValidRate = 0;
        if (Global.User.TodayStudySec != 0)
        {
            TodayValidRate = (Global.User.TodayValidSec + Global.User.TodayExamSec) * 100f / Global.User.TodayStudySec;
        }
        if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0)
        {
            TotalValidRate = (Global.User.TotalValidSec + Global.User.TotalExamSec + Global.User.TodayValidSec + Global.User.TodayExamSec) * 100f / (Global.User.TotalStudySec + Global.User.TodayStudySec);
        }

        tEndTip.text = "您今日使用时间为" + System.Math.Round(TodayStudyMinute, 1).ToString()
            + "分\n您今日有效学习时间为" + System.Math.Round(TodayValidMinute, 1).ToString()
            + "分\n您今日测试时间为" + System.Math.Round(TodayExamMinute, 1).ToString()
            + "分\n您今日掌握单词为" + TodayWordCount.ToString()
            + "个\n您今日专注度为" + System.Math.Round(TodayValidRate, 1).ToString() + "%"
            + "\n-----\n您总计使用时间为" + System.Math.Round(TotalStudyMinute, 1).ToString()
            + "分\n您总计有效学习时间为" + System.Math.Round(TotalValidMinute, 1).ToString()
            + "分\n您总计测试时间为" + System.Math.Round(TotalExamMinute, 1).ToString()
            + "分\n您总计掌握单词为" + TotalWordCount.ToString()
            + "个\n您总计专注度为" + System.Math.Round(TotalValidRate, 1).ToString()
            + "%\n";

        bEndBack.gameObject.SetActive(true);
        tEndBack.gameObject.SetActive(true);
        bContinue.gameObject.SetActive(false);
        tContinue.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reports the picked mnemonic to wordmem.php with action "add". SelectMemId is cleared once
    /// the request is built, so StatePoint and CompleteAnima do not count the same pick twice.
    /// Errors are only logged.
    /// </summary>
    IEnumerator AddMem()
    {
        JSONStr jStr = new JSONStr();
        jStr.Add("act", "add");
        jStr.Add("id", Global.User.UserId.ToString());
        jStr.Add("pwd", Global.User.PassWord);
        jStr.Add("mem_id", SelectMemId.ToString());
        string wwwServer = Global.Server + "wordmem.php";
        Global.Log("Wordmem:" + wwwServer);
        WWW www = AppData.POST(wwwServer, jStr);
        SelectMemId = 0;
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
        }
        else
        {
            Global.Log("Wordmem adduse ret: " + www.text.Trim());

            JSONNode node = JSON.Parse(www.text.Trim());

            int result = node["error"].AsInt;
        }
    }

    /// <summary>
    /// Save sequence: first the day statistics, then the lesson record, then the book record is
    /// reloaded and lessons re-sorted. With isBack 1 it returns to the main scene. Otherwise it
    /// starts a box-3 round of the same lesson and shows the statistics with a continue button.
    /// </summary>
    IEnumerator SaveLesson(int isComplete, int isBack = 0)
    {
        Global.Log("SaveLesson: " + isComplete.ToString());
        WWW www = Global.SaveUserDayStatistic(1);
        
        yield return www;
        Global.Log("SaveUserDayStatistic return - " + www.text);

        JSONNode node;

        // A failed request is only logged, as an error reply is, and the save goes on.
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
        }
        else
        {
            node = JSON.Parse(www.text.Trim());

            if (node["error"].AsInt != 0)
            {
                Global.Log("SaveUserDayStatistic error - " + www.text.Trim());
            }
        }

        if (isComplete == 1)
        {
            // The box id is read before SetLessonComplete changes it, so the record gets both the
            // old box and the promoted lesson.
            int old_box_Id = Global.User.CurrentLesson.BoxId;
            SetLessonComplete(Global.User.CurrentLesson);
            www = Global.SaveLessonRecord(1, old_box_Id);
        }
        else
        {
            www = Global.SaveLessonRecord(0, 0);
        }

        yield return www;
        Global.Log("SaveLessonRecord return - " + www.text);

        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
        }
        else
        {
            node = JSON.Parse(www.text.Trim());
        }

        // Clears the lesson-in-box list before the book record is reloaded and sorted again.
        AppData.LessonInBox.Clear();

        string wwwServer;
        JSONStr jStr;

        wwwServer = Global.Server + "userstudy.php";

        jStr = new JSONStr();
        jStr.Add("act", "load");
        jStr.Add("id", Global.User.UserId.ToString());
        jStr.Add("pwd", Global.User.PassWord);
        jStr.Add("book", Global.User.CurrentBookId.ToString());
        jStr.Add("major_ver", Global.MajorVer.ToString());
        jStr.Add("minor_ver", Global.MinorVer.ToString());
        jStr.Add("revision_ver", Global.RevisionVer.ToString());
        jStr.Add("client_type", Global.ClinetType.ToString());
        Global.Log("LoadBookRecord:" + wwwServer);
        www = AppData.POST(wwwServer, jStr);
        yield return www;
        Global.Log("LoadBookRecord return" + www.text.Trim());
        Global.LoadBookRecord(www.text);

        AppData.SortLessonInBox();
        AppData.SetLessonAbleStudy();

        // Leaving the scene: a completed lesson is no longer current, and native audio is released
        // before "main" loads.
        if (isBack == 1)
        {
            if (isComplete ==1)
            {
                Global.User.CurrentLesson = null;
                Global.User.CurrentBoxId = 0;
            }

            foreach (AppData.LessonInfo Lesson in AppData.LessonList)
            {
                if (Lesson.BookId == Global.User.CurrentBookId)
                {
                    Global.Log("book_id:" + Lesson.BookId.ToString()
                        + " lesson_id:" + Lesson.LessonId.ToString()
                        + " box_id:" + Lesson.BoxId.ToString()
                        + " study_loop:" + Lesson.StudyLoop.ToString());
                }
            }

            AndroidNativeAudio.unload(KeySoundFileId);
            AndroidNativeAudio.releasePool();
            Application.LoadLevel("main");

            yield break;
        }

        // Continuing in the same scene: the lesson moves to box 3 (spelling), and its unfinished
        // words become the new study list.
        Global.User.CurrentBoxId = 3;

        AppData.StudyWordList.Clear();
        // The loop below reads CurrentLesson, so a null lesson stops the coroutine with the
        // waiting panel still open.
        if (Global.User.CurrentLesson == null)
        {
            Global.Error("CurrentLesson is null!");
            yield break;
        }
        foreach (AppData.LessonInfo.TinyWordInfo WordInfo in Global.User.CurrentLesson.WordList)
        {
            if (!Global.User.CurrentLesson.IsWordComplete(WordInfo.WordId))
            {
                AppData.StudyWordList.Add(WordInfo.WordId);
            }
        }

        Global.User.CurrentLesson.BoxId = 3;
        // WordSort is set up again for the box-3 list, so the next GetNextWord serves these words.
        WordSort.InitWord(Global.User.CurrentLesson, Global.User.TrueMemoryEngine);


        Global.Log("CurrentBoxId " + Global.User.CurrentBoxId.ToString() 
            + " -> Global.User.CurrentLesson.BoxId:" + Global.User.CurrentLesson.BoxId.ToString());

        // Same statistics as StateEnd, but continue is shown instead of back. OnContinueClick then
        // starts the box-3 round with StatePoint.
        pEnd.SetActive(true);

        float TodayStudyMinute, TodayValidMinute, TodayExamMinute, TotalStudyMinute, TotalValidMinute, TotalExamMinute;
        int TodayWordCount, TotalWordCount;
        float TodayStudyConvert, TotalStudyConvert;
        float TodayValidRate, TotalValidRate;

        TodayStudyMinute = Global.User.TodayStudySec / 60f;
        TodayValidMinute = Global.User.TodayValidSec / 60f;
        TodayExamMinute = Global.User.TodayExamSec / 60f;

        TotalStudyMinute = (Global.User.TotalStudySec + Global.User.TodayStudySec) / 60f;
        TotalValidMinute = (Global.User.TotalValidSec + Global.User.TodayValidSec) / 60f;
        TotalExamMinute = (Global.User.TotalExamSec + Global.User.TodayExamSec) / 60f;

        TodayWordCount = Global.User.TodayCompleteWord;
        TotalWordCount = Global.User.TotalCompleteWord + Global.User.TodayCompleteWord;

        TodayStudyConvert = 0;
        TotalStudyConvert = 0;

        if (Global.User.TodayStudySec != 0)
        {
            TodayStudyConvert = Global.User.TodayConvertWord * 60f / Global.User.TodayStudySec;
        }
        if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0)
        {
            TotalStudyConvert = (Global.User.TotalConvertWord + Global.User.TodayConvertWord) * 60f / (Global.User.TotalStudySec + Global.User.TodayStudySec);
        }

        TodayValidRate = 0;
        TotalValidRate = 0;
        if (Global.User.TodayStudySec != 0)
        {
            TodayValidRate = (Global.User.TodayValidSec + Global.User.TodayExamSec) * 100f / Global.User.TodayStudySec;
        }
        if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0) 
        {
            TotalValidRate = (Global.User.TotalValidSec + Global.User.TotalExamSec + Global.User.TodayValidSec + Global.User.TodayExamSec) * 100f / (Global.User.TotalStudySec + Global.User.TodayStudySec);
        }

        tEndTip.text = "您今日使用时间为" + System.Math.Round(TodayStudyMinute, 1).ToString()
            + "分\n您今日有效学习时间为" + System.Math.Round(TodayValidMinute, 1).ToString()
            + "分\n您今日测试时间为" + System.Math.Round(TodayExamMinute, 1).ToString()
            + "分\n您今日掌握单词为" + TodayWordCount.ToString()
            + "个\n您今日专注度为" + System.Math.Round(TodayValidRate, 1).ToString() + "%"
            + "\n-----\n您总计使用时间为" + System.Math.Round(TotalStudyMinute, 1).ToString()
            + "分\n您总计有效学习时间为" + System.Math.Round(TotalValidMinute, 1).ToString()
            + "分\n您总计测试时间为" + System.Math.Round(TotalExamMinute, 1).ToString()
            + "分\n您总计掌握单词为" + TotalWordCount.ToString()
            + "个\n您总计专注度为" + System.Math.Round(TotalValidRate, 1).ToString()
            + "%\n";

        bEndBack.gameObject.SetActive(false);
        tEndBack.gameObject.SetActive(false);
        bContinue.gameObject.SetActive(true);
        tContinue.gameObject.SetActive(true);

        modalWaitting.ClosePanel();
    }

    /// <summary>
    /// Moves a finished lesson to its next box by study loop and book type. For new words in book
    /// type 0: 0, 1, 2 go to 3, then 3 to 4, 4 to 5, 5 to 6, and 6 back to 3. Type 1 sends 0 to 3
    /// to box 4, 4 to 6 when DifficultVocabulary and FocusList are both empty or to 5 otherwise, 5
    /// to 6, and 6 to 3. Other book types and box ids are left as they are.
    /// </summary>
    void SetLessonComplete(AppData.LessonInfo lessonInfo)
    {
        if (lessonInfo.StudyLoop == 0)//new word
        {
            if (lessonInfo.BookType == 0)
            {
                if (lessonInfo.BoxId == 0
                    || lessonInfo.BoxId == 1
                    || lessonInfo.BoxId == 2)
                {
                    lessonInfo.BoxId = 3;
                }
                else if (lessonInfo.BoxId == 3)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 4)
                {
                    lessonInfo.BoxId = 5;
                }
                else if (lessonInfo.BoxId == 5)
                {
                    lessonInfo.BoxId = 6;
                }
                else if (lessonInfo.BoxId == 6)
                {
                    lessonInfo.BoxId = 3;
                }
            }
            if (lessonInfo.BookType == 1)
            {
                if (lessonInfo.BoxId == 0
                    || lessonInfo.BoxId == 1
                    || lessonInfo.BoxId == 2)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 3)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 4)
                {
                    if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0)
                    {
                        lessonInfo.BoxId = 6;
                    }
                    else
                    {
                        lessonInfo.BoxId = 5;
                    }
                }
                else if (lessonInfo.BoxId == 5)
                {
                    lessonInfo.BoxId = 6;
                }
                else if (lessonInfo.BoxId == 6)
                {
                    lessonInfo.BoxId = 3;
                }
            }
        }
        else //Review Words
        {
            // For review of type 0, boxes 0 to 2 go to 4 when the two lists are empty and to 3
            // otherwise. The other boxes follow the type-1 rules. Type-1 review uses the same
            // table as type-1 new words.
            if (lessonInfo.BookType == 0)
            {

                if (lessonInfo.BoxId == 0 || lessonInfo.BoxId == 1 || lessonInfo.BoxId == 2)
                {
                    if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0)
                    {
                        lessonInfo.BoxId = 4;
                    }
                    else
                    {
                        lessonInfo.BoxId = 3;
                    }
                }
                else if (lessonInfo.BoxId == 3)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 4)
                {
                    if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0)
                    {
                        lessonInfo.BoxId = 6;
                    }
                    else
                    {
                        lessonInfo.BoxId = 5;
                    }
                }
                else if (lessonInfo.BoxId == 5)
                {
                    lessonInfo.BoxId = 6;
                }
                else if (lessonInfo.BoxId == 6)
                {
                    lessonInfo.BoxId = 3;
                }
            }
            else if (lessonInfo.BookType == 1)
            {
                if (lessonInfo.BoxId == 0
                    || lessonInfo.BoxId == 1
                    || lessonInfo.BoxId == 2)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 3)
                {
                    lessonInfo.BoxId = 4;
                }
                else if (lessonInfo.BoxId == 4)
                {
                    if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0)
                    {
                        lessonInfo.BoxId = 6;
                    }
                    else
                    {
                        lessonInfo.BoxId = 5;
                    }
                }
                else if (lessonInfo.BoxId == 5)
                {
                    lessonInfo.BoxId = 6;
                }
                else if (lessonInfo.BoxId == 6)
                {
                    lessonInfo.BoxId = 3;
                }
            }
        }

        // The complete list is cleared so the next round counts from zero.
        lessonInfo.CompleteWordList.Clear();
    }

    /// <summary>
    /// Returns 1 and sets AppData.CurrentWord. It returns 0 when WordSort has no more words (id 0)
    /// or when the id is not in the loaded data. StatePoint treats both cases as the end.
    /// </summary>
    int GetNextWord()
    {
        int tmpWordId = WordSort.GetNextWord();
        if (tmpWordId == 0)
        {
            Global.Log("WordSort.GetNextWord - 0 ,process end!!!");
            return 0;
        }

        AppData.CurrentWord = AppData.GetWordById(tmpWordId);
        if (AppData.CurrentWord == null)
        {
            Global.Error("CurrentWordId Error!!!!  "
                + "GetWordById()  can't find wordid " + tmpWordId.ToString()
                + " in lessonid " + Global.User.CurrentLesson.LessonId.ToString()
                  + " bookid " + Global.User.CurrentBookId.ToString()
                );
            return 0;
        }
        Global.Log("GetNextWord - " + AppData.CurrentWord.Word);

        return 1;
    }

    /// <summary>
    /// Yes/no check with a 5-second countdown. When it runs out, CheckRemain shows "timeout" on the
    /// pass screen without recording a result. The word shows as cards in pWord, so tWord is
    /// hidden.
    /// </summary>
    void StateShow()
    {
        Global.Log("Func StateShow");
        StudyState = STATE_SHOW;
        PlaySound(0);
        tWord.gameObject.SetActive(false);
        StopCoroutine("AddWordAnima");
        pWord.SetActive(true);
        pShow.SetActive(true);
        RemainMS = 5;
        tSec.text = RemainMS.ToString();
        tSec.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the next queued assistant event, if there is one. It replaces %nickname% with the
    /// nickname, or the user name when the nickname is empty, and %title% with the user's title.
    /// CheckTime calls it every 20 seconds.
    /// </summary>
    void ShowAssistant()
    {
        if (Global.User.EnableAssistant == 0)
        {
            return;
        }
        
        SpriteAct.SpriteEvent spriteEvent;

        spriteEvent = SpriteAct.GetAct();
        if (spriteEvent != null)
        {
            sA.SetActive(true);
            sA.GetComponent<Animator>().Play(spriteEvent.ActionName);
            string s = "";
            if (Global.User.NickName == "")
            {
                s = Global.User.UserName;
            }
            else
            {
                s = Global.User.NickName;
            }
            tTalk.text = spriteEvent.Words.Replace("%nickname%", s).Replace("%title%", Global.User.Title);

        }
    }

    /// <summary>
    /// Runs once per second. It counts study time, pauses after 60 idle seconds, posts break, tired
    /// and milestone events for the assistant, and every 20 seconds lets ShowAssistant speak.
    /// </summary>
    void CheckTime()
    {
        Global.UserStatus.BackTimerSec++;
        Global.UserStatus.BackTimerValidSec++;

        ValidCountSec++;

        // After 60 seconds without input, the timer stops (FixedUpdate returns while the status is
        // 0), the loop counters reset, one of four break messages plays in turn, and a modal waits
        // for GoOnStudy.
        if (ValidCountSec >= 60)//长间隔没动
        {
            Global.UserStatus.BackTimerStatus = 0;

            Global.UserStatus.AssistantTotalTimesInLoop = 0;
            Global.UserStatus.AssistantErrorTimesInLoop = 0;
            Global.UserStatus.AssistantYesNoTimesInLoop = 0;

            if (Global.UserStatus.AssistantBreakTimes == 0)
            {
                SpriteAct.AddEvent("Break1",1);
                Global.UserStatus.AssistantBreakTimes = 1;
            }
            else if (Global.UserStatus.AssistantBreakTimes == 1)
            {
                SpriteAct.AddEvent("Break2",1);
                Global.UserStatus.AssistantBreakTimes = 2;
            }
            else if (Global.UserStatus.AssistantBreakTimes == 2)
            {
                SpriteAct.AddEvent("Break3",1);
                Global.UserStatus.AssistantBreakTimes = 3;
            }
            else if (Global.UserStatus.AssistantBreakTimes == 3)
            {
                SpriteAct.AddEvent("Break4",1);
                Global.UserStatus.AssistantBreakTimes = 0;
            }

            modalPanel.ChoiceOne("您长时间没有操作，计时暂停", "确定", GoOnStudy);
            return;
        }
        else if (Global.UserStatus.BackTimerValidSec >= 300)//5分钟
        {
            Global.UserStatus.BackTimerValidSec = 0;
            if (Global.UserStatus.AssistantTotalTimesInLoop < 15)
            {
                if (Global.UserStatus.AssistantTiredTimes == 0)
                {
                    SpriteAct.AddEvent("Tired1",1);
                    Global.UserStatus.AssistantTiredTimes = 1;
                }
                else if (Global.UserStatus.AssistantTiredTimes == 1)
                {
                    SpriteAct.AddEvent("Tired2",1);
                    Global.UserStatus.AssistantTiredTimes = 2;
                }
                else if (Global.UserStatus.AssistantTiredTimes == 2)
                {
                    SpriteAct.AddEvent("Tired3",1);
                    Global.UserStatus.AssistantTiredTimes = 3;
                }
                else if (Global.UserStatus.AssistantTiredTimes == 3)
                {
                    SpriteAct.AddEvent("Tired4",1);
                    Global.UserStatus.AssistantTiredTimes = 0;
                }
            }
            else if (((double)Global.UserStatus.AssistantErrorTimesInLoop / Global.UserStatus.AssistantTotalTimesInLoop) > 0.6)
            {
                if (Global.UserStatus.AssistantTiredShortTimes == 0)
                {
                    SpriteAct.AddEvent("TiredShort1",1);
                    Global.UserStatus.AssistantTiredShortTimes = 1;
                }
                else if (Global.UserStatus.AssistantTiredShortTimes == 1)
                {
                    SpriteAct.AddEvent("TiredShort2",1);
                    Global.UserStatus.AssistantTiredShortTimes = 2;
                }
                else if (Global.UserStatus.AssistantTiredShortTimes == 2)
                {
                    SpriteAct.AddEvent("TiredShort3",1);
                    Global.UserStatus.AssistantTiredShortTimes = 0;
                }
            }

            Global.UserStatus.AssistantTotalTimesInLoop = 0;
            Global.UserStatus.AssistantErrorTimesInLoop = 0;
            Global.UserStatus.AssistantYesNoTimesInLoop = 0;
        }

        if ((Global.UserStatus.BackTimerSec % 20 )== 0)
        {
            ShowAssistant();
        }

        // Study milestones at 30, 60 and 120 valid minutes each fire once in order. The return
        // skips the error check for that tick.
        if (Global.UserStatus.AssistantStudyHardMode == 0)
        {
            if (Global.User.TodayValidSec >= 30 * 60)
            {
                SpriteAct.AddEvent("StudyHard30",1);
                Global.UserStatus.AssistantStudyHardMode++;
                return;
            }
        }
        else if (Global.UserStatus.AssistantStudyHardMode == 1)
        {
            if (Global.User.TodayValidSec >= 60 * 60)
            {
                SpriteAct.AddEvent("StudyHard60",1);
                Global.UserStatus.AssistantStudyHardMode++;
                return;
            }
        }
        else if (Global.UserStatus.AssistantStudyHardMode == 2)
        {
            if (Global.User.TodayValidSec >= 120 * 60)
            {
                SpriteAct.AddEvent("StudyHard120",1);
                Global.UserStatus.AssistantStudyHardMode++;
                return;
            }
        }

        // Fires once when total errors reach 500.
        if (Global.UserStatus.AssistantErrorToMany == 0)
        {
            if (Global.UserStatus.AssistantTotalErrorTimes >= 500)
            {
                SpriteAct.AddEvent("StudyHard500",1);
                Global.UserStatus.AssistantErrorToMany = 1;
            }
        }
    }

    /// <summary>
    /// Counts each fixed step as 20 ms, which matches a 0.02 s fixed timestep. Every 1000 ms it
    /// runs one second of CheckTime and CheckRemain. Resetting to 0 drops any leftover time.
    /// </summary>
    void FixedUpdate()
    {

        if (Global.UserStatus.BackTimerStatus == 0)
        {
            return;
        }
        tmpMilliSec += 20;
        if (tmpMilliSec >= 1000)
        {
            tmpMilliSec = 0;
            CheckTime();
            CheckRemain();
        }
    }

    /// <summary>
    /// Countdown tick. In the typing states, reaching 0 records a failure and shows the answer. The
    /// "o" code only adds the time. In the yes/no state it shows the timeout without a result.
    /// Other states ignore it.
    /// </summary>
    void CheckRemain()
    {
        if (RemainMS == 0)
        {
            return;
        }

        RemainMS--;

        tSec.text = RemainMS.ToString();

        if (RemainMS == 0)
        {
            if (StudyState == STATE_SPELL || StudyState == STATE_FILL || StudyState == STATE_GUESS)
            {
                OnClick("o");
                WordSort.SetResult(AppData.CurrentWord.WordId, false);
                StatePass();
            }
            else if (StudyState == STATE_SHOW)
            {
                tPass.text = "超时!";
                StatePass();
            }
        }
    }

    /// <summary>
    /// Resumes after the idle modal. ValidCountSec resets so the idle minute is not counted as
    /// study time.
    /// </summary>
    void GoOnStudy()
    {
        modalPanel.ClosePanel();
        Global.UserStatus.BackTimerStatus = 1;
        ValidCountSec = 0;
    }

    /// <summary>
    /// Outside box 2, the word goes into tWord with a size set by its length, while box 2 shows it
    /// as cards. Up to two example sentences are shown with their brackets removed, and the second
    /// speaker appears only when a second sentence exists.
    /// </summary>
    void ShowWord()
    {
        if (Global.User.CurrentBoxId != 2)
        {
            tWord.text = AppData.CurrentWord.Word;
            tWord.gameObject.SetActive(true);

            if (AppData.CurrentWord.Word.Length > 120)
            {
                tWord.fontSize = MiniSize;
            }
            else if (AppData.CurrentWord.Word.Length > 50)
            {
                tWord.fontSize = MidSize;
            }
            else
            {
                tWord.fontSize = MaxSize;
            }
        }

        if (AppData.CurrentWord.SenList.Count == 0)
        {
            pSen.SetActive(false);
            return;
        }

        pSen.SetActive(true);
        tSen.text = "例句1：\n" + AppData.CurrentWord.SenList[0].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[0].Chn;
        if (AppData.CurrentWord.SenList.Count > 1)
        {
            bSpeak2.gameObject.SetActive(true);
            tSen.text += "\n\n例句2：\n" + AppData.CurrentWord.SenList[1].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[1].Chn;
        }
        else
        {
            bSpeak2.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// The UK transcription is used first, then the US one. If both are empty the line stays blank.
    /// The width is computed from the card widths in box 2 and from tWord otherwise, and is only
    /// logged.
    /// </summary>
    void SetIpaExplain()
    {
        float wordWidth = 0;

        if (Global.User.CurrentBoxId == 2)
        {
            foreach (float width in WList)
            {
                wordWidth += width;
            }
        }
        else
        {
            wordWidth = tWord.preferredWidth;
        }

        tIpa.text = "";
        if (AppData.CurrentWord.Ipauk != "")
        {
            tIpa.text = "/" + AppData.CurrentWord.Ipauk + "/";
        }
        else if (AppData.CurrentWord.Ipaus != "")
        {
            tIpa.text = "/" + AppData.CurrentWord.Ipaus + "/";
        }

        tExplain.text = "";
        tExplain.text += AppData.CurrentWord.Explain;
        vExplain.gameObject.SetActive(true);

        Global.Log("SetIpaExplain w:" + wordWidth.ToString());
    }

    /// <summary>
    /// Screen after "yes". The mnemonic area gets height 255 when mnemonics are on, and is
    /// stretched to 1280 with the bottom part hidden when they are off.
    /// </summary>
    void StateExplain()
    {
        Global.Log("Func StateExplain");
        StudyState = STATE_EXPLAIN;
        StopCoroutine("AddWordAnima");
        ShowWord();
        tSec.gameObject.SetActive(false);
        pShow.SetActive(false);
        bBack.gameObject.SetActive(true);
        ShowpMem(true);
        bInfo.gameObject.SetActive(true);
        pExplain.SetActive(true);
        pMain.SetActive(true);

        if (Global.User.EnableMem == 1)
        {
             pMem.SetActive(true);
             dMemTop.GetComponentInChildren<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 255);
             dMemBottom.SetActive(true);
        }
        else
        {
            pMem.SetActive(true);
            dMemTop.GetComponentInChildren<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1280);
            dMemBottom.SetActive(false);
        }

        pBoard.SetActive(false);
        SetIpaExplain();
    }

    /// <summary>
    /// Common result screen after any answer. The caller sets tPass first. Its layout matches
    /// StateExplain, with a 300-high mnemonic area.
    /// </summary>
    void StatePass()
    {
        Global.Log("Func StatePass");
        StudyState = STATE_PASS;
        tSec.gameObject.SetActive(false);
        StopCoroutine("AddWordAnima");
        ShowWord();
        pSpell.SetActive(false);
        pShow.SetActive(false);
        pExplain.SetActive(false);
        pPass.SetActive(true);
        tSpell.gameObject.SetActive(false);
        bBack.gameObject.SetActive(true);
        ShowpMem(true);
        bInfo.gameObject.SetActive(true);
        pMain.SetActive(true);

        if (Global.User.EnableMem == 1)
        {
            pMem.SetActive(true);
            dMemTop.GetComponentInChildren<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 300);
            dMemBottom.SetActive(true);
        }
        else
        {
            pMem.SetActive(true);
            dMemTop.GetComponentInChildren<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1280);
            dMemBottom.SetActive(false);
        }

        pBoard.SetActive(false);

        SetIpaExplain();
    }

    /// <summary>
    /// StudyState must be set before SetWord, which builds the pattern for the current state. The
    /// time limit is 30 s, or 50 s for words over 7 characters: "apple" gets 30, "beautiful" gets
    /// 50.
    /// </summary>
    void StateSpell()
    {
        Global.Log("Func StateSpell");
        StudyState = STATE_SPELL;
        StopCoroutine("AddWordAnima");
        SetWord();
        PlaySound(0);
        pSpell.SetActive(true);
        RemainMS = 30;
        if (AppData.CurrentWord.Word.Length > 7)
        {
            RemainMS = 50;
        }
        tSec.text = RemainMS.ToString();
        tSec.gameObject.SetActive(true);
        vExplain.gameObject.SetActive(true);
        tWord.gameObject.SetActive(true);
        pBoard.SetActive(true);
    }

    /// <summary>
    /// Same as spelling but every letter is hidden and no audio plays. "soundword" is also silent
    /// in this state.
    /// </summary>
    void StateGuess()
    {
        Global.Log("Func StateGuess");
        StudyState = STATE_GUESS;
        StopCoroutine("AddWordAnima");
        SetWord();
        pSpell.SetActive(true);
        RemainMS = 30;
        if (AppData.CurrentWord.Word.Length > 7)
        {
            RemainMS = 50;
        }
        tSec.text = RemainMS.ToString();
        tSec.gameObject.SetActive(true);
        vExplain.gameObject.SetActive(true);
        tWord.gameObject.SetActive(true);
        pBoard.SetActive(true);
    }

    /// <summary>
    /// The sound plays after SetWord so that selectEngId already points at the chosen sentence or
    /// at the word.
    /// </summary>
    void StateFill()
    {
        Global.Log("Func StateFill");
        StudyState = STATE_FILL;
        StopCoroutine("AddWordAnima");
        SetWord();
        OnClick("soundword");
        pSpell.SetActive(true);
        RemainMS = 30;
        if (AppData.CurrentWord.Word.Length > 7)
        {
            RemainMS = 50;
        }
        tSec.text = RemainMS.ToString();
        tSec.gameObject.SetActive(true);
        vExplain.gameObject.SetActive(true);
        tWord.gameObject.SetActive(true);
        pBoard.SetActive(true);
    }

    /// <summary>
    /// Builds the blank pattern in tWord for the current typing state, and sets originContent and
    /// fillContent. Non-letters stay visible everywhere, and a one-character word becomes a single
    /// blank.
    /// </summary>
    void SetWord()
    {
        if (StudyState == STATE_SPELL)
        {
            tWord.text = "";
            tSpell.text = "请正确拼写单词";
            tSpell.gameObject.SetActive(true);

            if (AppData.CurrentWord.Word.Length == 1)
            {
                tWord.text = "_";
            }
            else
            {

                // Box 3 hides a run of letters starting at a random position: 2 for words under 4
                // characters, 3 for 4 to 7, and 4 for longer ones. Range excludes its upper bound.
                // For "apple", BlankPos is 0 to 2, and 1 gives "a___e". For "ice-cream" with
                // BlankPos 2, the result is "ic_-___am", because the hyphen is kept and not
                // counted.
                if (Global.User.CurrentBoxId == 3)
                {
                    int BlankNum = 0;
                    int Range = 0;
                    if (AppData.CurrentWord.Word.Length < 4)
                    {
                        BlankNum = 2;
                        Range = AppData.CurrentWord.Word.Length - 1;
                    }
                    else if (4 <= AppData.CurrentWord.Word.Length && AppData.CurrentWord.Word.Length < 8)
                    {
                        BlankNum = 3;
                        Range = AppData.CurrentWord.Word.Length - 2;
                    }
                    else
                    {
                        BlankNum = 4;
                        Range = AppData.CurrentWord.Word.Length - 3;
                    }
                    int BlankPos = UnityEngine.Random.Range(0, Range);
                    int BlankCount = 0;
                    for (int i = 0; i < AppData.CurrentWord.Word.Length; i++)
                    {
                        if (IsLetter(AppData.CurrentWord.Word[i].ToString()))
                        {
                            if (i >= BlankPos && BlankCount < BlankNum)
                            {
                                tWord.text += "_";
                                BlankCount++;
                            }
                            else
                            {
                                tWord.text += AppData.CurrentWord.Word[i].ToString();
                            }
                        }
                        else
                        {
                            tWord.text += AppData.CurrentWord.Word[i].ToString();
                        }
                    }
                }
                else//imitation,review
                {
                    for (int i = 0; i < AppData.CurrentWord.Word.Length; i++)
                    {
                        if (IsLetter(AppData.CurrentWord.Word[i].ToString()))
                        {
                            if (i == 0)
                            {
                                tWord.text += AppData.CurrentWord.Word[i].ToString();
                            }
                            else
                            {
                                tWord.text += "_";
                            }
                        }
                        else
                        {
                            tWord.text += AppData.CurrentWord.Word[i].ToString();
                        }
                    }
                }
            }
            SetIpaExplain();

            // The answer and the starting pattern are saved after the pattern is built. OnKeyClick
            // and backspace rely on the pattern having the same length as the answer.
            originContent = AppData.CurrentWord.Word;
            fillContent = tWord.text;
            if (tWord.text.Length > 120)
            {
                tWord.fontSize = MiniSize;
            }
            else if (tWord.text.Length > 50)
            {
                tWord.fontSize = MidSize;
            }
            else
            {
                tWord.fontSize = MaxSize;
            }

            currentIndexOfSen = 0;
            fillErrorTimes = 0;
        }
        else if (StudyState == STATE_GUESS)
        {
            tWord.text = "";
            tSpell.text = "请正确拼写单词";
            tSpell.gameObject.SetActive(true);
            if (AppData.CurrentWord.Word.Length == 1)
            {
                tWord.text = "_";
            }
            else
            {
                for (int i = 0; i < AppData.CurrentWord.Word.Length; i++)
                {
                    if (IsLetter(AppData.CurrentWord.Word[i].ToString()))
                    {
                        tWord.text += "_";
                    }
                    else
                    {
                        tWord.text += AppData.CurrentWord.Word[i].ToString();
                    }
                }
            }
            SetIpaExplain();

            originContent = AppData.CurrentWord.Word;
            fillContent = tWord.text;
            if (tWord.text.Length > 120)
            {
                tWord.fontSize = MiniSize;
            }
            else if (tWord.text.Length > 50)
            {
                tWord.fontSize = MidSize;
            }
            else
            {
                tWord.fontSize = MaxSize;
            }

            currentIndexOfSen = 0;
            fillErrorTimes = 0;
        }
        else if (StudyState == STATE_FILL)
        {
            fillInMode = 1;

            tExplain.text = "";
            tWord.text = "";
            tIpa.text = "";
            tSpell.text = "请正确补全句子里的空白.";
            tSpell.gameObject.SetActive(true);
            fillErrorTimes = 0;


            senStartIndex.Clear();
            senEndIndex.Clear();
            try
            {
                for (int i = 0; i < AppData.CurrentWord.SenList.Count; i++)
                {
                    GetIndexOfSen(senStartIndex, AppData.CurrentWord.SenList[i].Eng, '[');
                    GetIndexOfSen(senEndIndex, AppData.CurrentWord.SenList[i].Eng, ']');
                    if (senStartIndex.Count > 0)
                    {
                        selectChn = AppData.CurrentWord.SenList[i].Chn;
                        selectEng = AppData.CurrentWord.SenList[i].Eng;
                        selectEngId = i;
                        fillInMode = 2;
                        break;
                    }
                    int foundPos = AppData.CurrentWord.SenList[i].Eng.ToLower().Replace("[", "").Replace("]", "").IndexOf(AppData.CurrentWord.Word.ToLower());
                    if (foundPos != -1)
                    {
                        senStartIndex.Add(foundPos);
                        senEndIndex.Add(foundPos + AppData.CurrentWord.Word.Length - 1);
                        selectChn = AppData.CurrentWord.SenList[i].Chn.Replace("[", "").Replace("]", "");
                        selectEng = AppData.CurrentWord.SenList[i].Eng.Replace("[", "").Replace("]", "");
                        selectEngId = i;
                        fillInMode = 3;
                        break;
                    }
                }

                // Nested, unmatched or unclosed brackets make CheckSenBracket negative, and the
                // fill falls back to the plain word.
                if (CheckSenBracket(selectEng) < 0)
                {
                    fillInMode = 1;
                }

                if (fillInMode == 2)
                {//blank fill word in answer
                    currentIndexOfSen = 0;

                    for (int bn = 0; bn < senStartIndex.Count; bn++)
                    {
                        while (currentIndexOfSen < senStartIndex[bn])
                        {
                            tWord.text += selectEng[currentIndexOfSen].ToString();
                            currentIndexOfSen++;
                        }

                        currentIndexOfSen++;// 跳过括号

                        while (currentIndexOfSen < senEndIndex[bn])
                        {
                            if (IsLetter(selectEng[currentIndexOfSen].ToString()))
                            {
                                tWord.text += "_";
                            }
                            else
                            {
                                tWord.text += selectEng[currentIndexOfSen].ToString();
                            }
                            currentIndexOfSen++;
                        }

                        currentIndexOfSen++;// 跳过括号
                    }


                    while (currentIndexOfSen < selectEng.Length)
                    {
                        tWord.text += selectEng[currentIndexOfSen].ToString();
                        currentIndexOfSen++;
                    }
                    tExplain.text = selectChn;
                    if (tWord.text.Length > 120)
                    {
                        tWord.fontSize = MiniSize;
                    }
                    else if (tWord.text.Length > 50)
                    {
                        tWord.fontSize = MidSize;
                    }
                    else
                    {
                        tWord.fontSize = MaxSize;
                    }

                    originContent = selectEng.Replace("[", "").Replace("]", "");
                    fillContent = tWord.text;
                    currentIndexOfSen = 0;
                        
                }
                else if (fillInMode == 3)
                {//fill words not in sen 
                    for (int i = 0; i < selectEng.Length; i++)
                    {
                        if (IsLetter(selectEng[i].ToString()))
                        {
                            if (i >= senStartIndex[0] && i <= senEndIndex[0])
                            {
                                tWord.text += "_";
                            }
                            else
                            {
                                tWord.text += selectEng[i].ToString();
                            }
                        }
                        else
                        {
                            tWord.text += selectEng[i].ToString();
                        }
                    }
                    tExplain.text = selectChn;
                    if (tWord.text.Length > 120)
                    {
                        tWord.fontSize = MiniSize;
                    }
                    else if (tWord.text.Length > 50)
                    {
                        tWord.fontSize = MidSize;
                    }
                    else
                    {
                        tWord.fontSize = MaxSize;
                    }

                    originContent = selectEng;
                    fillContent = tWord.text;
                    currentIndexOfSen = 0;
                }
            }
            catch (Exception err)
            {
                Global.Error("SetWord" + err);
                fillInMode = 1;
            }

            // Fallback pattern, the same as non-box-3 spelling. selectEngId -1 makes "soundword"
            // play the word.
            if (fillInMode == 1)
            {//can't fill in word , just do normal
                tWord.text = "";
                if (AppData.CurrentWord.Word.Length == 1)
                {
                    tWord.text = "_";
                }
                else
                {
                    for (int i = 0; i < AppData.CurrentWord.Word.Length; i++)
                    {
                        if (IsLetter(AppData.CurrentWord.Word[i].ToString()))
                        {
                            if (i == 0)
                            {
                                tWord.text += AppData.CurrentWord.Word[i].ToString();
                            }
                            else
                            {
                                tWord.text += "_";
                            }
                        }
                        else
                        {
                            tWord.text += AppData.CurrentWord.Word[i].ToString();
                        }
                    }
                }
                SetIpaExplain();

                originContent = AppData.CurrentWord.Word;
                fillContent = tWord.text;
                if (tWord.text.Length > 120)
                {
                    tWord.fontSize = MiniSize;
                }
                else if (tWord.text.Length > 50)
                {
                    tWord.fontSize = MidSize;
                }
                else
                {
                    tWord.fontSize = MaxSize;
                }

                currentIndexOfSen = 0;
                fillErrorTimes = 0;
                selectEngId = -1;
            }
        }
    }

    /// <summary>
    /// Puts a typed lowercase letter into the leftmost blank. With "a____", typing 'p' gives
    /// "ap___". When the last blank is filled, it checks the answer: right goes to SpellRight. A
    /// first or second wrong answer restores the starting pattern. A third shows the word and goes
    /// to SpellWrong.
    /// </summary>
    void OnKeyClick(int ki)
    {
        if (StudyState == STATE_SPELL
            || StudyState == STATE_GUESS
            || StudyState == STATE_FILL)
        {
            if (96 < ki && ki < 123)  //key is a-z
            {
                if (keySound)
                {
                    AndroidNativeAudio.play(KeySoundFileId, 1f, -1f, 1, 0, 1f);
                }
                // blankNum counts every blank in the scan, so it ends as the number of blanks
                // there were before this key. Only the first blank, the one where blankNum becomes
                // 1, takes the letter.
                int blankNum = 0;

                currentIndexOfSen = 0;
                while (currentIndexOfSen < tWord.text.Length)
                {
                    if (tWord.text[currentIndexOfSen] == '_')
                    {
                        blankNum++;
                        if (blankNum == 1)
                        {
                            tWord.text = tWord.text.Substring(0, currentIndexOfSen) + ((char)ki).ToString() + tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
                        }
                    }
                    currentIndexOfSen++;
                }

                // blankNum == 1 means this letter filled the last blank, so the answer is checked
                // only once the pattern is complete. Typed letters are always lower case and the
                // compare ignores case, so "Paris" is matched by typing "paris".
                if (blankNum == 1)
                {
                    if (tWord.text.ToLower() == originContent.ToLower())
                    {
                        if (StudyState == STATE_GUESS)
                        {
                            PlaySound(0);
                        }
                        tPass.text = "拼写正确";
                        SpellRight();
                    }
                    else
                    {
                        // After a wrong attempt the whole pattern is restored, so every typed
                        // letter is cleared, not only the wrong one.
                        fillErrorTimes++;
                        if (fillErrorTimes == 1)
                        {
                            tWord.text = fillContent;
                            tSpell.text = "错误一次,请正确拼写";
                        }
                        else if (fillErrorTimes == 2)
                        {
                            tWord.text = fillContent;
                            tSpell.text = "错误两次,请正确拼写";
                        }
                        else if (fillErrorTimes == 3)
                        {
                            // On the third miss the word itself goes into tWord, even in fill
                            // mode. The message then points the user to the example sentence
                            // instead.
                            tWord.text = AppData.CurrentWord.Word;
                            if (StudyState == STATE_GUESS)
                            {
                                PlaySound(0);
                            }
                            if (StudyState == STATE_FILL)
                            {
                                tPass.text = "<color='red'>错三次，请看下面的正确例句</color>";
                            }
                            else
                            {
                                tPass.text = "<color='red'>错三次，请看上面的正确答案</color>";
                            }
                            SpellWrong();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// While a panel is open, input is ignored. During the animation any key or mouse button skips
    /// it. Otherwise each frame's typed text goes to OnClick. A typed Backspace arrives as "\b", so
    /// "k\b" has code 8, which OnKeyClick ignores.
    /// </summary>
    void Update()
    {
        if (ShowMemWin == 1)
        {
            return;
        }
        

        if (StudyState == STATE_ANIMA)
        {
            if (Input.anyKey)
            {
                {
                    OnClick("anykey");
                }
            }
        }
        else
        {
            if (Input.inputString != "")
            {
                OnClick("k" + Input.inputString);
            }
        }
        return;
    }

    /// <summary>
    /// "Yes" records no result here. It only adds time and shows the explanation.
    /// </summary>
    void OnYesClick()
    {
        OnClick("y");
        StateExplain();
    }

    /// <summary>
    /// "No" records a failure and goes straight to the answer screen.
    /// </summary>
    void OnNoClick()
    {
        OnClick("n");
        WordSort.SetResult(AppData.CurrentWord.WordId, false);
        tPass.text = "请仔细记忆这个单词";
        StatePass();
    }


    /// <summary>
    /// Toggles the info menu. Opening it counts the lesson words WordSort treats as remembered and
    /// the current word's right and shown counts. For example, 3 right out of 4 shown fills the bar
    /// to 0.75. The panel slides from y -1078 to -130, and closing reverses that and calls
    /// CompleteMenu.
    /// </summary>
    void OnMenu()
    {
        float moveTime = 0.9f;

        if (isMenuUp == 1)
        {
            iTween.ValueTo(dMenu.GetComponent<RectTransform>().gameObject, iTween.Hash("from", new Vector2(dMenu.GetComponent<RectTransform>().anchoredPosition.x, -130f),
                "to", new Vector2(dMenu.GetComponent<RectTransform>().anchoredPosition.x, -1078), "time", moveTime, "onupdatetarget", this.gameObject, "onupdate", "MenuMove",
                "easetype", "easeInOutQuint", "oncomplete", "CompleteMenu", "oncompletetarget", this.gameObject));
            isMenuUp = 0;
            tMenu.text = "i";
        }
        else
        {
            int WordCount = Global.User.CurrentLesson.WordList.Count;
            int WordComplete=0;
            int TotalShow=0;
            int RightShow=0;
            foreach(AppData.LessonInfo.TinyWordInfo WordInfo in Global.User.CurrentLesson.WordList)
            {
                if (WordSort.IsWordRemember(WordInfo.WordId))
                {
                    WordComplete++;
                }
                if (WordInfo.WordId == AppData.CurrentWord.WordId)
                {
                    TotalShow = WordInfo.WrongTimes + WordInfo.RightTimes;
                    RightShow = WordInfo.RightTimes;
                }
            }
            tWordRight1.text="本单词出现" + TotalShow.ToString() + "次";
            tWordRight2.text= "正确" + RightShow.ToString() + "次";
            iWordRight.fillAmount = TotalShow == 0 ? 0 : (float)RightShow / TotalShow;
            tProgress1.text="本课单词总计" + WordCount.ToString() + "个";
            tProgress2.text="已有" + WordComplete.ToString() + "个单词进入下阶段";
            tProgress3.text = "学习进度" + WordComplete.ToString() + " / " + WordCount.ToString();

            iProgress.fillAmount = (float)WordComplete / WordCount;

            // Setting this before the slide blocks typing until CompleteMenu clears it after the
            // closing animation.
            ShowMemWin = 1;
            pMenuCover.SetActive(true);   
            iTween.ValueTo(dMenu.GetComponent<RectTransform>().gameObject, iTween.Hash("from", new Vector2(dMenu.GetComponent<RectTransform>().anchoredPosition.x, -1078), "to", 
                new Vector2(dMenu.GetComponent<RectTransform>().anchoredPosition.x, -130), "time", moveTime, "onupdatetarget",
                this.gameObject, "onupdate", "MenuMove", "easetype", "easeInOutQuint"));
            isMenuUp = 1;
            tMenu.text = "x";
            bMem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// iTween calls this by name as its "onupdate" target, so renaming the method breaks the slide.
    /// </summary>
    void MenuMove(Vector2 position)
    {
        dMenu.GetComponent<RectTransform>().anchoredPosition = position;
    }

    /// <summary>
    /// iTween "oncomplete" target for closing the menu. It unblocks input and brings back the
    /// mnemonic button if mnemonics are on.
    /// </summary>
    void CompleteMenu()
    {
        ShowMemWin = 0;
        pMenuCover.SetActive(false);   
        if (Global.User.EnableMem == 1)
        {
            bMem.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Comparison for List.Sort that puts the most-used mnemonics first: Used 5 sorts before Used
    /// 2.
    /// </summary>
    int SortMemList(AppData.Mnemonic a, AppData.Mnemonic b)
    {
        if (a.Used > b.Used)
        {
            return -1;
        }
        else if (a.Used < b.Used)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Rebuilds the drawer. Order: the mnemonic in use first, then built-in ones (type other than
    /// 5), then the user's own type-5 entry, then other users' shared type-5 entries. An add item
    /// comes last when the user has none. It then turns on the toggle of the mnemonic in use.
    /// </summary>
    void RefreshMemList()
    {
        if (Global.User.EnableMem == 0)
        {
            return;
        }
        AppData.CurrentWord.MemList.Sort(SortMemList);

        MemNList.Clear();
        // Old items are found by tag and removed before the new ones are built.
        GameObject[] objects=GameObject.FindGameObjectsWithTag("MemItem");
        Global.Log("OnMemNClick destroy : " + objects.Length.ToString());
        foreach (GameObject go in objects)
        {
            // Destroy waits for the end of the frame; an inactive item is already left out of the
            // searches below.
            go.SetActive(false);
            Destroy(go);
        }

        //Set MyMem
        if (SetMyMem == 1)
        {
            foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
            {
                if (Mem.UserId == Global.User.UserId)
                {
                    AppData.CurrentWord.UseMemId = Mem.Id;
                    SaveMemToWord(AppData.CurrentWord.UseMemId);
                    SetMyMem = 0;
                    SetMemById();
                    Debug.Log("tmn Used!!!! - " + Mem.Used.ToString());
                    break;
                }
            }
        }

        int hasMyMem = 0;
        MemPanelHeight = 0;
        MemPanelPosition = 0;

        // The mnemonic in use is listed first while it still exists. Otherwise UseMemId falls back
        // to 0.
        if (AppData.CurrentWord.UseMemId != 0)
        {
            int found = 0;
            for (int i = 0; i < AppData.CurrentWord.MemList.Count; i++)
            {
                if (AppData.CurrentWord.MemList[i].Id == AppData.CurrentWord.UseMemId)
                {
                    MemNList.Add(AppData.CurrentWord.MemList[i]);
                    found = 1;
                    break;
                }
            }
            if (found == 0)
            {
                AppData.CurrentWord.UseMemId = 0;
            }
        }

        for (int i = 0; i < AppData.CurrentWord.MemList.Count; i ++)
        {
            if (AppData.CurrentWord.MemList[i].MemType != 5
                && AppData.CurrentWord.MemList[i].Id != AppData.CurrentWord.UseMemId )
            {
                MemNList.Add(AppData.CurrentWord.MemList[i]);
            }
        }

        for (int i = 0; i < AppData.CurrentWord.MemList.Count; i++)
        {
            if (AppData.CurrentWord.MemList[i].MemType == 5 && AppData.CurrentWord.MemList[i].UserId == Global.User.UserId)
            {
                if (AppData.CurrentWord.UseMemId != AppData.CurrentWord.MemList[i].Id)
                {
                    MemNList.Add(AppData.CurrentWord.MemList[i]);
                }
                // hasMyMem = 1 records that the user already has an entry, so no add item is shown.
                hasMyMem = 1;
                break;
            }
        }

        for (int i = 0; i < AppData.CurrentWord.MemList.Count; i++)
        {
            if (AppData.CurrentWord.MemList[i].MemType == 5
                && AppData.CurrentWord.MemList[i].UserId != Global.User.UserId
                && AppData.CurrentWord.MemList[i].Id != AppData.CurrentWord.UseMemId
                && AppData.CurrentWord.MemList[i].IsShared)
            {
                MemNList.Add(AppData.CurrentWord.MemList[i]);
            }
        }

        // A pick not yet counted keeps pointing at its mnemonic in the rebuilt list.
        SelectMemIndexInList = MemNList.FindIndex(m => m.Id == SelectMemId);
        for (int i = 0; i < MemNList.Count; i ++)
        {
            AddItemToMem(i, MemNList[i]);
        }

        // The add item sits below the others, and its 270 units go into the panel height.
        if (hasMyMem != 1)
        {
            //AddMemU
            GameObject memItem = Instantiate(Resources.Load("MemItemAdd")) as GameObject;
            MemPanelHeight += 270;
            memItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, MemPanelPosition);
            memItem.GetComponent<RectTransform>().SetParent(vMem.transform.GetComponent<RectTransform>(), false);
            memItem.GetComponentsInChildren<Button>()[0].onClick.AddListener(OnMemUClick);
        }
        // Panel height is the sum of the item sizes. For example, two normal items (450 each), one
        // type 7 (700) and the add item (270) give 1870.
        vMem.GetComponent<RectTransform>().sizeDelta = new Vector2(vMem.GetComponent<RectTransform>().sizeDelta.x, MemPanelHeight);

        

        Global.Log("MemList.Count" + MemNList.Count.ToString());
        if (MemNList.Count != 0)
        { 
            if (AppData.CurrentWord.UseMemId == 0)
            {
                objects = GameObject.FindGameObjectsWithTag("MemItem");
                objects[0].GetComponentInChildren<Toggle>().isOn = true;
            }
            else
            {
                for (int i = 0; i < MemNList.Count ; i++)
                {
                    if (AppData.CurrentWord.UseMemId == MemNList[i].Id)
                    {
                        objects = GameObject.FindGameObjectsWithTag("MemItem");
                        objects[i].GetComponentInChildren<Toggle>().isOn = true;
                        break;
                    }
                }
            }
        }
        // Scrolls the list back to the top after the rebuild.
        vMem.GetComponentInChildren<RectTransform>().anchoredPosition = new Vector2(vMem.GetComponentInChildren<RectTransform>().anchoredPosition.x, 0);

    }

    /// <summary>
    /// Toggles the mnemonic drawer. Closing slides it to y -1290 and calls CompleteAnima. Opening
    /// rebuilds the list, fills the same statistics as OnMenu, covers the screen and hides the menu
    /// button.
    /// </summary>
    void OnMemClick()
    {
        OnClick("mem");
        float moveTime = 0.9f;
        if (isMemUp == 1)
        {
            iTween.ValueTo(dMem.GetComponent<RectTransform>().gameObject, iTween.Hash("from", new Vector2(0, 0), "to", new Vector2(0, -1290), "time", moveTime, "onupdatetarget",
                this.gameObject, "onupdate", "MoveGuiElement", "easetype", "easeInOutQuint", "oncomplete", "CompleteAnima", "oncompletetarget", this.gameObject));
            isMemUp = 0;
            iMem.overrideSprite = Resources.Load<Sprite>("ui/bInfo0");
        }
        else
        {
            RefreshMemList();
            int WordCount = Global.User.CurrentLesson.WordList.Count;
            int WordComplete = 0;
            int TotalShow = 0;
            int RightShow = 0;
            foreach (AppData.LessonInfo.TinyWordInfo WordInfo in Global.User.CurrentLesson.WordList)
            {
                if (WordSort.IsWordRemember(WordInfo.WordId))
                {
                    WordComplete++;
                }
                if (WordInfo.WordId == AppData.CurrentWord.WordId)
                {
                    TotalShow = WordInfo.WrongTimes + WordInfo.RightTimes;
                    RightShow = WordInfo.RightTimes;
                }
            }
            tWordRight1.text = "本单词出现" + TotalShow.ToString() + "次";
            tWordRight2.text = "正确" + RightShow.ToString() + "次";
            iWordRight.fillAmount = TotalShow == 0 ? 0 : (float)RightShow / TotalShow;

            tProgress1.text = "本课单词总计" + WordCount.ToString() + "个";
            tProgress2.text = "已有" + WordComplete.ToString() + "个单词进入下阶段";
            tProgress3.text = "学习进度" + WordComplete.ToString() + " / " + WordCount.ToString();

            
            iProgress.fillAmount = (float)WordComplete / WordCount;

            ShowMemWin = 1;
            pMemCover.SetActive(true);
            bMenu.gameObject.SetActive(false);
            iTween.ValueTo(dMem.GetComponent<RectTransform>().gameObject, iTween.Hash("from", new Vector2(0, -1290), "to", new Vector2(0, 0), "time", moveTime, "onupdatetarget",
                this.gameObject, "onupdate", "MoveGuiElement", "easetype", "easeInOutQuint"));
            isMemUp = 1;
            iMem.overrideSprite = Resources.Load<Sprite>("ui/bInfo1");
        }
    }

    /// <summary>
    /// Builds one drawer item. Type 7 uses its own prefab. Other users' entries and built-in ones
    /// hide the edit button, while the user's own type-5 entry keeps it to open the editor.
    /// Built-in types get a method label in the fifth Text.
    /// </summary>
    void AddItemToMem(int index, AppData.Mnemonic mem)
    {
        GameObject memItem;
        if (mem.MemType == 7)
        {
            memItem = Instantiate(Resources.Load("MemItemNew")) as GameObject;
        }
        else
        {
            memItem = Instantiate(Resources.Load("MemItem")) as GameObject;
        }

        Text[] texts = memItem.GetComponentsInChildren<Text>();
        if (mem.MemType == 5)
        {
            if (mem.UserId == Global.User.UserId)
            {
                texts[0].text = "您的助记法";
                texts[1].text = "采纳数: " + mem.Used.ToString();
                texts[2].text = mem.Context;
                memItem.GetComponentsInChildren<ProceduralImage>()[2].gameObject.SetActive(false);
                memItem.GetComponentsInChildren<Button>()[0].onClick.AddListener(OnMemUClick);
            }
            else
            {
                texts[0].text = "贡献者:" + mem.UserName;
                texts[1].text = "采纳数: " + mem.Used.ToString();
                texts[2].text = mem.Context;
                memItem.GetComponentsInChildren<ProceduralImage>()[2].gameObject.SetActive(false);
                memItem.GetComponentsInChildren<Button>()[0].gameObject.SetActive(false);
            }
        }
        else
        {
            texts[0].text = "";
            texts[1].text = "采纳数: " + mem.Used.ToString();
            texts[2].text = mem.Context;
            if (mem.MemType == 4)
            {
                texts[4].text = "类比法";
            }
            else if (mem.MemType == 2)
            {
                texts[4].text = "编码法";
            }
            else if (mem.MemType == 1)
            {
                texts[4].text = "谐音法";
            }
            else if (mem.MemType == 3)
            {
                texts[4].text = "词素法";
            }
            else if (mem.MemType == 6)
            {
                texts[4].text = "助记法";
            }
            else if (mem.MemType == 7)
            {
                texts[0].text = "贡献者:" + mem.UserName;
                // A type-7 context has four "^^" groups: three "//" lists read in parallel as
                // rows, and a summary. "a//b^^c//d^^e//f^^sum" gives two rows, (a,c,e) and
                // (b,d,f). Every list needs at least as many entries as the first.
                string[] Group = mem.Context.Split(new string[1] { "^^" }, StringSplitOptions.RemoveEmptyEntries);
                string[] Cs = Group[0].Split(new string[1] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                string[] Qs = Group[1].Split(new string[1] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                string[] Ms = Group[2].Split(new string[1] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Cs.Length; i++)
                {
                    GameObject memItemPart = Instantiate(Resources.Load("MemItemPart")) as GameObject;
                    memItemPart.GetComponentsInChildren<Text>()[0].text = Cs[i];
                    memItemPart.GetComponentsInChildren<Text>()[1].text = Qs[i];
                    memItemPart.GetComponentsInChildren<Text>()[2].text = Ms[i];
                    memItemPart.GetComponent<RectTransform>().SetParent(memItem.GetComponentsInChildren<RectTransform>()[12], false);
                }
                texts[2].text = Group[3];
                memItem.GetComponentsInChildren<ProceduralImage>()[2].gameObject.SetActive(false);
                
            }
            memItem.GetComponentsInChildren<Button>()[0].gameObject.SetActive(false);
        }

        // The item is placed at the running position, which then moves down 700 for type 7 and 450
        // for others. The height grows by the same amount.
        memItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, MemPanelPosition);
        if (mem.MemType == 7)
        {
            MemPanelPosition -= 700;
            MemPanelHeight += 700;
        }
        else
        {
            MemPanelPosition -= 450;
            MemPanelHeight += 450;
        }

        memItem.GetComponent<RectTransform>().SetParent(vMem.transform.GetComponent<RectTransform>(), false);
        Toggle toItem = memItem.GetComponent<Toggle>();
        // The first item starts on. RefreshMemList then turns on the item in use.
        if (index == 0)
        {
            toItem.isOn = true;
        }
        else
        {
            toItem.isOn = false;
        }

        // Reacts only when the toggle turns on, so the item the group switches off does not fire.
        // The lambda captures index, which matches the item's position in MemNList.
        toItem.onValueChanged.AddListener((bool a) => { if (toItem.isOn) { OnMemItemClick(index); } });


        toItem.group = tgMem;

 
    }


    /// <summary>
    /// iTween "oncomplete" target for closing the drawer. A pending pick is stored on the word now,
    /// and StatePoint counts it when the next word starts.
    /// </summary>
    void CompleteAnima()
    {
        Global.Log("OnMemClick");
        if (SelectMemId != 0)
        {
            SaveMemToWord(MemNList[SelectMemIndexInList].Id);
        }

        ShowMemWin = 0;
        pMemCover.SetActive(false);   
        bMenu.gameObject.SetActive(true);
    }

    void MoveGuiElement(Vector2 position)
    {
        dMem.GetComponent<RectTransform>().anchoredPosition = position;
    }


    /// <summary>
    /// Flips keySound and swaps the icon sprite to match.
    /// </summary>
    void OnKeySoundClick()
    {
        if (keySound == false)
        {
            keySound = true;
            bKeySound.GetComponentsInChildren<Image>()[1].overrideSprite = Resources.Load<Sprite>("study/key_sound_on");
        }
        else
        {
            keySound = false;
            bKeySound.GetComponentsInChildren<Image>()[1].overrideSprite = Resources.Load<Sprite>("study/key_sound_off");
        }
    }

    void OnBackClick()
    {
        pBack.SetActive(true);
    }

    /// <summary>
    /// Confirmed exit: saves without completing the lesson and returns to the main scene.
    /// </summary>
    void OnBackYesClick()
    {
        pBack.SetActive(false);
        modalWaitting.Show("正在保存数据，请稍候...");
        StopAllCoroutines();
        StartCoroutine(SaveLesson(0, 1));
    }

    void OnBackCancelClick()
    {
        pBack.SetActive(false);
    }

    /// <summary>
    /// Shows or hides the mnemonic strip, but never shows it when mnemonics are disabled.
    /// </summary>
    void ShowpMem(bool show)
    {
        if (Global.User.EnableMem == 0)
        {
            return;
        }
        pMemShow.SetActive(show);
    }

    void OnInfoClick()
    {
        OnClick("info");
        pInfo.SetActive(true);
    }

    /// <summary>
    /// Leaves for the main scene without saving, after releasing native audio.
    /// </summary>
    void OnReviewClick()
    {
        pReview.SetActive(false);
        AndroidNativeAudio.unload(KeySoundFileId);
        AndroidNativeAudio.releasePool();

        Application.LoadLevel("main");
    }

    void OnInfoBackClick()
    {
        OnClick("infoback");
        pInfo.SetActive(false);
    }

    /// <summary>
    /// Saves the lesson as complete (promoting its box) and returns to the main scene.
    /// </summary>
    void OnEndBackClick()
    {
        modalWaitting.Show("正在保存数据，请稍候...");
        StopAllCoroutines();
        StartCoroutine(SaveLesson(1, 1));
    }

    /// <summary>
    /// Starts the box-3 round that SaveLesson has set up.
    /// </summary>
    void OnContinueClick()
    {
        StatePoint();
    }

    /// <summary>
    /// Starts each word: counts the previous pick, gets the next word or ends, then resets the
    /// panels and header. In box 2 it chooses between plain letter cards and divided segments, then
    /// starts AddWordAnima by name so the states can stop it with StopCoroutine.
    /// </summary>
    void StatePoint()
    {
        Global.Log("Func StatePoint");
        StudyState = STATE_POINT;
        // A mnemonic picked on the previous word is counted and sent now, while MemNList and
        // SelectMemIndexInList still belong to that word. AddMem clears SelectMemId as it sends
        // the pick.
        if (SelectMemId != 0)
        {
            MemNList[SelectMemIndexInList].Used++;
            StartCoroutine("AddMem");
        }
        
        if (GetNextWord() == 0)
        {
            StateEnd();
            return;
        }

        HideAll();
        tPass.text = "请仔细记忆这个单词";

        SetMemById();
        tExplain.text = "";

        // This local string hides the tWord field inside this method.
        string tWord = AppData.CurrentWord.Word;
        UseDivide = 0;
        if (Global.User.CurrentBoxId == 2)
        {
            if (Global.User.EnableDivide == 0)
            {
                AddWord(tWord);
            }
            else
            {
                // Phrases with a space, and divide strings equal to the lowercase word (no
                // markup), use plain cards. Otherwise a successful GenDivide switches to segment
                // cards, and a failed one falls back to plain.
                var ret = AppData.FindDivideInWordIdList(tWord);
                if (ret != null)
                {
                    if (ret.Word.IndexOf(" ") != -1)
                    {
                        AddWord(tWord);
                    }
                    else if (ret.Divide == tWord.ToLower())
                    {
                        AddWord(tWord);
                    }
                    else if (GenDivide(ret.Divide) == 0)
                    {
                        UseDivide = 1;
                        AddWord(tWord);
                    }
                    else
                    {
                        AddWord(tWord);
                    }
                }
                else
                {
                    AddWord(tWord);
                }
            }

        }
        StartCoroutine("AddWordAnima");
    }

    /// <summary>
    /// Sets UseMemId for the current word and shows it in the header. Values 1 to 4 act as a type
    /// code and become the first mnemonic of that type (2 picks the first type-2 entry). -1 becomes
    /// the user's own. An id not in the list resets to 0, and 0 then takes the most-used mnemonic.
    /// Without any mnemonic the header reads "none".
    /// </summary>
    void SetMemById()
    {
        if (Global.User.EnableMem == 0)
        {
            return;
        }

        Global.Log("SetMemById   - " + AppData.CurrentWord.UseMemId.ToString());

        if (AppData.CurrentWord.UseMemId < 5 && AppData.CurrentWord.UseMemId > 0)
        {
            foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
            {
                if (Mem.MemType == AppData.CurrentWord.UseMemId)//search memId from network memlist
                {
                    AppData.CurrentWord.UseMemId = Mem.Id;
                    SaveMemToWord(Mem.Id);
                    break;
                }
            }
        }
        else if (AppData.CurrentWord.UseMemId == -1)
        {
            foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
            {
                if (Mem.UserId == Global.User.UserId)//get myMem
                {
                    AppData.CurrentWord.UseMemId = Mem.Id;
                    SaveMemToWord(Mem.Id);
                    break;
                }
            }
        }

        if (AppData.CurrentWord.UseMemId != 0)
        {
            int tFound = 0;
            foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
            {
                if (Mem.Id == AppData.CurrentWord.UseMemId)
                {
                    tFound = 1;
                    break;
                }
            }
            if (tFound == 0)
            {
                AppData.CurrentWord.UseMemId = 0;
            }
        }

        // Sorting first means MemList[0] is the most-used entry when a default is needed.
        AppData.CurrentWord.MemList.Sort(SortMemList);
        if (AppData.CurrentWord.UseMemId == 0 && AppData.CurrentWord.MemList.Count != 0)
        {
            AppData.CurrentWord.UseMemId = AppData.CurrentWord.MemList[0].Id;
        }

        if (AppData.CurrentWord.UseMemId == 0)
        {
            tMemTitle.text = "暂无:";
            tMemTip.text = "暂无";
            return;
        }

        foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
        {
            if (AppData.CurrentWord.UseMemId == Mem.Id)
            {
                if (Mem.MemType == 4)
                {
                    tMemTitle.text = "类比法:";
                    tMemTip.text = Mem.Context;
                    break;
                }
                else if (Mem.MemType == 2)
                {
                    tMemTitle.text = "编码法:";
                    tMemTip.text = Mem.Context;
                    break;
                }
                else if (Mem.MemType == 1)
                {
                    tMemTitle.text = "谐音法:";
                    tMemTip.text = Mem.Context;
                    break;
                }
                else if (Mem.MemType == 3)
                {
                    tMemTitle.text = "词素法:";
                    tMemTip.text = Mem.Context;
                    break;
                }
                else if (Mem.MemType == 6)
                {
                    tMemTitle.text = "助记法";
                    tMemTip.text = Mem.Context;
                    break;
                }
                else if (Mem.MemType == 5)
                {
                    if (Mem.UserId == Global.User.UserId)
                    {
                        tMemTitle.text = "您的助记法:";
                        tMemTip.text = Mem.Context;
                    }
                    else
                    {
                        tMemTitle.text = "网友助记法:";
                        tMemTip.text = Mem.Context;
                    }
                    break;
                }
                else if (Mem.MemType == 7)
                {
                    tMemTitle.text = "网友助记法";
                    tMemTip.text = Mem.Context.Split(new string[1] { "^^" }, StringSplitOptions.RemoveEmptyEntries)[3];
                }
            }
        }
    }

    /// <summary>
    /// Stores the choice on the current word and on its entry in the lesson's word list.
    /// </summary>
    void SaveMemToWord(int MemId)
    { 
        AppData.CurrentWord.UseMemId = MemId;
        foreach (AppData.LessonInfo.TinyWordInfo WordInfo in Global.User.CurrentLesson.WordList)
        {
            if (AppData.CurrentWord.WordId == WordInfo.WordId)
            {
                WordInfo.MemId = MemId;
            }
        }
    }

    /// <summary>
    /// Shows the tapped mnemonic in the header and holds it as the pending pick. It is stored when
    /// the drawer closes and counted at the next word.
    /// </summary>
    void OnMemItemClick(int index)
    {
        Debug.Log("OnMemItemClick : " + index.ToString());
        if (MemNList[index].MemType == 4)
        {
            tMemTitle.text = "类比法";
            tMemTip.text = MemNList[index].Context;
        }
        else if (MemNList[index].MemType == 2)
        {
            tMemTitle.text = "编码法";
            tMemTip.text = MemNList[index].Context;
        }
        else if (MemNList[index].MemType == 1)
        {
            tMemTitle.text = "谐音法";
            tMemTip.text = MemNList[index].Context;
        }
        else if (MemNList[index].MemType == 3)
        {
            tMemTitle.text = "词素法";
            tMemTip.text = MemNList[index].Context;
        }
        else if (MemNList[index].MemType == 5)
        {
            if (MemNList[index].UserId == Global.User.UserId)
            {
                tMemTitle.text = "您的助记法";
                tMemTip.text = MemNList[index].Context;
            }
            else
            {
                tMemTitle.text = "网友助记法";
                tMemTip.text = MemNList[index].Context;
            }
        }
        else if (MemNList[index].MemType == 6)
        {
            tMemTitle.text = "助记法";
            tMemTip.text = MemNList[index].Context;
        }
        else if (MemNList[index].MemType == 7)
        {
            tMemTitle.text = "网友助记法";
            tMemTip.text = MemNList[index].Context.Split(new string[1] { "^^" }, StringSplitOptions.RemoveEmptyEntries)[3];
        }

        if (Global.FirstNetMem == 0)
        {
            Global.FirstNetMem = 1;
        }
        SelectMemIndexInList = index;
        SelectMemId = MemNList[SelectMemIndexInList].Id;
    }

    /// <summary>
    /// Opens the editor filled with the user's existing mnemonic and share flag. Without one, the
    /// text is empty and sharing is on. The loop does not stop early, so the last matching entry
    /// wins.
    /// </summary>
    void OnMemUClick()
    {
        OnClick("memu");

        int tFound = 0;
        foreach (AppData.Mnemonic Mem in AppData.CurrentWord.MemList)
        {
            if (Mem.UserId == Global.User.UserId)
            {
                if (Mem.IsShared)
                {
                    toMemU.isOn = true;
                }
                else
                {
                    toMemU.isOn = false;
                }
                iMemU.text = Mem.Context;
                tFound = 1;
            }
        }
        if (tFound == 0)
        {
            iMemU.text = "";
            toMemU.isOn = true;
        }
        Global.Log("pMemShowU SetActive");
        pMemShowU.SetActive(true);
    }

    /// <summary>
    /// Blank text is not posted and the editor stays open.
    /// </summary>
    void OnUPostClick()
    {
        if (iMemU.text.Trim() == "")
        {
            return;
        }
        StartCoroutine("PostMem");

    }

    /// <summary>
    /// A new mnemonic is added to the word's list at once, with Used 1 and type 5, and gets its Id
    /// only from the server's log_id. An existing one is sent only if its text or share flag
    /// changed. A network error closes the editor, while an error code or empty reply leaves it
    /// open. On success, or when nothing changed, the list is rebuilt with the user's entry in use.
    /// </summary>
    IEnumerator PostMem()
    {
        AppData.Mnemonic tmpMem = AppData.FindMemPostByCurrentUser();
        int tNeedSend = 0;
        if (tmpMem == null)
        {
            tmpMem=new AppData.Mnemonic();
            tmpMem.Word = AppData.CurrentWord.Word;
            tmpMem.Context = iMemU.text;
            tmpMem.IsShared = toMemU.isOn;
            tmpMem.UserId = Global.User.UserId;
            tmpMem.Used = 1;
            tmpMem.OldUsed = 1;
            tmpMem.MemType = 5;
            tmpMem.UserName = Global.User.UserName;
            tmpMem.NickName = Global.User.NickName;
            AppData.CurrentWord.MemList.Add(tmpMem);
            tNeedSend = 1;
        }
        else
        {
            if (iMemU.text != tmpMem.Context || toMemU.isOn != tmpMem.IsShared)
            {
                tmpMem.Context = iMemU.text;
                tmpMem.IsShared = toMemU.isOn;
                tNeedSend = 1;
            }
        }
        if (tNeedSend == 1)
        {
            int tIsShared = 0;
            if (tmpMem.IsShared)
            {
                tIsShared = 1;
            }

            string strServer = Global.Server + "wordmem.php";
            JSONStr jStr = new JSONStr();
            jStr.Add("act", "post");
            jStr.Add("id", Global.User.UserId.ToString());
            jStr.Add("pwd", Global.User.PassWord);
            // Word and text are URL-escaped before they go into the request body.
            jStr.Add("word", UnityEngine.WWW.EscapeURL(tmpMem.Word));
            jStr.Add("context", UnityEngine.WWW.EscapeURL(tmpMem.Context));
            jStr.Add("is_shared", tIsShared.ToString());
            Global.Log("PostMem :" + strServer);
            WWW www = AppData.POST(strServer, jStr);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                pMemShowU.SetActive(false);
                yield break;
            }
            Global.Log("PostMem return: " + www.text.Trim());

            if (www.text.Trim() == "" || www.text == null)
            {
                yield break;
            }

            JSONNode node;
            node = JSON.Parse(www.text.Trim());

            int error = node["error"].AsInt;
            if (error == 0)
            {
                tmpMem.Id = node["log_id"].AsInt;
            }
            else
            {
                yield break;
            }
        }
        Debug.Log("tmpMem Used!!!! - " + tmpMem.Used.ToString());
        SetMyMem = 1;
        RefreshMemList();
        pMemShowU.SetActive(false);
    }

    void OnUCloseClick()
    {
        OnClick("memu");
        pMemShowU.SetActive(false);
    }

    /// <summary>
    /// Parses a divide string into DivideList. '+' is read as '-'. Text inside [ ] is a raised
    /// segment and text outside is a flat one, so "un[der]stand" gives "un" (0), "der" (1), "stand"
    /// (0). Returns 0, or -1 after any exception, such as a segment whose slash count is not 0 or
    /// 3.
    /// </summary>
    int GenDivide(string divide)
    {
        try
        {
            Global.Warn("GenDivide : " + divide);
            divide = divide.Replace("+", "-");

            DivideList.Clear();
            string tmpString = "";
            int IsUp = 0;
            for (int i = 0; i < divide.Length; i++)
            {
                if (divide[i].ToString() == "[")
                {
                    if (tmpString == "")
                    {
                        IsUp = 1;
                    }
                    else
                    {
                        DivideInfo tmpDivide = new DivideInfo();
                        tmpDivide.Divide = tmpString;
                        tmpDivide.IsUp = IsUp;
                        DivideList.Add(tmpDivide);
                        tmpString = "";
                        IsUp = 1;
                    }
                }
                else if (divide[i].ToString() == "]")
                {
                    DivideInfo tmpDivide = new DivideInfo();
                    tmpDivide.Divide = tmpString;
                    tmpDivide.IsUp = IsUp;
                    DivideList.Add(tmpDivide);
                    tmpString = "";
                    IsUp = 0;
                }
                else
                {
                    tmpString += divide[i].ToString();
                }
            }
            if (tmpString != "")
            {
                DivideInfo tmpDivide = new DivideInfo();
                tmpDivide.Divide = tmpString;
                tmpDivide.IsUp = IsUp;
                DivideList.Add(tmpDivide);
            }

            foreach (DivideInfo di in DivideList)
            {
                int slashC = System.Text.RegularExpressions.Regex.Matches(di.Divide, "/").Count;
                string divideStr = di.Divide;
                if (slashC != 0)
                {
                    // Exactly three slashes mark an IPA group, pre/covered/ipa/post. With
                    // "r/ai/e/n": Ipa is "e", IpaStart is 1, IpaEnd is 2 and the text is "rain".
                    // Indices come from the text without commas, so they match the final Divide.
                    if (slashC == 3)
                    {
                        string[] tmpArr = di.Divide.Replace(",", "").Split(new char[1] { '/' });
                        di.Ipa = tmpArr[2];
                        di.IpaStart = tmpArr[0].Length;
                        di.IpaEnd = tmpArr[0].Length + tmpArr[1].Length - 1;
                    }
                    else
                    {
                        throw new Exception("Slash num error!");
                    }
                }

                if (slashC == 3)
                {
                    string[] tmpArr = di.Divide.Split(new char[1] { '/' });
                    divideStr = tmpArr[0] + tmpArr[1] + tmpArr[3];
                }


                // tmpSL is the index of the last non-comma character. One comma after it marks a
                // single underline and two mark a double: "ra,in" puts 1 in SingleLine, and
                // "ra,,in" puts 1 in DoubleLine. Both give "rain".
                int tmpSL = -1;
                for (int i = 0; i < divideStr.Length; i++)
                {
                    if (divideStr[i] != ',')
                    {
                        tmpSL++;
                    }
                    else
                    {
                        if ((i + 1) < divideStr.Length)
                        {
                            if (divideStr[i + 1] == ',')
                            {
                                Global.Log( "Add doubleline " + tmpSL.ToString());
                                di.DoubleLine.Add(tmpSL);
                                i++;
                            }
                            else
                            {
                                Global.Log( "Add SingleLine " + tmpSL.ToString());
                                di.SingleLine.Add(tmpSL);
                            }
                        }
                        else
                        {
                            Global.Log( "Add doubleline " + tmpSL.ToString());
                            di.SingleLine.Add(tmpSL);
                        }
                    }
                }
                di.Divide = divideStr.Replace(",", "");
            }

            string tmpStr = DivideList.Count.ToString() + ": ";
            foreach (DivideInfo di in DivideList)
            {
                tmpStr += di.Divide;
                tmpStr = tmpStr + " - " + di.IsUp.ToString() + ";";
            }
            Global.Warn(tmpStr);
            return 0;
        }
        catch (Exception err)
        {
            Global.Error("GenDivide Error" + err);
            return -1;
        }
    }

    /// <summary>
    /// Replaces the word cards in pWord. It makes one card per character, or one per segment when
    /// UseDivide is 1, records their widths in WList, and centres the row.
    /// </summary>
    void AddWord(string word)
    {
        try
        {
            WList.Clear();
            List<GameObject> CardList = new List<GameObject>();
            // FindGameObjectsWithTag finds only active objects, so pWord is turned on while old
            // cards are found and destroyed, then off again.
            pWord.SetActive(true);

            GameObject[] objects = GameObject.FindGameObjectsWithTag("Char");
            Global.Log("Char items before destroy:" + objects.Length.ToString());
            foreach (GameObject go in objects)
            {
                Destroy(go);
            }
            pWord.SetActive(false);

            float TotalWidth = 0;
            if (UseDivide == 0)
            {
                for (int i = 0; i < word.Length; i++)
                {
                    DivideInfo di = new DivideInfo();
                    di.Divide = word[i].ToString();
                    di.IsUp = 0;
                    CardList.Add(AddCharacter(i, "Word" + i.ToString(), di));
                    float width = BLANK_WIDTH;
                    if (word[i].ToString() != " ")
                    {
                        width = CardList[i].GetComponent<RectTransform>().sizeDelta.x;
                    }
                    TotalWidth += width;
                    WList.Add(width);
                }
            }
            else if (UseDivide == 1)
            {
                for (int i = 0; i < DivideList.Count; i++)
                {
                    CardList.Add(AddCharacter(i, "Word" + i.ToString(), DivideList[i]));
                    float width = 0;
                    width += CardList[i].GetComponent<RectTransform>().sizeDelta.x;
                    TotalWidth += width;
                    WList.Add(width);
                }
            }
            Global.Log("word.Length:" + word.Length.ToString());
            Global.Log("w:" + TotalWidth.ToString());

            // Centred layout: start at minus half the total width and place each card's centre
            // half its width further along. With widths 40, space and 50 (total 120), the centres
            // fall at -40 and 35, and the space moves the cursor 30.
            float AddPos = -TotalWidth / 2;
            for (int i = 0; i < CardList.Count; i++)
            {
                if (word[i].ToString() == " ")
                {
                    AddPos += BLANK_WIDTH;
                    continue;
                }
                AddPos += WList[i] / 2;
                if (UseDivide == 0)
                {
                    CardList[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(AddPos, 0, 0);
                }
                else
                {
                    if (DivideList[i].IsUp == 0)
                    {
                        CardList[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(AddPos, 0, 0);
                    }
                    else
                    {
                        CardList[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(AddPos, 60, 0);
                    }
                }
                CardList[i].GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                CardList[i].GetComponent<RectTransform>().sizeDelta = new Vector2(WList[i], 100);
                CardList[i].GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0f);
                CardList[i].GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0f);
                CardList[i].GetComponent<RectTransform>().SetParent(pWord.GetComponent<RectTransform>(), false);
                AddPos += WList[i] / 2;
            }
        }
        catch (Exception err)
        {
            Global.Error(err);
        }

    }

    /// <summary>
    /// Builds one card from a segment. It makes one Text per character, with a style chosen by the
    /// IPA range and the underline marks, placed left to right at the preferred width plus 2. If
    /// there is IPA, a label goes 30 above, starting at the first covered character. The card width
    /// is the sum of the character widths.
    /// </summary>
    GameObject AddCharacter(int index, string name, DivideInfo di)
    {
        string word = di.Divide;
        GameObject Card = Instantiate(Resources.Load("Char")) as GameObject;
        Card.name = name;

        float AddPos = 0;
        float IpaStartPos=0;
        for (int i = 0; i < word.Length; i++)
        {
            int isSingleLine = 0;
            foreach (int ss in di.SingleLine)
            {
                if (ss == i)
                {
                    isSingleLine = 1;
                    break;
                }
            }

            int isDoubleLine = 0;
            foreach (int ss in di.DoubleLine)
            {
                if (ss == i)
                {
                    isDoubleLine = 1;
                    break;
                }
            }

            Text text = null;
            if (i >= di.IpaStart && i <= di.IpaEnd)
            {
                if (isSingleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaCharSingleLine"));
                }
                else if (isDoubleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaCharDoubleLine"));
                }
                else
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaChar"));
                }

            }
            else
            {
                if (isSingleLine == 1)
                {
                    text= Instantiate(Resources.Load<Text>("StudyCharSingleLine"));
                }
                else if (isDoubleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyCharDoubleLine"));
                }
                else
                {
                    text = Instantiate(Resources.Load<Text>("StudyChar"));
                }
            }
            text.text = di.Divide[i].ToString();
            float textWidth = text.GetComponent<Text>().preferredWidth + 2;
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(textWidth, 100);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(AddPos, 0);
            text.GetComponent<RectTransform>().SetParent(Card.transform.GetComponent<RectTransform>(), false);
            if (i == di.IpaStart)
            {
                IpaStartPos = AddPos;
            }
            AddPos += textWidth;
        }
        if (di.Ipa != "")
        {
            Text ipaText = Instantiate<Text>(Resources.Load<Text>("StudyIpa"));
            ipaText.text = "/" + di.Ipa + "/";
            float textWidth = ipaText.GetComponent<Text>().preferredWidth + 2;
            ipaText.GetComponent<RectTransform>().sizeDelta = new Vector2(textWidth, 100);
            ipaText.GetComponent<RectTransform>().anchoredPosition = new Vector2(IpaStartPos, 30);
            ipaText.GetComponent<RectTransform>().SetParent(Card.transform.GetComponent<RectTransform>(), false);
        }
        Card.GetComponent<RectTransform>().sizeDelta = new Vector2(AddPos, 0);
        return Card;
    }

    /// <summary>
    /// Stops all three sources first, so only one clip plays at a time. 0 is the word, 1 and 2 are
    /// the sentences, and any other id just silences.
    /// </summary>
    void PlaySound(int sid)
    {

        Sound.Stop(WordSource);
        Sound.Stop(Sen1Source);
        Sound.Stop(Sen2Source);

        if (sid == 0)
        {
            Sound.Play(WordSource);
        }
        else if (sid == 1)
        {
            Sound.Play(Sen1Source);
        }
        else if (sid == 2)
        {
            Sound.Play(Sen2Source);
        }
    }

    /// <summary>
    /// Shows the pointer for 1.1 s, loads the word and sentence clips, and then hands boxes 3, 4
    /// and 5 to their typing states. In box 2, the yes/no check comes next, after the animation
    /// when it is enabled and the word was divided. The animation reveals one card every 0.6 s.
    /// </summary>
    IEnumerator AddWordAnima()
    {
        string word = AppData.CurrentWord.Word;

        //Point
        pPoint.SetActive(true);

        yield return new WaitForSeconds(1.1f);
        pPoint.SetActive(false);

        WordSource.clip = AppData.CurrentWord.WordAudio;
        if (AppData.CurrentWord.SenList.Count > 0)
        {
            Sen1Source.clip = AppData.CurrentWord.SenList[0].SenAudio;
        }
        if (AppData.CurrentWord.SenList.Count > 1)
        {
            Sen2Source.clip = AppData.CurrentWord.SenList[1].SenAudio;
        }

        if (Global.User.CurrentBoxId == 2)
        {
            if (Global.User.EnableAnima == 0 || UseDivide == 0)
            {
                StateShow();
                yield break;
            }
        }
        else if (Global.User.CurrentBoxId == 3)
        {
            StateSpell();
            yield break;
        }
        else if (Global.User.CurrentBoxId == 4)
        {
            StateGuess();
            yield break;
        }
        else if (Global.User.CurrentBoxId == 5)
        {
            StateFill();
            yield break;
        }

        // WList is filled by AddWord, which StatePoint calls only in box 2. With no widths there
        // is nothing to animate.
        if ( WList.Count == 0)
        {
            yield break;
        }
        pAnima.SetActive(true);

        StudyState = STATE_ANIMA;

        // Old animation cards are removed by tag before new ones are laid out with the WList
        // widths.
        GameObject[] objects = GameObject.FindGameObjectsWithTag("CAnima");
        Global.Log("CAnima items before destroy:" + objects.Length.ToString());
        foreach (GameObject go in objects)
        {
            Destroy(go);
        }

        float TotalWidth = 0;

        foreach (float width in WList)
        {
            TotalWidth += width;
        }

        float AddPos = -TotalWidth / 2;
        if (UseDivide == 0)
        {
            // Letter-by-letter reveal: spaces only move the cursor, and each letter plays its own
            // sound. A sound error is logged so the animation keeps going.
            for (int i = 0; i < word.Length; i++)
            {
                if (word[i].ToString() == " ")
                {
                    AddPos += BLANK_WIDTH;
                    continue;
                }
                AddPos += WList[i] / 2;
                DivideInfo di = new DivideInfo();
                di.Divide = word[i].ToString();
                di.IsUp = 0;
                AddCharacterAnima(i, "Anima" + i.ToString(), di, AddPos, WList[i]);
                try
                {
                    Sound.LoadChar(CharacterSource, word[i].ToString().ToLower());
                    Sound.Play(CharacterSource);
                }
                catch (Exception err)
                {
                    Global.Error("AddWordAnima Audio " + err);
                }

                AddPos += WList[i] / 2;
                yield return new WaitForSeconds(0.6f);
            }
        }
        else if (UseDivide == 1)
        {
            for (int i = 0; i < DivideList.Count; i++)
            {
                AddPos += WList[i] / 2;
                AddCharacterAnima(i, "Anima" + i.ToString(), DivideList[i], AddPos, WList[i]);
                AddPos += WList[i] / 2;
                yield return new WaitForSeconds(0.6f);
            }
        }

        // After the last card the yes/no check starts.
        pAnima.SetActive(false);
        StateShow();
    }

    /// <summary>
    /// Builds a card like AddCharacter, but places it at the given centre and stretches it to the
    /// given width. Raised segments use their own prefab at y 60. It has no IPA label.
    /// </summary>
    GameObject AddCharacterAnima(int index, string name, DivideInfo di, float pos, float width)
    {
        string word = di.Divide;
        GameObject Card = null;

        if (di.IsUp == 0)
        {
            Card = Instantiate(Resources.Load("CAnima")) as GameObject;
            Card.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 0, 0);
        }
        else if (di.IsUp == 1)
        {
            Card = Instantiate(Resources.Load("CAnimaUp")) as GameObject;
            Card.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 60, 0);
        }
        Card.name = name;

        float AddPos = 0;
        for (int i = 0; i < word.Length; i++)
        {
            int isSingleLine = 0;
            foreach (int ss in di.SingleLine)
            {
                if (ss == i)
                {
                    isSingleLine = 1;
                    break;
                }
            }

            int isDoubleLine = 0;
            foreach (int ss in di.DoubleLine)
            {
                if (ss == i)
                {
                    isDoubleLine = 1;
                    break;
                }
            }

            Text text = null;
            if (i >= di.IpaStart && i <= di.IpaEnd)
            {
                if (isSingleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaCharSingleLine"));
                }
                else if (isDoubleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaCharDoubleLine"));
                }
                else
                {
                    text = Instantiate(Resources.Load<Text>("StudyIpaChar"));
                }

            }
            else
            {
                if (isSingleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyCharSingleLine"));
                }
                else if (isDoubleLine == 1)
                {
                    text = Instantiate(Resources.Load<Text>("StudyCharDoubleLine"));
                }
                else
                {
                    text = Instantiate(Resources.Load<Text>("StudyChar"));
                }
            }
            text.text = di.Divide[i].ToString();
            float textWidth = text.GetComponent<Text>().preferredWidth+2;
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(textWidth, 100);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(AddPos, 0);
            text.GetComponent<RectTransform>().SetParent(Card.transform.GetComponent<RectTransform>(), false);
            AddPos += textWidth;
        }
        Card.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        Card.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 100);
        Card.GetComponent<RectTransform>().SetParent(pAnima.GetComponent<RectTransform>(), false);
        return Card;
    }

    /// <summary>
    /// Returns 0 for balanced brackets that do not nest. It returns -1 for a '[' inside an open
    /// pair ("[a[b]]"), -2 for a ']' with no open '[' ("a]b"), and -3 for an unclosed '[' ("[ab").
    /// </summary>
    int CheckSenBracket(string sen)
    {
        int left = 0;
        for (int i = 0; i < sen.Length; i++)
        {
            char c = sen[i];
            if (c == '[')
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

            if (c == ']')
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
    /// True only for ASCII letters, so digits, hyphens and accented letters are kept visible in
    /// every pattern.
    /// </summary>
    bool IsLetter(string input)
    {
        System.Text.RegularExpressions.Regex r;
        r = new System.Text.RegularExpressions.Regex(@"^[A-Za-z]+$");
        return r.IsMatch(input);
    }

    /// <summary>
    /// Adds the position of each matching character to the list without clearing it. SetWord clears
    /// the lists before its loop.
    /// </summary>
    void GetIndexOfSen(List<int> strSenLeftIndex, string strSen, char charBrack)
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
    /// Records when the app goes to the background, and on resume runs Global.CheckOL as a
    /// coroutine.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Global.PauseTime = DateTime.Now;
        }
        else
        {
            StartCoroutine(Global.CheckOL());
        }

    }



}
