/// <summary>
/// Tutorial scenario ids that settings and the cloud mark as passed, beside the level scenarios of
/// TutorialController (0-7) and the map ones (1, 12).
/// </summary>
public class SettingsSubScenarios
{
	/// <summary>
	/// Passed when progress comes from the cloud, so the monkey's first appearance is skipped.
	/// </summary>
	public const int SKIP_APPEAR_MONKEY = 100;
}
