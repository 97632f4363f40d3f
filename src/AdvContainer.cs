/*
 * Reads one ad entry from a JSON token into a mediator id, a weight and an optional Drops reward.
 * The constructor first sets defaults, then each setter looks up its own key and leaves the
 * default in place when the key is missing or its text does not parse. A partial or null token
 * still yields an object with those defaults.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AdvContainer
{
    public AdvContainer(JToken advToken)
    {
        // Runs before the null check so that even a null token gets weight 1 and no reward;
        // MediatorId stays 0.
        Init();
        if (advToken == null)
        {
            return;
        }
        Debug.Log(advToken.ToString());
        SetMediatorInfo(advToken);
        SetReward(advToken);
    }

    public int MediatorId { get; private set; }
    public float Weight { get; private set; }
    public Drops Reward { get; private set; }

    private void Init()
    {
        Weight = 1.0f;
        Reward = null;
    }

    private void SetMediatorInfo(JToken advToken)
    {
        JToken mediatorToken = advToken["mediator"];
        if (mediatorToken == null)
        {
            return;
        }

        SetMediatorId(mediatorToken);
        SetWeight(mediatorToken);
    }

    private void SetMediatorId(JToken mediatorToken)
    {
        JToken mediatorIdToken = mediatorToken["id"];
        if (mediatorIdToken == null)
        {
            return;   
        }
        int id;
        if (int.TryParse(mediatorIdToken.ToString(), out id))
        {
            MediatorId = id;
        }
    }

    private void SetWeight(JToken mediatorToken)
    {
        JToken weightToken = mediatorToken["weight"];
        if (weightToken == null)
        {
            return;
        }
        float weight;
        if (float.TryParse(weightToken.ToString(), out weight))
        {
            Weight = weight;
        }
    }

    private void SetReward(JToken advToken)
    {
        JToken rewardToken = advToken["drops"];
        if (rewardToken == null)
        {
            return;
        }
        Reward = new Drops(rewardToken);
    }

    public override string ToString()
    {
        string result = string.Format("MediatorId = {0}, Weight = {1}", MediatorId, Weight);
        return result;
    }
}
