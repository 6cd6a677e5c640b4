/*
 * Builds a page that lists a user's take-home pay, the total fixed expense and one editable row
 * per cost, and keeps the total and its share of take-home pay current as rows are edited.
 * LoadScreen fetches the field names and the cost values from UserRepo as JSON, walks the
 * FixedCosts properties by reflection, and passes each row to GetCostLayout. GetCostLayout wires
 * each cost Entry through SetTextChangedEventHander to AmountChanged, which adjusts the shared
 * _totalFixedExpense and rewrites txtFixedExpense. Saving a new cost name through cvAddCost stores
 * it and reloads the page.
 */
using DraviMex.Model;
using DraviMex.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FixedCostsOld : ContentPage
    {
        UserRepo _userRepo;
        /// <summary>
        /// Set to 5 in the constructor, and every repository call on this page passes it.
        /// </summary>
        int userId;
        /// <summary>
        /// Starts as a placeholder until GetCostLayout swaps in the total row's Entry;
        /// AmountChanged writes the running total into whichever Entry this holds.
        /// </summary>
        Entry txtFixedExpense;
        /// <summary>
        /// Running sum of the fixed costs, seeded from the total row in GetCostLayout and moved by
        /// AmountChanged on each edit.
        /// </summary>
        int _totalFixedExpense;
        /// <summary>
        /// Take-home pay as a whole number, used as the divisor for every percentage that
        /// AmountChanged shows.
        /// </summary>
        int _totalTakeHome;

        public FixedCostsOld()
        {
            userId = 5;
            txtFixedExpense = new Entry { IsEnabled = false };

            InitializeComponent();
            _userRepo = new UserRepo();
            // LoadScreen is started without being awaited, so the constructor returns before the
            // rows appear; LoadScreen's own try/catch reports any failure.
            LoadScreen();

            // Tapping the add image only shows the cvAddCost panel; saving and cancelling come
            // back through the panel's two events.
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                cvAddCost.IsVisible = true;
            };

            imgAddBudget.GestureRecognizers.Add(tap);
            cvAddCost.OnCancelClicked += AddBudgetCancelClicked;
            cvAddCost.OnSaveClicked += AddCostSaveClicked;
        }

        private async Task LoadScreen()
        {
            try
            {

                aiLoading.IsRunning = true;
                // Clearing first lets a reload after a save rebuild the rows instead of appending
                // to them.
                slbudgets.Children.Clear();
                string strFieldNames = await _userRepo.GetFieldNames(userId);
                List<ExpenseField> fields = JsonConvert.DeserializeObject<List<ExpenseField>>(strFieldNames);
                var strfixedCosts = await _userRepo.GetBudgets(userId);
                Model.FixedCosts fixedCosts = JsonConvert.DeserializeObject<Model.FixedCosts>(strfixedCosts);
                // The share of the take-home pay (FixedCostName, as below) that the fixed costs take.
                double savingPercentage = Convert.ToDouble(fixedCosts.FixedCostValue) / Convert.ToDouble(fixedCosts.FixedCostName) * 100;
                // Rows are built in the order that GetProperties returns the properties.
                PropertyInfo[] properties = typeof(Model.FixedCosts).GetProperties();
                slbudgets.Children.Add(GetCostLayout("Monthly Take Home Pay", fixedCosts.FixedCostName));
                // Convert.ToInt32 throws on text that is not a whole number, which lands in the
                // catch with only the first row added.
                _totalTakeHome = Convert.ToInt32(fixedCosts.FixedCostName);
                // Example: take-home 4000 and fixed costs 2000 give "2000 (50%)". The non-empty
                // suffix makes GetCostLayout treat this as the total row.
                slbudgets.Children.Add(GetCostLayout("Total fixed expense (Calculates automatically from figues entred below)", fixedCosts.FixedCostValue.ToString(), string.Format(" ({0}%)", Math.Round(savingPercentage, 2))));
                // Index into fields for the next EXTRA property. It starts at 1, and each matched
                // named field also moves it on, so EXTRA properties take the fields that follow in
                // the list.
                int extraCount = 1;

                for (int i = 0; i < properties.Length; i++)
                {

                    string strPropName = properties[i].Name;
                    string displayName = "";
                    var propValue = fixedCosts.GetType().GetProperty(strPropName).GetValue(fixedCosts, null);

                    //get displayname of Fixedcost property
                    Attribute attr = Attribute.GetCustomAttribute(properties[i], typeof(DisplayNameAttribute));

                    if (attr != null)
                    {
                        DisplayNameAttribute descAttr = (DisplayNameAttribute)attr;
                        displayName = descAttr.DisplayName;
                    }
                    else
                    {
                        displayName = strPropName;
                    }

                    //find given fixed cost property in dynamic fields
                    if (displayName != "EXTRA")
                    {
                        // A named property is shown only when a field with the same name exists
                        // and is not deleted; otherwise the property is skipped.
                        ExpenseField expName = fields.FirstOrDefault(t => t.FieldName == displayName);
                        if (expName != null)
                        {
                            if (expName.IsDeleted)
                                continue;
                            extraCount = extraCount + 1;
                            displayName = expName.FieldName;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Example: with 5 fields and extraCount 3, this EXTRA property takes the
                        // name of fields[3]. A deleted field there is skipped but still uses up
                        // its index. Once extraCount reaches the field count, the loop stops and
                        // no later property is shown.
                        if (fields.Count > extraCount)
                        {
                            if (!fields[extraCount].IsDeleted)
                            {
                                displayName = fields[extraCount].FieldName;
                                extraCount = extraCount + 1;
                            }
                            else
                            {
                                extraCount = extraCount + 1;
                                continue;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    slbudgets.Children.Add(GetCostLayout(displayName, propValue.ToString()));
                }

            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

            aiLoading.IsRunning = false;
        }

        private StackLayout GetCostLayout(string name, string amount, string savingPercentageText = "")
        {
            StackLayout slcost = new StackLayout { Orientation = StackOrientation.Vertical };
            Label lblCostName = new Label { Text = name };
            slcost.Children.Add(lblCostName);

            Entry entry = new Entry();
            // Only the total row passes a suffix. That row becomes txtFixedExpense, seeds the
            // running total and gets no TextChanged handler.
            if (!string.IsNullOrWhiteSpace(savingPercentageText))
            {

                Label lblMessage = new Label { Text = "The percetage below should be around 50%" };
                slcost.Children.Add(lblMessage);
                entry.Text = amount + savingPercentageText;
                txtFixedExpense = entry;

                // Here amount must be a plain whole number, because the percentage is kept only in
                // the Entry text.
                _totalFixedExpense = Convert.ToInt32(amount);
            }
            else
            {
                entry.Text = amount ?? "";
                // Every other row gets a handler that feeds its edits into the running total.
                SetTextChangedEventHander(entry, amount);
            }

            slcost.Children.Add(entry);

            return slcost;
        }

        private void SetTextChangedEventHander(Entry entry, string oldAmount)
        {

            // The lambda captures oldAmount, the row's value that the total counts. It moves on
            // only to a whole number typed, so after blank or unreadable text the next number
            // still takes the counted value off the total.
            entry.TextChanged += (s2, e2) =>
            {
                string previousAmount = oldAmount;
                int counted;
                if (Int32.TryParse(entry.Text, out counted))
                {
                    oldAmount = entry.Text;
                }
                // Passing previousAmount rather than oldAmount lets AmountChanged take off the
                // value that was counted before this edit.
                AmountChanged(previousAmount, entry.Text);
            };

        }

        async Task AmountChanged(string oldAmount, string amount)
        {

            // Empty text changes nothing. Text that is not a whole number shows a toast and leaves
            // the total as it is.
            if (!string.IsNullOrEmpty(amount))
            {
                int intAmount = 0;
                if (Int32.TryParse(amount, out intAmount))
                {
                    int runningTotal = _totalFixedExpense;
                    // Example: a total of 2000 with one row changed from 300 to 450 gives 2000 -
                    // 300 + 450 = 2150, and with take-home 4000 the total row shows "2150
                    // (53.75%)". An empty old value counts as 0.
                    runningTotal = runningTotal - Convert.ToInt32(oldAmount == "" ? "0" : oldAmount);
                    runningTotal = runningTotal + intAmount;
                    _totalFixedExpense = runningTotal;
                    double savingPercentage = Convert.ToDouble(_totalFixedExpense) / Convert.ToDouble(_totalTakeHome) * 100;
                    txtFixedExpense.Text = string.Format("{0} ({1}%)", runningTotal.ToString(), Math.Round(savingPercentage, 2));
                }
                else
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter valid value.");
                }
            }

        }

        public async Task AddCostSaveClicked(string budgetName)
        {
            aiLoading.IsRunning = true;
            try
            {

                // A blank name leaves the panel open and only shows a toast.
                if (!string.IsNullOrWhiteSpace(budgetName))
                {

                    await _userRepo.SaveField(budgetName,userId);
                    cvAddCost.IsVisible = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");
                    // The spinner is stopped before LoadScreen runs, and LoadScreen starts and
                    // stops it again itself.
                    aiLoading.IsRunning = false;
                    await LoadScreen();
                }
                else
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in budget name");
                }

            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                // On failure the panel is closed as well as the spinner stopped.
                cvAddCost.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public void AddBudgetCancelClicked(object sender, EventArgs e)
        {
            cvAddCost.IsVisible = false;
        }

        async void ShowAddCost(object s, EventArgs e)
        {
            cvAddCost.IsVisible = true;

        }
    }

}
