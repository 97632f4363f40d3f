/// <summary>
/// Boost ids that have a clip in Market/marketContent, numbered as that clip ("item_" and the id).
/// </summary>
public enum BoostId
{
    MOVE_CIRCLE_BOOSTER_ID = 3,
    SHUFFLE_BOOSTER_ID = 6,
    MOLE_BOOSTER_ID = 8,
    ERASE_TILE_BOOSTER_ID = 9
}
