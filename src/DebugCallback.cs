/*
 * Passes every message Unity sends through its log callback to the optional static listener first.
 * It then hands warnings, errors and exceptions to DebugLogger by type, unless a Controls instance
 * exists and says Kibana logging is unavailable. Plain logs reach Log, whose body is empty, and
 * asserts match no case. The callback is registered in OnEnable and replaced with null in
 * OnDisable.
 */
using System;
using UnityEngine;

public class DebugCallback : MonoBehaviour
{
    /// <summary>
    /// Invoked before the Kibana check, so listeners get messages even when forwarding to
    /// DebugLogger is switched off.
    /// </summary>
    public static System.Action<string, string, LogType> debugCallback;

    private void Awake()
    {
    }

    private void OnEnable()
    {
        Application.RegisterLogCallback(ConsoleLog);
    }

    private void OnDisable()
    {
        Application.RegisterLogCallback(null);
    }

    private void ConsoleLog(string logString, string stackTrace, LogType type)
    {
        if (debugCallback != null)
        {
            debugCallback(logString, stackTrace, type);
        }

        // When Controls.instance is null, forwarding goes ahead.
        if (Controls.instance != null && !Controls.instance.logKibanaAvailable)
        {
            return;
        }

        switch (type)
        {
            case LogType.Log:
                Log(logString, stackTrace);
                break;
            case LogType.Warning:
                LogWarning(logString, stackTrace);
                break;
            case LogType.Error:
                LogError(logString, stackTrace);
                break;
            case LogType.Exception:
                LogException(logString, stackTrace);
                break;
        }
    }

    public static void Log(object message, object stackTrace)
    {
    }

    public static void LogError(object message, object stackTrace)
    {
        DebugLogger.LogError(message, stackTrace);
    }

    public static void LogWarning(object message, object stackTrace)
    {
        DebugLogger.LogWarning(message, stackTrace);
    }

    public static void LogException(object message, object stackTrace)
    {
        DebugLogger.LogException(message, stackTrace);
    }
}
