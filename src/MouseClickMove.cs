/*
 * Drags a UI element: pressing on it starts a coroutine that follows the pointer until release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELRENEX;

public class MouseClickMove : MonoBehaviour {
	void Start() {
	
	}

	void Update() {
	
	}

	IEnumerator OnMouseDown()
	{
		// 得到偏移值
		Vector2 offset = this.GetComponent<RectTransform>().anchoredPosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
	    while (Input.GetMouseButton(0))
		{
			Vector2 curPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			// The press offset keeps the grabbed point under the cursor instead of snapping the
			// anchor to it.
			this.transform.GetComponent<RectTransform>().anchoredPosition = curPosition + offset;
			yield return new WaitForFixedUpdate();
		}

	}
}
