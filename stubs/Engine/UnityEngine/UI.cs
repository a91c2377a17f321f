// Stand-in for Unity's uGUI (UnityEngine.UI, EventSystem, CanvasGroup): components that keep their state and call their listeners; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// The UI components store their values in plain fields, and the value controls call their
	/// UnityEvent listeners only when a value really changes; grouped toggles go through their
	/// ToggleGroup, and the EventSystem reads the host's pointer target.
	/// </summary>
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	// One event system, made on demand (kept across scene loads); the pointer is over the UI when the host's
	// pointer target is an object with a RectTransform.
	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;

		public static EventSystem current
		{
			get
			{
				// Unlike Unity, where current is null until an EventSystem exists, reading it
				// creates one.
				if (s_Current == null)
				{
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					s_Current = go.AddComponent<EventSystem>();
				}
				return s_Current;
			}
			set { s_Current = value; }
		}

		GameObject selected;

		public GameObject currentSelectedGameObject { get { return selected; } }

		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

		// Over the UI: the object under the pointer is a UI object, or an overlay is shown, which takes every click.
		public bool IsPointerOverGameObject()
		{
			GameObject target = Engine.PointerTarget;
			return target != null && target.transform is RectTransform || Overlays().Any();
		}

		// For the host: the overlays shown, raycast targets stretched over the whole screen.
		public static IEnumerable<UI.Graphic> Overlays()
		{
			return FindObjectsOfType<UI.Graphic>().Where(g => g.raycastTarget
				&& g.transform is RectTransform r && r.anchorMin == Vector2.zero && r.anchorMax == Vector2.one);
		}

		public bool IsPointerOverGameObject(int pointerId) { return IsPointerOverGameObject(); }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public bool raycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Fades finish at once: nothing is drawn over time here.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			// Unlike Unity, which fades the renderer's alpha and leaves color unchanged, this
			// writes the new alpha into color.
			Color c = color;
			c.a = alpha;
			color = c;
		}

		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			// As with CrossFadeAlpha, color itself is changed here, where Unity leaves it as it
			// was.
			if (!useAlpha) targetColor.a = color.a;
			color = targetColor;
		}

		// Native sizes come from the art, which is not here.
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] Sprite m_Sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;

		public Type type;
		public bool preserveAspect;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

		// Reads back the sprite shown: the override if set, else the sprite.
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public int fontSize = 14;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		// As Unity: also false under a CanvasGroup that is not interactable (up to one that ignores its parents).
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>())
				{
					if (!group.enabled) continue;
					if (!group.interactable) return false;
					if (group.ignoreParentGroups) return true;
				}
			}
			return true;
		}
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();

		[SerializeField] bool m_IsOn;
		ToggleGroup m_Group;

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn) m_Group.NotifyToggleOn(this);
				}
			}
		}

		// As Unity: turning a grouped toggle on turns the group's others off, and the last toggle on in a group
		// that does not allow switching off stays on. Listeners hear only real changes.
		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback && m_IsOn == value) onValueChanged.Invoke(m_IsOn);
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;

		readonly List<Toggle> toggles = new List<Toggle>();

		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			// Unlike Unity, which throws when the toggle is null or not in this group, any toggle
			// is accepted.
			foreach (Toggle other in toggles.ToArray())
			{
				if (other == toggle) continue;
				if (sendCallback) other.isOn = false;
				else other.SetIsOnWithoutNotify(false);
			}
		}

		public bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }

		public IEnumerable<Toggle> ActiveToggles() { return toggles.FindAll(t => t.isOn); }

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool oldAllowSwitchOff = allowSwitchOff;
			allowSwitchOff = true;
			foreach (Toggle t in toggles.ToArray())
			{
				if (sendCallback) t.isOn = false;
				else t.SetIsOnWithoutNotify(false);
			}
			allowSwitchOff = oldAllowSwitchOff;
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }

		// Clamped to [minValue, maxValue] and rounded when wholeNumbers; listeners hear only real changes.
		public float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value, true); }
		}

		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.LerpUnclamped(m_MinValue, m_MaxValue, value); }
		}

		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) newValue = Mathf.Round(newValue);
			if (m_Value == newValue) return;
			m_Value = newValue;
			if (sendCallback) onValueChanged.Invoke(newValue);
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged = new OnChangeEvent();
		/// <summary>
		/// onEndEdit is never invoked in this stub, while Unity invokes it when editing ends.
		/// </summary>
		public SubmitEvent onEndEdit = new SubmitEvent();

		[SerializeField] string m_Text = "";

		// 0 means no limit.
		public int characterLimit;

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? "";
				if (characterLimit > 0 && newText.Length > characterLimit) newText = newText.Substring(0, characterLimit);
				if (m_Text == newText) return;
				m_Text = newText;
				onValueChanged.Invoke(m_Text);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		public class OptionData
		{
			public string text;
			public Sprite image;

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		public Text captionText;

		[SerializeField] int m_Value;

		// Clamped to the options when it has some; a dropdown whose options the scene would have given keeps any value.
		public int value
		{
			get { return m_Value; }
			set
			{
				int newValue = options.Count > 0 ? Mathf.Clamp(value, 0, options.Count - 1) : value;
				if (m_Value == newValue) return;
				m_Value = newValue;
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options) this.options.Add(new OptionData(option));
			RefreshShownValue();
		}

		public void AddOptions(List<OptionData> options)
		{
			this.options.AddRange(options);
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;

		/// <summary>
		/// These are plain fields: unlike Unity, they neither come from nor move the content's
		/// position.
		/// </summary>
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
		public float matchWidthOrHeight;
		public float scaleFactor = 1f;
	}
}
