/*
 * Implements IFirebaseAnalyticsService on Android, and the assembly attribute registers it with
 * the Xamarin.Forms DependencyService so shared code can resolve it. Each method fetches the
 * FirebaseAnalytics instance for Forms.Context and forwards the call to it. The event methods turn
 * a string dictionary into an Android Bundle that keeps only the keys email, date and
 * fixedCostName, renamed to Email, Date and FixedCostName; any other key is dropped. The shorter
 * SendEvent overloads funnel into the dictionary overload. UpdateSendEvent and InsertSendEvent
 * repeat its mapping but log under fixed event names.
 */
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

[assembly: Dependency(typeof(DraviMex.Droid.FirebaseAnalyticsService))]

namespace DraviMex.Droid
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        [Obsolete]
        public void SetUserId(string userId)
        {
            FirebaseAnalytics analytics = FirebaseAnalytics.GetInstance(Forms.Context);
            analytics.SetUserId(userId);
        }

        public void SendEvent(string eventId)
        {
            // Passing null makes the dictionary overload log the event with no bundle.
            SendEvent(eventId, null);
        }

        public void SendEvent(string eventId, string paramName, string value)
        {
            SendEvent(eventId, new Dictionary<string, string>()
            {
                {paramName,value }
            });
        }

        public void SendEvent(string eventId, IDictionary<string, string> parameters)
        {
            FirebaseAnalytics analytics = FirebaseAnalytics.GetInstance(Forms.Context);

            // Both checks test the same unchanged argument, so exactly one LogEvent call runs per
            // invocation. An empty dictionary takes the second path and logs an empty bundle.
            if (parameters == null)
            {
                analytics.LogEvent(eventId, null);
            }

            if (parameters != null)
            {
                // The constructor argument is only an initial capacity, and the bundle still grows
                // to hold all three keys.
                Android.OS.Bundle param = new Android.OS.Bundle(2); // param size
                foreach (var item in parameters)
                {
                    Console.WriteLine("param::" + item.ToString());
                    // Matches are exact and case-sensitive: a key such as "Email" or "DATE" falls
                    // through every branch and is not logged.
                    if (item.Key == "email")
                    {
                        param.PutString("Email", item.Value);
                    }
                    else if (item.Key == "date")
                    {
                        param.PutString("Date", item.Value);
                    }
                    else if (item.Key == "fixedCostName")
                    {
                        param.PutString("FixedCostName", item.Value);
                    }
                }

                analytics.LogEvent(eventId, param);
            }
        }

        public void SetUserProperty(string name, string value)
        {
            FirebaseAnalytics analytics = FirebaseAnalytics.GetInstance(Forms.Context);
            // Name and value pass straight through, without the key renaming used by the event
            // methods.
            analytics.SetUserProperty(name, value);
        }

        /// <summary>
        /// Same key mapping as SendEvent. A non-null dictionary is always logged as
        /// MellezaEvent.UpdateFixedCost, so eventId is used only when parameters is null.
        /// </summary>
        public void UpdateSendEvent(string eventId, IDictionary<string, string> parameters)
        {
            FirebaseAnalytics analytics = FirebaseAnalytics.GetInstance(Forms.Context);

            if (parameters == null)
            {
                analytics.LogEvent(eventId, null);
            }

            if (parameters != null)
            {
                Android.OS.Bundle param = new Android.OS.Bundle(2); // param size
                foreach (var item in parameters)
                {
                    Console.WriteLine("param::" + item.ToString());
                    if (item.Key == "email")
                    {
                        param.PutString("Email", item.Value);
                    }
                    else if (item.Key == "date")
                    {
                        param.PutString("Date", item.Value);
                    }
                    else if (item.Key == "fixedCostName")
                    {
                        param.PutString("FixedCostName", item.Value);
                    }
                }

                analytics.LogEvent(MellezaEvent.UpdateFixedCost, param);
            }
        }

        /// <summary>
        /// Same key mapping as SendEvent. A non-null dictionary is always logged as
        /// MellezaEvent.InsertFixedCost, so eventId is used only when parameters is null.
        /// </summary>
        public void InsertSendEvent(string eventId, IDictionary<string, string> parameters)
        {
            FirebaseAnalytics analytics = FirebaseAnalytics.GetInstance(Forms.Context);

            if (parameters == null)
            {
                analytics.LogEvent(eventId, null);
            }

            if (parameters != null)
            {
                // Applies the same filtering and renaming as SendEvent, and keys outside the three
                // are dropped.
                Android.OS.Bundle param = new Android.OS.Bundle(2); // param size
                foreach (var item in parameters)
                {
                    Console.WriteLine("param::" + item.ToString());
                    if (item.Key == "email")
                    {
                        param.PutString("Email", item.Value);
                    }
                    else if (item.Key == "date")
                    {
                        param.PutString("Date", item.Value);
                    }
                    else if (item.Key == "fixedCostName")
                    {
                        param.PutString("FixedCostName", item.Value);
                    }
                }

                analytics.LogEvent(MellezaEvent.InsertFixedCost, param);
            }
        }

    }
}
