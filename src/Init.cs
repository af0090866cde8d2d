/*
 * On Awake, fills Global's version numbers and client defaults, turning debug mode on in the
 * editor.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using ELRENEX;

public class Init : MonoBehaviour {
    void Awake() {
		// Application.version needs at least three dot-separated integers, as in 1.2.3.
		Global.MajorVer = int.Parse(Application.version.Split('.')[0]);
		Global.MinorVer = int.Parse(Application.version.Split('.')[1]);
		Global.RevisionVer = int.Parse(Application.version.Split('.')[2]);
		Global.DebugMode = 0;
		Global.ClinetType = 2;
		Global.Platform = "android";
		if (Application.isEditor) {
			Global.DebugMode = 1;
		}
	}
}
