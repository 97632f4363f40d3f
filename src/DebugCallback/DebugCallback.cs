/*
 * Forwards each Unity log message, with its stack trace and type, to the static logCallback while
 * this component is enabled. The Unity log callback is registered in OnEnable and cleared in
 * OnDisable and OnDestroy; with no subscribers, messages are dropped.
 */
using System;
using UnityEngine;

namespace DebugCallback
{
    public class DebugCallback : MonoBehaviour
    {
        public static Action<string, string, LogType> logCallback;

        private void Awake()
        {
        }

        void OnEnable()
        {
            Application.RegisterLogCallback(ConsoleLog);
        }

        void OnDisable()
        {
            Application.RegisterLogCallback(null);
        }

        void OnDestroy()
        {
            Application.RegisterLogCallback(null);
        }

        void ConsoleLog(string logString, string stackTrace, LogType type)
        {
            if (logCallback != null)
            {
                logCallback(logString, stackTrace, type);
            }
        }
    }
}
