/*
 * Lists a logged-in user's spending per product as a paged, sortable list, filtered by an optional
 * date range and product name. The date picker handlers store the chosen dates as text in
 * fromDates and toDates. Search and the column header taps reset offSet to 1, empty _products and
 * call GetProducts, which validates the dates, fetches one page through FetchProducts and appends
 * it to _products. LoadMoreItem raises offSet and appends the next page. The sort flags and column
 * live in fields and are sent on every fetch, so later pages keep the same ordering.
 */
using DraviMex.Model;
using DraviMex.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Controls;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpendByProduct : ContentPage
    {
        readonly UserRepo _userRepo;
        List<Model.SpendByProduct> _products;
        /// <summary>
        /// Stays empty until a date is picked. An empty bound skips validation and is passed to the
        /// repository as is.
        /// </summary>
        string fromDates = string.Empty;
        string toDates = string.Empty;
        /// <summary>
        /// Each header tap flips only its own flag, and all three flags go with every request
        /// together with column.
        /// </summary>
        bool ascProductName = true;
        bool ascAmount = true;
        bool ascQty = true;
        /// <summary>
        /// Stays empty until a header is tapped, so the first load and plain searches send no sort
        /// column.
        /// </summary>
        string column = string.Empty;
        int counter = 1;
        int pageSize = 100;
        /// <summary>
        /// Page number starting at 1. It goes back to 1 whenever the list is rebuilt and goes up by
        /// one for each LoadMoreItem.
        /// </summary>
        int offSet = 1;

        public SpendByProduct()
        {
            InitializeComponent();
            this.offSet = 1;
            _userRepo = new UserRepo();
            _products = new List<Model.SpendByProduct>();
            // The call is not awaited, so the constructor returns before the first unfiltered page
            // arrives.
            GetProducts();
        }

        private async void FromDate_Tapped(object sender, EventArgs e)
        {
            // Yields once so the focus call runs after this tap handler has returned control.
            await Task.Delay(1);
            dtFromDate.Focus();
        }

        private async void dtFromDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The date is kept as text and parsed again with DateTime.TryParse in GetProducts.
            txtFromDate.Text = dtFromDate.Date.ToString("yyyy-MM-dd");
            this.fromDates = txtFromDate.Text;
            await Task.Delay(1);
        }

        private async void ToDate_Tapped(object sender, EventArgs e)
        {
            await Task.Delay(1);
            dtToDate.Focus();
        }

        private async void dtToDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            txtToDate.Text = dtToDate.Date.ToString("yyyy-MM-dd");
            this.toDates = txtToDate.Text;
            await Task.Delay(1);
        }

        private async void SearchProduct(object sender, EventArgs e)
        {
            try
            {
                // GetProducts appends to _products, so a search must clear the list and return to
                // the first page, or new rows would follow the old ones.
                this.offSet = 1;
                _products = new List<Model.SpendByProduct>();
                await GetProducts();
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        private async void TotalAmount_Tapped(object sender, EventArgs e)
        {
            aiLoading.IsRunning = true;
            this.offSet = 1;
            await Task.Delay(1);
            _products = new List<Model.SpendByProduct>();
            // The flag is flipped before fetching, so the first tap sends ascAmount as false and
            // the second sends true. Both branches set the same column.
            if (ascAmount)
            {
                ascAmount = false;
                this.column = "TotalAmount";
                await GetProducts();
            }
            else
            {
                ascAmount = true;
                this.column = "TotalAmount";
                await GetProducts();
            }
            // Scrolls without animation back near the top so the rebuilt list starts in view.
            await scroll.ScrollToAsync(0, 1, false);
            aiLoading.IsRunning = false;
        }

        private async void ItemName_Tapped(object sender, EventArgs e)
        {
            aiLoading.IsRunning = true;
            this.offSet = 1;
            await Task.Delay(1);
            _products = new List<Model.SpendByProduct>();
            if (ascProductName)
            {
                ascProductName = false;
                this.column = "ItemName";
                await GetProducts();
            }
            else
            {
                ascProductName = true;
                this.column = "ItemName";
                await GetProducts();
            }
            await scroll.ScrollToAsync(0, 1, false);
            aiLoading.IsRunning = false;
        }

        private async void Qty_Tapped(object sender, EventArgs e)
        {
            // Unlike the other header handlers this one does not turn the indicator on itself.
            // GetProducts does that.
            this.offSet = 1;
            _products = new List<Model.SpendByProduct>();
            await Task.Delay(1);
            if (ascQty)
            {
                ascQty = false;
                this.column = "TotalQty";
                await GetProducts();
            }
            else
            {
                ascQty = true;
                this.column = "TotalQty";
                await GetProducts();
            }
            await scroll.ScrollToAsync(0, 1, false);
            aiLoading.IsRunning = false;
        }

        private async Task GetProducts()
        {
            try
            {
                aiLoading.IsRunning = true;
                var userId = 0;
                var storageService = new Common.DataStorageService();
                // The user record supplies both the id and the access token for the request.
                var getCredentials = await storageService.GetValue<List<string>>("Credentials");
                var user = await storageService.GetValue<User>("loggedInUser");

                // A missing user gives 0, which sends the app to the login page instead of
                // fetching.
                userId = (user != null) ? user.UserId : 0;
                if (userId > 0)
                {
                    var fromDate = this.fromDates;
                    var toDate = this.toDates;
                    var productName = txtProductName.Text;

                    // These stay at Now when a bound is empty. The order check only runs when both
                    // texts are present, so those defaults are never compared.
                    DateTime startDate = DateTime.Now;
                    DateTime endDate = DateTime.Now;

                    // Checks run in order, so only the first problem is shown, and on any failure
                    // nothing is fetched or appended.
                    if (!string.IsNullOrWhiteSpace(fromDate) && !DateTime.TryParse(fromDate, out startDate))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid from date.");
                    }
                    else if (!string.IsNullOrWhiteSpace(toDate) && !DateTime.TryParse(toDate, out endDate))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid to date.");
                    }
                    else if (!string.IsNullOrWhiteSpace(fromDate) && !string.IsNullOrWhiteSpace(toDate) && endDate < startDate)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("To date should not be less than from date.");
                    }
                    else
                    {
                        var totalSpend = await FetchProducts(userId, fromDate, toDate, productName, user.AccessToken);
                        // An empty page hides LOAD MORE, and a page with rows shows it again, so a
                        // fresh search after an empty page can be paged further.
                        lblLoadMore.IsVisible = totalSpend.Count > 0;
                        _products.AddRange(totalSpend);
                        // A List has no change notifications, so ItemsSource is cleared and set
                        // again to make the view redraw with the appended rows.
                        lstProducts.ItemsSource = null;
                        lstProducts.ItemsSource = _products;
                        // Allows 45 units per row. For example, 20 rows give 900.
                        lstProducts.HeightRequest = (35 * _products.Count) + (10 * _products.Count);
                    }
                }
                else
                {
                    // Replaces the whole navigation stack with the login page.
                    Application.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }
                // The indicator is turned off on every path that does not throw. The catch below
                // turns it off for the failing path.
                aiLoading.IsRunning = false;
            }
            catch (Exception)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Sends the current page, the three sort flags and the column, and returns only the page's
        /// Items.
        /// </summary>
        private async Task<List<Model.SpendByProduct>> FetchProducts(int userId, string fromDate, string toDate, string productName, string accessToken = "")
        {
            var totalSpend = await _userRepo.GetSpendByProduct(userId, fromDate, toDate, productName, offSet, accessToken, ascProductName, ascAmount, ascQty, this.column);
            return totalSpend.Items;
        }

        private async void GesturesContentView_GestureRecognized(object sender, XLabs.Forms.Behaviors.GestureResult e)
        {
            switch (e.GestureType)
            {
                case GestureType.SingleTap:
                    break;
                case GestureType.DoubleTap:
                    break;
                case GestureType.LongPress:
                    break;
            }
        }

        private async void LoadMoreItem(object sender, EventArgs e)
        {
            try
            {
                // For example, after the first page offSet is 1, and one tap requests page 2.
                // Filters are read again at fetch time, so edited fields that were not searched
                // still apply to the appended page.
                this.offSet = this.offSet + 1;
                aiLoading.IsRunning = true;
                await GetProducts();
            }
            catch (Exception)
            {
            }
            aiLoading.IsRunning = false;
        }
    }
}
