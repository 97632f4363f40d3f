/*
 * Lazily created singleton holding the currently selected integration. Callers select one by text
 * id, can open its window, and can grant its reward. CanGiveReward sums the best star counts over
 * the integration's zone levels and requires the total to reach the stars target with no reward
 * recorded yet. Granting records the id in the user's integrations list, applies the drops, saves,
 * and flags the map to show the reward.
 */
using System.Collections.Generic;

public class IntegrationsManager
{
    public IntegrationLibItem currentIntegration { get; private set; }
    private static IntegrationsManager _instance;
    private IntegrationButtonsGridController mapButtonGridController;

    /// <summary>
    /// Registers itself as the instance only when none exists; Instance calls this constructor and
    /// then returns the stored field.
    /// </summary>
    private IntegrationsManager()
    {
        if (_instance != null)
            return;
        _instance = this;
    }

    public static IntegrationsManager Instance
    {
        get
        {
            if (_instance == null)
                new IntegrationsManager();
            return _instance;
        }
    }

    public void SetCurrentIntegration(string textId)
    {
        currentIntegration = IntegrationLibrary.instance.GetIntegrationByTextId(textId);
    }

    public void ShowCurrentIntegrationWindow()
    {
        if (currentIntegration != null)
        {
            WindowsManager.instance.ShowIntegrationWindow(currentIntegration.integrationId);
        }
    }

    public void TryGiveRewardForCurrentIntegration()
    {
        if (!CanGiveReward())
        {
            return;
        }

        var drops = currentIntegration.drops;
        // Recording the id before saving makes HasRewardAlreadyGiven true from then on, so each id
        // is rewarded once. The same list also keeps the map button from being created.
        UserData.instance.integrations.Add(currentIntegration.integrationId);
        UserData.instance.ApplyDrops(currentIntegration.drops);

        UserData.instance.Save(true);

        MapUI.NeedShowIntegrationReward = true;
    }

    public bool CanGiveReward()
    {
        if (currentIntegration == null)
        {
            return false;
        }

        int currentPillows = 0;
        int currentStars = 0;

        List<int> levelsList = IntegrationLibrary.instance.GetZoneLevels(currentIntegration.zoneId);

        foreach (var level in levelsList)
        {
            var statistics = UserData.instance.levelStatistics.GetStatistics(level);
            if (statistics != null)
            {
                currentStars += statistics.bestStarCount;
            }
        }
        return currentStars >= currentIntegration.stars && !HasRewardAlreadyGiven();
    }

    public bool HasRewardAlreadyGiven()
    {
        // Having no current integration counts as the reward already being given.
        if (currentIntegration == null) return true;
        return UserData.instance.integrations.Contains(currentIntegration.integrationId);
    }
}
