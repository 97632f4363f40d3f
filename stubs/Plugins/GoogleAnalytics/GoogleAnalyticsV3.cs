// Stand-in for Google Analytics for Unity v3 (global GoogleAnalyticsV3, EventHitBuilder): event hits are recorded and nothing is sent.
using System.Collections.Generic;

public class EventHitBuilder
{
	public string EventCategory { get; private set; }
	public string EventAction { get; private set; }
	public long EventValue { get; private set; }

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		EventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		EventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		EventValue = eventValue;
		return this;
	}
}

public class GoogleAnalyticsV3
{
	public static GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

	/// <summary>Hits logged and not yet dispatched.</summary>
	public readonly List<EventHitBuilder> PendingHits = new List<EventHitBuilder>();
	/// <summary>Hits dispatched, in order.</summary>
	public readonly List<EventHitBuilder> DispatchedHits = new List<EventHitBuilder>();

	public void LogEvent(EventHitBuilder builder)
	{
		PendingHits.Add(builder);
	}

	public void DispatchHits()
	{
		DispatchedHits.AddRange(PendingHits);
		PendingHits.Clear();
	}
}
