using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Facebook;
using GooglePlayGames;
using OnePF;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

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

	/// <summary>
	/// Runs the start's commands (one may hold several lines); returns what the last one printed.
	/// </summary>
	public static string Run(Program program, params string[] commands)
	{
		string output = "";
		foreach (var line in string.Join("\n", commands).Split('\n'))
			output = program.Execute(line);
		return output;
	}

	/// <summary>
	/// Runs frames until the condition holds, at most the given seconds of real time (the other
	/// copy's messages and web answers come in real time).
	/// </summary>
	public static void Until(Program program, Func<bool> condition, double seconds = 15)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out; screen:\n" + Program.Screen());
			program.Execute("wait 0.05");
		}
	}

	/// <summary>A free port on 127.0.0.1.</summary>
	public static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
	}
}

/// <summary>
/// A room's transport for match messages: passes what is sent to its peer at once, or holds it until
/// the test delivers it (or loses it).
/// </summary>
public class Wire : IExternalMessageTransciever
{
	public Wire Peer;
	public readonly List<byte[]> Sent = new List<byte[]>();
	public event EventHandler<EventArgs<byte[]>> MessageReceived;
	public bool Immediate;

	public void SendMessage(byte[] data)
	{
		if (Immediate) Peer.MessageReceived(Peer, new EventArgs<byte[]>(data));
		else Sent.Add(data);
	}

	/// <summary>Delivers the held messages with these indexes, in this order (others are lost).</summary>
	public void Deliver(params int[] order)
	{
		var held = Sent.ToList();
		Sent.Clear();
		foreach (int i in order)
			Peer.MessageReceived(Peer, new EventArgs<byte[]>(held[i]));
	}

	public static Wire[] Pair(bool immediate)
	{
		var a = new Wire { Immediate = immediate, Peer = new Wire { Immediate = immediate } };
		a.Peer.Peer = a;
		return new[] { a, a.Peer };
	}
}
