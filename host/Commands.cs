using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start's commands: frames N, wait S, click Type.Method [arg], pick List item, look, key Name,
/// focus false|true, quit.
/// </summary>
public static class Commands
{
	public static void Run(TextReader input)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			if (!Execute(line))
				return;
		}
	}

	/// <summary>
	/// Carries out one command; false when the command is quit.
	/// </summary>
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		switch (words[0])
		{
			case "frames":
				StandInPlayer.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "wait":
				StandInPlayer.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "click":
				Console.Out.WriteLine(Click(words[1], words.Length > 2 ? words[2] : null));
				break;
			case "pick":
				Console.Out.WriteLine(Pick(words[1], words.Length > 2 ? words[2] : ""));
				break;
			case "look":
				Console.Out.Write(Look());
				break;
			case "key":
				Input.StandInPressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
				StandInPlayer.Step();
				break;
			case "focus":
				StandInPlayer.Broadcast("OnApplicationFocus", bool.Parse(words[1]));
				StandInPlayer.Broadcast("OnApplicationPause", !bool.Parse(words[1]));
				break;
			case "quit":
				return false;
			default:
				Console.Out.WriteLine("Unknown command: " + line);
				break;
		}
		return true;
	}

	/// <summary>
	/// Calls a public handler on the active instance of a component type, as a button's click delegate
	/// does, unless the buttons wired to it are all hidden or disabled; the argument, if any, is
	/// converted to the handler's parameter type.
	/// </summary>
	public static string Click(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		Type type = dot > 0 ? typeof(ScreenBase).Assembly.GetType(target.Substring(0, dot)) : null;
		if (type == null)
			return "click: no type " + target;
		string methodName = target.Substring(dot + 1);
		int argCount = arg == null ? 0 : 1;
		MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null,
			argCount == 0 ? Type.EmptyTypes : FindParameterTypes(type, methodName), null);
		if (method == null)
			return "click: " + type.Name + " has no public handler " + methodName + " taking " + argCount + " argument(s)";
		Object[] instances = Object.FindObjectsOfType(type);
		if (instances.Length == 0)
			return "click: no active " + type.Name;
		if (!IsPressable((Component)instances[0], methodName))
			return "click: " + target + "'s button is hidden or disabled";
		Type argType = argCount == 0 ? null : method.GetParameters()[0].ParameterType;
		object[] args = argCount == 0 ? new object[0] : new object[] { argType.IsEnum ? Enum.Parse(argType, arg) : Convert.ChangeType(arg, argType, CultureInfo.InvariantCulture) };
		method.Invoke(instances[0], args);
		return "clicked " + target + (arg != null ? " " + arg : "");
	}

	/// <summary>
	/// Picks an item of a shown drop-down list, found by its object's name, as the player does: the
	/// list takes the item as its value and calls its change handlers.
	/// </summary>
	public static string Pick(string listName, string item)
	{
		foreach (UIPopupList list in Object.FindObjectsOfType<UIPopupList>())
		{
			if (list.name != listName)
				continue;
			list.value = item;
			EventDelegate.Execute(list.onChange);
			return "picked " + item + " in " + listName;
		}
		return "pick: no shown drop-down list " + listName;
	}

	/// <summary>
	/// A tap reaches a handler only through a shown and enabled button: false when the scene wires
	/// buttons to the handler on that instance and none of them is.
	/// </summary>
	static bool IsPressable(Component instance, string methodName)
	{
		bool isWired = false;
		foreach (UIButton button in instance.transform.root.GetComponentsInChildren<UIButton>(true))
			foreach (EventDelegate del in button.onClick)
				if (del.target == instance && del.methodName == methodName)
				{
					if (button.gameObject.activeInHierarchy && button.enabled && button.isEnabled)
						return true;
					isWired = true;
				}
		return !isWired;
	}

	static Type[] FindParameterTypes(Type type, string methodName)
	{
		foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			if (m.Name == methodName && m.GetParameters().Length == 1)
				return new[] { m.GetParameters()[0].ParameterType };
		return new[] { typeof(string) };
	}

	/// <summary>
	/// What the player would read: the flow's location and each shown screen with its active labels
	/// (not the ones scaled to nothing).
	/// </summary>
	public static string Look()
	{
		StringBuilder sb = new StringBuilder();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		sb.AppendLine("Location: " + (flow != null ? flow._pCurrentLocation : "(no flow)"));
		ScreenFacade screens = Facades<ScreenFacade>.Instance;
		if (screens == null)
			return sb.ToString();
		foreach (ScreenBase screen in screens._pShowingScreens)
		{
			sb.AppendLine("  [" + screen.name + "]");
			foreach (UILabel label in screen.GetComponentsInChildren<UILabel>())
				if (label.enabled && !string.IsNullOrEmpty(label.text) && label.transform.lossyScale != Vector3.zero)
					sb.AppendLine("    " + label.name + ": " + label.text.Replace("\n", " / "));
			foreach (UIPopupList list in screen.GetComponentsInChildren<UIPopupList>())
				sb.AppendLine("    " + list.name + ": " + list.value);
		}
		return sb.ToString();
	}
}
