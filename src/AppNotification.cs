/********************************************
 * XML is used for saving requests data if app connection is lost
 ********************************************/
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Xml.Linq;


/// <summary>
/// Keeps pending notification entries in a static list and mirrors them to request.xml in the
/// VK_NOTIFICATION folder under the persistent data path, so they survive a lost connection.
/// SendRequest runs whenever NetworkChecker.OnUp fires after Init.
/// </summary>
public class AppNotification
{
    const string dataName = "request.xml";
    /// <summary>
    /// Caps how many entries CreateXml writes, counting from the start of notificationArray.
    /// </summary>
    public static int requestLimit = 20;

    public class NotificationData
    {
        public struct VKNotification
        {
            public string user_id;
            public string message;
            public string requestType;
            public string name;
        }
        /// <summary>
        /// This is a struct held in a field rather than a property, so assignments through
        /// notification.vkNotification.x change the stored value in place.
        /// </summary>
        public VKNotification vkNotification;
    }
    /// <summary>
    /// Shared by every method here; LoadXml appends to it, so loading into a non-empty list adds
    /// the saved entries to the ones already present.
    /// </summary>
    public static List<NotificationData> notificationArray = new List<NotificationData>();

    public static void Init()
    {
        // Each call adds another subscription, and SendRequest would then run once per
        // subscription, so Init should be paired with Clear.
        NetworkChecker.OnUp += SendRequest;
    }

    public static void Clear()
    {
        NetworkChecker.OnUp -= SendRequest;
    }

    public static void AddDelayAppNotification(string _user_id, string _message, string _requestType, string _name)
    {
        AppNotification.NotificationData notification = new AppNotification.NotificationData(); ;
        notification.vkNotification.user_id = _user_id;
        notification.vkNotification.message = _message;
        notification.vkNotification.requestType = _requestType;
        notification.vkNotification.name = _name;

        notificationArray.Add(notification);
        // Rewrites the whole file from the full list on every add instead of appending one node.
        CreateXml();
        
        Debug.Log("Delayed notification added");
    }

    public static void SendRequest()
    {
        int count = 0;
        Debug.Log("Send requests");
        Debug.Log(notificationArray.Count);
        if (notificationArray.Count > 0)
        {

            // List.Reverse works in place, so the list stays reversed for any later CreateXml.
            notificationArray.Reverse();
            foreach (NotificationData notification in notificationArray)
            {
                // The saved file is deleted on the first iteration, so later iterations find no
                // file and do nothing; the entries themselves remain in notificationArray.
                if (FileManager.GetFileExists(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/" + dataName))
                {
                    FileManager.DeleteFile(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/" + dataName);
                }
            }
        }
        else if(notificationArray.Count == 0)
        {
            // With an empty list, the saved entries are reloaded from disk. The recursive call
            // then sees a non-empty list and takes the first branch, so recursion goes at most one
            // level deep. If the file is missing or holds no entries, nothing more happens.
            LoadXml();
            if (notificationArray.Count > 0)
            {
                SendRequest();
            }
        }
    }

     /// Saving XML
    private static void CreateXml()
    {
        using (XmlWriter writer = System.Xml.XmlWriter.Create(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/" + dataName))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("NotificationData");//Main heading XML

            int count = 0;

            foreach (AppNotification.NotificationData notification in notificationArray)
            {
                // The test is "<=", so count passes for 0 through 20 with the default limit of 20,
                // and up to 21 entries are written.
                if (count <= requestLimit)
                {
                    writer.WriteStartElement("vkNotification"); //Node of some element

                    writer.WriteElementString("user_id", notification.vkNotification.user_id.ToString());
                    writer.WriteElementString("message", notification.vkNotification.message.ToString());
                    writer.WriteElementString("requestType", notification.vkNotification.requestType.ToString());
                    writer.WriteElementString("name", notification.vkNotification.name.ToString());
                    writer.WriteEndElement();
                    count++;
                }
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        Debug.Log("NOTIFICATION XML CREATED");
    }

    public static void LoadXml()
    {
        if (FileManager.GetFileExists(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/" + dataName))
        {
            XDocument doc = XDocument.Load(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/" + dataName);

            // Each query returns its elements in document order, which keeps the four lists
            // aligned by entry.
            IEnumerable<XElement> user_id = doc.Descendants("user_id");
            IEnumerable<XElement> message = doc.Descendants("message");
            IEnumerable<XElement> requestType = doc.Descendants("requestType");
            IEnumerable<XElement> name = doc.Descendants("name");

            List<string> user_idList = new List<string>();
            List<string> messageList = new List<string>();
            List<string> requestTypeList = new List<string>();
            List<string> nameList = new List<string>();

            foreach (XElement element in user_id)
            {
                user_idList.Add(element.Value);
            }
            foreach (XElement element in message)
            {
                messageList.Add(element.Value);
            }
            foreach (XElement element in requestType)
            {
                requestTypeList.Add(element.Value);
            }
            foreach (XElement element in name)
            {
                nameList.Add(element.Value);
            }

            // The four lists are paired by index and the user_id count drives the loop, so every
            // other element must appear at least as often as user_id, or indexing throws.
            for (int i = 0; i < user_idList.Count; ++i)
            {
                AppNotification.NotificationData notification = new AppNotification.NotificationData();
                notification.vkNotification.user_id = user_idList[i];
                notification.vkNotification.message = messageList[i];
                notification.vkNotification.requestType = requestTypeList[i];
                notification.vkNotification.name = nameList[i];

                notificationArray.Add(notification);
            }

            Debug.Log(" NOTIFICATION XML LOADED");
        }
        else
        {
            Debug.Log("NOTIFICATION XML NOT EXISTS");
        }
    }
}
