/*
 * Runs a Unity screen where the user picks either a whole-book test or a single-lesson test, sees
 * past results for the chosen book or lesson, and starts the test by loading the "examword" scene.
 * Start wires the buttons and, depending on AppData.TestKind, runs LoadBook or LoadLesson. These
 * coroutines POST the user's credentials to the server, parse the JSON reply into
 * AppData.BookTestList or LessonTestList, switch panels and build a list of toggle rows. Picking a
 * lexicon (button or dropdown) sets AppData.TestLexiconId, rebuilds the book rows in
 * FillListBoxBook, then calls OnVBookClick(0), which indexes the freshly filled tmpBookList, so
 * the two must run in that order. Selections are stored in static AppData and Global fields before
 * the scene change.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ProceduralImage = UnityEngine.UI.ProceduralImage;

/// <summary>
/// None of its public UI fields are assigned in this code, so they must be set on the scene object
/// before Start runs, or wiring the listeners throws.
/// </summary>
public class exam : MonoBehaviour
{

    public Button bMem;
    public Button bBook;
    public Button bLesson;

    /// <summary>
    /// bBack, bBookBack and bLessonBack all share OnBackClick, so every back button leaves for the
    /// main scene.
    /// </summary>
    public Button bBack;

    /// <summary>
    /// OnVBookClick turns bBookStart's interactable flag on or off from the book's test count and
    /// permission; bLessonStart is never disabled here.
    /// </summary>
    public Button bBookStart;
    public Button bBookBack;
    public Button bLessonStart;
    public Button bLessonBack;

    /// <summary>
    /// Each of these nine buttons pairs with one lexicon id through its click handler and
    /// SelectLexicon.
    /// </summary>
    public Button bFree, bPrimary, bJunior, bSenior, bCet4, bCet6, bToefl, bPost, bIelts;

    /// <summary>
    /// tBook1/tLesson1 show the first test's summary; tBook2/tLesson2 show the latest test or, for
    /// books, a permission message.
    /// </summary>
    public Text tBook1, tBook2;
    public Text tLesson1, tLesson2;

    /// <summary>
    /// iStudyNum holds the requested question count. StudyBookNum is the word total of the selected
    /// book and acts as the upper limit in OnBookStartClick.
    /// </summary>
    public Text tStudyNum, tStudyNumTip;
    public InputField iStudyNum;
    private int StudyBookNum;

    /// <summary>
    /// Only one of these panels is active at a time: Start shows pMain, and a successful load
    /// switches to pBook or pLesson.
    /// </summary>
    public GameObject pMain, pBook,pLesson;
    /// <summary>
    /// Content containers for the toggle rows; each one's height is set to rows × 145, matching the
    /// row pitch used in AddItem and AddLesson.
    /// </summary>
    public GameObject vBook, vLesson;

    /// <summary>
    /// vRecord holds the history rows inside the pRecordList popup.
    /// </summary>
    public GameObject vRecord;
    public Button bBookList,  bLessonList;
    public GameObject pRecordList;
    public Button bRecordOk;

    /// <summary>
    /// Options are built in LoadBook; a selected option index is turned into a lexicon id through
    /// LexiconList.
    /// </summary>
    public Dropdown dLexicon;
    /// <summary>
    /// Toggle groups that keep only one book row, or one lesson row, switched on.
    /// </summary>
    public ToggleGroup tgBook, tgLesson;

    /// <summary>
    /// Filtered books or lessons for the current selection; a row's index is also its index into
    /// these lists, which the row listeners rely on.
    /// </summary>
    private List<AppData.BookInfo> tmpBookList = new List<AppData.BookInfo>();
    private List<AppData.LessonInfo> tmpLessonList = new List<AppData.LessonInfo>();
    /// <summary>
    /// History of the selected book or lesson, replaced on each selection from
    /// AppData.GetBookList/GetLessonList.
    /// </summary>
    private List<AppData.BookTestInfo> BookRecordList = new List<AppData.BookTestInfo>();
    private List<AppData.LessonTestInfo> LessonRecordList = new List<AppData.LessonTestInfo>();

    /// <summary>
    /// Parallel to the dropdown options: LexiconList[i] is the lexicon id for option i.
    /// </summary>
    private List<int> LexiconList = new List<int>();

    private ModalWaitting modalWaitting;
    private ModalPanel modalPanel;
    // Use this for initialization
    void Start()
    {
        // Fetched before OnBookClick or OnLessonClick can run below, so the coroutines always find
        // both dialogs set.
        modalWaitting = ModalWaitting.Instance();
        modalPanel = ModalPanel.Instance();
        bBack.onClick.AddListener(OnBackClick);
        bLessonBack.onClick.AddListener(OnBackClick);
        bBookBack.onClick.AddListener(OnBackClick);

        bBookStart.onClick.AddListener(OnBookStartClick);
        bLessonStart.onClick.AddListener(OnLessonStartClick);

        // The main panel stays visible while data loads; on a load failure it is not replaced.
        pMain.SetActive(true);
        pBook.SetActive(false);
        pLesson.SetActive(false);

        bFree.onClick.AddListener(OnFreeClick);
        bPrimary.onClick.AddListener(OnPrimaryClick);
        bJunior.onClick.AddListener(OnJuniorClick);
        bSenior.onClick.AddListener(OnSeniorClick);
        bCet4.onClick.AddListener(OnCet4Click);
        bCet6.onClick.AddListener(OnCet6Click);
        bToefl.onClick.AddListener(OnToeflClick);
        bPost.onClick.AddListener(OnPostClick);
        bIelts.onClick.AddListener(OnIeltsClick);

        bBookList.onClick.AddListener(OnBookList);
        bLessonList.onClick.AddListener(OnLessonList);
        bRecordOk.onClick.AddListener(OnRecordOk);

        // TestKind 0 loads book test data and 1 loads lesson data; any other value leaves the main
        // panel with nothing loaded.
        if (AppData.TestKind== 0)
        {
            OnBookClick();
        }else if(AppData.TestKind == 1)
        {
            OnLessonClick();
        }
        
    }


    /// <summary>
    /// Clears the history popup. Rows are found by tag rather than by parent, so only objects
    /// tagged RecordItem are removed.
    /// </summary>
    private void OnRecordOk()
    {
        GameObject[] rList = GameObject.FindGameObjectsWithTag("RecordItem");
        Global.Log(rList.Length);
        foreach (GameObject item in rList)
        {
            Destroy(item);
        }
        pRecordList.SetActive(false);
    }


    /// <summary>
    /// The outer counter and inner scan emit records in test_id order whatever the list order is.
    /// For example, three records with ids 2, 0, 1 give rows 0, 1, 2. Ids outside 0..Count-1
    /// produce no row, and duplicate ids each produce one.
    /// </summary>
    private void OnBookList()
    {
        for (int i = 0; i < BookRecordList.Count; i++)
        {
            foreach (AppData.BookTestInfo item in BookRecordList)
            {
                if (item.test_id == i)
                {
                    int tmpr = item.word_right + item.explain_right + item.listen_right;
                    int tmpn = item.word_num + item.explain_num + item.listen_num;
                    AddRecord(item.test_id, item.test_time.ToString("yyyy-MM-dd HH:mm"), tmpr, tmpn, 0);
                }
            }
           
        }
        // 220 per record matches AddRecord's pitch; three records give a content height of 660.
        vRecord.GetComponent<RectTransform>().sizeDelta = new Vector2(vRecord.GetComponent<RectTransform>().sizeDelta.x, BookRecordList.Count * 220);
        pRecordList.SetActive(true);
    }

    /// <summary>
    /// Same ordering as OnBookList, applied to the lesson history.
    /// </summary>
    private void OnLessonList()
    {
        for (int i = 0; i < LessonRecordList.Count; i++)
        {
            foreach (AppData.LessonTestInfo item in LessonRecordList)
            {
                if (item.test_id == i)
                {
                    int tmpr = item.word_right + item.explain_right + item.listen_right;
                    int tmpn = item.word_num + item.explain_num + item.listen_num;
                    AddRecord(item.test_id, item.test_time.ToString("yyyy-MM-dd HH:mm"), tmpr, tmpn,0);
                }
            }
        }
        // Lesson rows are placed by AddRecord at the same 220 pitch, so the content height uses
        // 220 per record.
        vRecord.GetComponent<RectTransform>().sizeDelta = new Vector2(vRecord.GetComponent<RectTransform>().sizeDelta.x, LessonRecordList.Count * 220);
        pRecordList.SetActive(true);
    }


    /// <summary>
    /// Builds one history row from the RecordItem prefab. Child Text slots are filled by order: [0]
    /// the test label, [1] right/total, [2] the score, [3] the time.
    /// </summary>
    private void AddRecord(int index, string time, int right, int number, int mode)
    {
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("RecordItem"));
        // Row y is index × -220, so index 2 sits at -440. The row has no parent yet, and
        // SetParent(..., false) below keeps this as its local position under vRecord.
        go.GetComponent<RectTransform>().position = new Vector3(go.GetComponent<RectTransform>().position.x, index * -220, 0);
        // The label counts from 1, so test_id 0 is shown as test 1.
        go.GetComponentsInChildren<Text>()[0].text = "第" + (index+1).ToString() + "次测试";
        go.GetComponentsInChildren<Text>()[1].text = right.ToString() + "/" + number.ToString();
        go.GetComponentsInChildren<Text>()[3].text = time;

        float rate = (float)right / number;
        // For 17 right out of 20, rate is 0.85 and the score is 85.
        double score = System.Math.Round(rate * 100, 0);
        go.GetComponentsInChildren<Text>()[2].text = score.ToString();

        // Colour bands are below 0.3, below 0.6, below 0.8, and the rest; 0.85 takes the last
        // branch. Image [1] gets the lighter shade of each pair and image [2] the stronger one.
        if (rate < 0.3f)
        {
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[1].color = new Color(255f / 255f, 192f / 255f, 199f / 255f);
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[2].color = new Color(223f / 255f, 80f / 255f, 96f / 255f);
        }
        else if (rate < 0.6f)
        {
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[1].color = new Color(255f / 255, 236f / 255, 199f / 255);
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[2].color = new Color(253f / 255, 179f / 255, 42f / 255);

        }
        else if (rate < 0.8f)
        {
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[1].color = new Color(205f / 255, 236f / 255, 204f / 255);
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[2].color = new Color(117f / 255, 191f / 255, 114f / 255);

        }
        else
        {
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[1].color = new Color(174f / 255, 227f / 255, 1);
            go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[2].color = new Color(45f / 255, 182f / 255, 1);

        }
        // The fill length follows the ratio, so 0.85 fills 85% of image [2].
        go.GetComponentsInChildren<ProceduralImage.ProceduralImage>()[2].fillAmount = rate;
        // Parenting comes last with worldPositionStays false, so the position set above is kept as
        // a local value.
        go.GetComponent<RectTransform>().SetParent(vRecord.transform.GetComponent<RectTransform>(), false);

    }


    /// <summary>
    /// Passed to ChoiceOne as the confirm-button callback for every message dialog here.
    /// </summary>
    private void ClosePanel()
    {
        modalPanel.ClosePanel();
    }

    /// <summary>
    /// Creates one book toggle row at a 145 pitch under vBook. The index parameter is captured per
    /// call, so each row's listener reports its own position.
    /// </summary>
    private void AddItem(int index, string name, string text)
    {
        Toggle item = GameObject.Instantiate(Resources.Load<Toggle>("ListItem"));
        item.name = name;
        item.GetComponentInChildren<Text>().text = text;
        item.GetComponent<RectTransform>().position = new Vector3(item.GetComponent<RectTransform>().position.x, index * -145, 0);
        item.GetComponent<RectTransform>().SetParent(vBook.transform.GetComponent<RectTransform>(), false);

        if (index == 0)
        {
            // isOn is set before the listener is added, so building the list does not call
            // OnVBookClick; callers do that explicitly.
            item.isOn = true;
        }
        else
        {
            item.isOn = false;
        }

        // The listener acts only when the row turns on, so a row switched off by the group does
        // not reselect.
        item.onValueChanged.AddListener(delegate
        {
            if(item.isOn)OnVBookClick(index);
        });
        // The group is assigned last, after the first row is already on.
        item.group = tgBook;
    }

    /// <summary>
    /// Rebuilds the book rows for AppData.TestLexiconId. Old rows are removed by the shared "item"
    /// tag, books are filtered by lexicon with some sub-ids skipped, the container is sized, and
    /// TestBookId defaults to the first book.
    /// </summary>
    private void FillListBoxBook()
    {
        tmpBookList.Clear();
        GameObject[] itemList = GameObject.FindGameObjectsWithTag("item");
        Global.Log(itemList.Length);
        foreach (GameObject item in itemList)
        {
            Destroy(item);
        }

        for (int i = 0; i < AppData.BookList.Count; i++)
        {
            if (AppData.BookList[i].LexiconId == AppData.TestLexiconId)
            {
                // For example, lexicon 1 and BookId 10205 give (10205 - 10000) / 100 = 2 by
                // integer division, which the next check skips.
                int tmpId = (AppData.BookList[i].BookId - (AppData.TestLexiconId * 10000)) / 100;
                if (AppData.TestLexiconId == 1 && (tmpId == 0|| tmpId == 1 || tmpId == 2 || tmpId == 20 ))
                {
                    continue;
                }
                if (AppData.TestLexiconId == 5 && (tmpId == 0 || tmpId == 1 || tmpId == 23 || tmpId == 17 || tmpId == 19))
                {
                    continue;
                }
                if (AppData.TestLexiconId == 2 && ( tmpId == 9))
                {
                    continue;
                }
               
                tmpBookList.Add(AppData.BookList[i]);
            }
        }

        vBook.GetComponent<RectTransform>().sizeDelta = new Vector2(vBook.GetComponent<RectTransform>().sizeDelta.x, tmpBookList.Count * 145);
        for (int i = 0; i < tmpBookList.Count; i++)
        {
            AddItem(i, "item" + i.ToString(), tmpBookList[i].BookName);
        }

        // Needs at least one matching book; with none, this index throws and TestBookId is left
        // unchanged.
        AppData.TestBookId = tmpBookList[0].BookId;
        Global.Log("lexicon: " + AppData.TestLexiconId.ToString()+ "  bookId:" + AppData.TestBookId.ToString() );
    }



    private void SetGray(Button tmpb)
    {
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().BorderWidth = 0;
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().color = new Color(181f / 255f, 187f / 255f, 201f / 255f);
        tmpb.GetComponentInChildren<Text>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
        tmpb.interactable = false;
    }
    /// <summary>
    /// Outline style: border width 2, blue image and blue text, clickable.
    /// </summary>
    private void SetBlueBorder(Button tmpb)
    {
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().BorderWidth = 2;
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().color = Global.ColorButtonBlue;
        tmpb.GetComponentInChildren<Text>().color = Global.ColorButtonBlue;
        tmpb.interactable = true;
    }
    /// <summary>
    /// Filled style: no border, blue image and white text, clickable; it marks the selected
    /// lexicon.
    /// </summary>
    private void SetBlue(Button tmpb)
    {
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().BorderWidth = 0;
        tmpb.GetComponentInChildren<ProceduralImage.ProceduralImage>().color = Global.ColorButtonBlue;
        tmpb.GetComponentInChildren<Text>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
        tmpb.interactable = true;
    }

    /// <summary>
    /// Resets all nine lexicon buttons to the outline style before SelectLexicon fills one.
    /// </summary>
    void UnSelectLexicon()
    {
        SetBlueBorder(bFree);
        SetBlueBorder(bPrimary);
        SetBlueBorder(bJunior);
        SetBlueBorder(bSenior);
        SetBlueBorder(bCet4);
        SetBlueBorder(bCet6);
        SetBlueBorder(bToefl);
        SetBlueBorder(bPost);
        SetBlueBorder(bIelts);
    }
    /// <summary>
    /// Stores the id in AppData.TestLexiconId and fills the matching button. An id with no button
    /// still sets the id but highlights nothing.
    /// </summary>
    void SelectLexicon(int LexiconId)
    {
        AppData.TestLexiconId = LexiconId;
        if (LexiconId == 3)
        {
            SetBlue(bFree);
        }
        if (LexiconId == 5)
        {
            SetBlue(bPrimary);

        }
        if (LexiconId == 1)
        {
            SetBlue(bJunior);
        }
        if (LexiconId == 2)
        {
            SetBlue(bSenior);
        }
        if (LexiconId == 4)
        {
            SetBlue(bCet4);
        }
        if (LexiconId == 6)
        {
            SetBlue(bCet6);
        }
        if (LexiconId == 9)
        {
            SetBlue(bToefl);
        }
        if (LexiconId == 7)
        {
            SetBlue(bPost);
        }
        if (LexiconId == 8)
        {
            SetBlue(bIelts);
        }

    }
    /// <summary>
    /// Every lexicon handler follows this order. The explicit OnVBookClick(0) is needed because the
    /// first row's isOn is set before its listener exists.
    /// </summary>
    void OnFreeClick()
    {
        UnSelectLexicon();
        SelectLexicon(3);
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnPrimaryClick()
    {
        UnSelectLexicon();
        SelectLexicon(5);
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnJuniorClick()
    {
        UnSelectLexicon();
        SelectLexicon(1);
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnSeniorClick()
    {
        UnSelectLexicon();
        SelectLexicon(2);
        FillListBoxBook();
        OnVBookClick(0);
    }
    private void OnCet4Click()
    {
        UnSelectLexicon();
        SelectLexicon(4);
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnCet6Click()
    {
        UnSelectLexicon();
        SelectLexicon(6);
        FillListBoxBook();
        OnVBookClick(0);
    }
    private void OnToeflClick()
    {
        UnSelectLexicon();
        SelectLexicon(9);
        FillListBoxBook();
        OnVBookClick(0);
    }
    private void OnPostClick()
    {
        UnSelectLexicon();
        SelectLexicon(7);
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnIeltsClick()
    {
        UnSelectLexicon();
        SelectLexicon(8);
        FillListBoxBook();
        OnVBookClick(0);
    }


    /// <summary>
    /// Selects a book and decides whether a test may start: with no past tests it may, with one it
    /// depends on UserPermission, and with two or more it may. It then shows the first and latest
    /// scores.
    /// </summary>
    private void OnVBookClick(int index)
    {
        AppData.TestBookId = tmpBookList[index].BookId;
        Global.Log("OnVBookClick : " + tmpBookList[index].BookName+" - " + tmpBookList[index].BookId.ToString());

        // The question count resets to 30 on every book selection.
        iStudyNum.text = "30";
        StudyBookNum = 0;
        foreach (AppData.LessonInfo item in AppData.LessonList)
        {
            if(item.BookId== AppData.TestBookId)
            {
                // Lessons of this book with 20 and 15 words give StudyBookNum 35.
                StudyBookNum += item.WordList.Count;
            }
        }
        tStudyNumTip.text = "单词总计" + StudyBookNum.ToString() + "个，请输入题目数量";
        
        tStudyNum.text = StudyBookNum.ToString();


        bBookList.gameObject.SetActive(true);
        BookRecordList.Clear();
        BookRecordList = AppData.GetBookList(AppData.TestBookId);
        tBook1.text = "";
        tBook2.text = "";
        // Start is disabled by default; only the branches below enable it.
        bBookStart.interactable = false;
        // With no history, the list button is hidden and the early return skips the summary loop.
        if (BookRecordList.Count == 0)
        {
            tBook1.text = "课本还没有测试过，可以测试！";
            tBook2.text = "未开通课本权限之前，每册课本可测试一次，开通之后测试数量无限";
            bBookStart.interactable = true;
            bBookList.gameObject.SetActive(false);
            return;
        }
        else if (BookRecordList.Count == 1)
        {
            if (tmpBookList[index].UserPermission)
            {
                tBook2.text = "您开通了该课本的权限，可以多次测试";
                bBookStart.interactable = true;
            }
            else
            {
                tBook2.text = "您没有开通该课本权限，已经进行过一次测试，无法再次测试";
                bBookStart.interactable = false;
            }
        }
        else {
            bBookStart.interactable = true;
        }


        foreach (AppData.BookTestInfo item in BookRecordList)
        {
            // For 8+7+5 right out of 10+10+10, the score is 20/30 × 100 = 66.67, which rounds to
            // 67.
            double score = ((double)(item.word_right + item.explain_right + item.listen_right) / (item.word_num + item.explain_num + item.listen_num)) * 100;
            score = System.Math.Round(score, 0);
            if (item.test_id == 0)
            {
                // With exactly one record, test_id 0 takes this branch, so tBook2 keeps the
                // permission message set above.
                tBook1.text = "首次测试 " + item.test_time.ToString("yyyy-MM-dd") +" 分数 "+ score.ToString();
            }else if(item.test_id == BookRecordList.Count - 1)
            {
                // The latest record is the one whose test_id equals Count - 1; its line replaces
                // any text already in tBook2.
                tBook2.text = "最新测试 " + item.test_time.ToString("yyyy-MM-dd") + " 分数 " + score.ToString();
            }
        }
    }

    /// <summary>
    /// Shows the waiting dialog first; every exit path of LoadBook closes it.
    /// </summary>
    private void OnBookClick()
    {
        modalWaitting.Show("正在加载数据，请稍候...");
        StartCoroutine(LoadBook());
    }

    /// <summary>
    /// Posts act=loadbook with the user id and password and waits for the reply. Error codes are
    /// shown as dialogs. On success it fills AppData.BookTestList, switches to the book panel,
    /// builds the lexicon dropdown and shows lexicon 3's books.
    /// </summary>
    IEnumerator LoadBook()
    {
        string tmpUrl = Global.Server + "userexam.php";
        JSONStr tmpPostData = new JSONStr();
        tmpPostData.Add("act", "loadbook");
        tmpPostData.Add("id", Global.User.UserId.ToString());
        tmpPostData.Add("pwd", Global.User.PassWord);
        Global.Log("LoadBook:" + tmpUrl);
        WWW tmpWWW = AppData.POST(tmpUrl, tmpPostData);
        if (!string.IsNullOrEmpty(tmpWWW.error))
        {
            // Each failure path shows a dialog and closes the waiting dialog before yield break,
            // so the spinner is not left open.
            modalPanel.ChoiceOne("网络连接失败(id:2020A)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }

        // Suspends the coroutine until the request completes.
        yield return tmpWWW;
        Global.Log("LoadBook return - " + tmpWWW.text);

        // An empty or whitespace-only reply is reported as a network failure.
        if (tmpWWW.text.Trim() == "" || tmpWWW.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:2020B)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }

        JSONNode jo = JSON.Parse(tmpWWW.text.Trim());
        // 0 means success; -1, -2 and -3 have their own messages, and any other non-zero code gets
        // the generic one.
        int result = jo["error"].AsInt;

        if (result == -1)
        {
            modalPanel.ChoiceOne("数据库连接失败(id:20201)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result == -2)
        {
            modalPanel.ChoiceOne("参数传递错误(id:20202)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result == -3)
        {
            modalPanel.ChoiceOne("用户不存在(id:20203)，请检查用户名并重新输入", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result != 0)
        {
            modalPanel.ChoiceOne("未知错误(id:2020X)，请重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }


        // Cleared before refilling, so a reload does not duplicate entries.
        AppData.BookTestList.Clear();
        for (int i = 0; i < jo["book_list"].Count; i++) {
            AppData.BookTestInfo tmpItem = new AppData.BookTestInfo();
            tmpItem.book_id = jo["book_list"][i]["book_id"].AsInt;
            tmpItem.test_id = jo["book_list"][i]["test_id"].AsInt;
            // A malformed test_time makes DateTime.Parse throw a FormatException, which ends the
            // coroutine here.
            tmpItem.test_time = DateTime.Parse(jo["book_list"][i]["test_time"].Value);
            tmpItem.word_num = jo["book_list"][i]["word_num"].AsInt;
            tmpItem.word_right = jo["book_list"][i]["word_right"].AsInt;
            tmpItem.explain_num = jo["book_list"][i]["explain_num"].AsInt;
            tmpItem.explain_right = jo["book_list"][i]["explain_right"].AsInt;
            tmpItem.listen_num = jo["book_list"][i]["listen_num"].AsInt;
            tmpItem.listen_right = jo["book_list"][i]["listen_right"].AsInt;
            AppData.BookTestList.Add(tmpItem);
        }
        // The flag is set only after every entry has been added.
        AppData.BookTestDataHasLoad = 1;


        pLesson.SetActive(false);
        pBook.SetActive(true);
        pMain.SetActive(false);
        modalWaitting.ClosePanel();

        // Options and ids are appended in the same order, so dropdown index 4 maps to
        // LexiconList[4], which is 4.
        List<Dropdown.OptionData> opList = new List<Dropdown.OptionData>();
        opList.Add(new Dropdown.OptionData("免费"));
        LexiconList.Add(3);
        opList.Add(new Dropdown.OptionData("小学"));
        LexiconList.Add(5);
        opList.Add(new Dropdown.OptionData("初中"));
        LexiconList.Add(1);
        opList.Add(new Dropdown.OptionData("高中"));
        LexiconList.Add(2);
        opList.Add(new Dropdown.OptionData("大学四级"));
        LexiconList.Add(4);
        opList.Add(new Dropdown.OptionData("大学六级"));
        LexiconList.Add(6);
        opList.Add(new Dropdown.OptionData("考研"));
        LexiconList.Add(7);
        opList.Add(new Dropdown.OptionData("雅思"));
        LexiconList.Add(8);
        opList.Add(new Dropdown.OptionData("托福"));
        LexiconList.Add(9);

        dLexicon.ClearOptions();
        dLexicon.AddOptions(opList);
        // The listener reads dLexicon.value when it fires, not when it is registered.
        dLexicon.onValueChanged.AddListener(delegate {
            OnLexiconChange(dLexicon.value);
        });

        // 3 is the id paired with the first option.
        AppData.TestLexiconId = 3;
        FillListBoxBook();
        OnVBookClick(0);



    }


    /// <summary>
    /// Maps a dropdown index to its lexicon id and rebuilds the list. Unlike the button handlers,
    /// it does not restyle the lexicon buttons.
    /// </summary>
    private void OnLexiconChange(int index)
    {
        AppData.TestLexiconId = LexiconList[index];
        FillListBoxBook();
        OnVBookClick(0);
    }

    private void OnBookStartClick()
    {
        // The pattern accepts only digits, so signs, spaces inside the number and decimals are
        // rejected before parsing.
        Match match = Regex.Match(iStudyNum.text.Trim(), @"^[0-9]+$");
        if (!match.Success)
        {
            modalPanel.ChoiceOne("请输入数字", "确定", ClosePanel);
            return;
        }

        int num = 0;
        // A digit string too large for int makes TryParse fail and leaves num at 0, so it gets the
        // zero message below.
        int.TryParse(iStudyNum.text, out num);
        // The limit is the selected book's word total, e.g. 35 in the example above.
        if (num > StudyBookNum)
        {
            modalPanel.ChoiceOne("数字过大", "确定", ClosePanel);
            return;
        }
        if (num == 0)
        {
            modalPanel.ChoiceOne("数字不能为0", "确定", ClosePanel);
            return;
        }

        // When either id is 0, nothing happens and no message is shown.
        if (AppData.TestLexiconId != 0 && AppData.TestBookId != 0)
        {
            // Global.StudyBookNum is set only after all checks pass, just before the scene change.
            Global.StudyBookNum = num;
            SceneManager.LoadScene("examword");
        }

    }




    /// <summary>
    /// Lesson mode uses the user's current lexicon and book, not a selection made on this screen.
    /// </summary>
    private void OnLessonClick()
    {
        modalWaitting.Show("正在加载数据，请稍候...");
        AppData.TestLexiconId = Global.User.CurrentLexiconId;
        StartCoroutine(LoadLesson());

    }

    /// <summary>
    /// Same request and error handling as LoadBook, with act=loadlesson and the user's current book
    /// id. On success it fills AppData.LessonTestList, shows the lesson panel and selects the first
    /// lesson.
    /// </summary>
    IEnumerator LoadLesson()
    {
        string tmpUrl = Global.Server + "userexam.php";
        JSONStr tmpPostData = new JSONStr();
        tmpPostData.Add("act", "loadlesson");
        tmpPostData.Add("id", Global.User.UserId.ToString());
        tmpPostData.Add("pwd", Global.User.PassWord);
        tmpPostData.Add("book", Global.User.CurrentBookId.ToString());
        Global.Log("LoadLesson:" + tmpUrl);
        WWW tmpWWW = AppData.POST(tmpUrl, tmpPostData);
        if (!string.IsNullOrEmpty(tmpWWW.error))
        {
            // As in LoadBook, the dialog is shown and the waiting panel closed before yield break.
            modalPanel.ChoiceOne("网络连接失败(id:2010A)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }

        yield return tmpWWW;

        Global.Log("LoadLessonTest return - " + tmpWWW.text);
        if (tmpWWW.text.Trim() == "" || tmpWWW.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:2010B)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        JSONNode jo = JSON.Parse(tmpWWW.text.Trim());
        int result = jo["error"].AsInt;

        if (result == -1)
        {
            modalPanel.ChoiceOne("数据库连接失败(id:20101)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result == -2)
        {
            modalPanel.ChoiceOne("参数传递错误(id:20102)，请检查网络再重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result == -3)
        {
            modalPanel.ChoiceOne("用户不存在(id:20103)，请检查用户名并重新输入", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }
        else if (result != 0)
        {
            modalPanel.ChoiceOne("未知错误(id:2010X)，请重新尝试", "确定", ClosePanel);
            modalWaitting.ClosePanel();
            yield break;
        }

        // Cleared first so repeated loads do not accumulate entries.
        AppData.LessonTestList.Clear();

        for (int i = 0; i < jo["lesson_list"].Count; i++)
        {
            AppData.LessonTestInfo tmpItem = new AppData.LessonTestInfo();
            tmpItem.book_id = jo["lesson_list"][i]["book_id"].AsInt;
            tmpItem.lesson_id = jo["lesson_list"][i]["lesson_id"].AsInt;
            tmpItem.test_id = jo["lesson_list"][i]["test_id"].AsInt;
            tmpItem.test_time = DateTime.Parse(jo["lesson_list"][i]["test_time"].Value);
            tmpItem.word_num = jo["lesson_list"][i]["word_num"].AsInt;
            tmpItem.word_right = jo["lesson_list"][i]["word_right"].AsInt;
            tmpItem.explain_num = jo["lesson_list"][i]["explain_num"].AsInt;
            tmpItem.explain_right = jo["lesson_list"][i]["explain_right"].AsInt;
            tmpItem.listen_num = jo["lesson_list"][i]["listen_num"].AsInt;
            tmpItem.listen_right = jo["lesson_list"][i]["listen_right"].AsInt;
            AppData.LessonTestList.Add(tmpItem);
        }
        AppData.LessonTestDataHasLoad = 1;
        pLesson.SetActive(true);
        pBook.SetActive(false);
        pMain.SetActive(false);
        modalWaitting.ClosePanel();

        // The list must be filled before OnVLessonClick(0), which indexes tmpLessonList.
        FillListBoxLesson();
        OnVLessonClick(0);

        
    }


    /// <summary>
    /// Sets TestLessonId and shows the first and latest scores for this lesson within the user's
    /// current book. With no history, it shows a notice, hides the list button and returns early.
    /// </summary>
    void OnVLessonClick(int index)
    {
        AppData.TestLessonId = tmpLessonList[index].LessonId;
        Global.Log("OnVLessonClick : " + Global.User.CurrentBookId.ToString()+ " - " + tmpLessonList[index].LessonId.ToString() );
        bLessonList.gameObject.SetActive(true);
        LessonRecordList = AppData.GetLessonList(Global.User.CurrentBookId, tmpLessonList[index].LessonId);
        tLesson2.text = "";
        tLesson1.text = "";
        if (LessonRecordList.Count == 0)
        {
            tLesson1.text = "本课你还没有进行过测试";
            bLessonList.gameObject.SetActive(false);
            return;
        }

        foreach (AppData.LessonTestInfo item in LessonRecordList)
        {
            // Same score formula as for books: 20 right out of 30 gives 67.
            double score = ((double)(item.word_right + item.explain_right + item.listen_right) / (item.word_num + item.explain_num + item.listen_num)) * 100;
            score = System.Math.Round(score, 0);
            if (item.test_id == 0)
            {
                tLesson1.text = "首次测试 " + item.test_time.ToString("yyyy-MM-dd") + " 分数 " + score.ToString();
            }
            else if (item.test_id == LessonRecordList.Count - 1)
            {
                tLesson2.text = "最新测试 " + item.test_time.ToString("yyyy-MM-dd") + " 分数 " + score.ToString();
            }
        }

    }



    /// <summary>
    /// Rebuilds the lesson rows for the user's current book, removing old rows by the shared "item"
    /// tag. TestLessonId defaults to the first lesson, so at least one lesson must match or the
    /// final index throws.
    /// </summary>
    private void FillListBoxLesson()
    {
        tmpLessonList.Clear();
        GameObject[] itemList = GameObject.FindGameObjectsWithTag("item");
        Global.Log(itemList.Length);
        foreach (GameObject item in itemList)
        {
            Destroy(item);
        }


        for (int i = 0; i < AppData.LessonList.Count; i++)
        {
            if (AppData.LessonList[i].BookId == Global.User.CurrentBookId)
            {
                tmpLessonList.Add(AppData.LessonList[i]);
            }
        }

        
        string tmpBookName;
        tmpBookName = AppData.GetBookById(Global.User.CurrentBookId).BookName + " - ";
        vLesson.GetComponent<RectTransform>().sizeDelta = new Vector2(vLesson.GetComponent<RectTransform>().sizeDelta.x, tmpLessonList.Count * 145);
        for (int i = 0; i < tmpLessonList.Count; i++)
        {
            string tmpLessonName="";
            // An empty lesson name falls back to BookPosition, giving "Book A - 3" for position 3.
            if (tmpLessonList[i].LessonName == "")
            {
                tmpLessonName= tmpBookName + tmpLessonList[i].BookPosition;
            }
            else
            {
                tmpLessonName= tmpBookName + tmpLessonList[i].LessonName;
            }
            AddLesson(i, "item" + i.ToString(), tmpLessonName);
        }


        AppData.TestLessonId = tmpLessonList[0].LessonId;
        Global.Log("FillListBoxLesson - lexicon: " + Global.User.CurrentLexiconId.ToString() + " - bookid : " + Global.User.CurrentBookId.ToString() +" - LessonId:" + AppData.TestLessonId.ToString());
    }


    /// <summary>
    /// Same as AddItem, but x is fixed at 0, the scale is reset to 1 before parenting, and rows go
    /// under vLesson and tgLesson.
    /// </summary>
    private void AddLesson(int index, string name, string text)
    {
        Toggle item = GameObject.Instantiate(Resources.Load<Toggle>("ListItem"));
        item.name = name;
        item.GetComponentInChildren<Text>().text = text;
        item.GetComponent<RectTransform>().position = new Vector3(0, index * -145, 0);
        item.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        item.GetComponent<RectTransform>().SetParent(vLesson.transform.GetComponent<RectTransform>(), false);

        if (index == 0)
        {
            item.isOn = true;
        }
        else
        {
            item.isOn = false;
        }

        // Fires only when the row turns on; the index is captured per call.
        item.onValueChanged.AddListener(delegate
        {
            if (item.isOn) OnVLessonClick(index);
        });
        item.group = tgLesson;

    }

    /// <summary>
    /// Uses the user's current book as TestBookId and sets TestKind to 1 before loading the test
    /// scene; a TestLessonId of 0 starts nothing.
    /// </summary>
    private void OnLessonStartClick()
    {
        AppData.TestBookId = Global.User.CurrentBookId;
        if (AppData.TestLessonId != 0)
        {
            AppData.TestKind = 1;
            SceneManager.LoadScene("examword");
        }
    }

    /// <summary>
    /// Every back button returns to the main scene.
    /// </summary>
    private void OnBackClick()
    {
        SceneManager.LoadScene("main");
    }


    /// <summary>
    /// Unity calls this with true on pause and false on resume. The pause time is recorded, and
    /// resuming starts Global.CheckOL as a coroutine on this object.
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
