using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds a scene in code and drives the stand-in engine's frame loop from typed
/// commands, one a line (see README).
/// </summary>
public class Program
{
	readonly bool _paddleTest;
	readonly Dictionary<int, Vector2> _fingers = new Dictionary<int, Vector2>();
	readonly Dictionary<int, TouchPhase> _phases = new Dictionary<int, TouchPhase>();
	readonly Dictionary<int, Vector2> _lastPositions = new Dictionary<int, Vector2>();

	public Program(bool paddleTest)
	{
		_paddleTest = paddleTest;
		if (paddleTest)
			PaddleTestScene.Build();
		else
			MainScene.Build();
		// The first frame: the scripts start and the menus register before the first command.
		Frame();
	}

	public static void Main(string[] args)
	{
		var seed = Environment.GetEnvironmentVariable("GAME_RANDOM_SEED");
		if (!string.IsNullOrEmpty(seed))
			UnityEngine.Random.seed = int.Parse(seed);
		var program = new Program(args.Length > 1 && args[0] == "--scene" && args[1] == "paddle-test");
		string line;
		while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit")
				break;
			Console.Write(program.Execute(line));
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Runs one command and returns what it prints.
	/// </summary>
	public string Execute(string line)
	{
		var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return "";
		try
		{
			switch (words[0])
			{
				case "wait": Wait(Number(words[1])); return "";
				case "press": return Press(words[1], words[2], words.Length > 3 ? words[3] : null);
				case "touch": return Finger(words, TouchPhase.Began);
				case "move": return Finger(words, TouchPhase.Moved);
				case "release": return Finger(words, TouchPhase.Ended);
				case "key":
					if (words.Length < 2 || words[1] != "escape")
						return "the one key is escape\n";
					Input.PressKey(KeyCode.Escape);
					Frame();
					return "";
				case "background":
					// The app goes to the background and comes back.
					Engine.ApplicationPause(true);
					Frame();
					Engine.ApplicationPause(false);
					Frame();
					return "";
				case "screen": return Screen();
				case "autoaccept":
					// The next invitation arrives as if the player tapped its notification.
					GooglePlayGames.PlayGamesPlatform.AutoAcceptNextInvitation = true;
					return "";
				default: return "unknown command: " + words[0] + "\n";
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			return "error: " + e.GetType().Name + ": " + e.Message + "\n";
		}
	}

	static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Frames as fast as they run, but about 60 a second of real time while rooms are in use (a room
	/// is open or another copy shares the room hub), since the other copy's messages come in real time.
	/// </summary>
	void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
		var clock = Stopwatch.StartNew();
		double due = 0;
		for (int i = 0; i < frames && !Application.QuitRequested; i++)
		{
			Frame();
			double now = clock.Elapsed.TotalSeconds;
			due = GooglePlayGames.PlayGamesPlatform.RoomsInUse ? Math.Max(due + Engine.FrameTime, now - 0.1) : now;
			if (due > now)
				Thread.Sleep(TimeSpan.FromSeconds(due - now));
		}
	}

	/// <summary>
	/// One frame with the fingers as they are now: one finger is the left mouse button; with a
	/// second finger down, all of them are screen touches.
	/// </summary>
	void Frame()
	{
		if (_paddleTest || _fingers.Count > 1 || _fingers.Keys.Any(id => id != 1))
		{
			Input.SetTouches(_fingers.Select(f => new Touch { fingerId = f.Key, phase = _phases[f.Key], position = f.Value,
				deltaPosition = _lastPositions.ContainsKey(f.Key) ? f.Value - _lastPositions[f.Key] : Vector2.zero, deltaTime = Engine.FrameTime }).ToArray());
			// The mouse is let go, so it can't come back as a stale finger when one finger is left.
			Input.SetMouse(Input.mousePosition, false);
		}
		else
		{
			Input.SetTouches();
			Vector2 position;
			bool down = _fingers.TryGetValue(1, out position) && _phases[1] != TouchPhase.Ended;
			Input.SetMouse(_fingers.Count > 0 ? (Vector3)position : Input.mousePosition, down);
		}
		Engine.Frame();
		foreach (var id in _fingers.Keys.ToList())
		{
			_lastPositions[id] = _fingers[id];
			if (_phases[id] == TouchPhase.Ended)
				_fingers.Remove(id);
			else
				_phases[id] = TouchPhase.Stationary;
		}
	}

	string Finger(string[] words, TouchPhase phase)
	{
		int finger = 1;
		if (phase == TouchPhase.Ended)
		{
			if (words.Length > 1)
				finger = int.Parse(words[1]);
		}
		else
		{
			_fingers[finger = words.Length > 3 ? int.Parse(words[3]) : 1] = new Vector2(Number(words[1]), Number(words[2]));
		}
		if (!_fingers.ContainsKey(finger))
			return "no finger " + finger + " is down\n";
		if (phase == TouchPhase.Began)
			_lastPositions.Remove(finger);
		_phases[finger] = phase;
		Frame();
		return "";
	}

	/// <summary>
	/// A UI button press: clicks the scene's Button wired to that call, if it is shown and
	/// interactable. A call no Button is wired to is made directly, outside the menus only.
	/// </summary>
	static string Press(string objectName, string methodName, string argument)
	{
		var target = Engine.Find(objectName);
		if (target == null)
			return "no object " + objectName + "\n";
		Button button;
		if (SceneBuilder.Buttons.TryGetValue(SceneBuilder.Call(objectName, methodName, argument), out button))
		{
			if (!button.gameObject.activeInHierarchy)
				return button.name + " is hidden\n";
			if (!button.interactable)
				return button.name + " is disabled\n";
			button.Click();
			Engine.Frame();
			return "";
		}
		for (var parent = target.transform; parent != null; parent = parent.parent)
			if (parent.GetComponent<MenuControllerBehaviour>() != null)
				return "no button for " + methodName + " on " + objectName + "\n";
		foreach (var behaviour in target.GetComponents<MonoBehaviour>())
		{
			var method = behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
			if (method == null)
				continue;
			var arguments = argument == null ? new object[0]
				: new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
			method.Invoke(behaviour, arguments);
			Engine.Frame();
			return "";
		}
		return "no method " + methodName + " on " + objectName + "\n";
	}

	/// <summary>
	/// What a player would see: the active menus with their texts, the goal posts, the wallet while
	/// shown (its name part only in the signed-in state), the sounds,
	/// the versus screen, the debug console, the camera when turned, and where the ball and paddles are.
	/// </summary>
	public static string Screen()
	{
		var s = new StringBuilder();
		foreach (var menu in Engine.Objects.Select(o => o.GetComponent<MenuControllerBehaviour>()).Where(m => m != null && m.gameObject.activeInHierarchy))
			s.AppendLine("menu " + menu.gameObject.name + ": " + Describe(menu.gameObject));
		foreach (var post in Engine.Objects.Select(o => o.GetComponent<GoalPostBehaviour>()).Where(p => p != null))
		{
			var sprite = post.scoreObject.GetComponent<SpriteRenderer>().sprite;
			s.AppendLine(post.gameObject.name + ": " + (sprite != null ? sprite.name : "-") + (post.winnerIcon.activeSelf ? " WINNER" : ""));
		}
		var wallet = Engine.Objects.Select(o => o.GetComponent<WalletControllerBehaviour>()).FirstOrDefault(w => w != null);
		if (wallet != null && wallet.GetComponent<Animator>().GetBool("isActive"))
			s.AppendLine("wallet: coins " + wallet.coinsValueText.text + ", diamonds " + GameManager.Instance.Wallet.Diamonds + ", player \""
				+ (wallet.GetComponent<Animator>().GetBool("isAuthenticated") ? wallet.userNameText.text : "") + "\"");
		var versus = Engine.Objects.Select(o => o.GetComponent<VersusControllerBehaviour>()).FirstOrDefault(v => v != null);
		if (versus != null && versus.GetComponent<Animator>().GetBool("isActive"))
			s.AppendLine("versus: " + SpriteName(versus.playerLeftFlag) + " vs " + SpriteName(versus.playerRightFlag));
		var console = Engine.Objects.Select(o => o.GetComponent<DebugConsoleBehaviour>()).FirstOrDefault(c => c != null);
		if (console != null && !string.IsNullOrEmpty(console.text.text))
			s.AppendLine("console: " + console.text.text.Replace(Environment.NewLine, " | "));
		var sources = Engine.Objects.SelectMany(o => o.GetComponents<AudioSource>()).Where(a => a.clip != null && a.enabled).ToList();
		if (sources.Count > 0)
			s.AppendLine("sound: " + string.Join(", ", sources.Where(a => a.loop).Select(a => a.clip.name + (a.mute ? " muted" : " on")))
				+ "; playing: " + string.Join(", ", sources.Where(a => !a.loop && a.isPlaying).Select(a => a.clip.name)));
		float turned = Camera.main != null ? (float)Math.Round(Camera.main.transform.rotation.eulerAngles.z) % 360f : 0f;
		if (turned != 0f)
			s.AppendLine("camera: turned " + turned + " degrees");
		foreach (var body in Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Rigidbody2D>() != null))
			s.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: position ({1:0.00}, {2:0.00}) velocity ({3:0.00}, {4:0.00}) rotation {5:0.0}",
				body.name, body.transform.position.x, body.transform.position.y,
				body.rigidbody2D.velocity.x, body.rigidbody2D.velocity.y, body.rigidbody2D.rotation));
		foreach (var pud in Engine.Objects.Select(o => o.GetComponent<PudBehaviour>()).Where(p => p != null && p.gameObject.activeInHierarchy && p.Powerup != null))
			s.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: powerup {1} {2}, size {3:0.000} speed {4:0.00} spin {5:0.00}, sprite {6}",
				pud.name, pud.Powerup.Type, pud.Powerup.Level, pud.FatAssRatio, pud.SpeedUpRatio, pud.CrazyBallRatio,
				pud.GetComponentInChildren<SpriteRenderer>().sprite.name));
		return s.ToString();
	}

	static string SpriteName(Image image)
	{
		return image.sprite != null ? image.sprite.name : "-";
	}

	static string Describe(GameObject menu)
	{
		var parts = new List<string>();
		foreach (var component in menu.transform.GetComponentsInChildren<Component>())
		{
			if (!component.gameObject.activeInHierarchy)
				continue;
			var text = component as Text;
			var button = component as Button;
			var image = component as Image;
			var pointer = component as PointerValueBehaviour;
			if (pointer != null)
				parts.Add(pointer.gameObject.name + "=" + (new[] { pointer.on1, pointer.on2, pointer.on3 }.Count(i => i.gameObject.activeSelf)));
			else if (image != null && (image.transform.parent == null || image.transform.parent.GetComponent<PointerValueBehaviour>() == null))
				parts.Add("<" + image.gameObject.name + (image.sprite != null ? ":" + image.sprite.name : "") + ">");
			else if (text != null && !string.IsNullOrEmpty(text.text))
				parts.Add(text.gameObject.name + "=\"" + text.text + "\"");
			// A Button that makes another control pressable (a toggle, a shop item) shows as that control.
			else if (button != null && button.gameObject.GetComponents<MonoBehaviour>().Length == 1)
				parts.Add("[" + button.gameObject.name + (button.interactable ? "" : " disabled") + "]");
			else if (component is ToggleControlBehaviour)
				parts.Add(component.gameObject.name + "=" + (((ToggleControlBehaviour)component).onObject.activeSelf ? "on" : "off"));
		}
		return string.Join(" ", parts);
	}
}
