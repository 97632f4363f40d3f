/// <summary>
/// Market library ids; each item's clip in Market/marketContent is "item_" and its id.
/// </summary>
public enum MarketItemId
{
    SET3_BOTTLE = 4,
    SETCLOCK_20MIN = 5,
    FORGIVER = 6,
    SET3_SALT = 7,
    SET3_BUCKET = 8,
    MOVE5 = 9,
    SET3_SACK = 10,
    ZAPBOOSTER = 11,
    FANTABOT = 12,
    ELECTROBOMB = 13,
    FLYBOOSTER = 14,
    FREEBOOSTER = 15,
    KICK = 17,
    INFINITYLIFE = 19
}
