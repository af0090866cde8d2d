// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events) and for the ProceduralImage plug-in: only the members that src/ calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		/// <summary>Half the font size for a Latin character, the full size for any other.</summary>
		public float preferredWidth { get { return text.Sum(c => c < 0x2E80 ? fontSize * 0.5f : fontSize); } }
	}

	public class Image : Graphic
	{
		public Sprite overrideSprite;
		public float fillAmount = 1f;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public string text = "";
	}

	public class ToggleGroup : Behaviour
	{
		internal List<Toggle> toggles = new List<Toggle>();

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in toggles.Where(t => t != toggle && t.isOn).ToList())
			{
				other.isOn = false;
			}
		}
	}

	/// <summary>Switching a toggle on switches the others of its group off; every change fires onValueChanged.</summary>
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;
		ToggleGroup toggleGroup;

		public bool isOn
		{
			get { return on; }
			// Switching off always takes effect here, whereas Unity keeps a grouped toggle on when
			// its group doesn't allow switching off and no other toggle is on.
			set
			{
				if (on == value)
				{
					return;
				}
				on = value;
				if (value && toggleGroup != null)
				{
					toggleGroup.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(value);
			}
		}

		public ToggleGroup group
		{
			get { return toggleGroup; }
			set
			{
				toggleGroup?.toggles.Remove(this);
				toggleGroup = value;
				toggleGroup?.toggles.Add(this);
				if (on)
				{
					toggleGroup?.NotifyToggleOn(this);
				}
			}
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		int selected;

		public void ClearOptions() { options.Clear(); selected = 0; }
		public void AddOptions(List<OptionData> list) { options.AddRange(list); }

		/// <summary>Kept within the options; a change fires onValueChanged.</summary>
		public int value
		{
			get { return selected; }
			set
			{
				int v = System.Math.Max(0, System.Math.Min(value, options.Count - 1));
				if (v != selected)
				{
					selected = v;
					onValueChanged.Invoke(v);
				}
			}
		}
	}
}

namespace UnityEngine.UI.ProceduralImage
{
	public class ProceduralImage : Image
	{
		public float BorderWidth;
	}
}
