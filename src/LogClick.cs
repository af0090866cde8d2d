/*
 * At Start, hooks the LogButton object's click to log a fixed message through Global.
 */
using UnityEngine;
using UnityEngine.UI;
using ELRENEX;

public class LogClick : MonoBehaviour {

	void Start() {
		GameObject.Find("LogButton").GetComponent<Button>().onClick.AddListener(OnLogClick);
	}

	void OnLogClick () {
		Global.Log("Log Click!");
	}

	void Update() {
	
	}
}
