/*
 * Menu page whose click handlers each push another page onto the navigation stack. Two handlers
 * first read the signed-in user's id from local storage and pass it to the new page, using 0 when
 * nothing is stored. The other two push their pages directly. Exceptions raised while a handler
 * runs are caught and shown as a toast, so the current page stays open.
 */
using System;
using System.Collections.Generic;
using DraviMex.Common;
using DraviMex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyItems : ContentPage
    {
        public MyItems()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the User saved under the loggedInUser key; when none is stored, ItemSearch opens
        /// with user id 0.
        /// </summary>
        public async void ItemSearchpage(object sender, EventArgs e)
        {
            try
            {
                var userId = 0;
                DataStorageService dataStorageService = new DataStorageService();
                User loginData = await dataStorageService.GetValue<User>("loggedInUser");
                if (loginData != null)
                {
                    userId = loginData.UserId;
                }
                await Navigation.PushAsync(new ItemSearch(userId));
            }
            catch (Exception ex)
            {
                // Storage and navigation failures both end here, so the user sees one generic
                // message either way.
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public async void ShoppingListpage(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ShoppingList());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public async void SpendByProductPage(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new SpendByProduct());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Takes the user id from a different key than ItemSearchpage: the first entry of the
        /// Credentials string list.
        /// </summary>
        public async void SpendByStorePage(object sender, EventArgs e)
        {
            try
            {
                var userId = 0;
                DataStorageService dataStorageService = new DataStorageService();
                List<string> loginData = await dataStorageService.GetValue<List<string>>("Credentials");

                // A null or empty list leaves userId at 0.
                if (loginData != null && loginData.Count > 0)
                {
                    // For example, ["42", …] gives 42. A non-numeric first entry makes
                    // Convert.ToInt32 throw, so the toast appears and no page is pushed.
                    userId = Convert.ToInt32(loginData[0]);
                }
                await Navigation.PushAsync(new SpendByStore(userId));
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
    }
}
