/// <summary>
/// Tutorial scenario ids that the cloud marks as passed, beside the level scenarios of
/// TutorialController (0-7) and the map ones (1, 12).
/// </summary>
public class SettingsSubScenarios
{
	/// <summary>
	/// Passed when progress comes from the cloud.
	/// </summary>
	public const int SKIP_APPEAR_MONKEY = 100;
}
