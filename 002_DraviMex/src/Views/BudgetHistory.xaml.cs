/*
 * Shows a spending history chart by loading a server page into the web view, with the user id, the
 * budget name and the budget flag passed as query parameters.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.Common;
using DraviMex.Model;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using DraviMex.Repositories;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BudgetHistory : ContentPage
    {
        private UserRepo _userRepo;
        private ApiService apiService = new ApiService();

        public BudgetHistory(string budgetName, bool isBudget, int userId)
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            // When the history is not for a budget, the caller's name is replaced by a fixed
            // title.
            if (!isBudget)
                budgetName = "Variable Spending Summary by month";

            // A null name is sent as empty; escaping stops spaces or ampersands in a name from
            // splitting the query.
            budgethistoryWebView.Source = "https://melleza.example/fitfinnew/BudgetChart/History?userId=" + userId + "&budgetname=" + System.Uri.EscapeDataString(budgetName ?? string.Empty) + "&isBudget=" + isBudget;
        }
    }
}
