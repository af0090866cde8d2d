/*
 * Lets the user pick a word level and one of its books, then makes that book the user's current
 * one. Start fills a dropdown with the free level and each level the user has enabled, keeping a
 * parallel list of lexicon ids. Changing the level rebuilds a scrolling list of book toggles with
 * the current book first and preselects the first entry; switching a toggle on records its book in
 * tmpBookId. OK returns straight to the main scene when the book is unchanged; otherwise it posts
 * a load request and commits the new level and book only after the reply parses. The level buttons
 * restyle themselves and refill the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class book : MonoBehaviour {
	public Button bOk;
    public Button bCancel;
    public Button bFree;
    public Button bPrimary;
    public Button bJunior;
    public Button bSenior;
    public Button bCet4;
    public Button bCet6;
    public Button bToefl;
    public Button bPost;
    public Button bIelts;
    public Dropdown dLexicon;
	/// <summary>
	/// Scroll content that holds the book toggles; its height is set to 220 per listed book.
	/// </summary>
	public GameObject vList;

    /// <summary>
    /// Level and book chosen on this screen; they reach Global.User only after a successful load in
    /// LoadAndQuit.
    /// </summary>
    private int tmpLexiconId;
    private int tmpBookId;

	/// <summary>
	/// Books shown for the chosen level, in toggle order; a toggle named itemN stands for entry N.
	/// </summary>
	private List<AppData.BookInfo> tmpBookList = new List<AppData.BookInfo>();

    /// <summary>
    /// Lexicon id for the dropdown option at the same index, so index 0 always holds the free
    /// level, id 3.
    /// </summary>
    List<int> LexiconList = new List<int>();
	
	public ToggleGroup tgBook;
	private ModalWaitting modalWaitting;
	void Start () {
		Global.Log("book Start bookid "+Global.User.CurrentBookId+" lexicon "+Global.User.CurrentLexiconId);
		modalWaitting=ModalWaitting.Instance();
		tmpBookId=Global.User.CurrentBookId;
		tmpLexiconId=Global.User.CurrentLexiconId;
		bOk.onClick.AddListener(OnOkClick);
		bCancel.onClick.AddListener(OnCancelClick);
		List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
        data.Add(new Dropdown.OptionData("免费"));
        LexiconList.Add(3);
        // Each enabled level adds its label and its id together, keeping both lists the same
        // length and order.
        if(Global.User.EnablePrimary==1)
        {
            data.Add(new Dropdown.OptionData("小学"));
            LexiconList.Add(5);
        }
        if(Global.User.EnableJunior==1)
        {
            data.Add(new Dropdown.OptionData("初中"));
            LexiconList.Add(1);
        }
        if(Global.User.EnableSenior==1)
        {
            data.Add(new Dropdown.OptionData("高中"));
            LexiconList.Add(2);
        }
        if (Global.User.EnableCet4 == 1)
        {
            data.Add(new Dropdown.OptionData("大学四级"));
            LexiconList.Add(4);
        }
        if(Global.User.EnableCet6==1)
        {
            data.Add(new Dropdown.OptionData("大学六级"));
            LexiconList.Add(6);
        }
        if(Global.User.EnablePost==1)
        {
            data.Add(new Dropdown.OptionData("考研"));
            LexiconList.Add(7);
        }
        if(Global.User.EnableIelts==1)
        {
            data.Add(new Dropdown.OptionData("雅思"));
            LexiconList.Add(8);
        }
        if(Global.User.EnableToefl==1)
        {
            data.Add(new Dropdown.OptionData("托福"));
            LexiconList.Add(9);
        }
		
		dLexicon.ClearOptions();
		dLexicon.AddOptions(data);
        dLexicon.onValueChanged.AddListener(OnLexiconChange);
        // A stored lexicon id of 0 means none was chosen yet, and one no longer enabled for this
        // user has no option, so the free level (id 3) is used for both.
        if (tmpLexiconId==0 || !LexiconList.Contains(tmpLexiconId))
        {
            tmpLexiconId = 3;
        }
		// ClearOptions leaves the dropdown at index 0, and setting the index it already holds
		// raises no change event, so only a level at a higher index reaches OnLexiconChange from
		// here.
		dLexicon.value=LexiconList.IndexOf(tmpLexiconId);
        // The free level is always index 0, so its book list is filled by hand.
        if(tmpLexiconId==3)
        {
			OnLexiconChange(0);
        }
	}
	
    void OnLexiconChange(int index)
    {
		// The dropdown index becomes a lexicon id through the parallel list, e.g. with only Junior
		// enabled, index 1 gives id 1.
		tmpLexiconId=LexiconList[index];
		FillListBoxBook();
    }
	/// <summary>
	/// Rebuilds the book list for tmpLexiconId and preselects its first entry.
	/// </summary>
	void FillListBoxBook()
	{
		tmpBookList.Clear();
		// Toggles from the previous fill are found by their tag and destroyed before the new ones
		// are made.
		GameObject[] items =GameObject.FindGameObjectsWithTag("item");
		Global.Log("items.Length "+items.Length);
		foreach (GameObject item in items)
		{
			Destroy(item);
		}
		
		// The current book is put first when it belongs to this level, without checking
		// UserPermission; the loop below skips it so it is not listed twice.
		if(Global.User.CurrentBookId!=0)
		{
			AppData.BookInfo tmpb=AppData.GetBookById(Global.User.CurrentBookId);
			if(tmpb.LexiconId==tmpLexiconId)
			{
				tmpBookList.Add(tmpb);
			}
		}
		for(int i=0;i<AppData.BookList.Count;i++)
		{
			if(AppData.BookList[i].BookId!=Global.User.CurrentBookId)
			{
				// Other books are listed only when the user has permission for them.
				if(AppData.BookList[i].LexiconId==tmpLexiconId && AppData.BookList[i].UserPermission)
				{
					tmpBookList.Add(AppData.BookList[i]);
				}
			}
			
		}
		// Content height grows by 220 per book so the list scrolls, e.g. 3 books give 660.
		vList.GetComponent<RectTransform>().sizeDelta=new Vector2(vList.GetComponent<RectTransform>().sizeDelta.x,tmpBookList.Count*220);

		for(int i=0;i<tmpBookList.Count;i++)
		{
			// Each toggle is named item plus its list index, which OnBookClick parses back.
			AddItem(i,"item"+i,tmpBookList[i].BookName,tmpBookList[i].BookId);
		}
		// A level with no book to show selects none, so OK keeps the current book.
		tmpBookId=Global.User.CurrentBookId;
		// The first toggle starts switched on, so its book is preselected; when the current book
		// heads the list, tmpBookId stays unchanged.
		if(tmpBookList.Count>0)
		{
			tmpBookId=tmpBookList[0].BookId;
		}
		Global.Log("lexicon: "+tmpLexiconId+"  bookId:"+tmpBookId);
		
	}
	void AddItem(int index,string name,string text,int book_id)
	{
		// Instantiates the BookItem prefab; its first Text child takes the book name and its
		// second the period line.
		Toggle item=Instantiate(Resources.Load<Toggle>("BookItem"));
		item.name=name;
		item.GetComponentsInChildren<Text>()[0].text=text;
		Global.BookPer tmpbp=Global.GetBookPer(book_id);
		// With no period record, users of group 1 see a blue label and others an empty line.
		if(tmpbp==null)
		{
			if(Global.User.UserGroup==1)
			{
				item.GetComponentsInChildren<Text>()[1].text="您是超级用户，期限无限";
				item.GetComponentsInChildren<Text>()[1].color=Global.ColorButtonBlue;
			}
			else
			{
				item.GetComponentsInChildren<Text>()[1].text="";
			}
		}
		else
		{
			// A period record always shows its expiry date; with 10 or fewer days left the line
			// turns red.
			if(tmpbp.RemainDay>10)
			{
				item.GetComponentsInChildren<Text>()[1].text="有效期至: "+tmpbp.ExpireDate.ToString("yyyy-MM-dd");
			}
			else
			{
				item.GetComponentsInChildren<Text>()[1].text="有效期至: "+tmpbp.ExpireDate.ToString("yyyy-MM-dd");
				item.GetComponentsInChildren<Text>()[1].color=Global.ColorButtonRed;
			}
		}
		
		// The position is set before parenting and, with worldPositionStays false, becomes the
		// offset inside vList, e.g. index 2 sits at y -440.
		item.GetComponent<RectTransform>().position=new Vector3(0,index*(-220),0);
		item.GetComponent<RectTransform>().SetParent(vList.transform.GetComponent<RectTransform>(),false);
		// Only the first toggle starts on, matching the book FillListBoxBook preselects.
		if(index==0)
		{
			item.isOn=true;
		}
		else 
		{
			item.isOn=false;
		}
		// The handler runs on every change, but only a toggle being switched on reports its book.
		item.onValueChanged.AddListener((bool a)=>{if(item.isOn){OnBookClick(item.name);}});
		item.group=tgBook;
	}
	void OnBookClick(string name)
	{
		Global.Log("OnBookClick: "+name);
		// The index follows the four-letter item prefix, e.g. item3 gives 3, and points into
		// tmpBookList.
		int index=Int32.Parse(name.Substring(4));
		AppData.BookInfo tmpb=tmpBookList[index];
		tmpBookId=tmpb.BookId;
		Global.Log("lexicon: "+tmpLexiconId+"  bookId:"+tmpBookId);
	}
    /// <summary>
    /// Each level button handler resets all buttons, then fills the one for its id and sets
    /// tmpLexiconId through SelectLexicon, and finally rebuilds the book list.
    /// </summary>
    void OnFreeClick()
    {
        UnSelectLexicon();
        SelectLexicon(3);
		FillListBoxBook();
    }
    void OnPrimaryClick()
    {
        UnSelectLexicon();
        SelectLexicon(5);
		FillListBoxBook();
    }
    void OnJuniorClick()
    {
        UnSelectLexicon();
        SelectLexicon(1);
		FillListBoxBook();
    }
    void OnSeniorClick()
    {
        UnSelectLexicon();
        SelectLexicon(2);
		FillListBoxBook();
    }
    void OnCet4Click()
    {
        UnSelectLexicon();
        SelectLexicon(4);
		FillListBoxBook();
    }
    void OnCet6Click()
    {
        UnSelectLexicon();
        SelectLexicon(6);
		FillListBoxBook();
    }
    void OnToeflClick()
    {
        UnSelectLexicon();
        SelectLexicon(9);
		FillListBoxBook();
    }
    void OnPostClick()
    {
        UnSelectLexicon();
        SelectLexicon(7);
		FillListBoxBook();
    }
    void OnIeltsClick()
    {
        UnSelectLexicon();
        SelectLexicon(8);
		FillListBoxBook();
    }
    /// <summary>
    /// Disabled look: no border, grey fill, white text and not clickable.
    /// </summary>
    private void SetGray(Button tmpb)
    {
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().BorderWidth = 0;
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = new Color(181f / 255f, 187f / 255f, 201f / 255f, 1.0f);
        tmpb.GetComponentInChildren<Text>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 1.0f);
        tmpb.interactable = false;
    }
    /// <summary>
    /// Unselected look: blue border of width 2 and blue text, clickable.
    /// </summary>
    private void SetBlueBorder(Button tmpb)
    {
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().BorderWidth = 2f;
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = Global.ColorButtonBlue;
        tmpb.GetComponentInChildren<Text>().color = Global.ColorButtonBlue;
        tmpb.interactable = true;
    }
    /// <summary>
    /// Puts every level button in its unselected look, except that levels the user has not enabled
    /// are greyed out; the free button is never greyed.
    /// </summary>
    void UnSelectLexicon()
    {
        SetBlueBorder(bFree);
        if(Global.User.EnablePrimary==0)
        {
            SetGray(bPrimary);
        }
        else
        {
            SetBlueBorder(bPrimary);
        }
        
        if(Global.User.EnableJunior==0)
        {
            SetGray(bJunior);
        }
        else
        {
            SetBlueBorder(bJunior);
        }
        
        if(Global.User.EnableSenior==0)
        {
            SetGray(bSenior);
        }
        else
        {
            SetBlueBorder(bSenior);
        }
        
        if(Global.User.EnableCet4==0)
        {
            SetGray(bCet4);
        }
        else
        {
            SetBlueBorder(bCet4);
        }
        
        if(Global.User.EnableCet6==0)
        {
            SetGray(bCet6);
        }
        else
        {
            SetBlueBorder(bCet6);
        }
        
        if(Global.User.EnableToefl==0)
        {
            SetGray(bToefl);
        }
        else
        {
            SetBlueBorder(bToefl);
        }
        
        if(Global.User.EnablePost==0)
        {
            SetGray(bPost);
        }
        else
        {
            SetBlueBorder(bPost);
        }
        
        if(Global.User.EnableIelts==0)
        {
            SetGray(bIelts);
        }
        else
        {
            SetBlueBorder(bIelts);
        }
    }
    /// <summary>
    /// Selected look: filled blue with white text, clickable.
    /// </summary>
    private void SetBlue(Button tmpb)
    {
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().BorderWidth = 0;
        tmpb.GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = Global.ColorButtonBlue;
        tmpb.GetComponentInChildren<Text>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 1.0f);
        tmpb.interactable = true;
    }
    /// <summary>
    /// Stores the level and fills its button; an id with no button only changes tmpLexiconId.
    /// </summary>
    void SelectLexicon(int LexiconId)
    {
        tmpLexiconId = LexiconId;
        if(LexiconId==3)
        {
            SetBlue(bFree);
        }
        if(LexiconId==5)
        {
            SetBlue(bPrimary);
        }
        if(LexiconId==1)
        {
            SetBlue(bJunior);
        }
        if(LexiconId==2)
        {
            SetBlue(bSenior);
        }
        if(LexiconId==4)
        {
            SetBlue(bCet4);
        }
        if(LexiconId==6)
        {
            SetBlue(bCet6);
        }
        if(LexiconId==9)
        {
            SetBlue(bToefl);
        }
        if(LexiconId==7)
        {
            SetBlue(bPost);
        }
        if(LexiconId==8)
        {
            SetBlue(bIelts);
        }
    }

    void OnOkClick()
    {
		// An unchanged book needs no load, so the main scene opens at once.
		if(Global.User.CurrentBookId!=tmpBookId)
		{
			modalWaitting.Show("正在加载数据...");
			StartCoroutine(LoadAndQuit());
		}
		else
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene("main");
		}
        
    }
	/// <summary>
	/// The chosen level and book are written to the user once the reply has come. A failed load
	/// leaves the previous level, book, lesson and boxes in place and closes the waiting panel.
	/// </summary>
	IEnumerator LoadAndQuit()
	{
		// The request carries the user's id and password, the chosen book, and the client version
		// and type.
		string url=Global.Server+"userstudy.php";
		JSONStr json=new JSONStr();
		json.Add("act","load");
		json.Add("id",Global.User.UserId.ToString());
		json.Add("pwd",Global.User.PassWord);
		json.Add("book",tmpBookId.ToString());
		json.Add("major_ver",Global.MajorVer.ToString());
		json.Add("minor_ver",Global.MinorVer.ToString());
		json.Add("revision_ver",Global.RevisionVer.ToString());
		json.Add("client_type",Global.ClinetType.ToString());
		Global.Log("LoadAndQuit:"+url);
		WWW w =AppData.POST(url,json);
		yield return w;
		// On a network error the coroutine stops and the waiting panel closes, so the user stays
		// on this view to choose again.
		if (!string.IsNullOrEmpty(w.error))
		{
			modalWaitting.ClosePanel();
			yield break;
		}
		
		// The previous choice is saved first; the box list is copied because the shared list
		// itself is cleared below.
		int oldLexiconId=Global.User.CurrentLexiconId;
		int oldBookId=Global.User.CurrentBookId;
		AppData.LessonInfo oldLesson=Global.User.CurrentLesson;
		List<AppData.LessonInfo> oldLessonInBox=new List<AppData.LessonInfo>(AppData.LessonInBox);
		// The new level and book are in place, with the lesson and box emptied, while the reply is
		// parsed.
		Global.User.CurrentLexiconId=tmpLexiconId;
		Global.User.CurrentBookId=tmpBookId;
		AppData.LessonInBox.Clear();
		Global.Log("LoadAndQuit Return:"+w.text);
		Global.User.CurrentLesson=null;
		// A result of -1 from the record parser aborts here, before sorting and opening the main
		// scene, and puts the previous choice back.
		if(Global.LoadBookRecord(w.text)==-1)
		{
			Global.User.CurrentLexiconId=oldLexiconId;
			Global.User.CurrentBookId=oldBookId;
			Global.User.CurrentLesson=oldLesson;
			AppData.LessonInBox.AddRange(oldLessonInBox);
			modalWaitting.ClosePanel();
			yield break;
		}
		
		// Only after a good parse are the boxes sorted, the study states set and the main scene
		// opened.
		AppData.SortLessonInBox();
		AppData.SetLessonAbleStudy();
		UnityEngine.SceneManagement.SceneManager.LoadScene("main");
	}
	void OnCancelClick()
    {
		UnityEngine.SceneManagement.SceneManager.LoadScene("main");
    }
	void ModalFailCloseFunction()
	{
		Global.Log("click FailClose!");
		modalWaitting.ClosePanel();
	}
	/// <summary>
	/// Unity calls this on pause and resume: pausing records the time in Global.PauseTime, and
	/// resuming starts Global.CheckOL as a coroutine on this object.
	/// </summary>
	public void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Global.PauseTime=System.DateTime.Now;
        }
        else
        {
            StartCoroutine(Global.CheckOL());
        }
    }
}
