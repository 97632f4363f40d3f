/// <summary>
/// Where a tutorial arrow points (ArrowData.direction names one); unknown shows no arrow.
/// </summary>
public enum TutorialArrowDirection
{
	unknown,
	up,
	right,
	left,
	down
}
