// Stand-in for Google Analytics for Unity v3 (global GoogleAnalyticsV3, EventHitBuilder): nothing is recorded or sent.
public class EventHitBuilder
{
	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		return this;
	}
}

public class GoogleAnalyticsV3
{
	public static GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

	public void LogEvent(EventHitBuilder builder)
	{
	}

	public void DispatchHits()
	{
	}
}
