/*
 * Loads one shopping list's items for the stored logged-in user from the repository, shows them in
 * a list view and lets the user sort them by column, add, edit or delete single items, delete all
 * items, and then go on to the list's summary page. The embedded editor view cvEditShoppingItem is
 * shared by adding and editing: the tap handlers fill its fields and show it, and its save, cancel
 * and delete callbacks call back into this page. Every successful change reloads the list from the
 * server into _shoppingListDetails, which the sort handlers read.
 */
using DraviMex.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Behaviors;
using XLabs.Forms.Controls;
using DraviMex.Common;
using DraviMex.Model;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditShoppingListPage : ContentPage
    {
        UserRepo _userRepo;
        /// <summary>
        /// Parsed from the constructor argument; it hides the store column, widens the item column,
        /// and is copied onto every loaded item and into the editor.
        /// </summary>
        bool _isFromStore;
        /// <summary>
        /// Fetched on the first add and reused for later adds while the page lives.
        /// </summary>
        List<string> _stores;
        List<ShoppingListDetail> _shoppingListDetails = new List<ShoppingListDetail>();
        /// <summary>
        /// Sort direction toggles, one per column; they start false, so the first tap on a header
        /// sorts ascending and the next one descending.
        /// </summary>
        bool ascItemName;
        bool ascStoreName;
        bool ascAmount;
        bool ascQty;
        int shoppingListId;
        /// <summary>
        /// Preset as the store name when a new item is added.
        /// </summary>
        string storeName = "";
        /// <summary>
        /// Raw constructor strings, kept as they are and passed to IndividualShoppingList when
        /// Finish is tapped.
        /// </summary>
        string listNameEdit = string.Empty;
        string estimatedTotalEdit = string.Empty;
        string selectedTotalEdit = string.Empty;
        string shoppingListIdEdit = string.Empty;
        string isFromStoreEdit = string.Empty;

        /// <summary>
        /// All arguments arrive as strings. Convert.ToBoolean throws FormatException for text other
        /// than "True" or "False" (any case), and Convert.ToInt32 throws for non-numeric text; a
        /// null string gives false and 0.
        /// </summary>
        public EditShoppingListPage(string shoppingListIdStr, string isFromStore, string storeName)
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            _isFromStore = Convert.ToBoolean(isFromStore);

            shoppingListId = Convert.ToInt32(shoppingListIdStr);
            slStoreName.IsVisible = !_isFromStore;
            if (_isFromStore)
            {
                slItemName.WidthRequest = 200;
            }
            this.storeName = storeName;

            // The editor calls these when its buttons are pressed, passing the values it currently
            // holds.
            cvEditShoppingItem.OnSaveClicked += SaveShoppingListItem;
            cvEditShoppingItem.OnCancelClicked += CancelShoppingListItem;
            cvEditShoppingItem.OnDeleteClicked += DeleteShoppingListItem;

            shoppingListIdEdit = shoppingListIdStr;
            isFromStoreEdit = isFromStore;
            // The store name is also the list name handed on to the next page.
            listNameEdit = storeName;

            // Not awaited, so the constructor returns before the items arrive and the list fills
            // in later.
            GetShoppingList(shoppingListId);
        }

        /// <summary>
        /// Only hides the editor; nothing is reloaded, so the list keeps its current contents.
        /// </summary>
        public void CancelShoppingListItem()
        {
            cvEditShoppingItem.IsVisible = false;
        }

        /// <summary>
        /// The stored user is read before the try block. If no user is stored, the UserId access
        /// inside the try throws and the generic error toast shows.
        /// </summary>
        public async Task DeleteShoppingListItem(int shoppingListId, int itemId)
        {
            DataStorageService dataStorageService = new DataStorageService();
            User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
            try
            {
                await _userRepo.DeleteShoppingListItem(loggedInUser.UserId, shoppingListId, itemId, loggedInUser.AccessToken);

                DependencyService.Get<IToastMessage>().DisplayMessage("Item has been successfully deleted.");

                // Cleared before the reload, so if the reload fails the sort headers work on an
                // empty list and no longer show the deleted item.
                _shoppingListDetails = new List<ShoppingListDetail>();
                await GetShoppingList(shoppingListId);
                // Reached only after the reload succeeds; on any failure the editor stays open.
                cvEditShoppingItem.IsVisible = false;
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// The checks run in order and the first one that fails shows its toast and returns. For
        /// example, an item name with qty 0 and amount 0 reports only the amount.
        /// </summary>
        public async Task SaveShoppingListItem(int shoppingListId, int itemId, string itemName, string storeName, float amount, int qty)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(itemName))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter item name.");
                    return;
                }

                // The store name is required only when adding; an edit may save a blank store
                // name.
                if (string.IsNullOrWhiteSpace(storeName) && cvEditShoppingItem.IsForAddItem)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter store name");
                    return;
                }

                if (amount <= 0)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter amount.");
                    return;
                }

                if (qty <= 0)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter quantity.");
                    return;
                }

                int userId = 0;
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                if(loggedInUser != null)
                {
                    userId = loggedInUser.UserId;
                }

                // With no stored user, or a non-positive id, nothing is saved and no toast is
                // shown. itemId is 0 when the editor was opened by AddNewItem_Tapped.
                if (userId > 0)
                {
                    await _userRepo.AddUpdateShoppingListItem(shoppingListId, itemId, itemName, storeName,
                    amount, qty, userId, loggedInUser.AccessToken);

                    DependencyService.Get<IToastMessage>().DisplayMessage("Shopping list has been successfully saved.");

                    // Same reset-then-reload order as in delete, and the editor closes only after
                    // a successful reload.
                    _shoppingListDetails = new List<ShoppingListDetail>();
                    await GetShoppingList(shoppingListId);
                    cvEditShoppingItem.IsVisible = false;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Loads the items for the stored user, marks each with the page's store flag, then binds
        /// them and keeps them as the sort cache. With no stored user it does nothing; a
        /// non-positive user id sends the app back to the login page.
        /// </summary>
        private async Task GetShoppingList(int shoppingListId)
        {
            try
            {
                int userId = 0;
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                if (loggedInUser != null)
                {
                    userId = loggedInUser.UserId;

                    if (userId > 0)
                    {
                        ShoppingListDetailsResponse listDetail = await _userRepo.GetShoppingListDetails(userId, shoppingListId, loggedInUser.AccessToken);
                        // Set before binding, so the row template can read IsFromStore as soon as
                        // the rows appear.
                        listDetail.Details.ForEach(delegate (ShoppingListDetail t)
                        {
                            t.IsFromStore = _isFromStore;
                        });

                        lstShoppingList.ItemsSource = listDetail.Details;
                        _shoppingListDetails = listDetail.Details;
                        // Each row costs 35 + 10 * 5 = 85 units; for 4 items the height is 140 +
                        // 200 = 340, and for an empty list it is 0.
                        lstShoppingList.HeightRequest = 35 * listDetail.Details.Count + 10 * listDetail.Details.Count * 5;
                    }
                    else
                    {
                        App.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Binds a sorted view of the cache without reordering the cache itself. The toggle flips
        /// after each tap and is not reset when the list reloads.
        /// </summary>
        private void ItemName_Tapped(object sender, EventArgs e)
        {
            if (ascItemName)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderByDescending(t => t.ItemName);
            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderBy(t => t.ItemName);
            }
            ascItemName = !ascItemName;
        }

        /// <summary>
        /// Sorts by VendorName, which is the store shown in the row.
        /// </summary>
        private void StoreName_Tapped(object sender, EventArgs e)
        {
            if (ascStoreName)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderByDescending(t => t.VendorName);
            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderBy(t => t.VendorName);
            }
            ascStoreName = !ascStoreName;
        }

        /// <summary>
        /// Sorts by the item's Amount, using the same toggle scheme as the other headers.
        /// </summary>
        private void TotalAmount_Tapped(object sender, EventArgs e)
        {
            if (ascAmount)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderByDescending(t => t.Amount);
            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderBy(t => t.Amount);
            }
            ascAmount = !ascAmount;
        }

        /// <summary>
        /// Sorts by quantity, using the same toggle scheme as the other headers.
        /// </summary>
        private void Qty_Tapped(object sender, EventArgs e)
        {
            if (ascQty)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderByDescending(t => t.Qty);
            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.OrderBy(t => t.Qty);
            }
            ascQty = !ascQty;
        }

        /// <summary>
        /// Opens the editor in add mode. Every field is reset, with ItemId 0 and the page's store
        /// name preset, and Init runs only after all properties are set. If no user is stored,
        /// nothing happens.
        /// </summary>
        private async void AddNewItem_Tapped(object sender, EventArgs e)
        {
            int userId = 0;
            DataStorageService dataStorageService = new DataStorageService();
            User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
            if (loggedInUser != null)
            {
                userId = loggedInUser.UserId;
                if (userId > 0)
                {
                    if (_stores == null)
                    {
                        // Only the first add asks the server; later adds reuse the cached list.
                        _stores = await _userRepo.GetStores(userId, loggedInUser.IsAdmin, loggedInUser.AccessToken);
                    }
                    cvEditShoppingItem.Stores = _stores;
                    cvEditShoppingItem.UserId = userId;
                    cvEditShoppingItem.IsForAddItem = true;
                    cvEditShoppingItem.ItemName = "";
                    cvEditShoppingItem.ItemId = 0;
                    cvEditShoppingItem.StoreName = storeName;
                    cvEditShoppingItem.Amount = 0;
                    cvEditShoppingItem.Qty = 0;
                    cvEditShoppingItem.IsFromStore = _isFromStore;
                    cvEditShoppingItem.ShoppingListId = shoppingListId;
                    cvEditShoppingItem.IsVisible = true;
                    cvEditShoppingItem.Init();
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one checks the stored "Credentials" list and treats its
        /// first entry as the user id. An empty or missing list does nothing.
        /// </summary>
        private async void ItemRow_Tapped(object sender, EventArgs e)
        {
            DataStorageService dataStorageService = new DataStorageService();
            List<string> credentials = await dataStorageService.GetValue<List<string>>("Credentials");
            if (credentials != null && credentials.Count > 0)
            {
                if (Convert.ToInt32(credentials[0]) > 0)
                {
                    cvEditShoppingItem.IsForAddItem = false;
                    // The row values are read from the labels at fixed positions 0 to 5 of the
                    // tapped StackLayout, so the row template must keep the order id, list id,
                    // name, store, amount, qty.
                    string ItemId = ((((sender as StackLayout).Children[0]) as Label)).Text;
                    string ShoppingListId = ((((sender as StackLayout).Children[1]) as Label)).Text;
                    string ItemName = ((((sender as StackLayout).Children[2]) as Label)).Text;
                    string StoreName = ((((sender as StackLayout).Children[3]) as Label)).Text;
                    string Amount = ((((sender as StackLayout).Children[4]) as Label)).Text;
                    string Qty = ((((sender as StackLayout).Children[5]) as Label)).Text;

                    cvEditShoppingItem.ItemName = ItemName;
                    cvEditShoppingItem.ItemId = Convert.ToInt32(ItemId);
                    cvEditShoppingItem.ShoppingListId = Convert.ToInt32(ShoppingListId);
                    cvEditShoppingItem.StoreName = StoreName;
                    // float.Parse uses the current culture, so the label text must match that
                    // culture's decimal separator.
                    cvEditShoppingItem.Amount = float.Parse(Amount);
                    cvEditShoppingItem.Qty = Convert.ToInt16(Qty);
                    cvEditShoppingItem.IsFromStore = _isFromStore;
                    cvEditShoppingItem.IsVisible = true;
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                }
            }
        }

        /// <summary>
        /// Pushes the summary page with the strings kept from the constructor; a failed navigation
        /// shows the error toast.
        /// </summary>
        private async void Finish_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new IndividualShoppingList(listNameEdit, shoppingListIdEdit, estimatedTotalEdit, selectedTotalEdit, isFromStoreEdit));
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Long press and double tap only show the gesture's name, and single tap does nothing.
        /// </summary>
        async Task GesturesContentView_GestureRecognized(object sender, GestureResult e)
        {
            switch (e.GestureType)
            {
                case GestureType.LongPress:
                    DependencyService.Get<IToastMessage>().DisplayMessage("Long Press");
                    break;
                case GestureType.DoubleTap:
                    DependencyService.Get<IToastMessage>().DisplayMessage("DoubleTap");
                    break;
                case GestureType.SingleTap:
                    break;
            }
        }

        private async void DeleteAllItem_Tapped(object sender, EventArgs e)
        {
            DataStorageService dataStorageService = new DataStorageService();
            User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
            // The confirmation runs on the UI thread. The delete and reload run only if the
            // user answers Yes, and a failure of theirs is caught there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // DisplayAlert returns true only when "Yes" is chosen.
                    var success = await DisplayAlert("Delete", "Do you really want to delete?", "Yes", "No");
                    if (success)
                    {
                        // Uses the user read before the dispatch. If no user is stored, this
                        // throws and the error toast shows.
                        await _userRepo.DeleteAllShoppingListItems(loggedInUser.UserId, shoppingListId, loggedInUser.AccessToken);

                        DependencyService.Get<IToastMessage>().DisplayMessage("All items are removed from shopping list.");
                        // The reload replaces both the bound list and the sort cache once it
                        // succeeds.
                        await GetShoppingList(shoppingListId);
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                }
            });
        }
    }
}
