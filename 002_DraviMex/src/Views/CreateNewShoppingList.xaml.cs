/*
 * Searches the user's past purchased items, lets the user tick rows, and saves the ticked rows as
 * a named shopping list that then opens on its own page. GetItemSearch reads the stored logged-in
 * user and sends the store filter, item filter, sort flags, sort column and a 1-based page number
 * to the repository, then appends the returned rows to searchedItemsCol. Header taps, debounced
 * keystrokes, a store choice, clears and edits reset that page state before searching again, while
 * scrolling to the last row only advances it. Row checkboxes and the select-all checkbox fill
 * selectedItem, which CreateShoppingListEvent saves. A long press opens an edit overlay whose save
 * and delete callbacks change the item on the server and reload the first page.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using DraviMex.ViewModel;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewShoppingList : ContentPage
    {
        /// <summary>
        /// Direction each header tap switches to, kept per column. Date starts at "desc" to match
        /// isDateDecending, so the first searches are newest first and the first Date tap flips to
        /// ascending.
        /// </summary>
        private string sortItemNameDir = "asc";
        private string sortDateDir = "desc";
        private string sortAmountDir = "asc";
        private string sortStoreDir = "asc";

        /// <summary>
        /// Flags sent with every search. After any header tap at most one is true, and it belongs
        /// to the column named in column.
        /// </summary>
        private bool isItemNameDecending;
        private bool isStoreNameDecending;
        private bool isDateDecending = true;
        private bool isAmountDecending;

        /// <summary>
        /// Repository behind every search, edit, delete and save on this page.
        /// </summary>
        private UserRepo _userRepo;

        /// <summary>
        /// Sort column name sent to the server. It stays empty until the first header tap, so the
        /// first searches carry only isDateDecending.
        /// </summary>
        private string column = string.Empty;

        /// <summary>
        /// Item name and amount of the row opened by a long press. They identify the server item
        /// for UpdateItem and DeleteItem, and stay set after the editor is cancelled.
        /// </summary>
        private string oldItemName = string.Empty;
        private string oldAmount = string.Empty;

        /// <summary>
        /// Store filter for searches. When it is non-empty, the store column is blanked in search
        /// rows, selected items take it as their store, and it becomes the list name when saving.
        /// </summary>
        private string searchedStoreName = string.Empty;
        /// <summary>
        /// Store of the row being edited: the row's own store label, or searchedStoreName when the
        /// page is filtered to one store. It is cleared after a successful update or delete.
        /// </summary>
        private string editSearchedStoreName = string.Empty;

        private bool isAdmin;

        /// <summary>
        /// Item-name filter sent with searches; set from the item entry on each keystroke or from
        /// productName.
        /// </summary>
        private string searchedItemName = string.Empty;

        private List<SearchedItems> _listDetails;

        /// <summary>
        /// Items that will be saved into the new list. Row checkboxes add or remove single entries,
        /// and select-all rebuilds it from scratch.
        /// </summary>
        private List<Model.CreateNewShoppingList> selectedItem = 
            new List<Model.CreateNewShoppingList>();

        /// <summary>
        /// Rows shown and accumulated across pages. Any new filter or sort replaces it with a new
        /// empty instance, and GetItemSearch rebinds the list to whatever instance is current.
        /// </summary>
        private ObservableCollection<SearchedItems> searchedItemsCol;

        /// <summary>
        /// Every matching item as checkable models, used only by select-all.
        /// </summary>
        private List<Model.CreateNewShoppingList> collectionForCheckBoxes;

        /// <summary>
        /// 1-based page number for the next search. It returns to 1 whenever the filter or sort
        /// changes and advances after each non-empty page.
        /// </summary>
        private int offSet;
        /// <summary>
        /// Server's total count of matches, used to stop appending once the shown rows reach it.
        /// </summary>
        private int totalCount;

        /// <summary>
        /// Three layouts are chosen by the arguments. A store name locks the page to that store,
        /// hides the store column and the item search, and shows the store in a disabled entry. A
        /// product name alone shows the list-name auto-complete and filters the first search by
        /// that product. With neither, both the auto-complete and the item search entry are shown.
        /// Each layout starts the first search without awaiting it, because a constructor cannot
        /// await, so rows arrive after the page is built.
        /// </summary>
        public CreateNewShoppingList(long userId, string storeName="", string productName="")
        {
            InitializeComponent();

            // Starts empty so select-all has a list to work on even if its fetch returns no items.
            collectionForCheckBoxes = new List<Model.CreateNewShoppingList>();

            _userRepo = new UserRepo();

            // The edit overlay reports its buttons through these callbacks; save passes the edited
            // name and amount.
            cvEditItem.OnSaveClicked += UpdateShoppingItem;
            cvEditItem.OnDeleteClicked += DeleteShoppingItem;
            cvEditItem.OnCancelClicked += CancelShoppingItem;

            // Paging starts at page 1.
            offSet = 1;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            // Fixed-store mode: searchedStoreName is set first so the initial search filters by
            // this store and the rows come back with their store column blank.
            if (!string.IsNullOrWhiteSpace(storeName))
            {
                searchedStoreName = storeName;
                autoStoreListName.IsVisible = false;
                txtStoreListName.IsVisible = true;
                txtStoreListName.Text = storeName;

                // The store header is hidden and the item-name header narrowed to fill its space.
                // CreateShoppingListEvent later reads the hidden header as the fixed-store flag.
                slStore.IsVisible = false;
                slItemName.WidthRequest = 140;


                txtItemListName.IsVisible = false;
                txtItemListName.Text = productName;

                imgSearch.IsVisible = false;
                imgItemClear.IsVisible = false;


                txtStoreListName.Text = storeName;
                txtStoreListName.IsEnabled = false;

                imgClear.IsVisible = false;

                // First page for this store, started without awaiting.
                GetItemSearch();

                // The disabled store entry and the hidden item entry get a wider request on iOS
                // and other non-Android platforms than on Android.
                if (Device.RuntimePlatform == "Android")
                {
                    txtStoreListName.WidthRequest = 290;
                    txtItemListName.WidthRequest = 290;
                }
                else
                {
                    txtStoreListName.WidthRequest = 350;
                    txtItemListName.WidthRequest = 350;
                }
            }
            else if(!string.IsNullOrWhiteSpace(productName))
            {
                // BindListNames is not awaited, so the BindingContext for the auto-complete is
                // set later, after the constructor returns.
                BindListNames(userId);
                // The auto-complete gets grey suggestions and a placeholder. Its inner Entry,
                // reached as the first child of two nested StackLayouts, is prefilled with
                // "Multi-Store List" as the default list name.
                autoStoreListName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");
                autoStoreListName.Placeholder = "Enter List Name here";
                ((((autoStoreListName.Children[0] as StackLayout).Children[0]) as StackLayout).Children[0] as Entry).Text = "Multi-Store List";

                autoStoreListName.IsVisible = true;
                txtStoreListName.IsVisible = false;
                txtItemListName.IsVisible = false;
                imgSearch.IsVisible = false;
                imgItemClear.IsVisible = false;
                // The product becomes the item filter. The item entry is hidden, so this filter
                // cannot be changed from this page.
                searchedItemName = productName;

                txtStoreListName.IsEnabled = true;

                imgClear.IsVisible = true;

                GetItemSearch();
            }
            else
            {
                // Default mode: list-name auto-complete plus a visible item search entry, with the
                // same "Multi-Store List" prefill.
                BindListNames(userId);
                autoStoreListName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");
                autoStoreListName.IsVisible = true;
                txtStoreListName.IsVisible = false;
                txtItemListName.IsVisible = true;

                ((((autoStoreListName.Children[0] as StackLayout).Children[0]) as StackLayout).Children[0] as Entry).Text = "Multi-Store List";
                GetItemSearch();
            }

            // Each column header sorts on tap. Every sort restarts paging at page 1 with an empty
            // collection.
            slItemName.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await SortItemName())
            });

            slStore.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await SortStore())
            });


            slDate.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await SortDate())
            });


            slAmount.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await SortAmount())
            });

        }

        /// <summary>
        /// Loads the list names into a new AutoComplete view model and only then makes it the
        /// page's BindingContext, so bindings on this page resolve against it once its data is in.
        /// </summary>
        public async Task BindListNames(long userId)
        {
            var listNames = new AutoComplete(userId);

            await listNames.BindListNames();
            this.BindingContext = listNames;
        }


        /// <summary>
        /// Fetches every item matching the current filters and sort through GetAllSearchedItems,
        /// for select-all, instead of one page. The results go into collectionForCheckBoxes and are
        /// not shown until the caller binds them.
        /// </summary>
        private async Task GetAllItems()
        {
            try
            {
                // UrlEncode turns spaces into "+" and the Replace turns them back. For example,
                // "Fresh & Co" becomes "Fresh+%26+Co" and then "Fresh %26 Co". A literal "+" is
                // encoded as "%2B", so the Replace does not touch it.
                string encodedStoreName = WebUtility.UrlEncode(searchedStoreName);
                string encodedItemName = WebUtility.UrlEncode(searchedItemName);

                int userId = 0;

                var storageService = new DataStorageService();

                var user = await storageService.GetValue<User>("loggedInUser");

                userId = user != null ?
                                                            user.UserId : 0;

                // Without a stored user id the app restarts at the login page instead of
                // searching.
                if (userId > 0)
                {
                    SearchedItemRes itemsRes = await _userRepo.GetAllSearchedItems(userId,
                                                    encodedStoreName.Replace("+", " "),
                                                    encodedItemName.Replace("+", " "),
                                                    isItemNameDecending,
                                                    isStoreNameDecending,
                                                    isAmountDecending,
                                                    isDateDecending,
                                                    column,
                                                    user.IsAdmin, 
                                                    offSet,
                                                    user.AccessToken);

                    // An empty or null result leaves collectionForCheckBoxes as it was, so
                    // select-all then works on the previous fetch.
                    if (itemsRes != null  && itemsRes.Items.Count > 0)
                    {
                        totalCount = itemsRes.TotalCount;

                        // Every item starts checked with quantity 1. Date drops the time of day,
                        // and DateTimeStr holds the same date as yyyy-MM-dd.
                        collectionForCheckBoxes = itemsRes.Items.ConvertAll(x => new Model.CreateNewShoppingList
                        {
                            DateTimeStr = x.DateTime.ToString("yyyy-MM-dd"),
                            Date = x.DateTime.Date,
                            IsChecked = true,
                            ItemName = x.ItemName,
                            Amount = x.Total,
                            VendorName = x.VendorName,
                            Qty = 1
                        });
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
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Loads the page numbered offSet with the current filters and sort, and appends it to
        /// searchedItemsCol. Callers that reset offSet to 1 also replace searchedItemsCol first, so
        /// a reset search rebinds the list to a fresh empty collection and refills it. Any
        /// exception, such as a failed request, is reduced to a toast.
        /// </summary>
        private async Task GetItemSearch()
        {
            try
            {
                string encodedStoreName = WebUtility.UrlEncode(searchedStoreName);
                string encodedItemName = WebUtility.UrlEncode(searchedItemName);

                int userId = 0;

                var storageService = new DataStorageService();

                var user = await storageService.GetValue<User>("loggedInUser");

                userId = user != null ?
                                                            user.UserId : 0;

                if (userId > 0)
                {
                    SearchedItemRes itemsRes = await _userRepo.GetSearchedItems(userId,
                                                    encodedStoreName.Replace("+", " "),
                                                    encodedItemName.Replace("+", " "),
                                                    isItemNameDecending,
                                                    isStoreNameDecending,
                                                    isAmountDecending,
                                                    isDateDecending,
                                                    column,
                                                    user.IsAdmin, 
                                                    offSet,
                                                    user.AccessToken);

                    if (itemsRes != null && itemsRes.Items.Count > 0)
                    {
                        totalCount = itemsRes.TotalCount;

                        // With a store filter set the store text is blanked. Rows then show no
                        // store, and the checkbox and edit handlers fall back to the page's store.
                        var itemsCol = new ObservableCollection<SearchedItems>(itemsRes.Items.Select(x => new SearchedItems
                        {
                            VendorName = string.IsNullOrWhiteSpace(searchedStoreName) ? x.VendorName : "",
                            DateTimeStr = x.DateTime.ToString("yyyy-MM-dd"),
                            ItemName = x.ItemName,
                            Total = x.Total,
                        }));

                        foreach (var item in itemsCol)
                        {
                            // Rows stop being added once the collection holds totalCount. For
                            // example, with totalCount 25 and 20 rows shown, a page of 10 adds
                            // only 5.
                            if (searchedItemsCol.Count < totalCount)
                                searchedItemsCol.Add(item);
                        }

                        // The list is rebound on every call, including the empty-result branch
                        // below. This makes a just-replaced collection visible, so a search with
                        // no matches shows an empty list.
                        lstCreateNewShoppingList.ItemsSource = searchedItemsCol;

                        // Advances only after a non-empty page, so an empty result repeats the
                        // same page number next time.
                        offSet = offSet + 1;
                    }
                    else
                        lstCreateNewShoppingList.ItemsSource = searchedItemsCol;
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
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public void CheckboxChecked(bool flag = false)
        {
            var cb = new CheckboxView();
        }

        /// <summary>
        /// A long press on a row opens the editor for that row. Pan and pinch gestures are ignored.
        /// </summary>
        private async void GesturesContentView_GestureRecognized(object sender, XLabs.Forms.Behaviors.GestureResult e)
        {
            switch (e.GestureType)
            {
                case XLabs.Forms.Controls.GestureType.LongPress:
                    // The sender is the row's GesturesContentView, which EditItem reads the row's
                    // labels from.
                    await EditItem(sender, null);
                    break;
                case XLabs.Forms.Controls.GestureType.Pan:
                    break;
                case XLabs.Forms.Controls.GestureType.Pinch:
                    break;
            }
        }

        /// <summary>
        /// Fills the edit overlay from the pressed row and remembers its original name, amount and
        /// store, which update and delete use to find the item.
        /// </summary>
        private async Task EditItem(object sender, EventArgs e)
        {
            try
            {
                int userId = 0;

                var storageService = new DataStorageService();

                // The user id here comes from the first entry of the stored "Credentials" list,
                // not from the logged-in user. A non-numeric value makes Convert.ToInt32 throw,
                // which ends in the error toast.
                var credentials = await storageService.GetValue<List<string>>("Credentials");

                if (credentials != null && credentials.Count > 0)
                {
                    userId = Convert.ToInt32(credentials[0]);
                }

                if (userId > 0)
                {
                    // The row grid's children are index 1 item name, 2 store, 3 date and 4 amount,
                    // the same layout the row checkbox handler reads.
                    string itemName = ((((sender as XLabs.Forms.Controls.GesturesContentView).Content as Grid).Children[1] as Label)).Text;
                    string amount = ((((sender as XLabs.Forms.Controls.GesturesContentView).Content as Grid).Children[4] as Label)).Text;

                    // Without a store filter the row's own store label is used. With one, the
                    // row's store label is blank, so the page's store is used.
                    if (string.IsNullOrEmpty(searchedStoreName))
                    {
                        editSearchedStoreName = ((((sender as XLabs.Forms.Controls.GesturesContentView).Content as Grid).Children[2] as Label)).Text;
                    }
                    else
                    {
                        editSearchedStoreName = searchedStoreName;
                    }

                        cvEditItem.ItemName = itemName;
                    cvEditItem.Amount = amount;

                    oldItemName = itemName;
                    oldAmount = amount;

                    cvEditItem.IsVisible = true;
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
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Hides the overlay without changing anything. The remembered old values stay until the
        /// next long press.
        /// </summary>
        public void CancelShoppingItem()
        {
            cvEditItem.IsVisible = false;
        }

        /// <summary>
        /// Sends the edited name and amount for the item remembered by EditItem, then reloads the
        /// first page. When no user is stored, nothing is sent and the overlay stays open.
        /// </summary>
        private async void UpdateShoppingItem(string itemName, string amount)
        {
            try
            {
                aiLoading.IsRunning = true;

                int userId = 0;

                var storageService = new DataStorageService();
                var credentials = await storageService.GetValue<List<string>>("Credentials");

                var user = await storageService.GetValue<User>("loggedInUser");

                userId = user != null ?
                                                            user.UserId : 0;

                if (string.IsNullOrEmpty(itemName))
                {
                    DependencyService.Get<IToastMessage>()
                    .DisplayMessage("Please enter item name.");
                }
                else if (String.IsNullOrEmpty(amount))
                {
                    DependencyService.Get<IToastMessage>()
                    .DisplayMessage("Please enter amount.");
                }
                else if (Convert.ToDouble(amount) <= 0)
                {
                    DependencyService.Get<IToastMessage>()
                    .DisplayMessage("Please enter valid amount.");
                }
                else
                {
                    if (userId > 0)
                    {
                        // The old name and amount identify the server item, and the new ones
                        // replace them.
                        await _userRepo.UpdateItem(userId, oldItemName, itemName, oldAmount, amount, editSearchedStoreName, user.IsAdmin, user.AccessToken);
                        cvEditItem.IsVisible = false;

                        DependencyService.Get<IToastMessage>()
                                .DisplayMessage("Item has been updated successfully.");

                        // Edit state and paging are reset, and the list reloads from page 1 so the
                        // changed row appears in its sorted place.
                        editSearchedStoreName = string.Empty;

                        offSet = 1;

                        searchedItemsCol = new ObservableCollection<SearchedItems>();

                        await GetItemSearch();
                    }
                }

                // The spinner is stopped on both the success and the exception path.
                aiLoading.IsRunning = false;
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");

                aiLoading.IsRunning = false;
            }
        }

        /// <summary>
        /// Deletes the item remembered by EditItem, identified by its original name, amount and
        /// store, then reloads the first page. With no stored user nothing is sent.
        /// </summary>
        private async void DeleteShoppingItem()
        {
            try
            {
                aiLoading.IsRunning = true;

                int userId = 0;

                var storageService = new DataStorageService();
                var credentials = await storageService.GetValue<List<string>>("Credentials");

                var user = await storageService.GetValue<User>("loggedInUser");

                userId = user != null ?
                                                            user.UserId : 0;

                if(userId > 0)
                {
                    await _userRepo.DeleteItem(userId, oldItemName, oldAmount, editSearchedStoreName, user.IsAdmin, user.AccessToken);
                    cvEditItem.IsVisible = false;

                    DependencyService.Get<IToastMessage>()
                            .DisplayMessage("Item has been deleted successfully.");

                    editSearchedStoreName = string.Empty;

                    offSet = 1;

                    searchedItemsCol = new ObservableCollection<SearchedItems>();

                    await GetItemSearch();
                }

                aiLoading.IsRunning = false;
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");

                aiLoading.IsRunning = false;
            }
        }

        public async void CreateShoppingListEvent(object sender, EventArgs e)
        {
            try
            {
                var itemsCol = lstCreateNewShoppingList.ItemsSource;

                // A list needs a name, either the fixed store or the auto-complete text, and at
                // least one selected item.
                if (string.IsNullOrWhiteSpace(searchedStoreName) && string.IsNullOrWhiteSpace(autoStoreListName.Text))
                {
                    DependencyService.Get<IToastMessage>()
                        .DisplayMessage("Please enter shopping list name.");
                }
                else if (selectedItem.Count == 0)
                {
                    DependencyService.Get<IToastMessage>()
                        .DisplayMessage("Please select at least one item.");
                }
                else
                {
                    int userId = 0;

                    var storageService = new DataStorageService();

                    var loggedInUser = await storageService.GetValue<User>("loggedInUser");

                    if (loggedInUser != null)
                    {
                        userId = loggedInUser.UserId;
                    }

                    if (userId > 0)
                    {
                        string listName = "";
                        // The fixed store wins over the auto-complete text as the list name.
                        if (!string.IsNullOrWhiteSpace(searchedStoreName))
                        {
                            listName = searchedStoreName;
                        }
                        else if(!string.IsNullOrWhiteSpace(autoStoreListName.Text))
                        {
                            listName = autoStoreListName.Text;
                        }

                        if (!string.IsNullOrWhiteSpace(listName))
                        {
                            string selectedTotal = string.Empty;
                            string estimateTotal = string.Empty;

                            // Saves selectedItem under the list name. The last flag is true only
                            // when the store header is hidden, which happens only in fixed-store
                            // mode. The returned id is then used to fetch the saved list's totals.
                            var shoppingListId = await _userRepo.SaveShoppingList(userId, listName, selectedItem, !slStore.IsVisible, loggedInUser.AccessToken);

                            var shoppingListDetails = await _userRepo.GetShoppingListDetails(userId, shoppingListId, loggedInUser.AccessToken);

                            // Both totals are passed on as text to the next page.
                            selectedTotal = Convert.ToString(shoppingListDetails.SelectedTotal);
                            estimateTotal = Convert.ToString(shoppingListDetails.EstimatedTotal);

                            // The next page receives the same flag as text, "True" in the
                            // fixed-store mode.
                            await this.Navigation.PushAsync(new IndividualShoppingList(listName, Convert.ToString(shoppingListId), estimateTotal, selectedTotal, (!slStore.IsVisible).ToString()));
                            DependencyService.Get<IToastMessage>().DisplayMessage("Shopping list has been successfully saved.");
                        }
                        else
                        {
                            DependencyService.Get<IToastMessage>()
                                .DisplayMessage("Please enter list name.");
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
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>()
                    .DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Each tap toggles between descending and ascending by item name. For example, the first
        /// tap sets "desc" and isItemNameDecending true; the second sets "asc" with every flag
        /// false, which the server gets as ascending by ItemName.
        /// </summary>
        private async Task SortItemName()
        {
            offSet = 1;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            if (sortItemNameDir.ToLower() == "asc")
            {
                sortItemNameDir = "desc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = true;
                column = "ItemName";
                await GetItemSearch();
            }
            else
            {
                sortItemNameDir = "asc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "ItemName";
                await GetItemSearch();
            }
        }

        /// <summary>
        /// Date is the only column that starts descending. The first tap clears every flag, giving
        /// ascending, and the next sets isDateDecending back to true.
        /// </summary>
        private async Task SortDate()
        {
            offSet = 1;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            if (sortDateDir.ToLower() == "desc")
            {
                sortDateDir = "asc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "Date";
                await GetItemSearch();
            }
            else
            {
                sortDateDir = "desc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = true;
                isItemNameDecending = false;
                column = "Date";
                await GetItemSearch();
            }
        }

        /// <summary>
        /// Same toggle as item name, on the Amount column. The first tap sorts descending.
        /// </summary>
        private async Task SortAmount()
        {
            offSet = 1;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            if (sortAmountDir.ToLower() == "asc")
            {
                sortAmountDir = "desc";
                isStoreNameDecending = false;
                isAmountDecending = true;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "Amount";
                await GetItemSearch();
            }
            else
            {
                sortAmountDir = "asc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "Amount";
                await GetItemSearch();
            }
        }

        /// <summary>
        /// Same toggle, on the VendorName column. This header is hidden in fixed-store mode, so it
        /// is reachable only in the other modes.
        /// </summary>
        private async Task SortStore()
        {
            offSet = 1;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            if (sortStoreDir.ToLower() == "asc")
            {
                sortStoreDir = "desc";
                isStoreNameDecending = true;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "VendorName";
                await GetItemSearch();
            }
            else
            {
                sortStoreDir = "asc";
                isStoreNameDecending = false;
                isAmountDecending = false;
                isDateDecending = false;
                isItemNameDecending = false;
                column = "VendorName";
                await GetItemSearch();
            }
        }

        /// <summary>
        /// Adds or removes one selection when a row checkbox changes. The row's values are read
        /// from its grid labels: 1 item, 2 store, 3 date, 4 amount.
        /// </summary>
        private async void cbShoppingLIstView_Clicked(object sender, EventArgs e)
        {
            var checkBoxItem = sender as CheckboxView;

            // A checkbox with no value yet is treated as checked.
            if(!checkBoxItem.Checked.HasValue)
            {
                checkBoxItem.Checked = checkBoxItem.Checked.HasValue ? false : true;
            }

            int userId = 0;

            var storageService = new DataStorageService();
            // As in EditItem, the user id comes from the first "Credentials" entry, and only the
            // checking path needs it.
            var credentials = await storageService.GetValue<List<string>>("Credentials");

            var row = checkBoxItem.Parent as Grid;

            var views = row.Children;

            if (checkBoxItem.Checked == true)
            {
                if (credentials != null && credentials.Count > 0)
                {
                    userId = Convert.ToInt32(credentials[0]);
                }

                if (userId > 0)
                {
                    var vendorName = (views[2] as Label).Text;

                    // A blank store label means the page is filtered to one store, so the store
                    // text from the disabled entry is used.
                    if (!string.IsNullOrEmpty(txtStoreListName.Text) && string.IsNullOrEmpty(vendorName))
                    {
                        vendorName = txtStoreListName.Text;
                    }

                    // The date and amount labels are parsed back with the current culture. The
                    // date label was written as yyyy-MM-dd, and text the parser cannot read throws
                    // here.
                    selectedItem.Add(new Model.CreateNewShoppingList
                    {
                        ItemName = (views[1] as Label).Text,
                        VendorName = vendorName,
                        Date = DateTime.Parse((views[3] as Label).Text),
                        Amount = Convert.ToDecimal((views[4] as Label).Text),
                        Qty = 1
                    });
                }
            }
            else
            {
                // Unchecking removes the entry of this row: the same item name, date and amount, at
                // the row's store (the store column is blank when the page is locked to one store).
                foreach (var itemToRemove in selectedItem.Where(m => m.ItemName == (views[1] as Label).Text && m.Date == DateTime.Parse((views[3] as Label).Text) && m.Amount == Convert.ToDecimal((views[4] as Label).Text)
                    && (string.IsNullOrEmpty((views[2] as Label).Text) || m.VendorName == (views[2] as Label).Text)).Take(1).ToArray())
                    selectedItem.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Select-all. It fetches every matching item first, then either selects them all or leaves
        /// nothing selected. The list is rebound to that full list, whose rows are not
        /// SearchedItems, so scrolling no longer loads further pages until a new search rebinds
        /// searchedItemsCol.
        /// </summary>
        private async void cbShoppingList_Clicked(object sender, EventArgs e)
        {
            await GetAllItems();

            var checkBoxItem = sender as CheckboxView;

            // The selection always starts empty, so after unchecking it stays empty.
            selectedItem.Clear();

            var items = collectionForCheckBoxes;

            if (checkBoxItem.Checked.HasValue && checkBoxItem.Checked == true)
            {
                items.ForEach(t => { t.IsChecked = true; });

                // Setting ItemsSource to null first forces the list to redraw even when the same
                // list instance is assigned again.
                lstCreateNewShoppingList.ItemsSource = null;
                lstCreateNewShoppingList.ItemsSource = items;

                foreach (var item in items)
                {
                    // Copies are added, with the store filter replacing each item's store when one
                    // is set.
                    selectedItem.Add(new Model.CreateNewShoppingList
                    {
                        ItemName = item.ItemName,
                        Date = item.Date,
                        IsChecked = item.IsChecked,
                        Amount = item.Amount,
                        Qty = item.Qty,
                        VendorName = string.IsNullOrWhiteSpace(searchedStoreName) ? item.VendorName : searchedStoreName
                    });
                }
            }
            else
            {
                // Clears every checkmark in the shown list.
                items.ForEach(t => { t.IsChecked = false; });

                lstCreateNewShoppingList.ItemsSource = null;
                lstCreateNewShoppingList.ItemsSource = items;

                foreach (var item in items)
                {
                    selectedItem.Remove(item);
                }
            }
        }

        /// <summary>
        /// Handler that clears the list name in the auto-complete's nested Entry, reached through
        /// the same child indices as in the constructor.
        /// </summary>
        private void GetItems(object sender, EventArgs e)
        {
            ((((autoStoreListName.Children[0] as StackLayout).Children[0]) as StackLayout).Children[0] as Entry).Text = "";
            // This clears the store filter, and the search starts again at page 1 with an empty
            // list.
            searchedStoreName = string.Empty;
            txtStoreListName.Text = "";
            offSet = 1;
            searchedItemsCol = new ObservableCollection<SearchedItems>();
            GetItemSearch();
        }

        /// <summary>
        /// After a 500 ms delay, empties the item entry and the item filter, then reloads from page
        /// 1 with an empty list.
        /// </summary>
        private async void ClearItems(object sender, EventArgs e)
        {
            await Task.Delay(500);

            txtItemListName.Text = "";

            offSet = 1;

            // The sender here is the tapped image; the search text is the item entry's, just cleared.
            searchedItemName = txtItemListName.Text;

            searchedItemsCol = new ObservableCollection<SearchedItems>();

            GetItemSearch();
        }

        /// <summary>
        /// Runs when a suggestion is picked in the list-name auto-complete.
        /// </summary>
        private void autoStoreListName_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // The chosen suggestion becomes the store filter, and the search starts again at page 1
            // with an empty list.
            searchedStoreName = autoStoreListName.Text;
            offSet = 1;
            searchedItemsCol = new ObservableCollection<SearchedItems>();

            GetItemSearch();
        }

        private async void LstCreateNewShoppingList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item.GetType() == typeof(SearchedItems))
            {
                // Reaching the last row asks for the next page. GetItemSearch appends to
                // searchedItemsCol, so the row that triggered this is no longer last once new rows
                // arrive. A collection that a keystroke or sort has just emptied has no last row.
                if ((SearchedItems)e.Item == searchedItemsCol.LastOrDefault())
                {
                    // The spinner runs only while the next page loads.
                    aiLoading.IsRunning = true;

                    await GetItemSearch();

                    aiLoading.IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Holds the cancellation source of the pending delayed search. Each keystroke swaps in a
        /// new one.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        /// <summary>
        /// Debounced item search. Each keystroke updates the filter and resets paging at once, but
        /// the search runs only after a full second with no further typing. For example, typing
        /// "m", "mi", "mil" quickly cancels the first two delays, and one search for "mil" runs a
        /// second after the last key.
        /// </summary>
        private async void TxtItemListName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = sender as Entry;

                searchedItemName = entry.Text;

                offSet = 1;

                searchedItemsCol = new ObservableCollection<SearchedItems>();

                // Exchange installs the new source and returns the old one, which is then
                // cancelled, so the previous keystroke's delay stops.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                // The continuation runs only when the delay completes uncancelled, and it runs on
                // the UI synchronization context, so GetItemSearch can rebind the list.
                await Task.Delay(TimeSpan.FromMilliseconds(1000), throttleCts.Token)//Wait for predefined time span before sending Search
                          .ContinueWith(async (task) => await GetItemSearch(),
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnRanToCompletion,
                        TaskScheduler.FromCurrentSynchronizationContext());//Execute Search  
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
