using System;
using System.IO;
using System.Reflection;
using Facebook;
using GooglePlayGames;
using OnePF;
using UnityEngine;
using UnityEngine.Advertisements;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Puts the process back to a fresh start of the program: a new engine, new singletons, fresh
/// stand-ins, and a prefs folder of its own (or the one given, to play a restart).
/// </summary>
public static class TestGame
{
	public static string Reset(string prefsFolder = null)
	{
		Engine.Reset();
		prefsFolder = prefsFolder ?? Directory.CreateTempSubdirectory("game-test-").FullName;
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", prefsFolder);
		SetStatic(typeof(GameManager), "_instance", null);
		SetStatic(typeof(MatchMessageTranscieverProvider), "_instance", Activator.CreateInstance(typeof(MatchMessageTranscieverProvider), true));
		OpenIAB.Reset();
		FB.Reset();
		Advertisement.Reset();
		PlayGamesPlatform.Reset();
		return prefsFolder;
	}

	/// <summary>
	/// Starts the example's main scene and lets its first frames run.
	/// </summary>
	public static Program StartMain(string prefsFolder = null)
	{
		Reset(prefsFolder);
		var program = new Program(false);
		program.Execute("wait 0.1");
		return program;
	}

	public static T Find<T>(string objectName) where T : Component
	{
		return Engine.Find(objectName).GetComponent<T>();
	}

	static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
	}
}
