/*
 * Sends text over UDP to a host on port 889 through one static client shared by all callers.
 * ConnectToServer replaces the client and logs any exception instead of throwing it.
 * SendMessageToApp connects on demand to the address stored under LAST_IP_TAG in PlayerPrefs, and
 * drops the message if no address is stored. Text is ASCII-encoded, so other characters become
 * '?'.
 */
using UnityEngine;
using System;
using System.Net.Sockets;

public class RemoteDebug : MonoBehaviour {
    public const string LAST_IP_TAG = "remote_last_ip";

    private const int PORT = 889;
    private static UdpClient udpClient;

    public static void ConnectToServer(string host)
    {
        try
        {
            udpClient = new UdpClient();
            udpClient.EnableBroadcast = true;
            udpClient.Connect(host, PORT);
            Debug.Log(string.Format("Connected to {0}:{1}", host, PORT));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    public static void CloseConnection()
    {
        if (udpClient == null) return;
        udpClient.Close();
        udpClient = null;
        Debug.Log("Connection closed");
    }

    public static void SendMessageToApp(string msg)
    {
        if (udpClient == null)
        {
            if (!TryAutoConnect())
                return;
        }
        Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(msg);
        udpClient.Send(sendBytes, sendBytes.Length);
    }

    public static bool TryAutoConnect()
    {
        string ip = PlayerPrefs.GetString(LAST_IP_TAG);
        if (string.IsNullOrEmpty(ip))
            return false;
        ConnectToServer(ip);
        return true;
    }
}
