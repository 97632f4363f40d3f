/*
 * Immutable record of one console log entry. It keeps the full message, a copy cut to
 * MESSAGE_LENGTH_LIMIT characters, the stack trace, and a severity and color. The constructor
 * resolves severity and color once, from the incoming type and the widget's OutputColor set.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Garmerel.Log.Widget;

public struct ConsoleItem
{
    readonly string _message;
    readonly string _stripMessage;
    readonly string _stackTrace;
    readonly EConsoleType _type;
    readonly Color _color;

    const int MESSAGE_LENGTH_LIMIT = 200;

    public ConsoleItem(string message, string stackTrace, EConsoleType type, ConsoleWidget.OutputColor color)
    {
        _message = message;
        // Precondition: message must be non-null, because Length is read on it. A 350-character
        // message yields its first 200 characters, while a 50-character one is kept whole.
        _stripMessage = message.Substring(0, Math.Min(message.Length, MESSAGE_LENGTH_LIMIT));
        _stackTrace = stackTrace;

        // Folds five input types into three stored types: Assert and Exception are kept as Error
        // with the error color, and any unlisted value falls back to Log.
        switch (type)
        {
            case EConsoleType.Log:
                _color = color.Log;
                _type = EConsoleType.Log;
                break;

            case EConsoleType.Assert:
                _color = color.Error;
                _type = EConsoleType.Error;
                break;

            case EConsoleType.Warning:
                _color = color.Warning;
                _type = EConsoleType.Warning;
                break;

            case EConsoleType.Error:
                _color = color.Error;
                _type = EConsoleType.Error;
                break;

            case EConsoleType.Exception:
                _color = color.Error;
                _type = EConsoleType.Error;
                break;

            default:
                _color = color.Log;
                _type = EConsoleType.Log;
                break;
        }
    }

    public string Message
    {
        get { return _message; }
    }

    public string StripMessage
    {
        get { return _stripMessage; }
    }

    public string StackTrace
    {
        get { return _stackTrace; }
    }

    public EConsoleType Type
    {
        get { return _type; }
    }

    public Color Color
    {
        get { return _color; }
    }
}
