using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene objects in code, as the editor's scene file would: named GameObjects, their
/// components, and the Inspector fields of the scripts filled with the children they point to.
/// </summary>
public static class SceneBuilder
{
	/// <summary>
	/// The scene's Buttons by the call their onClick is wired to, e.g. "MainMenu ButtonClick 0".
	/// </summary>
	public static readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();

	public static GameObject Create(string name, GameObject parent = null, bool active = true)
	{
		var gameObject = new GameObject(name);
		if (!active)
			gameObject.SetActive(false);
		if (parent != null)
			gameObject.transform.SetParent(parent.transform);
		return gameObject;
	}

	public static GameObject Create(string name, float x, float y)
	{
		var gameObject = Create(name);
		gameObject.transform.position = new Vector3(x, y, 0f);
		return gameObject;
	}

	/// <summary>
	/// Adds the script and gives each unset Inspector field of a UI type a child of the same name.
	/// On an inactive object (the menus of the scene) Awake waits for the first activation.
	/// </summary>
	public static T AddScript<T>(GameObject gameObject) where T : MonoBehaviour
	{
		var script = gameObject.AddComponent<T>();
		FillFields(script);
		return script;
	}

	public static void FillFields(MonoBehaviour script)
	{
		foreach (var field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.GetValue(script) != null)
				continue;
			var type = field.FieldType;
			if (type == typeof(Sprite))
				field.SetValue(script, NewSprite(field.Name));
			else if (type == typeof(GameObject))
				field.SetValue(script, Create(field.Name, script.gameObject));
			else if (IsSceneUiType(type))
			{
				var child = Create(field.Name, script.gameObject);
				var component = child.AddComponent(type);
				field.SetValue(script, component);
				if (component is MonoBehaviour && !(component is Graphic) && !(component is Selectable))
					FillFields((MonoBehaviour)component);
			}
		}
	}

	static bool IsSceneUiType(Type type)
	{
		return type == typeof(Text) || type == typeof(Image) || type == typeof(Button)
			|| type == typeof(ToggleControlBehaviour) || type == typeof(DifficultyPickerControlBehaviour)
			|| type == typeof(PointerValueBehaviour) || type == typeof(ShopItemBehaviour);
	}

	/// <summary>
	/// Wires the button's onClick to a public method of the script, with its argument, as the scene
	/// file's listener names them; the start's press finds the button by that call.
	/// </summary>
	public static void OnClick(Button button, MonoBehaviour target, string method, object argument = null)
	{
		var call = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
		button.onClick.AddListener(() => call.Invoke(target, argument == null ? new object[0] : new[] { argument }));
		Buttons[Call(target.gameObject.name, method, argument)] = button;
	}

	/// <summary>
	/// A call as the start's press names it: "OBJECT METHOD [ARG]".
	/// </summary>
	public static string Call(string objectName, string method, object argument)
	{
		return objectName + " " + method + (argument == null ? "" : " " + argument);
	}

	/// <summary>
	/// A new Button under the script's object, wired to that method.
	/// </summary>
	public static void OnClick(string name, MonoBehaviour target, string method)
	{
		OnClick(Create(name, target.gameObject).AddComponent<Button>(), target, method);
	}

	public static Sprite NewSprite(string name)
	{
		var sprite = new Sprite();
		sprite.name = name;
		return sprite;
	}

	public static AudioClip NewClip(string name)
	{
		var clip = new AudioClip();
		clip.name = name;
		return clip;
	}
}
