using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's waiting panel, shown while data loads or saves.
/// </summary>
public class ModalWaitting : MonoBehaviour {
	public GameObject pWaitting;
	public Text tWaitting;
	private static ModalWaitting modalWaitting;

	void Awake() {
		modalWaitting = this;
		pWaitting.SetActive(false);
	}

	public static ModalWaitting Instance() {
		return modalWaitting;
	}

	public void Show(string message) {
		pWaitting.SetActive(true);
		tWaitting.text = message;
	}

	public void ClosePanel() {
		pWaitting.SetActive(false);
	}
}
