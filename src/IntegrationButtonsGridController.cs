/*
 * Creates one map button per integration id the user has not been rewarded for yet. Each button is
 * named after the prefab and id, and the id is passed to its button controller. Buttons are
 * created only on the first non-empty call; later calls only lay the grid out again.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntegrationButtonsGridController : MonoBehaviour
{
    [SerializeField]
    private GameObject _gridItemPrefab;

    private UIGrid _grid;

    private bool _isInited = false;

    public void Initialize(List<string> integrationIds)
    {
        // A null or empty list returns before anything else, so it does not set the first-call
        // flag either.
        if (integrationIds == null || integrationIds.Count <= 0)
            return;

        SetGrid();

        if (!_isInited)
        {
            for (int i = 0; i < integrationIds.Count; i++)
            {
                if (!UserData.instance.integrations.Contains(integrationIds[i]))
                {
                    CreateElement(integrationIds[i]);
                }
            }

            _isInited = true;
        }

        _grid.Reposition();
    }

    private void SetGrid()
    {
        if (_grid == null)
        {
            _grid = gameObject.GetComponent<UIGrid>();
        }
    }

    private void CreateElement(string integrationId)
    {
        var go = (GameObject)NGUITools.AddChild(gameObject, _gridItemPrefab);
        go.name = _gridItemPrefab.name + " " + integrationId;
        var itemComponent = go.GetComponent<IntegratioButtonController>();
        if (itemComponent != null)
        {
            itemComponent.integrationTextId = integrationId;
        }
    }
}
