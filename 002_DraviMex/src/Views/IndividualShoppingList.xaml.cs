/*
 * Shows one shopping list's items in a Syncfusion list view, loaded from the server for the
 * logged-in user held in local storage. GetShoppingList fetches the details, keeps the full list
 * in _shoppingListDetails and shows a copy filtered by the search box. The column tap handlers
 * re-sort that filtered copy and flip a per-column direction flag. Tapping an item toggles its
 * status on the server and reloads the list at the same scroll position. A drag-and-drop sends the
 * new order, unless it would put an active item among inactive ones or the reverse, in which case
 * the list is reloaded.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndividualShoppingList : ContentPage
    {
        private readonly UserRepo _userRepo;
        /// <summary>
        /// Set once from the constructor's string argument; it hides the store-name column and is
        /// copied onto every loaded detail.
        /// </summary>
        private readonly bool _isFromStore;
        /// <summary>
        /// Full unfiltered list from the last successful load; every sort, search and drop check
        /// reads from it.
        /// </summary>
        private List<ShoppingListDetail> _shoppingListDetails;
        /// <summary>
        /// Direction flags start false, so the first tap on a column sorts ascending and the next
        /// sorts descending.
        /// </summary>
        bool ascItemName;
        bool ascStoreName;
        bool ascAmount;
        bool ascQty;

        private int shoppingListId;
        /// <summary>
        /// Holds the same parsed value as _isFromStore and is passed as text to the edit page.
        /// </summary>
        private bool isFromStored;
        /// <summary>
        /// Both indexes are recomputed on each drop, so their starting values are never read by the
        /// drop checks.
        /// </summary>
        private int lastIndexOfActiveItem =0;
        private int firstIndexOfInActiveItem = 0;

        /// <summary>
        /// All arguments arrive as strings; Convert.ToBoolean accepts "True" or "False" in any case
        /// and throws FormatException on other text, and Convert.ToInt32 throws on non-numeric ids.
        /// </summary>
        public IndividualShoppingList(string listName = "", string shoppingListIdStr = "0", string estimatedTotal = "", string selectedTotal = "", string isFromStore = "False")
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            lblListName.Text = listName;
            lblSelectedTotal.Text = selectedTotal;
            _isFromStore = Convert.ToBoolean(isFromStore);
            // Hiding the store column frees width, which is given to the item-name column below.
            slStoreName.IsVisible = !_isFromStore;

            if (_isFromStore)
            {
                slItemName.WidthRequest = 200;
            }

            isFromStored = Convert.ToBoolean(isFromStore);

            shoppingListId = Convert.ToInt32(shoppingListIdStr);
            // The load is started without being awaited, so the page is built and shown before the
            // items arrive.
            GetShoppingList(shoppingListId);
        }

        public IndividualShoppingList()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            // shoppingListId still has its default of 0 here, so this asks the server for list 0.
            GetShoppingList(shoppingListId);
        }


        /// <summary>
        /// When the stored user is null nothing is loaded or shown; any exception, from storage or
        /// the server, ends in the error toast instead.
        /// </summary>
        private async Task GetShoppingList(int shoppingListId)
        {
            try
            {

             
            int userId = 0;
            var dataStorageService = new DataStorageService();
            var credentials = await dataStorageService.GetValue<List<string>>("Credentials");
            User userInfo = await dataStorageService.GetValue<User>("loggedInUser");
            if (userInfo != null)
             {
                    userId = userInfo.UserId;

                    if (userId > 0)
                    {
                        ShoppingListDetailsResponse shoppingListDetail =
                            await _userRepo.GetShoppingListDetails(userId, shoppingListId,userInfo.AccessToken);

                        // Each item is told whether the page came from a store, before the items
                        // are bound.
                        shoppingListDetail.Details.ForEach(t => t.IsFromStore = _isFromStore);

                        // A null search text becomes "", which every item name contains, so the
                        // first load shows all items.
                        lstShoppingList.ItemsSource = shoppingListDetail.Details.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : ""));

                        // The height is 85 per item in total, counted over all items rather than
                        // the filtered ones; 4 items give 35*4 + 10*4*5 = 340.
                        lstShoppingList.HeightRequest = (35*shoppingListDetail.Details.Count) + 10 * shoppingListDetail.Details.Count*5;

                        _shoppingListDetails = shoppingListDetail.Details; 

                        lblSelectedTotal.Text = shoppingListDetail.SelectedTotal.ToString();

                    }

                    else
                    {

                        // A user id of 0 or less replaces the whole navigation stack with the
                        // login page.
                        Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
                    }
                }
            
            }

            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

        }
        /// <summary>
        /// The response is read as a JSON list of key-value pairs; the label takes the value of any
        /// "SelectedTotal" entry, the last one if there are several, and stays unchanged if there
        /// is none.
        /// </summary>
        private async Task GetSelectedItemsTotal(int shoppingListId, int userId)
        {
            string selectedTotalApiResponse = await _userRepo.GetSingleShoppingList(userId, shoppingListId);
            var selectedTotalApiResponseDeserialized = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(selectedTotalApiResponse);
            foreach (KeyValuePair<string, string> keyValuePair in selectedTotalApiResponseDeserialized)
            {

                if (keyValuePair.Key == "SelectedTotal")
                {
                    lblSelectedTotal.Text = keyValuePair.Value;
                }
            }
        }

        /// <summary>
        /// The search filter is reapplied before sorting, so a sort never brings back items hidden
        /// by the search text.
        /// </summary>
        private void ItemName_Tapped(object sender, EventArgs e)
        {
            if (ascItemName)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderByDescending(t => t.ItemName);

            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderBy(t => t.ItemName);
            }

            ascItemName = !ascItemName;
        }

        /// <summary>
        /// Filtering is still by item name; only the ordering key is the vendor name.
        /// </summary>
        private void StoreName_Tapped(object sender, EventArgs e)
        {
            if (ascStoreName)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderByDescending(t => t.VendorName);

            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderBy(t => t.VendorName);
            }

            ascStoreName = !ascStoreName;
        }

        private void CheckBudget_Tapped(object sender, EventArgs e)
        {
            // Expects this page to sit two levels under a TabPage whose first child is a
            // NavigationPage currently showing Home.
            var tabbedPage = Parent.Parent as TabPage;
            ((((NavigationPage)(tabbedPage.Children[0])).CurrentPage) as Home).displayLinkForBackToShopList = true;
            // The flag is set on Home before its tab is selected, so Home can read it when it
            // appears.
            tabbedPage.CurrentPage = tabbedPage.Children[0];

        }

        private void TotalAmount_Tapped(object sender, EventArgs e)
        {
            if (ascAmount)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderByDescending(t => t.Amount);

            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderBy(t => t.Amount);
            }

            ascAmount = !ascAmount;
        }

        private void Qty_Tapped(object sender, EventArgs e)
        {
            if (ascQty)
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderByDescending(t => t.Qty);

            }
            else
            {
                lstShoppingList.ItemsSource = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtSearchByItemName.Text != null ? txtSearchByItemName.Text.ToLower() : "")).OrderBy(t => t.Qty);
            }

            ascQty = !ascQty;
        }

        /// <summary>
        /// Matching is case-insensitive because both sides are lowered; the result is copied to a
        /// list so later edits to _shoppingListDetails do not change what is shown.
        /// </summary>
        void SearchShoppingListItem(object sender, EventArgs e)
        {
            Entry txtItemName = sender as Entry;
            var filteredValue = _shoppingListDetails.Where(t => t.ItemName.ToLower().Contains(txtItemName.Text.ToLower())).ToList();

            lstShoppingList.ItemsSource = filteredValue;
        }

        /// <summary>
        /// Shows the full list again in its loaded order and empties the search box.
        /// </summary>
        void FetchShoppingList(object sender, EventArgs e)
        {
            lstShoppingList.ItemsSource = _shoppingListDetails;
            txtSearchByItemName.Text = string.Empty;
        }

        async void EditList_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The edit page gets the id, the from-store flag and the current list name, all as
                // strings; any exception from navigation is caught and ignored.
                await Navigation.PushAsync(new EditShoppingListPage(this.shoppingListId.ToString(), this.isFromStored.ToString(), this.lblListName.Text));
            }

            catch (Exception ex) { }
           
        }

        private async void ListView_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            // Only the drop stage is checked; other drag actions pass through unchanged.
            if (e.Action == Syncfusion.ListView.XForms.DragAction.Drop)
            {
                var droppedItem = e.ItemData as ShoppingListDetail;
                // Finds the active item with the highest Order and takes its position in the list;
                // with no active item this is -1. For example, active items at 0 to 2 and inactive
                // ones at 3 to 5 give 2.
                this.lastIndexOfActiveItem = this._shoppingListDetails.LastIndexOf(this._shoppingListDetails.OrderByDescending(t=>t.Order).Where(t => t.IsActive).FirstOrDefault());
                // Position of the first inactive item in list order, or -1 when every item is
                // active.
                this.firstIndexOfInActiveItem = this._shoppingListDetails.IndexOf(this._shoppingListDetails.Where(t => !t.IsActive).FirstOrDefault());
                // With the example above, an active item dropped at index 4 is cancelled because 4
                // >= 3, and the list is reloaded from the server to undo the move on screen.
                if (droppedItem.IsActive && this.firstIndexOfInActiveItem != -1 && e.NewIndex >= this.firstIndexOfInActiveItem)
                {
                    e.Cancel = true;
                    await GetShoppingList(shoppingListId);
                    DependencyService.Get<IToastMessage>().DisplayMessage("You can't drop item at this position!");
                }
                else if(!droppedItem.IsActive && e.NewIndex <= this.lastIndexOfActiveItem)
                {
                    e.Cancel = true;
                    await GetShoppingList(shoppingListId);
                    DependencyService.Get<IToastMessage>().DisplayMessage("You can't drop item at this position!");
                }
                else
                {
                    // The order sent to the server is 1-based: NewIndex + 1. NewIndex counts the
                    // whole list, the active items ahead of an inactive one included. For example,
                    // with 3 active items, an inactive item dropped at NewIndex 4 is sent as 5.
                    // The reorder is only sent to the server here. The local list is not reloaded
                    // after a successful drop. The user is read only now, after Cancel has been
                    // decided while the event is still being raised.
                    var dataStorageService = new DataStorageService();
                    User userInfo = await dataStorageService.GetValue<User>("loggedInUser");
                    await _userRepo.ChangeItemOrdering(userInfo.UserId, droppedItem.Id, droppedItem.ShoppingListId, e.NewIndex + 1, userInfo.AccessToken);

                }
            }
        }

        private async void ListView_OnSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            var dataStorageService = new DataStorageService();
            // The user is read before the try, outside the error handling below.
            User userInfo = await dataStorageService.GetValue<User>("loggedInUser");

            lstShoppingList.IsVisible = false;
            aiLoading.IsRunning = true;
            aiLoading.IsVisible = true;
            try
            {
                VisualContainer visualContainer = this.lstShoppingList.GetVisualContainer();
                // The scroll row is saved before the reload, so the view can return to it
                // afterwards.
                int linesIndex = (int)(visualContainer).ScrollRows.ScrollLineIndex;
                var currentItem = this.lstShoppingList.SelectedItem as ShoppingListDetail;

                var index = this.lstShoppingList.DataSource.Items.IndexOf(e.AddedItems[0] as ShoppingListDetail);

                int id = currentItem.Id;
                int shoppingListId = currentItem.ShoppingListId;

               // The server toggles this item's status, and a full reload picks up the new state
               // and totals.
               await _userRepo.ChangeShoppingItemStatus(userInfo.UserId, id, shoppingListId, userInfo.AccessToken);
                _shoppingListDetails = new List<ShoppingListDetail>();
                await GetShoppingList(shoppingListId);

                // The short delay gives the list time to lay out the new items before it scrolls
                // back to the saved row.
                await Task.Delay(20);
                this.lstShoppingList.LayoutManager.ScrollToRowIndex(linesIndex, false);
            }
            catch (Exception)
            {
                // A failed toggle shows the error message, and the list is shown again below.
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
            // Runs after success or a caught failure, so the loading indicator is always hidden
            // and the list shown again.
            aiLoading.IsRunning = false;
            aiLoading.IsVisible = false;
            lstShoppingList.IsVisible = true;
        }
    }
}
