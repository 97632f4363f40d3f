/// <summary>
/// What the map asks of the timed events: show their buttons and the time left to one of them.
/// </summary>
public interface IIntegrationBase
{
	void ShowIntegrations();

	double GetTimeToEndIntegration(string integrationTextID);
}
