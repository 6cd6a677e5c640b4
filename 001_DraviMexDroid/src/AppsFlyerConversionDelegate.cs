/*
 * Receives AppsFlyer conversion and attribution callbacks for the listener that
 * MainActivity.OnCreate registers. Every callback body is empty, so conversion data, app-open
 * attribution and failure messages are received and discarded. The constructor does not store the
 * activity passed to it.
 */
using Android.Runtime;
using Com.Appsflyer;
using Java.Lang;
using System.Collections.Generic;

namespace DraviMex.Droid
{
    public class AppsFlyerConversionDelegate : Java.Lang.Object, IAppsFlyerConversionListener
    {
        public AppsFlyerConversionDelegate(MainActivity activity)
        {
        }

        public void OnAppOpenAttribution(IDictionary<string, string> p0)
        {
        }

        public void OnAttributionFailure(string p0)
        {
        }

        public void OnConversionDataFail(string p0)
        {
        }

        public void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> p0)
        {
        }

        public void OnInstallConversionDataLoaded(IDictionary<string, string> p0)
        {
        }

        public void OnInstallConversionFailure(string p0)
        {
        }

    }
}
