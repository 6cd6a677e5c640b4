// Stand-ins for the Android plugins and services the head starts: Firebase Analytics and AppsFlyer
// (no such services here: they print what they are handed), Plugin.CurrentActivity, and the
// Android part of Plugin.Permissions, which asks the current activity and completes when
// MainActivity.OnRequestPermissionsResult hands it the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void SetUserId(string id) => Console.WriteLine("ANALYTICS: user id " + id);

        public void SetUserProperty(string name, string value) => Console.WriteLine("ANALYTICS: user property " + name + "=" + value);

        public void LogEvent(string name, Bundle parameters) => Console.WriteLine("ANALYTICS: event " + name + " " + (parameters?.ToString() ?? "Bundle[{}]"));
    }
}

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener
    {
        void OnAppOpenAttribution(IDictionary<string, string> p0);
        void OnAttributionFailure(string p0);
        void OnConversionDataFail(string p0);
        void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> p0);
        void OnInstallConversionDataLoaded(IDictionary<string, string> p0);
        void OnInstallConversionFailure(string p0);
    }

    public sealed class AppsFlyerLib : Java.Lang.Object
    {
        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        /// <summary>
        /// The conversion listener is kept nowhere and never called; the real library reports
        /// attribution and conversion data to it.
        /// </summary>
        public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener conversionListener, Context context)
        {
            Console.WriteLine("APPSFLYER: init " + devKey);
            return this;
        }

        public void StartTracking(Application application, string devKey) => Console.WriteLine("APPSFLYER: tracking " + devKey);
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; private set; }

            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        const int PermissionCode = 25;
        /// <summary>
        /// Only Camera and Photos have names in this stub, so any other permission throws
        /// KeyNotFoundException; the real plugin handles many more.
        /// </summary>
        static readonly Dictionary<Permission, string> AndroidNames = new Dictionary<Permission, string>
        {
            { Permission.Camera, "android.permission.CAMERA" },
            { Permission.Photos, "android.permission.READ_EXTERNAL_STORAGE" }
        };
        readonly Dictionary<string, PermissionStatus> _answers = new Dictionary<string, PermissionStatus>();
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> _pending;
        Permission[] _asked;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(_answers.TryGetValue(AndroidNames[permission], out var status) ? status : PermissionStatus.Denied);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(_answers.TryGetValue(AndroidNames[permission], out var status) && status == PermissionStatus.Denied);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            _asked = permissions;
            _pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            CrossCurrentActivity.Current.Activity.RequestPermissions(permissions.Select(p => AndroidNames[p]).ToArray(), PermissionCode);
            return _pending.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != PermissionCode || _pending == null)
            {
                return;
            }
            for (int i = 0; i < permissions.Length; i++)
            {
                _answers[permissions[i]] = grantResults[i] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            var pending = _pending;
            _pending = null;
            pending.SetResult(_asked.ToDictionary(p => p, p => _answers.TryGetValue(AndroidNames[p], out var status) ? status : PermissionStatus.Unknown));
        }
    }
}
