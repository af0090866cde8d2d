/*
 * Screen whose back button returns to the main scene; it records the pause time in
 * Global.PauseTime and runs Global.CheckOL on resume.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class data : MonoBehaviour {
	public Button bBack;
	private ModalWaitting modalWaitting;

	private int _webViewReady;
	void Start () {
		_webViewReady=0;
		bBack.GetComponent<Button>().onClick.AddListener(OnBack);
		modalWaitting=ModalWaitting.Instance();
	}

	void OnBack()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("main");
	}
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
