using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// The scene's message box: one message and one button that runs the given action.
/// </summary>
public class ModalPanel : MonoBehaviour {
	public GameObject pModal;
	public Text tModal;
	public Button bModal;
	private static ModalPanel modalPanel;

	void Awake() {
		modalPanel = this;
		pModal.SetActive(false);
	}

	public static ModalPanel Instance() {
		return modalPanel;
	}

	public void ChoiceOne(string message, string buttonText, UnityAction action) {
		pModal.SetActive(true);
		tModal.text = message;
		bModal.GetComponentInChildren<Text>().text = buttonText;
		bModal.onClick.RemoveAllListeners();
		bModal.onClick.AddListener(action);
	}

	public void ClosePanel() {
		pModal.SetActive(false);
	}
}
