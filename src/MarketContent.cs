/*
 * Loads a fixed set of movie clips named item_N from one prefab's MovieClipController and keeps
 * them inactive under ContentHelper. Market and boost lookups map an id to one of these shared
 * clips, activate it and set its sortingOrder, 0 for market items and 1 for boosts. item9, item8
 * and item6 serve both lookups, so a later request changes the order of a clip already handed out.
 * Init must run before any lookup; Clear returns every clip to its loaded state.
 */
using UnityEngine;

public class MarketContent
{
    private MovieClip item3;
    private MovieClip item4;
    private MovieClip item5;
    private MovieClip item6;
    private MovieClip item7;
    private MovieClip item8;
    private MovieClip item9;
    private MovieClip item10;
    private MovieClip item11;
    private MovieClip item12;
    private MovieClip item13;
    private MovieClip item14;
    private MovieClip item15;
    private MovieClip item17;
    private MovieClip item19;

    private GameObject prefab;
    private MovieClipController mcc;

    public MarketContent()
    {
        // The prefab is loaded once per instance; its controller serves every later clip request.
        prefab = Resources.Load<GameObject>("Market/marketContent");
        mcc = prefab.GetComponent<MovieClipController>();
        
    }

    public void Init()
    {
        // Fifteen clips: 3 to 15, then 17 and 19.
        LoadItem(out item3, "item_3");
        LoadItem(out item4, "item_4");
        LoadItem(out item5, "item_5");
        LoadItem(out item6, "item_6");
        LoadItem(out item7, "item_7");
        LoadItem(out item8, "item_8");
        LoadItem(out item9, "item_9");
        LoadItem(out item10, "item_10");
        LoadItem(out item11, "item_11");
        LoadItem(out item12, "item_12");
        LoadItem(out item13, "item_13");
        LoadItem(out item14, "item_14");
        LoadItem(out item15, "item_15");
        LoadItem(out item17, "item_17");
        LoadItem(out item19, "item_19");
    }

    void LoadItem(out MovieClip mc, string name)
    {
        mc = mcc.GetMovieClip(name, 0, "Windows");
        // Inactive and parented under ContentHelper until a lookup hands it out.
        mc.gameObject.SetActive(false);
        mc.transform.parent = ContentHelper.instance.transform;
    }

    /// <summary>
    /// Returns the shared instance each time, so two requests for the same id get the same object;
    /// an unknown id is logged and yields null.
    /// </summary>
    public MovieClip GetMarketItem(MarketLibItem lib)
    {
        switch (lib.id)
        {
            case (int)MarketItemId.ZAPBOOSTER:
                item11.sortingOrder = 0;
                item11.gameObject.SetActive(true);
                return item11;

            case (int)MarketItemId.ELECTROBOMB:
                item13.sortingOrder = 0;
                item13.gameObject.SetActive(true);
                return item13;

            case (int)MarketItemId.FANTABOT:
                item12.sortingOrder = 0;
                item12.gameObject.SetActive(true);
                return item12;


            case (int)MarketItemId.FLYBOOSTER:
                item14.sortingOrder = 0;
                item14.gameObject.SetActive(true);
                return item14;

            case (int)MarketItemId.FREEBOOSTER:
                item15.sortingOrder = 0;
                item15.gameObject.SetActive(true);
                return item15;

            case (int)MarketItemId.KICK:
                item17.sortingOrder = 0;
                item17.gameObject.SetActive(true);
                return item17;

            case (int)MarketItemId.MOVE5:
                item9.sortingOrder = 0;
                item9.gameObject.SetActive(true);
                return item9;

            case (int)MarketItemId.SET3_BOTTLE:
                item4.sortingOrder = 0;
                item4.gameObject.SetActive(true);
                return item4;

            case (int)MarketItemId.SET3_BUCKET:
                item8.sortingOrder = 0;
                item8.gameObject.SetActive(true);
                return item8;

            case (int)MarketItemId.SET3_SACK:
                item10.sortingOrder = 0;
                item10.gameObject.SetActive(true);
                return item10;


            case (int)MarketItemId.SET3_SALT:
                item7.sortingOrder = 0;
                item7.gameObject.SetActive(true);
                return item7;

            case (int)MarketItemId.FORGIVER:
                item6.sortingOrder = 0;
                item6.gameObject.SetActive(true);
                return item6;

            case (int)MarketItemId.SETCLOCK_20MIN:
                item5.sortingOrder = 0;
                item5.gameObject.SetActive(true);
                return item5;

            case (int)MarketItemId.INFINITYLIFE:
                item19.sortingOrder = 0;
                item19.gameObject.SetActive(true);
                return item19;
            default:
                Debug.Log("MarketLibItem id=" + lib.id);
                return null;
        }
    }

    /// <summary>
    /// Only four boost ids have clips; any other id yields null without logging.
    /// </summary>
    public MovieClip GetBoostItem(BoostLibItem lib)
    {
        switch (lib.id)
        {
            case (int)BoostId.ERASE_TILE_BOOSTER_ID:
                item9.sortingOrder = 1;
                item9.gameObject.SetActive(true);
                return item9;
            case (int)BoostId.MOLE_BOOSTER_ID:
                item8.sortingOrder = 1;
                item8.gameObject.SetActive(true);
                return item8;
            case (int)BoostId.MOVE_CIRCLE_BOOSTER_ID:
                item3.sortingOrder = 1;
                item3.gameObject.SetActive(true);
                return item3;
            case (int)BoostId.SHUFFLE_BOOSTER_ID:
                item6.sortingOrder = 1;
                item6.gameObject.SetActive(true);
                return item6;
            default:
                return null;

        }
    }

    void UnloadItem(MovieClip mc)
    {
        // The null check lets Clear run before Init.
        if (mc != null)
        {
            mc.gameObject.SetActive(false);
            mc.transform.parent = ContentHelper.instance.transform;
        }

    }

    public void Clear()
    {
        UnloadItem(item3);
        UnloadItem(item4);
        UnloadItem(item5);
        UnloadItem(item6);
        UnloadItem(item7);
        UnloadItem(item8);
        UnloadItem(item9);
        UnloadItem(item10);
        UnloadItem(item11);
        UnloadItem(item12);
        UnloadItem(item13);
        UnloadItem(item14);
        UnloadItem(item15);
        UnloadItem(item17);
        UnloadItem(item19);
    }
}
