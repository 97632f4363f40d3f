/*
 * Keeps a weighted list of ad containers that each RenewAdvertisements call rebuilds, either as
 * one default entry when Main.showDefaultAds is set or from the JSON path response.data.ads. Each
 * added container's Weight is summed into a running total, which GetRandomAdvertisementByWeight
 * uses to pick an entry with probability proportional to its weight.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class AdvDynamicLibrary
{
    private readonly List<AdvContainer> _advertisements = new List<AdvContainer>();
    private float _totalWeight;

    public AdvDynamicLibrary() { }

    public void RenewAdvertisements(string json)
    {
        // Resetting first means a null, empty or unparsable response leaves the library empty
        // instead of keeping the previous ads.
        _advertisements.Clear();
        _totalWeight = 0;

        if (Main.showDefaultAds)
        {
            AddDefaultAdvertisement();
        }
        else
        {
            if (string.IsNullOrEmpty(json))
                return;

            JToken adsToken = GetAdsToken(json);
            if (adsToken == null)
                return;

            FillAdvList(adsToken);
        }
    }

    private JToken GetAdsToken(string json)
    {
        JToken responceToken = ParseJsonString(json);
        if (!IsTokenValid(responceToken))
            return null;

        JToken dataToken = responceToken["response"];
        if (!IsTokenValid(dataToken))
            return null;

        JToken adsContainerToken = dataToken["data"];
        if (!IsTokenValid(adsContainerToken))
            return null;

        JToken adsToken = adsContainerToken["ads"];
        return !IsTokenValid(adsToken) ? null : adsToken;
    }

    private bool IsTokenValid(JToken token)
    {
        // A token counts as missing when it is null, renders as an empty string, or is an empty
        // JSON array.
        return token != null && !string.IsNullOrEmpty(token.ToString()) && token.ToString() != "[]";
    }

    private void FillAdvList(JToken adsToken)
    {
        // Each child of the ads token becomes one container: one per element for an array, one per
        // property for an object.
        foreach (var adsTypeToken in adsToken)
        {
            var adv = new AdvContainer(adsTypeToken);
            Add(adv);
        }
    }

    private void Add(AdvContainer adv)
    {
        _advertisements.Add(adv);
        _totalWeight += adv.Weight;

        Debug.Log(adv);
    }

    public void AddDefaultAdvertisement()
    {
        // The default entry is added only when these singletons and an unlocked level exist;
        // otherwise the library stays empty.
        if (UserData.instance == null)
            return;

        if (UserData.instance.CurrentUnlockedLevel == null)
            return;

        if (Controls.instance == null)
            return;

        Add(new AdvContainer(null));
        Debug.Log("Default advertisement added");
    }

    private JToken ParseJsonString(string json)
    {
        if(string.IsNullOrEmpty(json))
            return null;

        return TryParseJsonString(json);
    }

    private JToken TryParseJsonString(string json)
    {
        JToken response = null;
        try
        {
            response = JToken.Parse(json);
        }
        catch (System.Exception e)
        {
            // Parse errors are logged and yield null, which GetAdsToken treats as no ads.
            Debug.LogError("Caught exception. Can't parse " + json + "\nMessage: " + e.Message);
        }
        return response;
    }

    public AdvContainer GetRandomAdvertisementByWeight()
    {
        if (IsEmpty)
            return null;

        var random = Random.Range(0f, _totalWeight);
        Debug.Log(string.Format("total ads weight = {0}, random = {1}", _totalWeight, random));

        var currentWeight = 0f;

        // Returns the first entry whose cumulative weight reaches the roll; weights 1 and 3 with
        // roll 2.5 give sums 1 then 4, so the second entry wins.
        for (var i = 0; i < _advertisements.Count; i++)
        {
            var current = _advertisements[i];
            currentWeight += current.Weight;

            if (currentWeight < random)
                continue;

            Debug.Log("Current mediator id : " + current.MediatorId);
            return current;
        }

        return null;
    }

    public bool IsEmpty
    {
        get { return _advertisements.Count <= 0; }
    }

    public AdvContainer GetAdvById(int id)
    {
        foreach (var continer in _advertisements)
        {
            if (continer.MediatorId == id)
                return continer;
        }
        return null;
    }
}
