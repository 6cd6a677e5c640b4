/*
 * Holds the service base address, written here without a trailing slash.
 */
namespace DraviMex.Common
{
    public static class CommonConstants
    {
        public const string BASE_URL = "https://api.example/mobilenew";
    }
}
