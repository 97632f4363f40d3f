using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Game balance tuned by the server, from the library's "controls" section. Each JSON key is the
/// name of the field it sets; a key that is absent leaves the field at its default. Null until the
/// library has loaded.
/// </summary>
public class Controls
{
	public static Controls instance;

	// Trigger levels (dot ids) and limits; times in seconds.
	public int underConstructionTriggerLevel;
	public int sendRequestLimit;
	public int viralityLifetime;
	public bool bongTriggerEnabled;
	public int bongTriggerLevel;
	public bool authTriggerEnabled;
	public int authTriggerLevel;
	public bool rateTriggerEnabled;
	public int rateTriggerLevel;
	public int timeForRateAppWindowAfterLastShowing;
	public bool logAvailable;

	// Level play.
	public string levelSeedRange;
	public int runeAppearTurnsMaxInterval;
	public int birdAppearTurnsMaxInterval;
	public int extraTimeBonus;
	public int countOfGenerateGemsAfterWin;
	public int blowClewCount;
	public int gemHintDelayTime;
	public float gemFallAcceleration;
	public float gemFallMaxSpeed;
	public float gemFallMaxDiagonalSpeed;
	public int restrictionFailedBoostPriceDelta;
	public int convertingTurnsToLineGemCoef;
	public int convertingTimeToLineGemCoef;
	public int convertingTurnsToScore;
	public int convertingTimeToScore;

	// Chances (0..1) that a newly generated gem is a movable garbage, an antiline garbage, or
	// carries extra time.
	public float movableGarbageGenerationProbability;
	public float antilineGarbageGenerationProbability;
	public float extraTimeGenerationProbability;

	// Scores.
	public float lineHitScoreCoef;
	public float bombHitScoreCoef;
	public float colorBombHitScoreCoef;
	public float clewHitScoreCoef;
	public int shellHitScore;
	public int blockHitScore;
	public int iceHitScore;
	public int fogHitScore;
	public int runeGoalScore;
	public int movableGarbageHitScore;
	public int antilineGarbageHitScore;

	// Offers (seconds) and the partner-app reward.
	public int deltaShowSpecialOffer;
	public int deltaHideSpecialOffer;
	public int deltaHideAfterCancelSpecialOffer;
	public bool supersaleIsOn;
	public string supersaleAndroidBundleId;
	public int supersaleRewardValue;

	/// <summary>
	/// Paid once for each daily task won.
	/// </summary>
	[JsonIgnore]
	public Drops dailyQuestDrop;

	public Controls(JToken source)
	{
		JsonConvert.PopulateObject(source.ToString(), this);
		dailyQuestDrop = new Drops(source["dailyQuestDrop"]);
	}

	/// <summary>
	/// The draws use the level's seeded random, so a level replays the same with the same seed.
	/// </summary>
	public bool GenerateMovableGarbageGenerationDecision()
	{
		return Garmerel.Random.Range(0f, 1f) < movableGarbageGenerationProbability;
	}

	public bool GenerateAntilineGarbageGenerationDecision()
	{
		return Garmerel.Random.Range(0f, 1f) < antilineGarbageGenerationProbability;
	}

	public bool GenerateExtraTimeGenerationDecision()
	{
		return Garmerel.Random.Range(0f, 1f) < extraTimeGenerationProbability;
	}
}
