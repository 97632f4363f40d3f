/*
 * Lazily created singleton that takes a snapshot of the live integrations from the library when
 * first used. It passes their ids to the map so it can show buttons, and computes the seconds left
 * for a given integration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class IntegrationController : IIntegrationBase
{
    private static IntegrationController _instance;

    public static IntegrationController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new IntegrationController();
            return _instance;
        }
    }

    private List<IntegrationLibItem> _activeIntegrations;

    public IntegrationController()
    {
        _activeIntegrations = IntegrationLibrary.instance.GetCurrentLiveIntegrations();
    }

    public void ShowIntegrations()
    {
        var ids = _activeIntegrations.Select( item => item.integrationId ).ToList();

        MapUI.instance.ShowIntegrationButtons(ids);
    }

    /// <summary>
    /// dateFinish is read as seconds since the Unix epoch and compared with the current UTC time.
    /// The result is negative once the finish has passed; a finish 90 seconds ahead gives 90.
    /// </summary>
    public double GetTimeToEndIntegration(string integrationTextID)
    {
        IntegrationLibItem integration = IntegrationLibrary.instance.GetIntegrationByTextId(integrationTextID);
        TimeSpan t = TimeSpan.FromSeconds(integration.dateFinish);
        var dateNow = (DateTime.UtcNow - new DateTime(1970, 1, 1));

        return t.TotalSeconds - dateNow.TotalSeconds;
    }
}
