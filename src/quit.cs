/*
 * Shows a restart notice after an interrupted session and ends the session once the user confirms.
 * Start picks the tip from Global.IfNeedQuit and shows the info panel. The OK button then swaps to
 * the quit panel, plays the EndAudio sound and starts WaitAndQuit. A nonzero flag returns to the
 * login scene after a pause, while flag 0 first posts a logout request to the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System;
using UnityEngine.UI;
using SimpleJSON;

public class quit : MonoBehaviour {
	public GameObject pQuit;
	public GameObject pInfo;
	public Text tTip;
	public Button bOk;
	/// <summary>
	/// Pause in seconds before leaving the scene or the app, shared by both exit paths.
	/// </summary>
	const float WAIT_BEFORE_QUIT = 2.5f;

	// Use this for initialization
	void Start () {
		// Flag 2 gets one message, and every other value, including 0 and 1, gets the other.
		if (Global.IfNeedQuit == 2) {
			tTip.text = "您中断了学习或者在其他设备登录，程序将重启";
		} else {
			tTip.text = "您中断的时间过长，程序将重启，请重新登录";
		} 
		pInfo.SetActive(true);
		pQuit.SetActive(false);
		bOk.onClick.AddListener(OnOk);
	}

	void OnOk() {
		pInfo.SetActive(false);
		pQuit.SetActive(true);
		// Expects a scene object named EndAudio that carries an AudioSource.
		var audioObj = GameObject.Find ("EndAudio");
		audioObj.GetComponent<AudioSource>().Play ();
		StartCoroutine(WaitAndQuit());		
	}

	IEnumerator WaitAndQuit() {
		// Cleared first, so the user counts as logged out whichever path follows.
		Global.User.HasLogin = false;
		// 登出操作
		if (Global.IfNeedQuit != 0) {
			// Any nonzero flag skips the server logout and leaves through yield break.
			yield return new WaitForSeconds(WAIT_BEFORE_QUIT);
			Global.Log("===============Application.ReLogin  -NO- Logout FROM QUIT.cs===================");
			Application.LoadLevel("login");
			yield break;
		}
		string logoutUrl = Global.Server + "userinfo.php";

		JSONStr logoutPar = new JSONStr();
		logoutPar.Add("act", "logout");
		logoutPar.Add("id", Global.User.UserId.ToString());
		logoutPar.Add("pwd", Global.User.PassWord);
		logoutPar.Add("book_id", Global.User.CurrentBookId.ToString());
		logoutPar.Add("lexicon_id", Global.User.CurrentLexiconId.ToString());
		logoutPar.Add("major_ver", Global.MajorVer.ToString());
		logoutPar.Add("minor_ver", Global.MinorVer.ToString());
		logoutPar.Add("revision_ver", Global.RevisionVer.ToString());
		logoutPar.Add("client_type", Global.ClinetType.ToString());
		// The device value is the platform name, a dash, then an MD5 hash of the device
		// identifier.
		logoutPar.Add ("device", Application.platform.ToString() + "-" + Global.Md5 (SystemInfo.deviceUniqueIdentifier)); //设备类型

		Global.Log ("WaitAndQuit Logout:" + logoutUrl);

		WWW wwwLogout = AppData.POST(logoutUrl, logoutPar);
		// Waits for the POST to finish, and a transport error is only logged before the reply is
		// read.
		yield return wwwLogout;
		if (!string.IsNullOrEmpty(wwwLogout.error))
		{
			Global.Log(wwwLogout.error);				
		}
		Global.Log("User Logout return - " + wwwLogout.text);
		if (wwwLogout.text.Trim () == "" || wwwLogout.text == null) {
			Global.Log ("Logout error return null ");
		} else {
			var logout_json = JSON.Parse (wwwLogout.text.Trim ());
			// A nonzero error field is logged but does not stop the exit.
			if (logout_json ["error"].AsInt != 0) {
				Global.Log ("Logout error - " + wwwLogout.text.Trim ());
			}
		}

		if (Global.IfNeedQuit == 1) {
			yield return new WaitForSeconds (WAIT_BEFORE_QUIT);
			Global.Log ("===============Application.Quit Logout FROM QUIT.cs===================");
			Application.Quit ();
		} else {
			// Flag 0 lands here after the logout: back to login, as the tip says.
			Global.Log ("===============Application.ReLogin  -NO- Logout FROM QUIT.cs===================");
			Application.LoadLevel ("login");
		}
	}
}
