/*
 * Shows the receipts that match a search, loads them a page at a time from the user repository,
 * and lets the user sort by store, date or amount, edit or delete a receipt in an overlay, and
 * open its image. The fields offset, column, the three descending flags and receipts are shared by
 * every load: GetReceipts sends them, appends the page it gets back and advances offset. Any
 * action that should start the list over sets offset to 1 and a fresh collection before it calls
 * GetReceipts. Editing runs from a double tap, through EditReceipt filling cvEditReceipt, to the
 * save, delete or cancel events the overlay raises back here.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Behaviors;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiptSearchResult : ContentPage
    {
        /// <summary>
        /// Search terms given to the constructor and sent unchanged with every page request; a flag
        /// of "1" or "2" also hides the load more label.
        /// </summary>
        private string _flag = "", _fromDate = "", _toDate = ""
            , _storeName = "", _keyword = "";

        /// <summary>
        /// Repository behind every network call on this page: the receipt pages, budgets, update
        /// and delete.
        /// </summary>
        private UserRepo _userRepo;
        /// <summary>
        /// Direction each header will switch to on its next tap, one per column; they only choose
        /// which branch a sort tap takes and are never sent.
        /// </summary>
        private string sortStoreDir = "asc", sortDateDir = "desc", sortAmountDir = "asc";
        /// <summary>
        /// Descending flags sent with each request; every sort tap clears all three and then may
        /// set one. Only the date flag starts out true.
        /// </summary>
        private bool isStoreNameDesc = false, isDateDesc = true, isAmountDesc = false;
        /// <summary>
        /// Page number for the next request, starting at 1; reset whenever the list starts over and
        /// raised by one after each page that returns rows.
        /// </summary>
        private int offset = 1;
        /// <summary>
        /// Sort column sent with each request: empty until a header is tapped, then "Amount",
        /// "Date" or "VendorName".
        /// </summary>
        private string column = "";
        /// <summary>
        /// Rows on screen; pages are appended to it, and a new collection replaces it whenever the
        /// list starts over.
        /// </summary>
        private ObservableCollection<ReceiptSearchResultResponse> receipts;

        public ReceiptSearchResult(string flag, string fromDate = "", string toDate = ""
            , string storeName = "", string keyword = "")
        {
            InitializeComponent();

            _userRepo = new UserRepo();
            _flag = flag;
            _fromDate = fromDate;
            _toDate = toDate;
            _storeName = storeName;
            _keyword = keyword;
            offset = 1;
            receipts = new ObservableCollection<ReceiptSearchResultResponse>();

            // Starts the first page without awaiting it, so the constructor returns and the
            // handlers below are wired while the request is still running.
            GetReceipts();

            // Events raised by the edit overlay; save and delete both reload the list from page 1
            // when they succeed.
            cvEditReceipt.OnCancelClicked += EditReceiptCancelClicked;
            cvEditReceipt.OnDeleteClicked += EditReceiptDeleteClicked;
            cvEditReceipt.OnSaveClicked += EditReceiptSaveClicked;

            // Each header tap flips that column's sort and reloads from the first page.
            slStoreName.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await SortStore();
                })
            });
            slDate.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await SortDate();
                })
            });
            slAmount.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await SortAmount();
                })
            });
        }

        /// <summary>
        /// Fetches the page at offset using the current search, sort flags and column, appends its
        /// rows to receipts and advances offset. Callers that want a fresh list must reset offset
        /// and receipts first. A stored user id of 0 or less sends the app back to the login page
        /// instead.
        /// </summary>
        private async Task GetReceipts()
        {
            try
            {
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                int userId = loggedInUser.UserId;

                if (userId > 0)
                {
                    aiLoading.IsRunning = true;
                    lblLoadMoreReceipt.IsVisible = true;

                    // Searches with flag "1" or "2" never offer load more; any other search shows
                    // it on each load.
                    if (_flag == "1" || _flag == "2")
                    {
                        lblLoadMoreReceipt.IsVisible = false;
                    }
                    else
                    {
                        lblLoadMoreReceipt.IsVisible = true;
                    }

                    var result = await _userRepo
                        .GetReceiptsPost<ObservableCollection<ReceiptResult>>
                        (_flag, userId, _fromDate, _toDate, _storeName, _keyword
                        , isStoreNameDesc, isDateDesc, isAmountDesc, column, offset);

                    // An empty or missing page leaves both the list and offset as they were, so
                    // load more asks for the same page again.
                    if (result.Receipts != null && result.Receipts.Count > 0)
                    {
                        // A row with no date shows an empty date.
                        ObservableCollection<ReceiptSearchResultResponse> newReceipts 
                            = new ObservableCollection<ReceiptSearchResultResponse>
                            (result.Receipts.Select(x => new ReceiptSearchResultResponse
                            {
                                Address = x.Address,
                                BankCard = x.BankCard,
                                BudgetId = x.BudgetId,
                                DateTimeStr = x.DateTime?.ToString("yyyy-MM-dd"),
                                File = x.File,
                                Id = x.Id,
                                PhoneFax = x.PhoneFax,
                                PurchaseType = x.PurchaseType,
                                ReceiptAvailable = string.IsNullOrEmpty(x.ReceiptPath) ? false : true,
                                ResultsCount = x.ResultsCount,
                                ReceiptPath = x.ReceiptPath,
                                SubTotal = x.SubTotal,
                                Tender = x.Tender,
                                Total = x.Total,
                                TotalTax = x.TotalTax,
                                UserId = x.UserId,
                                VendorName = x.VendorName,
                                ReceiptId = x.Id
                            }).ToList());

                        // A row is added only while the list holds fewer rows than that row's
                        // ResultsCount, so that value caps the list: with 12 there, 10 rows shown
                        // and a page of 5, only 2 are added.
                        foreach (var item in newReceipts)
                        {
                            if (receipts.Count < item.ResultsCount)
                            {
                                receipts.Add(item);
                            }
                        }

                        // Assigned on each load because receipts may be a new collection after a
                        // reset.
                        lstReceipt.ItemsSource = receipts;
                        // Integer math gives 50 units per row: 7 rows give 7 * 100 / 2 = 350.
                        lstReceipt.HeightRequest = receipts.Count * 100 / 2;
                        offset++;
                    }
                }
                else
                {
                    // Replaces the whole navigation stack with the login page.
                    App.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }
            }
            catch (Exception ex)
            {
                // Stops the spinner at once; the toast carries a generic message, not the
                // exception.
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

            // Also reached after the catch, so the spinner stops on every path that does not throw
            // out of the method.
            aiLoading.IsRunning = false;
        }

        /// <summary>
        /// Fills the edit overlay from the double-tapped row. The sender must be the row Grid, and
        /// its first five children must be labels holding store name, date, total, budget id and
        /// receipt id, in that order. A non-numeric id or an unreadable date throws here and ends
        /// in the toast.
        /// </summary>
        private async void EditReceipt(object sender, EventArgs e)
        {
            try
            {
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                int userId = loggedInUser.UserId;

                //check if user is logged

                if (userId > 0)
                {
                    aiLoading.IsRunning = true;

                    string storeName = ((((sender as Grid).Children)[0]) as Label).Text;
                    string date = ((((sender as Grid).Children)[1]) as Label).Text;
                    string total = ((((sender as Grid).Children)[2]) as Label).Text;
                    string budgetId = ((((sender as Grid).Children)[3]) as Label).Text;
                    string receiptId = ((((sender as Grid).Children)[4]) as Label).Text;

                    // The picker's budget list and the row's current budget come from two separate
                    // calls, both keyed by the row's budget id.
                    List<BudgetList> budgets = await _userRepo.GetBudgets(loggedInUser.UserId, Convert.ToInt32(budgetId), loggedInUser.AccessToken);
                    List<string> budgetStrList = new List<string>();


                    budgetStrList = budgets.Select(x => x.BudgetName).ToList();

                    BudgetList selectedBudget = await _userRepo.GetBudget(loggedInUser.UserId, Convert.ToInt32(budgetId), loggedInUser.AccessToken);

                    cvEditReceipt.StoreName = storeName;
                    cvEditReceipt.Date = Convert.ToDateTime(date);
                    cvEditReceipt.Budgets = budgets;
                    cvEditReceipt.SelectedBudget = selectedBudget;
                    cvEditReceipt.Amount = total;
                    cvEditReceipt.ReceiptId = Convert.ToInt32(receiptId);

                    aiLoading.IsRunning = false;
                    // Load more stays hidden while the overlay is open; cancel shows it again.
                    lblLoadMoreReceipt.IsVisible = false;
                    cvEditReceipt.IsVisible = true;
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Receives the edited values from the overlay. The user id used in the URL comes from the
        /// first entry of the stored credentials, while the budget list and the token come from the
        /// stored user. With no credentials the id stays 0 and the app goes to login.
        /// </summary>
        public async void EditReceiptSaveClicked(int receiptId, string storeName, string date, string amount, string budgetName)
        {
            try
            {
                int userId = 0;
                DataStorageService dataStorageService = new DataStorageService();

                List<string> cred = await dataStorageService
                .GetValue<List<string>>("Credentials");

                User loggedInUser = await dataStorageService
                .GetValue<User>("loggedInUser");

                if (cred != null && cred.Count > 0)
                {
                    userId = Convert.ToInt32(cred[0]);
                }

                if (userId > 0)
                {
                    // Turns the chosen budget name into an id by searching the full list (id
                    // argument 0); a name that isn't found sends budget id 0. This lookup runs
                    // before the checks below.
                    var budgetList = await _userRepo.GetBudgets(loggedInUser.UserId, 0, loggedInUser.AccessToken);
                    var budget = budgetList.Where(x => x.BudgetName == budgetName).FirstOrDefault();
                    int budgetId = budget != null ? budget.Id : 0;
                    aiLoading.IsRunning = true;

                    // The checks run in this order and stop at the first one that fails, each with
                    // its own toast: budget, store name, date, amount, then numeric amount.
                    if (string.IsNullOrWhiteSpace(budgetName))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Please select budget");
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(storeName))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in store name");
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(date))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Please select valid date!");
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(amount))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in amount");
                        return;
                    }
                    Double validAmount = 0.00;
                    // TryParse only validates here; the value sent is parsed again below as a
                    // decimal, and a throw at that step lands in the catch, which also hides the
                    // overlay.
                    if (!Double.TryParse(amount, out validAmount))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid amount.");
                        return;
                    }

                    var updateModel = new ReceiptUpdateModel
                    {
                        BudgetId = budgetId,
                        ReceiptId = receiptId,
                        DateTime = Convert.ToDateTime(date),
                        VendorName = storeName,
                        Total = Convert.ToDecimal(amount)
                    };

                    // The receipt id travels in the model body, not in the path as it does for
                    // delete.
                    string url = @"/api/user/" + userId + @"/receipt";
                    var res = await _userRepo.UpdateReceipt(url, updateModel, loggedInUser.AccessToken);

                    cvEditReceipt.IsVisible = false;

                    // The list starts over from page 1 so it shows the edited values.
                    offset = 1;
                    receipts = new ObservableCollection<ReceiptSearchResultResponse>();

                    await GetReceipts();
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                // A failed save closes the overlay, so the edits are lost and the user must open
                // the receipt again.
                cvEditReceipt.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        /// <summary>
        /// Deletes by receipt id in the URL path and reloads the list from page 1.
        /// </summary>
        public async Task EditReceiptDeleteClicked(int receiptId, string storeName, string date, string amount, string budgetName)
        {
            try
            {
                DataStorageService dataStorageService = new DataStorageService();
                User loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                int userId = loggedInUser.UserId;

                if (userId > 0)
                {
                    // The overlay and load more are hidden before the request, and the catch
                    // doesn't show them again.
                    cvEditReceipt.IsVisible = false;
                    lblLoadMoreReceipt.IsVisible = false;
                    aiLoading.IsRunning = true;

                    string url = @"/api/user/" + userId + @"/receipt/" + receiptId;
                    await _userRepo.DeleteReceipt(url, loggedInUser.AccessToken);

                    offset = 1;
                    // A new collection, shown at once, so the rows already shown are dropped even
                    // when no receipt is left.
                    receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                    lstReceipt.ItemsSource = receipts;

                    await GetReceipts();
                    aiLoading.IsRunning = false;
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public void EditReceiptCancelClicked(object sender, EventArgs e)
        {
            cvEditReceipt.IsVisible = false;
            // Shown again, except for flag "1" or "2" searches, which never offer it.
            lblLoadMoreReceipt.IsVisible = _flag != "1" && _flag != "2";
        }

        /// <summary>
        /// Only a double tap opens the editor; other gesture types do nothing. The sender is passed
        /// through as the row Grid, and because EditReceipt is async void this returns before the
        /// overlay is filled.
        /// </summary>
        private async Task GesturesContentView_GestureRecognized
        (object sender, XLabs.Forms.Behaviors.GestureResult e)
        {
            switch (e.GestureType)
            {
                case XLabs.Forms.Controls.GestureType.DoubleTap:
                    EditReceipt(sender, null);
                    break;
            }
        }

        //Show receipt
        private async void ReceiptTapped(object sender, EventArgs e)
        {
            try
            {
                // The tapped Image sits inside the row Grid, whose sixth child label holds the
                // stored receipt path.
                var row = (sender as Image).Parent as Grid;
                string path = ((row.Children)[5] as Label).Text;
                // Only the file name after the last '/' is kept and appended to the pictures base
                // address: "a/b/c.jpg" gives "c.jpg".
                string completePath = @"https://receipts.example/Content/pictures/" + path.Split('/').Last();

                await Navigation.PushAsync(new DisplayReceipt(completePath));

            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Sets the flags and column that every page request sends, then loads the list again from
        /// the first page in that order, so LOAD MORE goes on with the rows that follow.
        /// </summary>
        private async Task SortAmount()
        {
            offset = 1;

            // The amount direction starts as "asc", so the first tap sends all flags false, which
            // asks for ascending amounts, and stores "desc"; the next tap sets isAmountDesc. Both
            // branches clear the collection before loading.
            if (sortAmountDir.ToLower() == "asc")
            {
                sortAmountDir = "desc";
                isStoreNameDesc = false;
                isDateDesc = false;
                isAmountDesc = false;
                column = "Amount";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
            else
            {
                sortAmountDir = "asc";
                isStoreNameDesc = false;
                isDateDesc = false;
                isAmountDesc = true;
                column = "Amount";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
        }

        private async Task SortDate()
        {
            offset = 1;

            // The date direction starts as "desc", so the first tap asks for ascending dates even
            // though the first load already sent isDateDesc true with no column; the next tap asks
            // for descending dates again.
            if (sortDateDir.ToLower() == "desc")
            {
                sortDateDir = "asc";
                isStoreNameDesc = false;
                isDateDesc = false;
                isAmountDesc = false;
                column = "Date";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
            else
            {
                sortDateDir = "desc";
                isStoreNameDesc = false;
                isDateDesc = true;
                isAmountDesc = false;
                column = "Date";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
        }

        private async Task SortStore()
        {
            offset = 1;

            // Same toggle as amount: the first tap sends ascending by VendorName, and the next
            // sets isStoreNameDesc.
            if (sortStoreDir.ToLower() == "asc")
            {
                sortStoreDir = "desc";
                isStoreNameDesc = false;
                isDateDesc = false;
                isAmountDesc = false;
                column = "VendorName";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
            else
            {
                sortStoreDir = "asc";
                isStoreNameDesc = true;
                isDateDesc = false;
                isAmountDesc = false;
                column = "VendorName";

                receipts = new ObservableCollection<ReceiptSearchResultResponse>();
                await GetReceipts();
            }
        }

        /// <summary>
        /// Appends the page at the current offset to what is shown; GetReceipts catches its own
        /// errors, and anything that still reaches this catch is rethrown unchanged.
        /// </summary>
        private async void LoadMoreItemReceipt(object sender, EventArgs e)
        {
            try
            {
                aiLoading.IsRunning = true;
                await GetReceipts();
                aiLoading.IsRunning = false;
            }
            catch (Exception ex)
            {
                throw;
            }

            aiLoading.IsRunning = false;
        }
    }
}
