/*
 * Declares two saved-game read source options, numbered 0 and 1.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum DataSource
    {
        ReadCacheOrNetwork = 0,

        ReadNetworkOnly = 1,
    }
}
