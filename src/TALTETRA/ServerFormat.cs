/*
 * Lists two server data formats: JSON as 0 and XML as 1.
 */
namespace TALTETRA
{
    public enum ServerFormat
    {
        JSON = 0,
        XML = 1,
    }
}
