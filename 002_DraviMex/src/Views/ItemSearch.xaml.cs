/*
 * Lets a signed-in user pick exactly one filter, a store or a product name, and then opens
 * CreateNewShoppingList with it. The constructor starts loading store suggestions into an
 * AutoComplete that becomes the page's binding context. The search button checks that exactly one
 * field has text and hands off to one of two helpers. Each helper reads the user id from stored
 * credentials, then either navigates or swaps the whole app back to the login page. Both the
 * button handler and the helpers toggle the loading indicator.
 */
using DraviMex.Common;
using DraviMex.Repositories;
using DraviMex.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSearch : ContentPage
    {
        UserRepo _userRepo;
         
        public ItemSearch(long userId)
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            // Not awaited, so the constructor returns and the page can show before the store list
            // has loaded.
            BindStores(userId);
            txtFilterItemByStore.SuggestionBackgroundColor = Color.FromHex("#D3D3D3"); 
        }
        /// <summary>
        /// Sets BindingContext only after the stores have loaded, so the page's bindings first see
        /// the AutoComplete with its data in place.
        /// </summary>
        public async Task BindStores(long userId)
        {
            var autoComplete = new AutoComplete(userId);
            await autoComplete.BindStores();
            BindingContext = autoComplete; 
        }

        private async void ItemSearch_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                aiLoading.IsRunning = true;
                // The first check counts whitespace as empty but the second does not, so store "
                // " with product "milk" gets the warning, while store "  " with an empty product
                // is caught here.
                if (string.IsNullOrWhiteSpace(txtFilterItemByStore.Text) && string.IsNullOrWhiteSpace(txtFilterItemByProductName.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("You have to add value either in store or in product name!!!");
                }
                else if (!string.IsNullOrEmpty(txtFilterItemByStore.Text) && !string.IsNullOrEmpty(txtFilterItemByProductName.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("You have to add value either in store or in product name!!!");
                }
                else if (!string.IsNullOrEmpty(txtFilterItemByStore.Text))
                {
                    await GetItemSearch();
                }
                else if (!string.IsNullOrEmpty(txtFilterItemByProductName.Text))
                {
                    await GetProductName();
                }
                // Re-enabled after every branch, including the two warning branches, so the user
                // can retry.
                btnSearch.IsEnabled = true;
            }
            catch (Exception)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                btnSearch.IsEnabled = true;
            }
            // Runs after both the normal and the catch path, so the spinner stops either way.
            aiLoading.IsRunning = false;
        }


        private async Task GetItemSearch()
        {

            try
            {
                var userId = 0;
                var storageService = new DataStorageService();
                // The user id is the first entry of the list saved under "Credentials"; a missing
                // or empty list leaves it at 0.
                var userDetails = await storageService.GetValue<List<string>>("Credentials");
                if (userDetails != null && userDetails.Count > 0)
                {
                    // A non-numeric entry throws here and ends in the generic error toast below.
                    userId = Convert.ToInt32(userDetails[0]);
                }
                if (userId > 0)
                {
                    aiLoading.IsRunning = true;
                    var store = txtFilterItemByStore.Text;
                    var productName = txtFilterItemByProductName.Text;
                    // Only the product field is cleared; productName was read first, so the value
                    // passed on is unchanged.
                    txtFilterItemByProductName.Text = "";

                    // Keeps the store text as the autocomplete's search text, so the store filter
                    // stays shown when the user returns.
                    txtFilterItemByStore.SearchText = txtFilterItemByStore.Text;
                    await Navigation.PushAsync(new CreateNewShoppingList(userId, store, productName));
                }
                else
                {
                    // With no valid id, the whole navigation stack is replaced by a new login page
                    // rather than pushing onto it.
                    Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                }
            }
            catch (Exception)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

            aiLoading.IsRunning = false;
        }

        private async Task GetProductName()
        {
            try
            {
                var userId = 0;
                var storageService = new DataStorageService();
                var userDetails = await storageService.GetValue<List<string>>("Credentials");
                if (userDetails != null && userDetails.Count > 0)
                {
                    userId = Convert.ToInt32(userDetails[0]);
                }
                if (userId > 0)
                {
                    aiLoading.IsRunning = true;
                    var store = txtFilterItemByStore.Text;
                    var productName = txtFilterItemByProductName.Text;
                    // Unlike the store path, both fields are cleared after their values are
                    // captured.
                    txtFilterItemByStore.Text = string.Empty;
                    txtFilterItemByProductName.Text = string.Empty;
                    await Navigation.PushAsync(new CreateNewShoppingList(userId, store, productName));
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                }
            }
            catch (Exception)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
            aiLoading.IsRunning = false;
        }
    }
}
