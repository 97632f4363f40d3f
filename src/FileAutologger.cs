/*
 * Writes Unity log messages to an HTML file under the persistent data path, with a new file each
 * time Start runs. Start, on the lazily created singleton, creates the file with a header naming
 * the product and version. It then subscribes WriteToFile to Application.logMessageReceived, which
 * appends each message and its stack trace as a colored paragraph. Until Start has set the path,
 * WriteToFile returns without writing.
 */
using System;
using System.IO;
using System.Globalization;
using UnityEngine;

public class FileAutologger
{
    static FileAutologger _instance;

    public static FileAutologger Instance
    {
        get
        {
            if (_instance == null)
                _instance = new FileAutologger();
            return _instance;
        }
    }

    string _logFullPath;

    string htmlHeader
    {
        get
        {
            string header = string.Format("<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>{0}</title></head><body>", title);
            return header;
        }
    }

    string title
    {
        get
        {
            string _title = string.Format("{0} v{1}", Application.productName, Application.version);
            return _title;
        }
    }

    string fileName
    {
        get
        {
            var culture = new CultureInfo("ru-RU");
            // Hour, minute and second are turned into strings before formatting, so the HH, mm and
            // ss specifiers have no effect and single digits are not padded: 14:05:09 gives
            // 14h5m9s, and no colon reaches the file name.
            string filename = string.Format("Log for {0} at {1:dd.MM.yy} {2:HH}h{3:mm}m{4:ss}s.html", title, System.DateTime.Now, System.DateTime.Now.Hour.ToString(culture), System.DateTime.Now.Minute.ToString(culture), System.DateTime.Now.Second.ToString(culture)); //MUST trim f because filename have :
            return filename;
        }
    }

    public void Start()
    {
        CreateFile();

        // Subscribing after CreateFile means CreateFile's own path message is not written to the
        // file.
        Application.logMessageReceived += WriteToFile;
    }

    void WriteToFile(string msg, string stackTrace, LogType type)
    {
        if (string.IsNullOrEmpty(_logFullPath))
            return;

        string line = GetColor(type);

        string message = string.Format("<p><font color=\"{0}\"><b>[MESSAGE]</b><br>{1}<font><br><font color=\"808080\"><b>[STACK TRACE]</b><br>{2}</font></p>", line, msg, stackTrace);
        // Each message is appended straight to disk, so entries logged before a crash are already
        // in the file.
        File.AppendAllText(_logFullPath, message);
    }

    string GetColor(LogType type)
    {
        switch (type)
        {
            case LogType.Exception:
            case LogType.Error:
            case LogType.Assert:
                return "red";
            case LogType.Warning:
                return "cc9900";
            // Any other type, such as a plain Log, falls through to the default color.
            default: //LogType.Log
                return "3333ff";
        }
    }

    void CreateFile()
    {
        string path = Application.persistentDataPath + "/Logs/";
        _logFullPath = path + fileName;
        // Creates the Logs folder when it is missing and leaves an existing one as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(_logFullPath));
        StreamWriter sw = File.CreateText(_logFullPath);
        // The writer is closed straight away so that the appends that follow can open the file.
        sw.Close();

        File.AppendAllText(_logFullPath, htmlHeader);

        Debug.Log("Log file created at path: " + _logFullPath);
    }
}
