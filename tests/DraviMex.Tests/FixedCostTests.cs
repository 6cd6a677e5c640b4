/*
 * Tests of the Fixed Costs page and the analytics service: adding, renaming and deleting costs,
 * typing amounts and their total, the done popup, validation toasts, and how event parameters are
 * mapped. Every test starts from new storage and a started app. Costs are found as the Entry whose
 * StyleId equals the cost's name.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using DraviMex.Droid;
using DraviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace DraviMex.Tests
{
    public class FixedCostTests
    {
        public FixedCostTests()
        {
            Phone.NewStorage();
            Phone.Start();
        }

        /// <summary>The amount entry of a fixed cost, found by the cost's name as the page keeps it.</summary>
        static Entry Cost(string name)
        {
            Entry entry = null;
            // The assignment inside the condition keeps the entry found on the last poll. If no
            // Entry on the shown page ever has that StyleId, Until fails with the label "the cost
            // <name>".
            Phone.Until(() => (entry = Phone.On(() => Launcher.Descendants(Launcher.ShownPage()).OfType<Entry>().FirstOrDefault(e => e.StyleId == name))) != null, "the cost " + name);
            return entry;
        }

        static void AddCost(string name)
        {
            // Waiting for the total's entry first ensures the page is loaded before imgAddBudget
            // is tapped.
            Cost("Total Fixed Expense");
            Phone.Do("tap imgAddBudget", "type txtCostName " + name, "click btnSave");
        }

        [Fact]
        public void CostAddedWithAmountsSavedShowsTheDonePopupAndTakeHomePay()
        {
            var email = Phone.SignIn();
            Phone.WaitForPage<FixedCosts>();
            AddCost("Rent");
            Phone.WaitFor("TOAST: Saved!");
            // The analytics bundle carries today's date in yyyy-MM-dd, taken from the clock when
            // the assertion runs.
            Phone.WaitFor("ANALYTICS: event insert_fixed_cost Bundle[{Email=" + email + ", Date=" + System.DateTime.Now.ToString("yyyy-MM-dd") + ", FixedCostName=Rent}]");

            AddCost("Water");
            Cost("Water");
            // The take-home pay is the first amount showing 0.0, then the amount typed; the total
            // keeps up with each cost typed and with the take-home pay corrected after them.
            Phone.Do("type 0.0 1000", "type Rent/Entry 1200", "type Water/Entry 450", "type 1000 3000");
            // The total is 1200 + 450 = 1650, and 1650 / 3000 = 55% of the corrected take-home
            // pay.
            Assert.Equal("1650 (55%)", Cost("Total Fixed Expense").Text);
            Phone.Do("click DONE WITH FIXED COSTS");

            Phone.Until(() => Phone.Find<View>("cvDoneCost")?.IsVisible == true, "the done popup");
            // The difference is 3000 - 1650 = 1350, shown with two decimals and a group separator,
            // and it is 45% of 3000.
            Assert.StartsWith("The difference between your take home pay and fixed expenses is 1,350.00 (this is 45% of your take home pay).", Phone.Find<Label>("DoneInfoMessage").Text);
            Phone.Do("tap Click here to set up your variable spending budget(s).");
            Phone.WaitForPage<Home>();
            Phone.OpenTab<FixedCosts>(2);
            // The amounts are compared as decimals, so a saved "3000.00" matches 3000 as well as
            // "3000". Reopening tab 2 shows them reloaded, not just left over from typing.
            Phone.Until(() => decimal.Parse(Cost("Monthly Take Home Pay").Text) == 3000 && decimal.Parse(Cost("Rent").Text) == 1200 && decimal.Parse(Cost("Water").Text) == 450, "the saved amounts");
        }

        [Fact]
        public void CostIsRenamedWithItsEventAndDeleted()
        {
            var email = Phone.SignIn();
            Phone.WaitForPage<FixedCosts>();
            AddCost("Rent");
            Cost("Rent");

            // Tapping a cost's name opens the edit form with txtBudgetName. A rename confirms with
            // "Saved!." (trailing period), unlike the add's "Saved!".
            Phone.Do("tap Rent", "type txtBudgetName Housing", "click btnSave");
            Phone.WaitFor("TOAST: Saved!.");
            Phone.WaitFor("ANALYTICS: event update_fixed_cost Bundle[{Email=" + email + ", Date=" + System.DateTime.Now.ToString("yyyy-MM-dd") + ", FixedCostName=Housing}]");
            Cost("Housing");

            Phone.Do("tap Housing", "click btnDelete");
            Phone.WaitFor("TOAST: Deleted!");
            // The check passes once no Entry on the shown page still has the StyleId "Housing".
            Phone.Until(() => Phone.On(() => Launcher.Descendants(Launcher.ShownPage()).OfType<Entry>().All(e => e.StyleId != "Housing")), "the cost gone");
        }

        [Fact]
        public void FixedCostsCheckNamesAndAmounts()
        {
            Phone.SignIn();
            Phone.WaitForPage<FixedCosts>();
            Cost("Total Fixed Expense");
            // Saving the add form with no name typed must be refused.
            Phone.Do("tap imgAddBudget", "click btnSave");
            Phone.WaitFor("TOAST: Please add value in budget name.");
            AddCost("Rent");
            Phone.WaitFor("TOAST: Saved!");
            // "rent" is refused after "Rent", so the duplicate-name check ignores case.
            AddCost("rent");
            Phone.WaitFor("TOAST: Name is already exists, please select other name.");

            // A non-numeric amount is reported as it is typed. The later DONE then gives the
            // general error toast rather than a field message.
            Phone.Do("type Rent/Entry lots");
            Phone.WaitFor("TOAST: Please enter valid amount");
            Phone.Do("click DONE WITH FIXED COSTS");
            Phone.WaitFor("TOAST: There was an error while processing your request. Please try again after a little bit.");
            // A lone minus sign left in a cost, then the cost touched again.
            Phone.Do("type Rent/Entry -", "type 0.0 10", "type Rent/Entry 100", "type 10 0.0", "click DONE WITH FIXED COSTS");
            Phone.WaitFor("TOAST: Monthly take home amount must be greater than 0.");
            // A blank cost counts as 0; a blank take-home pay is no valid amount.
            Phone.Do("type Rent/Entry", "type 0.0", "click DONE WITH FIXED COSTS");
            Phone.WaitFor("TOAST: Please enter valid monthly take home amount.");
        }

        [Fact]
        public void AnalyticsEventsKeepOnlyTheMappedKeys()
        {
            // The service is only resolved here, so no sign-in is needed. It must be the Droid
            // FirebaseAnalyticsService.
            Phone.Start();
            var analytics = Xamarin.Forms.DependencyService.Get<IFirebaseAnalyticsService>();

            analytics.InsertSendEvent("insert", new Dictionary<string, string> { { "email", "a@b.com" }, { "amount", "5" } });
            analytics.SendEvent("opened", "date", "2020-01-02");
            analytics.SendEvent("plain");

            Assert.IsType<FirebaseAnalyticsService>(analytics);
            // "email" becomes Email and "amount" is dropped; the "insert" call is sent under
            // MellezaEvent.InsertFixedCost. "date" becomes Date, and an event without parameters
            // gives an empty bundle.
            Phone.WaitFor("ANALYTICS: event " + MellezaEvent.InsertFixedCost + " Bundle[{Email=a@b.com}]");
            Phone.WaitFor("ANALYTICS: event opened Bundle[{Date=2020-01-02}]");
            Phone.WaitFor("ANALYTICS: event plain Bundle[{}]");
        }
    }
}
