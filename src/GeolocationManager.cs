/*
 * A Unity coroutine that reads the device's position and reverse-geocodes it to a lowercase
 * country code, then stores that code in the game options. It waits up to about 20 seconds for the
 * location service and sends the coordinates to the Google Maps geocoding XML endpoint. It then
 * takes the short name of the first address component typed as country. If the location service,
 * the request or the status check fails, the saved code is left unchanged. An OK reply without a
 * country stores "@@".
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Linq;

public class GeolocationManager
{
    public const string UnknownCountryCode = "@@";

    public IEnumerator GetGeographicalCoordinatesAndSaveCountryCoroutine()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "GetGeographicalCoordinatesAndSaveCountryCoroutine()");
        
        Input.location.Start();
        // Wait until service initializes
        int maximumWait = 20;
        while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
        {
            // Polls once per second, and the counter limits the wait to 20 ticks.
            yield return new WaitForSeconds(1);
            maximumWait--;
        }

        // Service didn't initialize in 20 seconds
        if (maximumWait < 1 || Input.location.status == LocationServiceStatus.Failed)
        {
            Input.location.Stop();
            yield break;
        }

        var latitude = Input.location.lastData.latitude;
        var longitude = Input.location.lastData.longitude;
        Input.location.Stop();

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "location: latitude = " + latitude + ", longtitude = " + longitude);

        // Invariant culture keeps '.' as the decimal mark, giving 48.85 rather than 48,85, which
        // would clash with the comma between latitude and longitude.
        WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture) + "&sensor=true");  // load from web
        yield return www;

        if (www.error != null)
        {
            yield break;
        }

        XmlDocument reverseGeocodeResult = new XmlDocument();
        // A null resolver stops LoadXml from fetching any external resources the reply refers to.
        reverseGeocodeResult.XmlResolver = null;
        reverseGeocodeResult.LoadXml(www.text);

        // Reads the text of the first status element. Any value other than OK ends the coroutine
        // with nothing saved.
        if (reverseGeocodeResult.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value != "OK")
        {
            yield break;
        }

        string countryCode = null;
        bool countryFound = false;

        var resultNode = reverseGeocodeResult.GetElementsByTagName("result").Item(0);
        if (resultNode != null)
        {
            foreach (var eachAdressComponent in resultNode.ChildNodes.Cast<XmlNode>().Where((eachAdressComponent => eachAdressComponent.Name == "address_component")))
            {
                // The short_name of each component visited is kept. Once a component also has a
                // type child equal to country, the loop stops and that short_name is used.
                foreach (XmlNode eachAddressAttribute in eachAdressComponent.ChildNodes)
			    {
				    if (eachAddressAttribute.Name == "short_name")
					{
					    countryCode = eachAddressAttribute.FirstChild.Value;
					}

				    if (eachAddressAttribute.Name == "type" && eachAddressAttribute.FirstChild.Value == "country")
					{
						countryFound = true;
					}
			    }

                if (countryFound)
                {
                    break;
                }
            }
        }

        if (countryFound && countryCode != null)
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "country code: " + countryCode.ToLowerInvariant());
            // Lowercased with the invariant culture so the code does not vary with the device
            // locale.
            GameManager.Instance.Options.CountryCode = countryCode.ToLowerInvariant();
        }
        else
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "country code: @@");
            GameManager.Instance.Options.CountryCode = UnknownCountryCode;
        }

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "GameManager.Instance.Options.CountryCode: " + GameManager.Instance.Options.CountryCode);
    }
}
