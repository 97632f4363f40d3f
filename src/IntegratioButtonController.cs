/*
 * Drives one map button for an integration. Given a text id, it shows the sprite named after that
 * id and opens the integration window on click through IntegrationsManager. It checks the
 * remaining time every second and hides the button once time has run out. An empty or null id
 * leaves the button without a sprite, handler or timer.
 */
using UnityEngine;

public class IntegratioButtonController : MonoBehaviour
{
    [HideInInspector]
    public string integrationTextId;
    [SerializeField]
    private UISprite uiSprite;
    private bool checkTime;
    private IntegrationLibItem integration;

    private void Start()
    {
        if (!string.IsNullOrEmpty(integrationTextId))
        {
            uiSprite.spriteName = integrationTextId + "_btn";
            UIEventListener.Get(gameObject.gameObject).onClick += OnButtonClick;
            integration = IntegrationLibrary.instance.GetIntegrationByTextId(integrationTextId);
            gameObject.layer = 5;
            startTimer();
        }
    }

    /// <summary>
    /// Schedules itself again one second later while time is left. Deactivating the object ends the
    /// loop.
    /// </summary>
    private void startTimer()
    {
        if (IntegrationController.Instance.GetTimeToEndIntegration(integrationTextId) > 0)
        {
            this.Invoke(1, startTimer);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnButtonClick(GameObject go)
    {
        IntegrationsManager.Instance.SetCurrentIntegration(integrationTextId);
        IntegrationsManager.Instance.ShowCurrentIntegrationWindow();
    }

    private void OnDestroy()
    {
        CancelInvoke();
        UIEventListener.Get(gameObject.gameObject).onClick -= OnButtonClick;
    }
}
