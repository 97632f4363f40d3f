/*
 * Integer codes for friend filters, sent as id_filter in virality requests.
 */
namespace TALTETRA
{
    public struct FilterType
    {
        public static int NOT_APP_FRIEND = 1;
        public static int APP_FRIEND = 2;
        public static int DAILY_BONUS = 3;
        public static int NOT_PLAYING = 4;
    }
}
