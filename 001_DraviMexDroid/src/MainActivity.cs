/*
 * Starts the app. It registers the Syncfusion license and starts AppsFlyer tracking with a
 * listener that ignores every callback. It then initializes the current-activity plugin and
 * Xamarin.Forms and loads the shared App. Permission results are handed to the permissions plugin.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Syncfusion.Licensing;
using Com.Appsflyer;

namespace DraviMex.Droid
{
    [Activity(Label = "DraviMex", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // These layouts must be set before base.OnCreate, which reads them when it creates the
            // tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            AppsFlyerLib.Instance.Init("YOUR_APPSFLYER_DEV_KEY", new AppsFlyerConversionDelegate(this), this.Application);
            AppsFlyerLib.Instance.StartTracking(this.Application, "YOUR_APPSFLYER_DEV_KEY");

            base.OnCreate(bundle);

            CrossCurrentActivity.Current.Init(this, bundle);

            // Forms.Init must run before LoadApplication builds the shared App.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The result is forwarded without calling the base implementation.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
