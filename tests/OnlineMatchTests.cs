/*
 * Tests online play at two levels. The scene tests run this process against a second copy of the
 * program started through dotnet with its own prefs and player name, both pointed at the same free
 * loopback port; the other copy reads its commands from a closed standard input, and this test
 * reads the lines it printed from its standard output. The unit tests link transceivers through
 * Wire objects, connect adapters by invoking the creator's private connected callback, and swap
 * the provider's private transceiver by reflection, restoring it afterwards. Dispose waits up to
 * five seconds for the other copy, kills it if needed, resets the platform and restores the
 * environment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// Online matches. Two copies are this process (the example's Program) and a second
/// running copy of the example started as a process; both meet on a free loopback port.
/// </summary>
public class OnlineMatchTests : IDisposable
{
	/// <summary>
	/// The shared menu path to the ChooseGame menu, written with \n, which StartOther turns into
	/// the platform's newline before sending it to the other copy.
	/// </summary>
	const string Menus = "press MainMenu ButtonClick 0\npress Profile OkClick\n";
	/// <summary>
	/// The values these variables had before the test, restored in Dispose; an unset variable is
	/// saved as null, and setting null back removes it.
	/// </summary>
	readonly Dictionary<string, string> _saved = new[] { "GAME_ROOM_PORT", "GAME_PLAYER_NAME", "GAME_NETWORK" }
		.ToDictionary(name => name, Environment.GetEnvironmentVariable);
	/// <summary>
	/// One free port per test instance, so the two copies in a test meet only each other.
	/// </summary>
	readonly int _port = FreePort();
	Process _other;

	public OnlineMatchTests()
	{
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", _port.ToString());
		Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", "Anna");
		// Cleared so the network counts as present unless a test sets it to none.
		Environment.SetEnvironmentVariable("GAME_NETWORK", null);
	}

	public void Dispose()
	{
		// Gives the other copy up to five seconds to finish its commands before it is killed.
		if (_other != null && !_other.WaitForExit(5000))
			_other.Kill();
		PlayGamesPlatform.Reset();
		foreach (var setting in _saved)
			Environment.SetEnvironmentVariable(setting.Key, setting.Value);
	}

	/// <summary>Starts the other copy (Boris) with these commands on its standard input.</summary>
	void StartOther(string commands)
	{
		// A fresh prefs folder keeps the other copy's settings apart from this one's; closing
		// standard input after writing means the copy runs exactly these commands.
		var prefs = Directory.CreateTempSubdirectory("game-test-other-").FullName;
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
		start.Environment["GAME_PREFS_DIR"] = prefs;
		start.Environment["GAME_PLAYER_NAME"] = "Boris";
		start.Environment["GAME_ROOM_PORT"] = _port.ToString();
		_other = Process.Start(start);
		_other.StandardInput.Write(commands.Replace("\n", Environment.NewLine));
		_other.StandardInput.Close();
	}

	static NetworkMatchCreatorAdapter Adapter()
	{
		// The current game controller's adapter; IsServerOrClient becomes true once a room
		// connects.
		return TestGame.Find<GameControllerBehaviour>("GameController").NetworkMatchCreatorAdapter;
	}

	[Fact]
	public void TwoCopiesMeetAsServerAndClientSeeEachOthersPaddleAndTheOtherSeesAQuit()
	{
		var program = TestGame.StartMain();
		Run(program, Menus + "press ChooseGame AnyoneClick");
		Until(program, () => Program.Screen().Contains("Waiting for opponent"));

		// The other copy waits 4.5 s for the match, moves its finger from y 360 to 200, prints its
		// screen and quits a second later, which this copy sees as a disconnect.
		StartOther(Menus + "press ChooseGame AnyoneClick\nwait 4.5\ntouch 1124 360\nmove 1124 200\nwait 1\nscreen\nwait 1\nquit\n");
		Until(program, () => Adapter().IsServerOrClient);
		// This copy started the room hub, so it is p_1, the lower id: the server, camera not turned.
		Assert.True(Adapter().IsServer);
		Assert.DoesNotContain("camera: turned", Program.Screen());
		Until(program, () => Program.Screen().Contains("PudRight(Clone)"));
		Run(program, "wait 0.5\ntouch 1124 360\nmove 1124 560");

		// The client's paddle is the left one; its finger at y 200 of a turned screen is up the court.
		Until(program, () => Engine.Find("PudLeft(Clone)").transform.position.y > 1f);
		Until(program, () => Program.Screen().Contains("Your opponent is disconneted"));
		program.Execute("release");
		// ReadToEnd returns once the other copy has exited and closed its output.
		string other = _other.StandardOutput.ReadToEnd();
		Assert.Contains("[room] connected: p_1 Anna, p_2 Boris", other);
		Assert.Contains("SpawnMatchObjectsOnline Client", other);
		Assert.Matches(@"camera: turned 1[78]\d degrees", other);     // 180, give or take a goal's shake
		// On the other copy, this copy's right paddle sits at x 4.30 with y between 1.00 and 2.99
		// after the move to y 560.
		Assert.Matches(@"PudRight\(Clone\): position \(4\.30, [12]\.\d\d\)", other);

		// Leaving the disconnect message goes back to the main menu.
		program.Execute("press CancelLoading Hide");
		Until(program, () => Program.Screen().Contains("menu MainMenu:"));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AnInvitedCopyJoinsFromTheInboxOrAtOnceWhenAutoAccepted(bool autoAccept)
	{
		var prefs = Directory.CreateTempSubdirectory("game-test-").FullName;
		// A first start signs in through the leaderboards button, so the second start, which uses
		// the same prefs, signs in without a click.
		Run(TestGame.StartMain(prefs), "press MainMenu ButtonClick 2\nwait 0.1");   // signed in once from Leaderboards
		var program = TestGame.StartMain(prefs);
		Until(program, () => GameManager.Instance.Social.IsAuthenticated);
		// Decides whether the next invitation joins at once or waits in the inbox.
		PlayGamesPlatform.AutoAcceptNextInvitation = autoAccept;
		var badge = TestGame.Find<MainMenuControllerBehaviour>("MainMenu").numberOfInvitationsText;

		// The other copy picks FriendClick, which sends this copy the invitation.
		StartOther(Menus + "press ChooseGame FriendClick\nwait 4\nscreen\nquit\n");
		if (!autoAccept)
		{
			// Without auto-accept the badge shows one invitation; pressing button 5 takes it, the
			// badge drops to 0 and the match connects.
			Until(program, () => badge.text == "1");
			program.Execute("press MainMenu ButtonClick 5");
			Assert.Equal("0", badge.text);
		}
		Until(program, () => Adapter().IsServerOrClient);

		// Either way the main menu is gone once the match connects, and the other copy is the
		// client.
		Assert.False(TestGame.Find<MainMenuControllerBehaviour>("MainMenu").IsActive);
		Assert.Contains("SpawnMatchObjectsOnline Client", _other.StandardOutput.ReadToEnd());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AfterAMatchAFreshCopyMeetsThisOneAndTheBallAndBothPaddlesArrive()
	{
		var program = TestGame.StartMain();
		string other = null;
		// Two rounds, each with a new other copy, so the second round checks that this copy can
		// host again after a match has ended.
		for (int match = 0; match < 2; match++)
		{
			Run(program, Menus + "press ChooseGame AnyoneClick");
			Until(program, () => Program.Screen().Contains("Waiting for opponent"));
			StartOther(Menus + "press ChooseGame AnyoneClick\nwait 4\nscreen\nquit\n");
			Until(program, () => Adapter().IsServerOrClient);
			// The other copy's paddle comes by a reliable message.
			Until(program, () => Program.Screen().Contains("PudLeft(Clone)"));
			Until(program, () => Program.Screen().Contains("Your opponent is disconneted"));
			// Kept from the last round, whose other copy must have received the ball.
			other = _other.StandardOutput.ReadToEnd();
			_other.WaitForExit();
			program.Execute("press CancelLoading Hide");
			// After the disconnect message is left, half a second passes before the next round.
			program.Execute("wait 0.5");
			Until(program, () => Program.Screen().Contains("menu MainMenu:"));
		}
		Assert.Contains("Ball(Clone)", other);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CancellingWhileConnectingSaysPleaseWaitAndReturnsToTheMenuWithoutAnAd()
	{
		var program = TestGame.StartMain();
		var console = Console.Out;
		var printed = new StringWriter();
		// Output is captured to check that no interstitial ad is shown.
		Console.SetOut(printed);
		Run(program, Menus + "press ChooseGame AnyoneClick");
		Until(program, () => Program.Screen().Contains("Waiting for opponent"));
		program.Execute("press CancelLoading Hide");
		// Cancelling while connecting first shows a Please wait loader and then the main menu.
		Assert.Contains("header=\"Canceling\" description=\"Please wait\"", Program.Screen());
		Until(program, () => Program.Screen().Contains("menu MainMenu:"));
		// Seven more seconds show that no late match or ad follows the cancel.
		program.Execute("wait 7");
		Console.SetOut(console);
		Assert.DoesNotContain("[ads] interstitial shown", printed.ToString());
		Assert.DoesNotContain("versus:", Program.Screen());
	}

	[Fact]
	public void WithoutANetworkOrWithRoomsFailingTheChooseGameMenuSaysSo()
	{
		// With none, both online choices report at once that there is no internet connection.
		Environment.SetEnvironmentVariable("GAME_NETWORK", "none");
		var program = TestGame.StartMain();
		Run(program, Menus.Trim());
		foreach (var choice in new[] { "AnyoneClick", "FriendClick" })
		{
			program.Execute("press ChooseGame " + choice);
			Assert.Contains("header=\"Internet\" description=\"You don't have internet connection\"", Program.Screen());
			program.Execute("press CancelLoading Hide");
		}

		Environment.SetEnvironmentVariable("GAME_NETWORK", null);
		// Port 0 makes the room connection fail; the menu reports a failed connection, and no
		// match starts within seven seconds.
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", "0");
		program.Execute("press ChooseGame AnyoneClick");
		Until(program, () => Program.Screen().Contains("header=\"Failed\" description=\"Cannot connect with opponent. Try again.\""));
		program.Execute("wait 7");
		Assert.DoesNotContain("versus:", Program.Screen());
	}

	[Fact]
	public void ReliableMessagesArriveOnceInOrderDespiteLossReorderAndDuplicatesUnreliableOnesAtMostOnce()
	{
		// With false, sends wait in Sent until Deliver hands over the ones at the given indices
		// and empties the queue, so any index not named is lost.
		var wire = Wire.Pair(false);
		var sender = new InternalMessageTransciever(wire[0]);
		var receiver = new InternalMessageTransciever(wire[1]);
		var got = new List<string>();
		// Records each message's first byte followed by r or u for reliable or unreliable.
		receiver.MessageReceived += (s, e) => got.Add(e.Data[0] + (e.Reliable ? "r" : "u"));

		// Queued on the wire: reliable 1, 2 and 3 at indices 0 to 2, then unreliable 9 at index 3.
		foreach (byte b in new byte[] { 1, 2, 3 })
			sender.SendMessage(true, new[] { b });
		sender.SendMessage(false, new byte[] { 9 });
		wire[0].Deliver(2, 0, 2, 3);       // 2 lost, 3 before 1 and twice
		// Only 1 and 9 come out; 3 waits in the receiver's buffer until 2 arrives, and the
		// duplicate 3 is not raised.
		Assert.Equal(new[] { "1r", "9u" }, got);
		Assert.Equal(1, receiver.ReceiverBufferCount);
		wire[1].Deliver(0, 1, 2);          // the acks of 3, 1, 3
		// The acks for 1 and 3 free them, leaving only 2 unacknowledged.
		Assert.Equal(1, sender.SenderBufferCount);

		sender.Update();                   // resends only the unacknowledged 2
		Assert.Single(wire[0].Sent);
		wire[0].Deliver(0, 0);
		// 2 is delivered twice but raised once, and the buffered 3 follows it straight away.
		Assert.Equal(new[] { "1r", "9u", "2r", "3r" }, got);
		wire[1].Deliver(0, 1);
		Assert.Equal(0, sender.SenderBufferCount);
		Assert.Equal(0, receiver.ReceiverBufferCount);

		sender.SendMessage(false, new byte[] { 8 });
		// An unreliable message is not kept for resending, so Update sends nothing.
		wire[0].Deliver();                 // a lost unreliable message is never sent again
		sender.Update();
		Assert.Empty(wire[0].Sent);
		Assert.Equal(4, got.Count);
	}

	[Fact]
	public void EveryOtherMatchMessageComesOutEqualAndAutoReceiveRaisesItLocallyToo()
	{
		// With true, each send reaches the other side at once.
		var wire = Wire.Pair(true);
		var sender = new ImtBasedMatchMessageTransciever(wire[0]);
		var receiver = new ImtBasedMatchMessageTransciever(wire[1]);
		var got = new List<object>();
		var local = new List<object>();
		receiver.SpawnBallMessageReceived += (s, e) => got.Add("ball");
		receiver.SpawnPudMessageReceived += (s, e) => got.Add(e.Message.CountryCode);
		receiver.TransitionTriggeredMessageReceived += (s, e) => got.Add(e.Data.TranstionId);
		receiver.BallDataOnMovementInitializationMessageReceived += (s, e) => got.Add(e.Data.Velocity + " " + e.Data.ExpectedVelocityMagnitudeOriginalValue);
		receiver.PudDataMessageReceived += (s, e) => got.Add(e.Data.Counter + " " + e.Data.Position);
		receiver.MatchDataGoalWaitingForHandleChangedMessageReceived += (s, e) => got.Add(e.Data.CourtSide);
		receiver.MatchDataPauseRequestedChangedMessageReceived += (s, e) => got.Add("p" + e.Data.PauseRequested);
		receiver.MatchDataResumeRequestedChangedMessageReceived += (s, e) => got.Add("r" + e.Data.ResumeRequested);
		sender.SpawnBallMessageReceived += (s, e) => local.Add("ball");
		sender.SpawnPudMessageReceived += (s, e) => local.Add(e.Message.CountryCode);

		// The true argument also raises the message on the sender itself, so local gets ball and
		// pol, while false sends de only to the receiver.
		sender.SendSpawnBall(new SpawnBallMessage(), true);
		sender.SendSpawnPud(new SpawnPudMessage { CourtSide = CourtSide.Left, CountryCode = "pol" }, true);
		sender.SendSpawnPud(new SpawnPudMessage { CourtSide = CourtSide.Left, CountryCode = "de" }, false);
		sender.SendTransitionTriggered(new TransitionTriggeredMessage { TranstionId = 70000 });
		sender.SendBallDataOnMovementInitialization(new BallDataOnMovementInitializationMessage { Velocity = new Vector2(3f, -4f), ExpectedVelocityMagnitudeOriginalValue = 5f });
		sender.SendPudData(new PudDataMessage { Counter = 4000000000, Position = new Vector2(4.3f, -1.5f) });
		sender.SendMatchDataGoalWaitingForHandleChanged(new MatchDataGoalWaitingForHandleChangedMessage { CourtSide = CourtSide.Right });
		sender.SendMatchDataPauseRequestedChanged(new MatchDataPauseRequestedChangedMessage { PauseRequested = true });
		sender.SendMatchDataResumeRequestedChanged(new MatchDataResumeRequestedChangedMessage { ResumeRequested = true });

		// Received in sending order; the three-letter code arrives as two spaces while the local
		// copy keeps it, 70000 and 4000000000 pass through above the 16-bit and int ranges, and
		// the vectors come out equal.
		Assert.Equal(new object[] { "ball", "  ", "de", 70000, new Vector2(3f, -4f) + " 5", "4000000000 " + new Vector2(4.3f, -1.5f),
			CourtSide.Right, "pTrue", "rTrue" }, got);
		Assert.Equal(new object[] { "ball", "pol" }, local);
		// The sender's buffer is empty after all these sends.
		Assert.Equal(0, sender.InternalMessageTransciever.SenderBufferCount);
		new InternalMessageTransciever(wire[0]).SendMessage(false, new byte[] { 99 });     // an id this build does not know is dropped
		Assert.Equal(9, got.Count);
	}

	[Fact]
	public void ABallHitByTheOtherPlayersSpinPaddleDriftsAtOnceHereToo()
	{
		var program = TestGame.StartMain();
		var ball = Engine.Objects.First(o => o.GetComponent<BallBehaviour>() != null).rigidbody2D;
		// An immediate wire whose peer passes each message into the game's own Google transceiver,
		// so this process receives it as the other player's message.
		var fromOther = new Wire { Immediate = true, Peer = new Wire() };
		fromOther.Peer.MessageReceived += (s, e) => MatchMessageTranscieverProvider.Instance.GoogleMessageTransciever.ReceiveMessage(e.Data);
		// The other player's spin-3 paddle (ratio 1.35) hit the ball; spin drift then starts at once.
		new ImtBasedMatchMessageTransciever(fromOther).SendBallDataOnCollisionWithPud(new BallDataOnCollisionWithPudMessage { Velocity = new Vector2(8f, 0f),
			Rotation = Quaternion.identity, AngularVelocity = 1000f, ExpectedVelocityMagnitudeOriginalValue = 8f, ExpectedVelocityMagnitudeValue = 8f,
			LastHitedPudCourtSide = CourtSide.Left, CrazyBallRatio = 1.35f });
		program.Execute("wait 0.1");
		// The ball was set moving along x at 8, and within 0.1 s it has gained upward y speed.
		Assert.True(ball.velocity.y > 0.05f, ball.velocity.ToString());
	}

	/// <summary>
	/// The provider's private transceiver field; tests set it to choose which side's transceiver
	/// the code under test uses.
	/// </summary>
	static readonly FieldInfo ProviderTransceiver = typeof(MatchMessageTranscieverProvider).GetField("_matchMessageTransciever", BindingFlags.NonPublic | BindingFlags.Instance);

	/// <summary>An adapter whose room connected with these participant ids (or that never connected).</summary>
	static NetworkMatchCreatorAdapter ConnectedAdapter(string self, string server)
	{
		// With self null the adapter never connects; otherwise the creator's private connected
		// callback is invoked with this player's participant id and the server's.
		var adapter = new NetworkMatchCreatorAdapter(GameManager.Instance.Social);
		if (self != null)
			typeof(GoogleNetworkMatchCreator).GetMethod("RaiseOnRoomConnectedCalledWithSuccess", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(adapter.GoogleNetworkMatchCreator, new object[] { new Participant(self, "me"), new Participant(server, "server") });
		return adapter;
	}

	[Fact]
	public void ATransitionTheServerTakesIsSentAndReplayedOnceOnTheClient()
	{
		TestGame.Reset();
		var provider = MatchMessageTranscieverProvider.Instance;
		var clientSide = provider.MatchMessageTransciever;
		// The server's transceiver sends into this process's own chain, which plays the client.
		var toClient = new Wire { Immediate = true, Peer = new Wire() };
		toClient.Peer.MessageReceived += (s, e) => provider.GoogleMessageTransciever.ReceiveMessage(e.Data);
		var serverSide = new ImtBasedMatchMessageTransciever(toClient);
		bool serverCondition = false;
		// The synchronizer of a match whose object is gone hears no more transitions.
		UnityEngine.Object.Destroy(new GameObject("ended").AddComponent<NetworkTransitionSynchornizer>());
		// One frame lets the destroy take effect before any transition is sent.
		Engine.Frame();

		var transitions = new List<NetworkTransition>();
		foreach (var side in new[] { "p_1", "p_2" })
		{
			// Each side's adapter and factory are built while the provider holds that side's
			// transceiver: p_1 is the server sending over the wire, and p_2 is the client on the
			// game's own chain.
			ProviderTransceiver.SetValue(provider, side == "p_1" ? serverSide : clientSide);
			var adapter = ConnectedAdapter(side, "p_1");
			var synchronizer = new GameObject(side).AddComponent<NetworkTransitionSynchornizer>();
			synchronizer.SetNetworkMatchCreatorAdapter(adapter);
			var factory = new NetworkTranstionFactory(synchronizer, adapter);
			// Transition id 2 on both sides with the same condition; only the server reads it,
			// because the client fires once after the server and then returns false even though
			// the condition is still true.
			transitions.Add((NetworkTransition)factory.Create(2, null, () => serverCondition));
		}
		// From here on, sends go over the wire to the client chain.
		ProviderTransceiver.SetValue(provider, serverSide);
		NetworkTransition server = transitions[0], client = transitions[1];

		// With the condition false, neither side fires.
		Assert.False(server.CheckTrigger() || client.CheckTrigger());
		serverCondition = true;
		// The server fires and sends, and the client then fires exactly once for that message.
		Assert.True(server.CheckTrigger());
		Assert.True(client.CheckTrigger());
		Assert.False(client.CheckTrigger());
		// Calling Trigger on the server throws, and so does checking a transition whose adapter
		// never connected.
		Assert.Throws<InvalidOperationException>(() => server.Trigger());
		Assert.Throws<InvalidOperationException>(() => new NetworkTransition(3, null, () => true, ConnectedAdapter(null, null)).CheckTrigger());
		// Puts the provider's own client transceiver back.
		ProviderTransceiver.SetValue(provider, clientSide);
	}

	[Fact]
	public void RolesComeFromParticipantIdsAndDisconnectsTellSetupRequestAndPeers()
	{
		TestGame.Reset();
		// The participant whose id equals the server id is the server; any other participant is a
		// client.
		Assert.Equal(NetworkPlayerType.Server, ConnectedAdapter("p_1", "p_1").NetworkPlayerType);
		Assert.Equal(NetworkPlayerType.Client, ConnectedAdapter("p_2", "p_1").NetworkPlayerType);

		var events = new List<string>();
		Func<NetworkMatchCreatorAdapter, NetworkMatchCreatorAdapter> watch = adapter =>
		{
			adapter.Disconnected += (s, e) => events.Add("setup " + e.DisconnectedDuringSetup + ", requested " + e.RequestedByPlayer + ", peers " + e.PeersDisconnected);
			adapter.SetupFailed += (s, e) => events.Add("failed " + e.Code);
			return adapter;
		};
		// An adapter still in setup: a failed connect raises SetupFailed, leaving the room and a
		// requested disconnect each raise Disconnected during setup, and a second failed connect
		// raises nothing more.
		var waiting = watch(ConnectedAdapter(null, null));
		waiting.GoogleNetworkMatchCreator.OnRoomConnected(false);
		waiting.GoogleNetworkMatchCreator.OnLeftRoom();
		waiting.Disconnect(null);
		waiting.GoogleNetworkMatchCreator.OnRoomConnected(false);
		// A connected client: a peer leaving reports peers, leaving the room then reports a plain
		// disconnect, and its role goes back to Undefined.
		var playing = watch(ConnectedAdapter("p_2", "p_1"));
		playing.GoogleNetworkMatchCreator.OnPeersDisconnected(new[] { "p_1" });
		playing.GoogleNetworkMatchCreator.OnLeftRoom();

		Assert.Equal(new[]
		{
			"failed GoogleOnRoomConnectedFailed",
			"setup True, requested False, peers False",
			"setup True, requested True, peers False",
			"setup False, requested False, peers True",
			"setup False, requested False, peers False",
		}, events);
		Assert.Equal(NetworkPlayerType.Undefined, playing.NetworkPlayerType);
	}
}
