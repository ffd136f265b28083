/*
 * Checks that the game turns the phone's location into a country code, stores it in the options
 * and PlayerPrefs, and shows it as a flag. Each test gets a fresh instance. The constructor starts
 * an HttpListener on a free local port with a background thread serving it, points GAME_WEB_HOST
 * at it so WWW requests land there, and sets GAME_LOCATION. Every request gets the current _code
 * and _body, which a test may change before starting the game, and its path is recorded for
 * counting. Dispose closes the listener and restores the environment, culture and game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// The country from the phone's location, reverse-geocoded by a local HTTP listener that
/// stands for the geocoder (GAME_WEB_HOST points WWW at it).
/// </summary>
public class CountryTests : IDisposable
{
	const string Krakow = "50.0614,19.9366";

	/// <summary>
	/// Builds a geocoder XML reply whose first result holds a locality and, unless countryCode is
	/// null, a country component with that short name. The second result always carries DE, so the
	/// start test's expected pl rather than de depends on the country being read from the first
	/// result.
	/// </summary>
	static string Answer(string status, string countryCode)
	{
		return "<?xml version=\"1.0\"?><GeocodeResponse><status>" + status + "</status><result>"
			+ "<address_component><long_name>Krakow</long_name><short_name>Krakow</short_name><type>locality</type></address_component>"
			+ (countryCode == null ? "" : "<address_component><long_name>C</long_name><short_name>" + countryCode
				+ "</short_name><type>country</type><type>political</type></address_component>")
			+ "</result><result><address_component><short_name>DE</short_name><type>country</type></address_component></result>"
			+ "</GeocodeResponse>";
	}

	readonly HttpListener _listener = new HttpListener();
	readonly List<string> _requests = new List<string>();
	/// <summary>
	/// Saved so that Dispose can restore it, since the first test overwrites it.
	/// </summary>
	readonly string _roomPort = Environment.GetEnvironmentVariable("GAME_ROOM_PORT");
	readonly CultureInfo _culture = CultureInfo.CurrentCulture;
	int _code = 200;
	string _body = Answer("OK", "PL");

	public CountryTests()
	{
		int port = FreePort();
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("GAME_WEB_HOST", "http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("GAME_LOCATION", Krakow);
	}

	public void Dispose()
	{
		_listener.Close();
		Environment.SetEnvironmentVariable("GAME_WEB_HOST", null);
		Environment.SetEnvironmentVariable("GAME_LOCATION", null);
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", _roomPort);
		CultureInfo.CurrentCulture = _culture;
		TestGame.Reset();
	}

	void Serve()
	{
		try
		{
			while (true)
			{
				var context = _listener.GetContext();
				// Taken under the lock because the tests read the count from their own thread.
				lock (_requests) _requests.Add(context.Request.Url.PathAndQuery);
				var bytes = Encoding.UTF8.GetBytes(_body);
				context.Response.StatusCode = _code;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}
		catch (Exception) { } // the listener was closed
	}

	int Requests { get { lock (_requests) return _requests.Count; } }

	[Fact]
	public void AtStartTheLocationIsGeocodedAndTheFakeOnlineVersusScreenShowsThatFlag()
	{
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", FreePort().ToString());
		// The expected path below still holds 50.0614,19.9366 with dots, so the coordinates must
		// reach the query unchanged under this culture.
		CultureInfo.CurrentCulture = new CultureInfo("pl-PL"); // a phone whose decimal separator is a comma
		var program = TestGame.StartMain();
		Assert.Equal("", GameManager.Instance.Options.CountryCode);

		Until(program, () => GameManager.Instance.Options.CountryCode != "");

		Assert.Equal("pl", GameManager.Instance.Options.CountryCode);
		Assert.Equal("pl", PlayerPrefs.GetString("CountryCode"));
		Assert.Equal(new[] { "/maps/api/geocode/xml?latlng=" + Krakow + "&sensor=true" }, _requests);

		program.Execute("press MainMenu ButtonClick 0");
		program.Execute("press Profile OkClick");
		program.Execute("press ChooseGame AnyoneClick");
		Until(program, () => Program.Screen().Contains("versus:"));

		// The left flag may be any two-letter code and the right one must be the stored pl.
		// Carriage returns are dropped so the match holds with either line ending.
		Assert.Matches("versus: [a-z]{2} vs pl\n", Program.Screen().Replace("\r", ""));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(200, "ZERO_RESULTS", "PL", "de", "de")] // status other than OK: unchanged
	[InlineData(500, "OK", "PL", "de", "de")]           // HTTP error: unchanged
	[InlineData(200, "OK", null, "@@", "xx")]           // OK without a country component: the unknown marker
	[InlineData(200, "OK", "IS", "is", "xx")]           // a code with no flag sprite: stored, shown as xx
	public void TheGeocoderAnswerDecidesWhatIsStoredAndShown(int code, string status, string country, string stored, string flag)
	{
		_code = code;
		_body = Answer(status, country);
		var program = StartWithStored("de");
		bool finished = false;
		var master = TestGame.Find<MasterControllerBehaviour>("MasterController");
		// Runs the geolocation coroutine directly. Watch yields on it and raises finished only
		// after it has ended.
		master.StartCoroutine(Watch(master, GameManager.Instance.Geolocation.GetGeographicalCoordinatesAndSaveCountryCoroutine(), () => finished = true));

		Until(program, () => finished);

		Assert.Equal(1, Requests);
		Assert.Equal(stored, GameManager.Instance.Options.CountryCode);
		var versus = TestGame.Find<VersusControllerBehaviour>("Versus");
		versus.Show("pl", GameManager.Instance.Options.CountryCode);
		Assert.Equal(flag, versus.playerRightFlag.sprite.name);
	}

	static Program StartWithStored(string countryCode)
	{
		// The code is written after TestGame.Reset and before the start, so the game begins with
		// it already stored.
		var prefs = TestGame.Reset();
		PlayerPrefs.SetString("CountryCode", countryCode);
		return TestGame.StartMain(prefs);
	}

	static IEnumerator Watch(MonoBehaviour host, IEnumerator job, Action finished)
	{
		yield return host.StartCoroutine(job);
		finished();
	}

	[Theory]
	[InlineData(null, "")]      // location not enabled by the user
	[InlineData(Krakow, "de")]  // a country already stored
	public void NoRequestIsMadeWithoutLocationOrWithACountryStored(string location, string storedBefore)
	{
		Environment.SetEnvironmentVariable("GAME_LOCATION", location);
		var program = StartWithStored(storedBefore);

		// Gives the game both frames and real time for a request to reach the listener before the
		// test asserts that none came.
		program.Execute("wait 3");
		Thread.Sleep(500);
		program.Execute("wait 1");

		Assert.Equal(0, Requests);
		Assert.Equal(storedBefore, GameManager.Instance.Options.CountryCode);
	}
}
