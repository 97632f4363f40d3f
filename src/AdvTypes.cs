/// <summary>
/// Two ad kinds with default values: Interstitial is 0 and RewardedVideo is 1.
/// </summary>
public enum AdvTypes
{
    Interstitial,
    RewardedVideo
}
