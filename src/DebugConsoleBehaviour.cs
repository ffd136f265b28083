/*
 * Keeps one static DebugConsoleBehaviour, registered in Start, so static Log calls can write to
 * its Text; until one registers, Log does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugConsoleBehaviour : MonoBehaviour
{
	public Text text;
	public Text gameObjectsText;

	private static DebugConsoleBehaviour _instance;

	private void Start()
	{
		Register(this);
	}

	private void Update()
	{
	}

	private static void Register(DebugConsoleBehaviour instance)
	{
		// A second instance throws here in its own Start, and the first stays registered.
		if (_instance != null)
		{
			throw new InvalidOperationException(string.Format("Cannot register more than one {0}.", typeof(DebugConsoleBehaviour).Name));
		}

		_instance = instance;
	}

	public static void Log(bool clear, string message)
	{
		if (_instance != null)
		{
			if (clear)
			{
				_instance.text.text = message;
			}
			else
			{
				// Unless clear is set, the newest message goes on top of the older text.
				_instance.text.text = message + Environment.NewLine + _instance.text.text;
			}
		}
	}

	public static void LogGameObjects(GameObject ball, GameObject leftPud, GameObject rightPud)
	{
		if (_instance != null && _instance.gameObjectsText != null)
		{
		}
	}
}
