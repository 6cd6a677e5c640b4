/*
 * Builds a single-choice list of checkboxes from the logged-in user's budget fields and reports
 * the chosen field through callbacks. FetchBudgetsAsync clears the current choice and rebuilds the
 * list, so it runs before any selection. Clicking a box updates the shared budgetId and budgetName
 * and unchecks the other boxes. The OK button passes that pair to OnOkClicked only when something
 * is selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BudgetSelection : ContentView
    {
        public delegate Task OnOkClickedDelegate(string budgetId, string budgetName);

        public delegate void OnSaveClickedDelegate();

        private UserRepo _userRepo;

        public OnOkClickedDelegate OnOkClicked { get; set; }
        public OnSaveClickedDelegate OnCreateClicked { get; set; }

        string budgetId = "";
        string budgetName = "";

        public BudgetSelection()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
        }

        public async Task FetchBudgetsAsync()
        {
            // OK checks only budgetId, so clearing it alone forces a fresh choice after each
            // reload.
            budgetId = "";
            var dataStorageService = new DataStorageService();
            var user = await dataStorageService.GetValue<User>("loggedInUser");
            // A user without a positive id gets no rebuild, and the stack keeps whatever boxes it
            // already held.
            if (user.UserId > 0)
            {
                var defaultCategories = await _userRepo.GetBudgetFields(user);

                try
                {
                    radioStack.Children.Clear();

                    if (defaultCategories.Count > 0)
                    {
                        // The result is round-tripped through JSON so it can be read as a list of
                        // Field, whatever type the repository returns.
                        foreach (var item in JsonConvert.DeserializeObject<List<Field>>(JsonConvert.SerializeObject(defaultCategories)))
                        {
                            CheckboxView radioButtonView = new CheckboxView
                            {
                                Text = item.FieldName,
                                Checked = false,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Margin = new Thickness(0, 0, 0, 0)
                            };
                            // The lambda captures this iteration's item, so each box reports its
                            // own id and name.
                            radioButtonView.Clicked += (s, e) =>
                            {
                                budgetSelected(item.Id.ToString(), item.FieldName);
                            };
                            radioStack.Children.Add(radioButtonView);
                        }
                    }
                }
                catch (Exception)
                {
                    // Only failures while building the boxes land here; errors from loading the
                    // user or the fields reach the caller instead.
                    DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                }
            }
        }

        private void budgetSelected(string budgetId, string sourceFieldName)
        {
            // Clicking the already selected item clears the selection and leaves every other box
            // untouched.
            if (this.budgetId == budgetId)
            {
                this.budgetId = "";
                budgetName = "";
                return;
            }
            this.budgetId = budgetId;
            budgetName = sourceFieldName;
            // Boxes are matched by text, ignoring case, so two fields with the same name stay
            // checked together.
            foreach (CheckboxView item in radioStack.Children)
            {
                if (item.Text.ToUpper() != sourceFieldName.ToUpper())
                    item.Checked = false;
            }
        }

        void btnOk_Clicked(object sender, System.EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(budgetId))
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("Please select budget.");
                return;
            }
            OnOkClicked?.Invoke(budgetId, budgetName);
        }

        void btnCreate_Clicked(object sender, System.EventArgs e)
        {
            OnCreateClicked?.Invoke();
        }
    }
}
