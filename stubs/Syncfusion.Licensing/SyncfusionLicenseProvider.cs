// Stand-in for Syncfusion.Licensing (not served here): keeps the key it is handed. It makes or
// checks no key.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredLicense { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredLicense = licenseKey;
        }
    }
}
