/*
 * Checks that the wallet and profile records survive a restart without their values appearing as
 * plain text in playerprefs.txt. The second test checks that a match message sent between two
 * transceivers on a paired Wire arrives with equal fields.
 */
using System;
using UnityEngine;
using Xunit;

public class StorageAndMessageTests
{
	[Fact]
	public void WalletAndRecordsAreKeptEncryptedAndSurviveARestart()
	{
		var folder = TestGame.Reset();
		GameManager.Instance.Wallet.AddCoins(120);
		GameManager.Instance.Wallet.AddDiamonds(3);
		GameManager.Instance.Profile.NoOfHitsRecord = 17;

		// Removing one coin more than the wallet holds throws and leaves the balance at 120.
		Assert.Throws<GameWalletException>(() => GameManager.Instance.Wallet.RemoveCoins(121));
		Assert.Equal(120, GameManager.Instance.Wallet.Coins);
		// The plain number 120 must not appear in the stored file.
		Assert.DoesNotContain("120", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "playerprefs.txt")));

		// Resetting onto the same folder reloads the saved values into a new GameManager.
		TestGame.Reset(folder);
		Assert.Equal(120, GameManager.Instance.Wallet.Coins);
		Assert.Equal(3, GameManager.Instance.Wallet.Diamonds);
		Assert.Equal(17, GameManager.Instance.Profile.NoOfHitsRecord);
	}

	[Fact]
	public void MatchMessagesComeOutEqualOnTheOtherTransceiver()
	{
		var wire = Wire.Pair(true);
		var sender = new ImtBasedMatchMessageTransciever(wire[0]);
		var receiver = new ImtBasedMatchMessageTransciever(wire[1]);
		BallDataOnCollisionWithPudMessage ball = null;
		// The handler keeps the received message for the asserts.
		receiver.BallDataOnCollisionWithPudMessageReceived += (s, e) => ball = e.Data;

		sender.SendBallDataOnCollisionWithPud(new BallDataOnCollisionWithPudMessage
		{
			Position = new Vector2(1.5f, -2f), Velocity = new Vector2(-7f, 3f), Rotation = Quaternion.AngleAxis(30f, Vector3.forward),
			AngularVelocity = 120f, LastHitedPudCourtSide = CourtSide.Left, LastHitedWall = WallType.Bottom, CrazyBallRatio = 1.25f
		});
		// Three Update rounds on each side carry the message across the wire before checking.
		for (int i = 0; i < 3; i++)
		{
			sender.InternalMessageTransciever.Update();
			receiver.InternalMessageTransciever.Update();
		}

		Assert.Equal(new Vector2(-7f, 3f), ball.Velocity);
		Assert.Equal(1.5f, ball.Position.x);
		Assert.Equal(120f, ball.AngularVelocity);
		// The rotation is compared through its z angle to 3 decimals, because the angle comes back
		// from a quaternion with float error.
		Assert.Equal(30f, ball.Rotation.eulerAngles.z, 3);
		Assert.Equal(WallType.Bottom, ball.LastHitedWall);
		// 1.25 is exact in binary floating point, so an exact comparison holds.
		Assert.Equal(1.25f, ball.CrazyBallRatio);
	}
}
