/// <summary>
/// Fades the window's UIPanel. Start sets alpha to 0, and Open or Close each add a new TweenAlpha
/// that runs from the current alpha to 1 or 0 over 0.15 seconds, then calls the given delegate.
/// </summary>
public class WindowAnimationFade : WindowAnimation
{
    public void Start()
    {
        GetComponent<UIPanel>().alpha = 0f;
    }

    public override void Open(EventDelegate completeDelegate)
    {
        var tweenAlpha = gameObject.AddComponent<TweenAlpha>();
        tweenAlpha.onFinished.Add(completeDelegate);
        tweenAlpha.from = GetComponent<UIPanel>().alpha;
        tweenAlpha.to = 1.0f;
        tweenAlpha.duration = 0.15f;
    }

    public override void Close(EventDelegate completeDelegate)
    {
        var tweenAlpha = gameObject.AddComponent<TweenAlpha>();
        tweenAlpha.onFinished.Add(completeDelegate);
        tweenAlpha.from = GetComponent<UIPanel>().alpha;
        tweenAlpha.to = 0.0f;
        tweenAlpha.duration = 0.15f;
    }
}
