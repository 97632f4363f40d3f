/*
 * Base for window open and close animations, each given a completion delegate.
 */
using UnityEngine;

public abstract class WindowAnimation : MonoBehaviour
{
    public abstract void Open(EventDelegate completeDelegate);

    public abstract void Close(EventDelegate completeDelegate);
}
