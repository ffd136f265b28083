using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene objects in code, as the editor's scene file would: named GameObjects, their
/// components, and the Inspector fields of the scripts filled with the children they point to.
/// </summary>
public static class SceneBuilder
{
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
