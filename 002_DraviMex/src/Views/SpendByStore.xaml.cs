/*
 * Shows the logged-in user's spending per store as a list that loads page by page, filtered by
 * optional from and to dates and a store-name text. The constructor starts the first page load and
 * binds an AutoComplete view model as the page's BindingContext. The fields offSet, storeCol and
 * _stores carry the paging state. Searching or tapping a sort header resets the page to 1 and
 * replaces storeCol, so results start over. Scrolling to the last row of the newest page appends
 * the next page instead.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using DraviMex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpendByStore : ContentPage
    {
        /// <summary>
        /// Repository queried once for each page load.
        /// </summary>
        private readonly UserRepo _userRepo;
        /// <summary>
        /// Holds only the most recently fetched page; the ItemAppearing handler compares the
        /// appearing row with its last element.
        /// </summary>
        List<Model.SpendByStore> _stores;
        /// <summary>
        /// Page number sent with the next request: starts at 1, is reset to 1 by search and sort,
        /// and goes up by one after each fetch.
        /// </summary>
        int offSet;
        int totalCount;
        /// <summary>
        /// Stays empty until a header is tapped, then becomes "TotalAmount" or "VendorName"; it is
        /// sent with every request.
        /// </summary>
        string column = string.Empty;
        /// <summary>
        /// Set as yyyy-MM-dd strings by the date pickers; an empty value sends no bound and skips
        /// that date's validation.
        /// </summary>
        string fromDates = string.Empty;
        string toDates = string.Empty;
        /// <summary>
        /// Both flags are sent with every request and are flipped by the header taps.
        /// </summary>
        bool ascStoreName = true;
        bool descAmount = true;
        /// <summary>
        /// Collects every loaded page for the list; GetStores appends to it, while search and sort
        /// swap in a new one.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore> storeCol;

        public SpendByStore(long userId)
        {
            InitializeComponent();
            // Must be set before the GetStores call below, because FetchStores sends it as the
            // page number.
            offSet = 1;
            _stores = new List<Model.SpendByStore>();
            storeCol = new System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore>();
            _userRepo = new UserRepo();
            // GetStores and BindStores are not awaited, so the first page load and suggestion
            // binding run alongside the rest of construction.
            GetStores();
            BindStores(userId);
            autoStoreName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");

            // Turns the header labels into sort buttons; each command awaits its handler.
            lbStore.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await StoreName_Tapped())
            });
            lbAmount.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await TotalAmount_Tapped())
            });
        }

        /// <summary>
        /// Builds the AutoComplete view model for the user and awaits its own BindStores. Only then
        /// does it make the model the BindingContext and return it.
        /// </summary>
        public async Task<AutoComplete> BindStores(long userId)
        {
            var autoViewModel = new AutoComplete(userId);
            await autoViewModel.BindStores();
            BindingContext = autoViewModel;
            return autoViewModel;
        }

        async void SearchStore(object sender, System.EventArgs e)
        {
            try
            {
                // Resetting to page 1 with an empty collection makes the search results replace
                // the list rather than append to it.
                offSet = 1;
                storeCol = new System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore>();
                await GetStores();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        async Task GetStores()
        {
            try
            {
                aiLoading.IsRunning = true;
                var userId = 0;
                var storageService = new DataStorageService();
                var currentUser = await storageService.GetValue<User>("loggedInUser");
                // A missing stored user yields 0, which takes the login branch below.
                userId = (currentUser != null) ? currentUser.UserId : 0;
                if (userId > 0)
                {
                    var fromDate = fromDates;
                    var toDate = toDates;
                    var storename = autoStoreName.Text;
                    // These defaults matter only when a date is empty, since TryParse does not run
                    // then. The order check further down needs both dates to be non-empty anyway.
                    DateTime fromDateParsed = DateTime.Now;
                    DateTime toDateParsed = DateTime.Now;
                    if (!string.IsNullOrWhiteSpace(fromDate) && DateTime.TryParse(fromDate, out fromDateParsed) == false)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid from date.");
                    }
                    else if (!string.IsNullOrWhiteSpace(toDate) && DateTime.TryParse(toDate, out toDateParsed) == false)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid to date.");
                    }
                    else if (!string.IsNullOrWhiteSpace(fromDate) && !string.IsNullOrWhiteSpace(toDate) && toDateParsed < fromDateParsed)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("To date should not be less than from date.");
                    }
                    else
                    {
                        // Fetches the page numbered by offSet and appends its rows to storeCol.
                        var stores = new System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore>(await FetchStores(userId, fromDate, toDate, storename, currentUser.AccessToken));

                        foreach (var store in stores)
                        {
                            storeCol.Add(store);
                        }

                        // Reassigned on every load because search and sort replace storeCol with a
                        // new instance the list is not yet bound to.
                        lstStores.ItemsSource = storeCol;
                    }
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };

                }
                // Also reached after a date error toast, so the spinner stops even when nothing
                // was fetched.
                aiLoading.IsRunning = false;
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Requests page offSet, keeps the rows in _stores and the count in totalCount, then
        /// advances offSet. For example, offSet 1 requests page 1 and leaves 2 for the next scroll
        /// load.
        /// </summary>
        async Task<List<Model.SpendByStore>> FetchStores(int userId, string fromDate, string toDate, string storeName, string accessToken = "")
        {
            var response = await _userRepo.GetSpendByStore(userId, fromDate, toDate, storeName, offSet, accessToken, descAmount, ascStoreName, column);
            _stores = response.Vendors;
            totalCount = response.TotalCount;
            offSet++;
            return _stores;
        }

        async void FromDate_Tapped(object sender, System.EventArgs e)
        {
            // The 1 ms await defers Focus until after this tap handler has yielded.
            await Task.Delay(1);
            dtFromDate.Focus();
        }
        void dtFromDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The same formatted string is shown and stored for GetStores, which parses it with
            // DateTime.TryParse.
            txtFromDate.Text = dtFromDate.Date.ToString("yyyy-MM-dd");
            fromDates = txtFromDate.Text;
        }
        async void ToDate_Tapped(object sender, System.EventArgs e)
        {
            await Task.Delay(1);
            dtToDate.Focus();
        }
        void dtToDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            txtToDate.Text = dtToDate.Date.ToString("yyyy-MM-dd");
            toDates = txtToDate.Text;
        }

        /// <summary>
        /// Each tap flips descAmount and sorts by TotalAmount from page 1. Starting from true, the
        /// first tap sends false and the second sends true. Because a store-name tap sets
        /// descAmount to false, the next amount tap sends true.
        /// </summary>
        async Task TotalAmount_Tapped()
        {
            aiLoading.IsRunning = true;
            await Task.Delay(50);
            offSet = 1;
            storeCol = new System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore>();
            if (descAmount)
            {
                descAmount = false;
                ascStoreName = false;
                column = "TotalAmount";
                await GetStores();
            }
            else
            {
                descAmount = true;
                ascStoreName = false;
                column = "TotalAmount";
                await GetStores();
            }
            // GetStores already stops the spinner; this repeats it after the awaited load.
            aiLoading.IsRunning = false;
        }

        /// <summary>
        /// Each tap flips ascStoreName and sorts by VendorName from page 1, always sending
        /// descAmount as false. Starting from true, the first tap sends false.
        /// </summary>
        async Task StoreName_Tapped()
        {
            aiLoading.IsRunning = true;
            await Task.Delay(50);
            offSet = 1;
            storeCol = new System.Collections.ObjectModel.ObservableCollection<Model.SpendByStore>();
            if (ascStoreName)
            {
                ascStoreName = false;
                descAmount = false;
                column = "VendorName";
                await GetStores();
            }
            else
            {
                ascStoreName = true;
                descAmount = false;
                column = "VendorName";
                await GetStores();
            }
            aiLoading.IsRunning = false;
        }

        async void LstStores_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // An empty last page leaves _stores empty, which stops further loading until a new
                // search or sort resets paging. While a page loads (the spinner runs), a row that
                // appears again starts no second load of the same page.
                if (_stores.Count > 0 && !aiLoading.IsRunning)
                {
                    // Casts the appearing row and compares it with the newest page's last row, so
                    // only reaching the end of the latest page fetches the next one.
                    if (_stores.Last() == (Model.SpendByStore)e.Item)
                    {
                        // if the last item is visible - load additional records, if any
                        aiLoading.IsRunning = true;
                        await GetStores();
                        aiLoading.IsRunning = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
