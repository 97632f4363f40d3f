/*
 * Checks internet reachability. It first rejects the case where the device reports network type 1
 * without Wi-Fi. It then sends a blocking HTTP request to a fixed ping URL with a five-second
 * timeout. It returns true only for a 2xx reply whose first 80 characters contain "OK".
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Garmerel.Native.Crossplatform;

public class InternetHelper : UnityEngine.MonoBehaviour
{
    static private readonly string url = "http://ping-host.example/ping.php";
    public static bool Available()
    {
        //if not network
        if (DeviceInfo.NetworkType == 1 && !DeviceInfo.isWiFiConnected)
        {
            return false;
        }

        String Html = String.Empty;
        HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
        webRequest.Timeout = 5000;
        try
        {
            using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
            {
                bool isSuccess = (int)response.StatusCode < 299 && (int)response.StatusCode >= 200;

                if (isSuccess)
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        // Read fills at most 80 slots. Any unfilled slots keep '\0' and are still
                        // appended, so Html always ends up 80 characters long.
                        char[] cs = new char[80];
                        sr.Read(cs, 0, cs.Length);
                        foreach (char ch in cs)
                        {
                            Html += ch;
                        }

                        // This is a substring match, so "OK" anywhere in those 80 characters
                        // passes.
                        return Html.Contains("OK");
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        catch
        {
            // GetResponse throws WebException for timeouts, connection failures and error status
            // codes, so all of these return false here.
            return false;
        }
    }

    #region Additional api
    [DllImport("__Internal")]
    private static extern bool _Available(string url);
    #endregion
}
