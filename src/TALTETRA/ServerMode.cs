/*
 * Lists two server modes: PRODUCTION as 0 and TEST as 1.
 */
namespace TALTETRA
{
    public enum ServerMode
    {
        PRODUCTION = 0,
        TEST = 1,
    }
}
