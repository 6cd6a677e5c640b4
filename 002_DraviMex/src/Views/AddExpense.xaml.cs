/*
 * Code-behind for a page where the user records an expense: a store name with autocomplete, an
 * amount, a budget chosen from a picker and a date. The constructor starts two independent loads:
 * store suggestions, which become the page's binding context, and budgets, which fill the picker.
 * An overlay for creating a budget opens from an image tap; saving it stores the budget through
 * the shared repository and then reloads the picker. Every save first reads the logged-in user
 * from local storage, and a user id of zero or less replaces the app's main page with the login
 * page.
 */
using System;
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using DraviMex.ViewModel;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddExpense : ContentPage
    {

        /// <summary>
        /// Created once in the constructor and shared by the budget load, budget creation and
        /// expense save.
        /// </summary>
        UserRepo _userRepo;
        
        public AddExpense(long userId)
        {
            InitializeComponent();

            _userRepo = new UserRepo();
            // Not awaited, so the constructor returns before suggestions arrive; the call to
            // BindBudgets below is likewise not awaited.
            BindStores(userId);
            txtStoreName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");
            
            BindBudgets();
            

            // Event while user click on image
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // Only shows the overlay; the overlay's own save and cancel events, wired below, do
            // the rest.
            tap.Tapped += async (s, e) =>
            {
                cvAddBudget.IsVisible = true;
            };
            imgAddBudget.GestureRecognizers.Add(tap);
            cvAddBudget.OnCancelClicked += AddBudgetCancelClicked;
            cvAddBudget.OnSaveClicked += AddBudgetSaveClicked;

            
        }

        public async void BindStores(long userId)
        {
            AutoComplete storesViewModel = new AutoComplete(userId);
            await storesViewModel.BindStores();
            
            // Set only after the suggestions have loaded, so the XAML bindings resolve against a
            // populated view model.
            BindingContext = storesViewModel;
        }

        void CreateNewBudget(Object sender, EventArgs e)
        {
            cvAddBudget.IsVisible = true;
        }

        public async Task AddBudgetSaveClicked(string budgetName, string budgetAmount)
        {
            try
            {
                aiLoading.IsRunning = true;
                double amount = 0.0;

                // Parsing only validates the amount; the raw text, not the parsed value, is sent
                // to the repository. For example, "12.50" passes and "abc" stops here with a
                // toast.
                if (!double.TryParse(budgetAmount, out amount))
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Invalid amount.");
                    return;
                }

                // A blank or null amount already fails the parse above, so in practice the else
                // branch is reached through a blank budget name.
                if (!string.IsNullOrWhiteSpace(budgetName) && !string.IsNullOrWhiteSpace(budgetAmount))
                {
                    DataStorageService dataStorageService = new DataStorageService();
                    User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                    if (loggedInUser.UserId > 0)
                    {
                        await _userRepo.AddBudget(loggedInUser, budgetName, budgetAmount);
                        // Reloads the picker so the new budget is selectable before the overlay
                        // closes.
                        await BindBudgets();

                        aiLoading.IsRunning = false;

                        // The overlay is closed only after the budget is stored, so a failure
                        // keeps the entered values visible. The picker list is reloaded first, so
                        // the new budget can be picked.
                        cvAddBudget.IsVisible = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");

                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new MainPage())
                        {
                            BarBackgroundColor = Color.DarkGreen,
                            Title = "Login"
                        };
                    }
                }
                else
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in budget name and amount.");
                }

            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                // Unlike a validation failure, an exception also closes the overlay, discarding
                // the entered values.
                cvAddBudget.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public void AddBudgetCancelClicked(Object sender, EventArgs e)
        {
            cvAddBudget.IsVisible = false;
        }

        async void SaveExpenseClicked(Object sender, EventArgs e)
        {
            double amount = 0.0;
            // A failed parse leaves amount at 0, so non-numeric text falls into the "Please add
            // Amount." branch below.
            double.TryParse(txtAmount.Text, out amount);
            // Checks run in a fixed order and only the first failure is reported: store name, then
            // a positive amount, then a selected budget, then a non-default date.
            if (string.IsNullOrWhiteSpace(txtStoreName.Text))
            {
                btnAddExpense.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("Please add Store name.");
            }
            else if (amount <= 0)
            {
                btnAddExpense.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("Please add Amount.");
            }
            else if (prBudget.SelectedIndex < 0)
            {
                btnAddExpense.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("Please Select Budget.");
            }
            else if (dtExpenseDate.Date == default(DateTime))
            {
                btnAddExpense.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("Please Select Date.");
            }
            else
            {
                // Disabled only for the duration of the save to block repeated taps; the line
                // after the try/catch re-enables it whether the save succeeded, failed or threw.
                btnAddExpense.IsEnabled = false;
                try
                {
                    DataStorageService dataStorageService = new DataStorageService();
                    User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                    if (loggedInUser.UserId > 0)
                    {
                        Field selectedBudget = (Field)prBudget.SelectedItem;

                        // The picker's item is cast back to Field because ItemsSource is set to a
                        // list of Field in BindBudgets. The date is sent as four-digit year,
                        // two-digit month and two-digit day separated by hyphens.
                        var addExpense = await _userRepo.AddExpenseManually(loggedInUser.UserId, txtStoreName.Text, txtAmount.Text, Convert.ToInt32(selectedBudget.Id), dtExpenseDate.Date.ToString("yyyy-MM-dd"));

                        // A returned id of zero or less shows no message and leaves the user on
                        // this page with the button re-enabled.
                        if (addExpense.Id > 0)
                        {
                            await Navigation.PushAsync(new Home());
                            DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");
                        }
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new MainPage())
                        {
                            BarBackgroundColor = Color.DarkGreen,
                            Title = "Login"
                        };
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                }
                btnAddExpense.IsEnabled = true;
            }
            
        }

        async Task BindBudgets()
        {
            try
            {
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");

                if (loggedInUser.UserId > 0)
                {
                    // Clears the items before fetching, so a failed fetch leaves the picker's item
                    // list empty.
                    prBudget.Items.Clear();
                    var serializedBudgets = await _userRepo.GetBudgetFields(loggedInUser);
                    // After redirecting to login, the method does not return. A null result
                    // serializes to "null", which deserializes to a null list, so the ItemsSource
                    // assignment is skipped.
                    if (serializedBudgets == null)
                    {
                        Application.Current.MainPage = new NavigationPage(new MainPage())
                        {
                            BarBackgroundColor = Color.DarkGreen,
                            Title = "Login"
                        };
                    }
                    // Serializing and then deserializing converts whatever object the repository
                    // returns into a typed list of Field.
                    var budgets = JsonConvert.DeserializeObject<List<Field>>(JsonConvert.SerializeObject(serializedBudgets));

                    // An empty result leaves the existing ItemsSource in place rather than
                    // clearing it.
                    if (budgets != null && budgets.Count > 0)
                    {
                        prBudget.ItemsSource = budgets;
                    }
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
            

        }

        public class Employee
        {
            public string DisplayName { get; set; }
        }
    }
}
