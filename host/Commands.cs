using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Turns typed commands into what a player's hands do, and prints what the screen shows.
public class Commands
{
	/// <summary>
	/// Printed for an empty-verb or unknown command; keep it in step with the cases of Execute's
	/// switch.
	/// </summary>
	public const string Help = "commands: press <button> | press <object> <method> [arg] | set <object> <value> | click <map area> | key <key> | scroll <amount> | drag <dx> <dy> | pinch <amount> | wait [seconds] | show | quit";
	/// <summary>
	/// Given to Engine.RunUntilIdle after every command that acts, and once when the commands are
	/// made.
	/// </summary>
	private const float SettleSeconds = 5f;
	private readonly TextWriter output;

	public Commands(TextWriter output)
	{
		this.output = output;
		// Lets the scene settle before the first command, so the first "show" sees what a player
		// would.
		Engine.RunUntilIdle(SettleSeconds);
	}

	public void Execute(string line)
	{
		// At most three parts: the verb, one word, and the rest. For "set Name hello world",
		// words[2] is "hello world", so an input field gets the whole phrase.
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		// A blank line does nothing: no help text and no settling.
		if (words.Length == 0) return;
		try
		{
			switch (words[0])
			{
				case "press":
					// Two words press a Button; with a third, the rest is split once into a method
					// name and one argument.
					if (words.Length == 2) PressButton(Find(words[1]));
					else Press(Find(words[1]), words[2].Split(' ', 2));
					break;
				// "set Name" with no value passes "", which a toggle reads as off.
				case "set": Set(Find(words[1]), words.Length > 2 ? words[2] : ""); break;
				case "click": Click(Find(words[1])); break;
				case "key": Engine.PressKey(Enum.Parse<KeyCode>(words[1], true)); break;
				// The invariant culture makes "0.5" parse the same on every machine.
				case "scroll": Input.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
				case "drag": Input.Drag(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
				case "pinch": Input.Pinch(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
				case "wait":
					// A bare "wait" runs until idle, capped at an hour.
					if (words.Length > 1) Engine.RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
					else Engine.RunUntilIdle(3600f);
					break;
				// "show" and "quit" return before the settle below; an unknown verb does too,
				// after printing the help.
				case "show": Show(); return;
				case "quit": Application.Quit(); return;
				default: output.WriteLine(Help); return;
			}
			Engine.RunUntilIdle(SettleSeconds);
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException || e is FormatException
			|| e is InvalidCastException || e is OverflowException || e is TargetInvocationException)
		{
			// A missing word shows up here as IndexOutOfRangeException. An invoked method's own
			// exception arrives wrapped in TargetInvocationException, so the inner message is the
			// one printed. Other exception types are not caught.
			output.WriteLine("! " + (e.InnerException ?? e).Message);
		}
	}

	// A named object of the scene, active or not ("Panel/Child" paths too).
	public static GameObject Find(string name)
	{
		// The first match in Engine.AllObjects order wins. "Child" matches by name, "Panel/Child"
		// matches the end of a path, and a full path matches exactly.
		GameObject found = Engine.AllObjects.FirstOrDefault(go => go.name == name || PathOf(go).EndsWith("/" + name) || PathOf(go) == name);
		if (found == null) throw new ArgumentException("no object named " + name);
		return found;
	}

	private static void PressButton(GameObject target)
	{
		RequireUsable(target);
		Button button = Get<Button>(target);
		if (button == null) throw new ArgumentException(target.name + " is not a button");
		// Calls the listeners directly rather than sending a pointer event; RequireUsable above
		// stands in for the checks a real click would meet.
		button.onClick.Invoke();
	}

	private static void Press(GameObject target, string[] methodAndArg)
	{
		RequireUsable(target);
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			// The argument count picks the overload: "press X M" finds a method with no
			// parameters, and "press X M arg" finds one with a single parameter.
			MethodInfo method = behaviour.GetType().GetMethods().FirstOrDefault(m => m.Name == methodAndArg[0] && m.GetParameters().Length == methodAndArg.Length - 1);
			if (method == null) continue;
			// There is never more than one parameter here, so each one gets methodAndArg[1].
			object[] args = method.GetParameters().Select(p => Convert(methodAndArg[1], p.ParameterType)).ToArray();
			object result = method.Invoke(behaviour, args);
			// A method that returns IEnumerator is run as a coroutine on its own behaviour, as
			// Unity does for a coroutine listener.
			if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
			// Only the first component with a matching method is called.
			return;
		}
		throw new ArgumentException(target.name + " has no method " + methodAndArg[0]);
	}

	private static void Set(GameObject target, string value)
	{
		RequireUsable(target);
		Selectable selectable = Get<Selectable>(target);
		if (selectable is Toggle toggle) toggle.isOn = (bool)Convert(value, typeof(bool));
		else if (selectable is Slider slider) slider.value = (float)Convert(value, typeof(float));
		else if (selectable is InputField input) input.text = value;
		else if (selectable is Dropdown dropdown)
		{
			// An option's text is matched without regard to case; failing that, the value is read
			// as an index, so "2" picks the third option. Text that is neither throws
			// FormatException.
			int index = dropdown.options.FindIndex(o => string.Equals(o.text, value, StringComparison.OrdinalIgnoreCase));
			dropdown.value = index >= 0 ? index : (int)Convert(value, typeof(int));
		}
		else throw new ArgumentException(target.name + " has no value to set");
	}

	private static void Click(GameObject target)
	{
		Engine.Click(target);
		Engine.RunFrames(2);
	}

	private static object Convert(string value, Type type)
	{
		if (type == typeof(string)) return value;
		// Only "1", "on" and "true", in any case, mean true; everything else means false.
		if (type == typeof(bool)) return value == "1" || value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		if (type.IsEnum) return Enum.Parse(type, value, true);
		if (typeof(UnityEngine.Object).IsAssignableFrom(type))
		{
			GameObject go = Find(value);
			// For a component type, this returns that component of the named object.
			return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
		}
		// Every other type goes through ChangeType; "abc" for an int throws FormatException and
		// "300" for a byte throws OverflowException, and Execute reports both.
		return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	// A player can only use what the screen shows.
	private static void RequireUsable(GameObject target)
	{
		// activeInHierarchy, so an inactive parent also hides the target.
		if (!target.activeInHierarchy) throw new InvalidOperationException(target.name + " is not shown");
		Selectable selectable = Get<Selectable>(target);
		if (selectable != null && !selectable.interactable) throw new InvalidOperationException(target.name + " is locked");
		// Walks from the target itself up to the root. One CanvasGroup on the way that is not
		// interactable or has alpha 0 blocks the command.
		for (Transform t = target.transform; t != null; t = t.parent)
		{
			CanvasGroup group = Get<CanvasGroup>(t.gameObject);
			if (group != null && (!group.interactable || group.alpha == 0f)) throw new InvalidOperationException(target.name + " is not shown");
		}
		// A shown overlay takes the clicks on what is drawn under it.
		List<Transform> drawOrder = target.transform.root.GetComponentsInChildren<Transform>().ToList();
		foreach (Graphic overlay in UnityEngine.EventSystems.EventSystem.Overlays())
		{
			// An overlay that contains the target does not block it. An overlay under another root
			// has index -1, so it never blocks either.
			if (!target.transform.IsChildOf(overlay.transform) && drawOrder.IndexOf(overlay.transform) > drawOrder.IndexOf(target.transform))
				throw new InvalidOperationException(target.name + " is under " + overlay.name);
		}
	}

	// A component the object has; unlike GetComponent, a placeholder does not make one up.
	private static T Get<T>(GameObject go) where T : Component
	{
		return go.GetComponents<T>().FirstOrDefault();
	}

	public static string PathOf(GameObject go)
	{
		// For example "Canvas/Panel/Child".
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}

	private static bool Shown(GameObject go)
	{
		CanvasGroup group = Get<CanvasGroup>(go);
		// activeSelf is enough, because ShowObject stops at a hidden parent before it reaches the
		// children.
		return go.activeSelf && !go.isPlaceholder && (group == null || group.alpha > 0f);
	}

	private void Show()
	{
		foreach (GameObject root in Engine.SceneRoots) ShowObject(root, "");
		GameScreen.Show(output);
	}

	private void ShowObject(GameObject go, string indent)
	{
		// A hidden object hides its whole subtree from the listing.
		if (!Shown(go)) return;
		string line = Describe(go);
		// With no description the object prints nothing, and its children keep the parent's
		// indent.
		if (line != null) output.WriteLine(indent + go.name + ": " + line);
		if (go.GetComponents<Visible>().Length > 0) output.WriteLine(indent + go.name + " buttons: " + string.Join(", ", Buttons(go)));
		foreach (Transform child in go.transform) ShowObject(child.gameObject, indent + (line != null ? "  " : ""));
	}

	// The methods a panel's buttons can call; not what only the code calls (messages, Init, a shown panel's Show,
	// the scene loads that follow a start, the store's callback) nor Hide, which the code calls or a button calls
	// along with another panel's Show (a panel that its Hide alone closes has a button of its own for it).
	private static string[] Buttons(GameObject go)
	{
		// A "Type.Method" entry would exclude the method of one type only.
		string[] notButtons = { "Awake", "Start", "Update", "LateUpdate", "OnDestroy", "Init", "Show", "Hide", "LoadGameScene", "OnPurchaseCompleted" };
		// Only the game's own scripts are listed, never Unity's. DeclaredOnly leaves out inherited
		// methods, and IsSpecialName leaves out property accessors.
		return go.GetComponents<MonoBehaviour>().Where(b => !(b is Visible) && b.GetType().Assembly == typeof(Visible).Assembly)
			.SelectMany(b => b.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			.Where(m => !m.IsSpecialName && !notButtons.Contains(m.Name) && !notButtons.Contains(m.DeclaringType.Name + "." + m.Name) && m.GetParameters().Length == 0)
			.Select(m => m.Name).ToArray();
	}

	private static string Describe(GameObject go)
	{
		Text text = Get<Text>(go);
		// Empty text counts as no description, so the object is not printed.
		if (text != null) return string.IsNullOrEmpty(text.text) ? null : text.text;
		Selectable selectable = Get<Selectable>(go);
		string locked = selectable != null && !selectable.interactable ? " (locked)" : "";
		if (selectable is Toggle toggle) return (toggle.isOn ? "[x]" : "[ ]") + locked;
		if (selectable is Slider slider) return slider.value.ToString(CultureInfo.InvariantCulture) + " of " + slider.minValue + ".." + slider.maxValue + locked;
		if (selectable is InputField input) return "\"" + input.text + "\"" + locked;
		// Prints the bare index when it lies beyond the options.
		if (selectable is Dropdown dropdown) return dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : dropdown.value.ToString();
		Image image = Get<Image>(go);
		string sprite = image != null && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name) ? "<" + image.sprite.name + ">" : null;
		if (selectable is Button) return "(button)" + locked + (sprite != null ? " " + sprite : "");
		if (sprite != null) return sprite;
		UniWebView webView = Get<UniWebView>(go);
		if (webView != null && webView.shown) return "web page " + webView.url;
		return null;
	}
}
