/*
 * Finds the device's country code and caches it in PlayerPrefs. GetCountryCode stores the callback
 * and returns a cached code at once. Otherwise it starts a coroutine on Main.instance that turns
 * on location services, waits up to CHECK_ATTEMPTS seconds for a fix, and sends the coordinates to
 * a reverse geocoding service that replies in XML. ParseData takes the short name of the country
 * address component from the first result. The failure checks along the way hand an empty string
 * to ReturnCountryCode.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Xml;

public class CountryDetector
{
    private const string PLAYER_PREFS_KEY = "CountryCode";
    private const int CHECK_ATTEMPTS = 20;
    /// <summary>
    /// Only the latest callback is kept; a second GetCountryCode call made before the first
    /// finishes replaces it, so both results go to the newer callback.
    /// </summary>
    private Action<string> _onCountryIdentify;

    public CountryDetector()
    {
    }

    public void GetCountryCode(Action<string> onCountryIdentify)
    {
        _onCountryIdentify = onCountryIdentify;

        string country_code = PlayerPrefs.GetString(PLAYER_PREFS_KEY);

        if (!string.IsNullOrEmpty(country_code))
        {
            ReturnCountryCode(country_code);
            return;
        }

        // When the user has location turned off, the lookup is skipped and the callback gets an
        // empty string.
        if (Input.location.isEnabledByUser)
        {
            Main.instance.StartCoroutine(IdentificationCoroutine());
        }
        else
        {
            Debug.Log("CountryDetector: Input.location.isEnabledByUser is FALSE");
            ReturnCountryCode(string.Empty);
        }
    }

    private IEnumerator IdentificationCoroutine()
    {
        //GPS START
        Input.location.Start();
        //WAITING START
        int maximumWait = CHECK_ATTEMPTS;

        // Polls once a second, at most CHECK_ATTEMPTS (20) times, so it gives up after about 20
        // seconds of Initializing status.
        while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
        {
            yield return new WaitForSeconds(1);
            maximumWait--;
        }

        Debug.Log("CountryDetector: Input.location.status = " + Input.location.status);

        if (Input.location.status != LocationServiceStatus.Running)
        {
            Input.location.Stop();
            Debug.Log("CountryDetector: LocationService is not running!");
            ReturnCountryCode(string.Empty);
            yield break;
        }

        float latitude = Input.location.lastData.latitude;
        float longitude = Input.location.lastData.longitude;

        // Location is stopped as soon as one reading is taken; only lastData is used.
        Input.location.Stop();

        Debug.Log(string.Format("CountryDetector: latitude = {0}; longitude = {1}", latitude, longitude));

        // A reading of exactly 0,0 is treated as no fix rather than as a real place.
        if (latitude == 0 && longitude == 0)
        {
            Debug.Log("CountryDetector: latitude and longitude are both zero!");
            ReturnCountryCode(string.Empty);
            yield break;
        }

        WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" +
            latitude + "," + longitude + "&sensor=true");
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            // From here ParseData reports the result itself, through ReturnCountryCode.
            ParseData(www.text);
        }
        else
        {
            Debug.Log("CountryDetector: www error! " + www.error);
            ReturnCountryCode(string.Empty);
        }
    }

    private void ParseData(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            Debug.Log("CountryDetector: data is empty!");
            ReturnCountryCode(string.Empty);
            return;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver set, external resources referenced by the reply are not fetched while
        // it is loaded.
        doc.XmlResolver = null;
        doc.LoadXml(data);

        string status = string.Empty;

        try
        {
            // Reads the text of the first status element; a missing element or child throws, which
            // is caught below and returns an empty code.
            status = doc.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value;
        }
        catch (Exception ex)
        {
            Debug.LogError("CountryDetector: " + ex);
            ReturnCountryCode(string.Empty);
            return;
        }

        if (status != "OK") //https://developers.google.com/maps/documentation/geocoding/intro?csw=1#StatusCodes
        {
            Debug.Log("CountryDetector: status = " + status);
            ReturnCountryCode(string.Empty);
            return;
        }

        string country_name = string.Empty;
        bool correct = false;

        try
        {
            // Only the first result is scanned. In each address_component, short_name is recorded
            // and a type child equal to country marks the component as the match; the loop stops
            // after that component. For components for a city, a region and a country,
            // country_name ends with the country's short name.
            XmlNodeList result = doc.GetElementsByTagName("result").Item(0).ChildNodes;

            foreach (XmlNode node in result)
            {
                if (node.Name == "address_component")
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "short_name")
                        {
                            country_name = child.FirstChild.Value;
                        }

                        if (child.Name == "type" && child.FirstChild.Value == "country")
                        {
                            correct = true;
                        }
                    }

                    if (correct)
                    {
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("CountryDetector: " + ex);
            ReturnCountryCode(string.Empty);
            return;
        }

        // Only a confirmed country code is cached, so later calls skip the location lookup
        // entirely.
        if (correct && !string.IsNullOrEmpty(country_name))
        {
            PlayerPrefs.SetString(PLAYER_PREFS_KEY, country_name);
        }
        else
        {
            Debug.Log("CountryDetector: country not found!");
        }

        ReturnCountryCode(country_name);
    }

    private void ReturnCountryCode(string country)
    {
        // With a null callback the result is only logged and then dropped.
        if (_onCountryIdentify == null)
        {
            Debug.Log("CountryDetector: _onCountryIdentify callback is null!");
            return;
        }

        _onCountryIdentify(country);
    }
}
