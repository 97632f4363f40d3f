/*
 * Reward window for an integration. Load opens it, sets the localized description and adds one
 * icon-and-count entry to the grid per boost drop. Other drop types get no entry. The close
 * button, hooked up in Awake, closes the window and then calls OnClosed.
 */
using UnityEngine;

public class IntegrationRewardController : WindowController
{
    [SerializeField]
    private UILabel _description;
    [SerializeField]
    private GameObject _closeBtn;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _boostPrefab;

    private IntegrationLibItem _currentIntegration;

    public void Load(IntegrationLibItem integration)
    {
        Open(true);
        _currentIntegration = integration;
        _description.text = LocaleManager.instance.GetItem("window-integrationReward-description");
        SetBoostGrid();
    }

    void Awake()
    {
        UIEventListener.Get(_closeBtn.gameObject).onClick += OnCloseBtnClick;
    }

    protected void OnDestroy()
    {
        UIEventListener.Get(_closeBtn.gameObject).onClick -= OnCloseBtnClick;
    }

    private void OnCloseBtnClick(GameObject btn)
    {
        Debug.Log("CLOSE IntegrationRewardController window from click");
        Close(false);
        OnClosed();
    }

    private void SetBoostGrid()
    {
        // Earlier entries are not removed, so each Load adds to whatever the grid already holds.
        foreach (BaseDropItem drop in _currentIntegration.drops.items)
        {
            if (drop is BoostDropItem)
            {
                var boostDrop = (drop as BoostDropItem);
                var boostLib = BoostLibrary.instance.GetItem(boostDrop.libItem);
                var dropItem = (GameObject)Instantiate(_boostPrefab, _grid.transform);
                dropItem.transform.localScale = Vector3.one;
                dropItem.GetComponentInChildren<UISprite>().spriteName = boostLib.getSpriteName();
                dropItem.GetComponentInChildren<UILabel>().text = (drop as BoostDropItem).count.ToString();
            }
        }
    }
}
