/*
 * Tests of the Home tab and the Add Expense page: adding, editing and deleting budgets, the
 * per-budget rows and their bars, the month-to-date row, unmarked money, the overspending warning,
 * expense checks, store suggestions and the budget history page. The constructor resets storage,
 * starts the app and signs in, so each test starts as a freshly signed-in user. AddBudget and
 * AddExpense fill forms through Phone.Do. Rows reads the rows shown in slMonthTotalContainer, and
 * Row polls those rows until a given budget shows a given ratio.
 */
using System.Linq;
using AndroidHost;
using DraviMex.Common;
using DraviMex.Repositories;
using DraviMex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DraviMex.Tests
{
    public class HomeTests
    {
        public HomeTests()
        {
            Phone.NewStorage();
            Phone.Start();
            Phone.SignIn();
        }

        /// <summary>
        /// Opens tab 0 (Home) and submits the budget form. It does not wait for the result; callers
        /// wait for the toast or the row.
        /// </summary>
        static Home AddBudget(string name, string amount)
        {
            var home = Phone.OpenTab<Home>(0);
            Phone.Do("tap imgAddBudget", "type txtBudgetName " + name, "type txtBudgetAmount " + amount, "click btnSave");
            return home;
        }

        /// <summary>The rows Home shows: each budget's name, its "spent/amount" text and its bar.</summary>
        static (string Name, string Ratio, CustomProgressBar Bar)[] Rows(Home home) => Phone.On(() =>
            home.FindByName<StackLayout>("slMonthTotalContainer").Children.Cast<StackLayout>().Select(row =>
            {
                // In each row the first Label found is taken as the name and the second as the
                // "spent/amount" ratio. Single throws unless the row holds exactly one
                // CustomProgressBar.
                var labels = Launcher.Descendants(row).OfType<Label>().ToList();
                return (labels[0].Text, labels[1].Text, Launcher.Descendants(row).OfType<CustomProgressBar>().Single());
            }).ToArray());

        /// <summary>The row of that budget once Home shows it, with the ratio given.</summary>
        static (string Name, string Ratio, CustomProgressBar Bar) Row(Home home, string name, string ratio)
        {
            (string Name, string Ratio, CustomProgressBar Bar) row = default;
            // The default tuple has a null Bar, so polling continues until a row matches both name
            // and ratio. LastOrDefault takes the last match if several rows do.
            Phone.Until(() => (row = Rows(home).LastOrDefault(r => r.Name == name && r.Ratio == ratio)).Bar != null, name + " at " + ratio);
            return row;
        }

        static void AddExpense(string store, string amount, string budget)
        {
            Phone.Do("tap lbAddExpense");
            Phone.WaitForPage<AddExpense>();
            // The picker is filled after the page opens, so the budget must be listed before it
            // can be selected.
            Phone.Until(() => Phone.On(() => Phone.Find<Picker>("prBudget").Items.Contains(budget)), "the budgets to pick from");
            Phone.Do("type txtStoreName " + store, "type txtAmount " + amount, "type prBudget " + budget, "click DONE WITH EXPENSE");
            Phone.WaitFor("TOAST: Saved!");
        }

        [Fact]
        public void AddedBudgetShowsWithItsBarTheSummaryAndTheUnmarkedMoney()
        {
            // Take-home pay 3000 and rent 1000, saved as the Fixed Costs page saves them.
            var user = new DataStorageService().GetValue<DraviMex.Model.User>("loggedInUser").Result;
            // Adding Rent and reading the list back gives both the "Monthly Take Home Pay" and
            // "Rent" entries. Single throws if either is missing or appears twice.
            new UserRepo().AddFixedCostField("Rent", user.UserId).Wait();
            var costs = new UserRepo().GetFixedCost(user.UserId).Result;
            costs.Single(c => c.FixedCostName == "Monthly Take Home Pay").FixedCostValue = 3000;
            costs.Single(c => c.FixedCostName == "Rent").FixedCostValue = 1000;
            // The whole edited list is saved in one call.
            new UserRepo().EditFixedCostField(costs).Wait();

            var home = AddBudget("Food", "200");

            Phone.WaitFor("TOAST: Saved!");
            Row(home, "Food", "0/200");
            // The month-to-date row's amount is the take-home pay less fixed costs: 3000 - 1000 =
            // 2000. Its label starts with the month's abbreviation in the current culture.
            Row(home, System.DateTime.Now.ToString("MMM") + " MTD", "0/2000");
            // The unmarked money is 2000 - 200 = 1800, and 1800 / 3000 = 60% of the take-home pay.
            Phone.Until(() => Phone.Find<Label>("lblUnmarked").Text.EndsWith("1800(60%)"), "the unmarked money");
            Assert.Equal("Unmarked money (Potential Savings): 1800(60%)", Phone.Find<Label>("lblUnmarked").Text);
            // Nothing is spent yet, so the overspending warning stays hidden.
            Assert.False(Phone.Find<View>("cvBudgetWarning").IsVisible);
        }

        [Theory]
        [InlineData("Food", "lots", "Invalid amount.")]
        [InlineData("", "20", "Please add value in budget name and amount.")]
        public void AddBudgetChecksItsFields(string name, string amount, string message)
        {
            AddBudget(name, amount);

            Phone.WaitFor("TOAST: " + message);
        }

        [Fact]
        public void ExpenseByHandFillsItsBudgetsBarTintedByTheRendererAndSuggestsTheStoreNextTime()
        {
            AddBudget("Food", "200");
            Phone.WaitFor("TOAST: Saved!");
            AddExpense("Walmart", "150", "Food");

            var bar = Row(Phone.WaitForPage<Home>(), "Food", "150/200").Bar;
            // Spending 150 of 200 gives a progress of 0.75, compared to three decimal places.
            Assert.Equal(0.75, Phone.On(() => bar.Progress), 3);
            Assert.Equal(Color.FromHex("#006622"), bar.ForegroundColor);
            var renderer = (DraviMex.Droid.Renderers.CustomProgressBarRenderer)Phone.On(() => Platform.GetRenderer(bar));
            // The Android renderer must have applied the bar's ForegroundColor to the native bar's
            // progress drawable.
            Assert.Equal(Color.FromHex("#006622").ToAndroid(), renderer.Control.ProgressDrawable.FilterColor);

            Phone.Do("tap lbAddExpense");
            Phone.WaitForPage<AddExpense>();
            // A non-null BindingContext on txtStoreName is taken as the sign that the stored store
            // names have loaded.
            Phone.Until(() => Phone.On(() => Phone.Find<Element>("txtStoreName").BindingContext) != null, "the store suggestions");
            // The lowercase "wal" still offers "Walmart", because the view matches suggestions
            // regardless of case.
            Phone.Do("type txtStoreName wal", "pick txtStoreName Walmart");
            Assert.Equal("Walmart", Phone.On(() => Phone.Find<XLabs.Forms.Controls.AutoCompleteView>("txtStoreName").Text));
        }

        [Theory]
        [InlineData("", "10", "Please add Store name.")]
        [InlineData("Walmart", "", "Please add Amount.")]
        [InlineData("Walmart", "10", "Please Select Budget.")]
        public void AddExpenseChecksItsFields(string store, string amount, string message)
        {
            Phone.OpenTab<Home>(0);
            Phone.Do("tap lbAddExpense");
            Phone.WaitForPage<AddExpense>();

            Phone.Do("type txtStoreName " + store, "type txtAmount " + amount, "click DONE WITH EXPENSE");

            Phone.WaitFor("TOAST: " + message);
        }

        [Fact]
        public void ExpenseOnABudgetDeletedMeanwhileShowsTheErrorAndCanBeTriedAgain()
        {
            AddBudget("Food", "200");
            Phone.WaitFor("TOAST: Saved!");
            Phone.Do("tap lbAddExpense");
            Phone.WaitForPage<AddExpense>();
            Phone.Until(() => Phone.On(() => Phone.Find<Picker>("prBudget").Items.Contains("Food")), "the budgets to pick from");
            Phone.Do("type txtStoreName Walmart", "type txtAmount 10", "type prBudget Food");
            // Deleted on another phone.
            var user = new DataStorageService().GetValue<DraviMex.Model.User>("loggedInUser").Result;
            // Food is the only budget, so Single finds its Id. It is deleted after the form is
            // filled but before DONE is pressed.
            new UserRepo().DeleteBudget((int)new UserRepo().GetBudgetFields(user).Result.Single().Id, user.UserId).Wait();

            Phone.Do("click DONE WITH EXPENSE");

            Phone.WaitFor("TOAST: There was an error while processing your request. Please try again after a little bit.");
            // After the failure btnAddExpense must be enabled again, so the expense can be sent
            // once more.
            Phone.Until(() => Phone.On(() => Phone.Find<Button>("btnAddExpense").IsEnabled), "the button back");
        }

        [Fact]
        public void BudgetAddedOnTheExpensePageCanBePicked()
        {
            Phone.OpenTab<Home>(0);
            Phone.Do("tap lbAddExpense");
            Phone.WaitForPage<AddExpense>();

            // The budget form is also reachable from the expense page; the new budget must then
            // show up in the picker.
            Phone.Do("tap imgAddBudget", "type txtBudgetName Fuel", "type txtBudgetAmount 80", "click btnSave");

            Phone.WaitFor("TOAST: Saved!");
            Phone.Until(() => Phone.On(() => Phone.Find<Picker>("prBudget").Items.Contains("Fuel")), "the new budget to pick");
        }

        [Fact]
        public void OverspendingShowsTheBudgetWarning()
        {
            AddBudget("Food", "100");
            Phone.WaitFor("TOAST: Saved!");

            // Spending 250 against a budget of 100 is what must bring up the warning.
            AddExpense("Walmart", "250", "Food");

            Phone.Until(() => Phone.Find<View>("cvBudgetWarning")?.IsVisible == true, "the budget warning");
        }

        [Fact]
        public void BudgetIsEditedAndDeleted()
        {
            var home = AddBudget("Food", "200");
            Row(home, "Food", "0/200");
            Phone.Do("tap Food/Pencil.png");
            // The edit form opens already filled with the budget's current amount.
            Assert.Equal("200", Phone.Find<Entry>("txtBudgetAmount").Text);

            Phone.Do("type txtBudgetName Groceries", "type txtBudgetAmount 300", "click btnSave");
            Row(home, "Groceries", "0/300");

            Phone.Do("tap Groceries/Pencil.png");
            Phone.Do("click btnDelete");
            // Rows is read afresh for each part of the condition. The check needs the Groceries
            // row gone and some row reading "0/0".
            Phone.Until(() => Rows(home).All(r => r.Name != "Groceries") && Rows(home).Any(r => r.Ratio == "0/0"), "the budget gone");
        }

        [Fact]
        public void BarTapOpensTheBudgetHistoryAtItsAddress()
        {
            var home = AddBudget("Food", "200");

            Row(home, "Food", "0/200");

            Phone.Do("tap Food/CustomProgressBar");

            var history = Phone.WaitForPage<BudgetHistory>();
            var user = new DataStorageService().GetValue<DraviMex.Model.User>("loggedInUser").Result;
            // The history address carries the user id, the budget name and isBudget=True, the
            // capitalised form that a bool gives as text.
            Assert.Equal("https://melleza.example/fitfinnew/BudgetChart/History?userId=" + user.UserId + "&budgetname=Food&isBudget=True",
                Phone.On(() => ((UrlWebViewSource)history.FindByName<WebView>("budgethistoryWebView").Source).Url));
        }
    }
}
