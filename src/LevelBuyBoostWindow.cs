/*
 * References to one layout's boost purchase widgets, which LevelBuyBoostController fills and
 * wires.
 */
using UnityEngine;

public class LevelBuyBoostWindow : MonoBehaviour
{
    [SerializeField]
    public UILabel title;
    [SerializeField]
    public UISprite iconBoost;
    [SerializeField]
    public UILabel desc;
    [SerializeField]
    public GameObject btnBuy;
    [SerializeField]
    public UILabel moneyProfile;
}
