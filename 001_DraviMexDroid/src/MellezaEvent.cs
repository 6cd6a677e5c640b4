/*
 * Holds the event names that FirebaseAnalyticsService logs for fixed-cost inserts and updates.
 */
using Android.Runtime;
using Java.Lang;

namespace DraviMex.Droid
{
    public class MellezaEvent : Object
    {
        [Register("UPDATE_FIXED_COST")]
        public const string UpdateFixedCost = "update_fixed_cost";
        public const string InsertFixedCost = "insert_fixed_cost";
    }
}
