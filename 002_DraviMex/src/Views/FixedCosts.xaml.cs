/*
 * Shows and edits a user's fixed monthly costs on a Xamarin.Forms page. LoadScreen reads the
 * stored logged-in user, fetches the cost rows from UserRepo, and builds one label-plus-Entry
 * block per row inside slbudgets, followed by a DONE button. Each Entry's StyleId is the cost's
 * name, and the later handlers find rows by walking slbudgets and matching that StyleId, so names
 * double as keys. While the user types, AmountChanged, TextboxFocused and MonthlyTakeHomeChanges
 * keep a running total and a total-to-take-home percentage in fields and rewrite the disabled
 * total row. Popup controls drive add, rename and delete, each of which reloads the screen, and
 * DoneWithFixedCost validates the entries and saves the whole list in one call.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FixedCosts : Bases.BaseContentPage
    {
        /// <summary>
        /// Last Entry built by LoadScreen or GetFieldEntry; each build overwrites it, so it does
        /// not stay tied to any one row.
        /// </summary>
        Entry entry;
        /// <summary>
        /// Cost rows as returned by GetFixedCost. LoadScreen reads index 0 as the take-home pay and
        /// index 1 as the total, and DoneWithFixedCost writes the edited values back into these
        /// same objects before saving the list.
        /// </summary>
        private List<Model.FixedCosts> fixedCosts = new List<Model.FixedCosts>();
        UserRepo _userRepo = null;
        DateTime curDate = DateTime.Now;
        /// <summary>
        /// Value the row being edited held at focus or at its previous change; AmountChanged
        /// subtracts it from the running total before adding the new value.
        /// </summary>
        double lastFocusedTextboxValue = 0;
        /// <summary>
        /// Running total of fixed costs, seeded from the stored total in LoadScreen and then moved
        /// by each change in AmountChanged. DoneWithFixedCost compares the take-home pay against
        /// it.
        /// </summary>
        double lastTotalFixedAmount = 0;
        /// <summary>
        /// Total as a percentage of take-home pay, last computed by LoadScreen, AmountChanged or
        /// MonthlyTakeHomeChanges; the done popup shows 100 minus this value.
        /// </summary>
        double lastCalculatedPercentage = 0;
        /// <summary>
        /// Holds the take-home pay and total as strings; MonthlyTakeHomeChanges updates the
        /// take-home so AmountChanged divides by the newest value.
        /// </summary>
        DraviMex.Model.FixedCosts fixedCost = null;
        List<ExpenseField> fields = null;
        List<FixedCosts> fixedCostsField = null;
        /// <summary>
        /// Calls go through ?., so a null service just skips the analytics events.
        /// </summary>
        IFirebaseAnalyticsService serviceFirebase;

        /// <summary>
        /// Wires the popup controls' events to this page's handlers; no data is loaded here, since
        /// that waits for Init.
        /// </summary>
        public FixedCosts()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            this.serviceFirebase = DependencyService.Get<IFirebaseAnalyticsService>(DependencyFetchTarget.GlobalInstance);
            // Tapping the add image only shows the add popup; the name entered there arrives in
            // AddCostSaveClicked.
            TapGestureRecognizer tgrAddBudget = new TapGestureRecognizer();
            tgrAddBudget.Tapped += async (s, e) =>
            {
                this.cvAddCost.IsVisible = true;
            };
            this.imgAddBudget.GestureRecognizers.Add(tgrAddBudget);
            this.imgAddBudget.HeightRequest = 70;
            this.imgAddBudget.WidthRequest = 70;
            this.cvAddCost.OnCancelClicked += this.AddBudgetCancelClicked;
            this.cvAddCost.OnSaveClicked += this.AddCostSaveClicked;
            this.cvEditFixedCost.OnCancelClicked += this.EditFixedCostCancelClicked;
            this.cvEditFixedCost.OnDeleteClicked += this.EditFixedCostDeleteClicked;
            this.cvEditFixedCost.OnSaveClicked += this.EditFixedCostSaveClicked;
            // The first-login info popup's Next button records on the server and locally that the
            // user has seen it.
            this.cvFixedCostInfo.OnNextClicked += this.UpdateUserFirstTimeLoggedIn;
        }

        /// <summary>
        /// Neither task is awaited, so both start side by side and Init returns once each reaches
        /// its first await.
        /// </summary>
        public override void Init()
        {
            LoadScreen();
            GetFirstLoginFlag();
        }

        #region Events

        /// <summary>
        /// Shows the info popup only when the stored flag is exactly the string "true"; a missing
        /// value or any other text hides it.
        /// </summary>
        public async Task GetFirstLoginFlag()
        {
            try
            {
                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                var IsFirsttimeLogin = await dataStorageService.GetValue<string>("isFirstTimeLogin");
                if (IsFirsttimeLogin == "true")
                {
                    this.cvFixedCostInfo.IsVisible = true;
                }
                else
                {
                    this.cvFixedCostInfo.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // An error only shows a toast; the popup keeps whatever visibility it had.
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Reads the user id from the first entry of the stored Credentials list. The server is
        /// updated before the local flag, so if the server call throws, the flag stays "true" and
        /// the popup returns on the next load. A non-positive id, including one from a missing or
        /// empty list, sends the user to the login page instead.
        /// </summary>
        public async Task UpdateUserFirstTimeLoggedIn()
        {
            try
            {
                this.aiLoading.IsRunning = true;
                var userId = 0;

                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                List<string> credentials = await dataStorageService.GetValue<List<string>>("Credentials");

                if (credentials != null && credentials.Count > 0)
                {
                    // Non-numeric text throws here and ends in the catch, which stops the
                    // indicator and hides the popup.
                    userId = Convert.ToInt32(credentials[0]);
                }

                if (userId > 0)
                {
                    await this._userRepo.UpdateUserFirstTimeLoggedIn(userId);
                    await dataStorageService.SaveValue<string>("isFirstTimeLogin", "false");
                    this.aiLoading.IsRunning = false;
                    this.cvFixedCostInfo.IsVisible = false;
                }
                else
                {
                    // Replaces the whole page stack with a login page; the same redirect appears
                    // in the handlers below whenever the stored user id is not positive.
                    Application.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.DarkGreen,
                        Title = "Login"
                    };
                }

            }
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                this.cvFixedCostInfo.IsVisible = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Renames every row whose name matches budgetOldName case-insensitively, saves them, logs
        /// an update event and reloads the list. The duplicate check runs before the blank-name
        /// check, and the busy indicator is cleared after the try/catch on both paths.
        /// </summary>
        private async Task EditFixedCostSaveClicked(string budgetOldName, string budgetName)
        {
            try
            {
                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                DraviMex.Model.User user = await dataStorageService.GetValue<DraviMex.Model.User>("loggedInUser");

                // Duplicate check is case-insensitive against the new name. The row being renamed
                // is no clash, so a rename that only changes letter case is taken.
                var previousFixedCostList = (await this._userRepo.GetFixedCost(user.UserId)).Where(x => x.FixedCostName.ToLower() == budgetName.ToLower() && x.FixedCostName.ToLower() != budgetOldName.ToLower()).ToList();

                // A name clash returns before anything is saved.
                if (previousFixedCostList.Count > 0)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Name is already exists, please select other name.");
                    this.aiLoading.IsRunning = false;
                    return;
                }

                if (!string.IsNullOrWhiteSpace(budgetName))
                {
                    this.aiLoading.IsRunning = true;
                    if (user.UserId > 0)
                    {
                        // Rows come fresh from the repository and LoadScreen then rebuilds from
                        // it, so amounts typed on screen but not yet saved with DONE are dropped.
                        var list = (await this._userRepo.GetFixedCost(user.UserId)).Where(x => x.FixedCostName.ToLower() == budgetOldName.ToLower()).ToList();
                        // Example: old name "Rent", new name "Housing": a stored "rent" row is
                        // matched and becomes "Housing".
                        list.ForEach(x => x.FixedCostName = budgetName);
                        await this._userRepo.EditFixedCostField(list);

                        IDictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("email", user.Email);
                        parameters.Add("date", DateTime.Now.ToString("yyyy-MM-dd"));
                        parameters.Add("fixedCostName", budgetName);
                        this.serviceFirebase?.UpdateSendEvent("update", parameters);

                        this.cvEditFixedCost.IsVisible = false;
                        await LoadScreen();
                        this.aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Saved!.");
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
                else
                {
                    this.aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please add value in budget name.");
                }
            }
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

            this.aiLoading.IsRunning = false;
        }

        /// <summary>
        /// Deletes only the first row whose name matches case-insensitively, by its Id and UserId;
        /// budgetAmount is not read. If no row matches, list[0] throws and the catch shows the
        /// generic error.
        /// </summary>
        private async Task EditFixedCostDeleteClicked(string budgetName, string budgetAmount)
        {
            try
            {
                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                DraviMex.Model.User user = await dataStorageService.GetValue<DraviMex.Model.User>("loggedInUser");

                if (user.UserId > 0)
                {
                    this.aiLoading.IsRunning = true;
                    var list = (await this._userRepo.GetFixedCost(user.UserId)).Where(x => x.FixedCostName.ToLower() == budgetName.ToLower()).ToList();
                    await this._userRepo.DeleteFixedCostField(list[0].Id, list[0].UserId);
                    this.cvEditFixedCost.IsVisible = false;
                    await LoadScreen();
                    this.aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Deleted!");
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
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        private void EditFixedCostCancelClicked(object sender, EventArgs e)
        {
            this.cvEditFixedCost.IsVisible = false;
        }

        #endregion
        #region Services

        /// <summary>
        /// Rebuilds the whole list from the repository each time, so edits not yet saved with DONE
        /// are lost. It relies on the repository order: index 0 is the take-home pay and index 1
        /// the total. Fewer than two rows makes the indexing throw, and the catch shows the generic
        /// error.
        /// </summary>
        private async Task LoadScreen()
        {
            try
            {
                this.aiLoading.IsRunning = true;
                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                DraviMex.Model.User user = await dataStorageService.GetValue<DraviMex.Model.User>("loggedInUser");
                if (user.UserId > 0)
                {
                    this.aiLoading.IsRunning = true;
                    // Clearing first keeps repeated loads from stacking duplicate rows.
                    this.slbudgets.Children.Clear();
                    this.fixedCosts = await _userRepo.GetFixedCost(user.UserId);

                    var totalFixedCost = Convert.ToDouble(this.fixedCosts[1].FixedCostValue == decimal.Zero ? 0 : this.fixedCosts[1].FixedCostValue);

                    var monthlyTakeHomeFixedCost = Convert.ToDouble(this.fixedCosts[0].FixedCostValue == decimal.Zero ? 0 : this.fixedCosts[0].FixedCostValue);

                    this.fixedCost = new Model.FixedCosts();
                    this.fixedCost.TotalFixedCostExpense = totalFixedCost.ToString();
                    this.fixedCost.MonthlyTakeHomeFixedCost = monthlyTakeHomeFixedCost.ToString();

                    double savingPercentage = 0;
                    // Both must be nonzero; otherwise the percentage stays 0 instead of dividing
                    // by zero. Example: total 1500 and take-home 3000 give 1500 / 3000 * 100 = 50.
                    if (totalFixedCost != 0 && monthlyTakeHomeFixedCost != 0)
                    {
                        savingPercentage = Convert.ToDouble(this.fixedCosts[1].FixedCostValue == decimal.Zero ? 0 : this.fixedCosts[1].FixedCostValue) / Convert.ToDouble(this.fixedCosts[0].FixedCostValue == decimal.Zero ? 0 : this.fixedCosts[0].FixedCostValue) * 100;
                    }
                    // Seeds the running state that the text-change handlers then move.
                    this.lastCalculatedPercentage = savingPercentage;
                    this.lastTotalFixedAmount = totalFixedCost;

                    foreach (var fc in fixedCosts)
                    {
                        // StyleId carries the cost name, which the later loops use to find rows.
                        // The text is set before any handler is attached, so building the row
                        // fires no change event.
                        this.entry = new Entry() { Text = fc.FixedCostValue.ToString(), Keyboard = Keyboard.Numeric, StyleId = fc.FixedCostName };
                        if (this.entry.StyleId == "Total Fixed Expense")
                        {
                            // The total row gets the percentage suffix, e.g. "1500 (50%)", which
                            // DoneWithFixedCost later splits off again.
                            this.slbudgets.Children.Add(GetCostLayout(this.entry, fc.FixedCostName, $" ({Math.Round(savingPercentage, 2)}%)", fc.IsDeletable));
                        }
                        else
                        {
                            this.slbudgets.Children.Add(GetCostLayout(this.entry, fc.FixedCostName, "", fc.IsDeletable));
                        }

                        // Take-home pay only recalculates the percentage and the total gets no
                        // handler; every other row, Saving Goal included, feeds the running total
                        // through AmountChanged, with the focus handler recording its starting
                        // value.
                        if (this.entry.StyleId == "Monthly Take Home Pay")
                        {
                            this.entry.TextChanged -= MonthlyTakeHomeChanges;
                            this.entry.TextChanged += MonthlyTakeHomeChanges;
                        }
                        else if (this.entry.StyleId != "Total Fixed Expense")
                        {
                            this.entry.TextChanged -= AmountChanged;
                            this.entry.TextChanged += AmountChanged;

                            this.entry.Focused -= TextboxFocused;
                            this.entry.Focused += TextboxFocused;
                        }

                    }

                    // Walks each row block and disables the total's Entry so it only changes
                    // through the handlers. Every child of slbudgets is a StackLayout at this
                    // point, which the cast relies on.
                    foreach (var item in this.slbudgets.Children)
                    {
                        foreach (View children in ((StackLayout)item).Children)
                        {
                            if (children.StyleId == "Monthly Take Home Pay")
                            {
                                Entry entry = (Entry)children;
                            }

                            if (children.StyleId == "Total Fixed Expense")
                            {
                                ((Entry)children).IsEnabled = false;
                            }
                        }
                    }

                    // The DONE button sits in its own layout, appended last; its Button has no
                    // StyleId, so the name-matching loops pass over it.
                    StackLayout sl = new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical
                    };

                    Button btnDoneWithFixedCost = new Button() { Text = "DONE WITH FIXED COSTS", TextColor = Color.White, BackgroundColor = Color.Orange };
                    btnDoneWithFixedCost.Clicked += this.DoneWithFixedCost;

                    sl.Children.Add(btnDoneWithFixedCost);
                    this.slbudgets.Children.Add(sl);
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
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

            // Runs after both the success and the error path, so the indicator stops either way.
            this.aiLoading.IsRunning = false;
        }

        /// <summary>
        /// Builds a numeric Entry keyed by the row's Id rather than its name, and stores it in the
        /// entry field as well as returning it.
        /// </summary>
        private Entry GetFieldEntry(int index, DraviMex.Model.FixedCosts fixedCosts)
        {
            this.entry = new Entry() { Text = fixedCosts.FixedCostValue.ToString(), Keyboard = Keyboard.Numeric, StyleId = fixedCosts.Id.ToString() };
            return entry;
        }

        /// <summary>
        /// Builds one row block: an optional hint label, a line with the name and, for rows that
        /// cannot be deleted, a lock icon, then the amount Entry. isDeleted carries the row's
        /// IsDeletable flag from LoadScreen, so true means deletable. A non-blank
        /// savingPercentageText is appended to the Entry's text and adds the hint.
        /// </summary>
        private StackLayout GetCostLayout(Entry txtAmount, string name, string savingPercentageText = "", bool isDeleted = false)
        {
            StackLayout stackLayoutMain = new StackLayout() { Orientation = StackOrientation.Vertical };
            if (Device.RuntimePlatform == "iOS")
            {
                stackLayoutMain.Padding = new Thickness(0, 5, 0, 5);
            }
            Label lblName = new Label() { Text = name, TextColor = Color.Black };
            txtAmount.TextColor = Color.Gray;
            // Create a TapGestureRecognizer.
            TapGestureRecognizer tgrEditFixedCost = new TapGestureRecognizer();
            // The lambda captures txtAmount, so the popup shows the Entry's text at tap time,
            // including edits not yet saved.
            tgrEditFixedCost.Tapped += async (s, e) =>
            {
                // Handle the tap
                this.cvEditFixedCost.BudgetAmount = txtAmount.Text;
                this.cvEditFixedCost.BudgetName = name;
                // The delete button is offered only for deletable rows.
                if (isDeleted)
                {
                    cvEditFixedCost.BtnDelete = true;
                }
                else
                {
                    cvEditFixedCost.BtnDelete = false;
                }
                this.cvEditFixedCost.IsVisible = true;
            };
            // Every row but the take-home pay and the total opens the rename/delete popup.
            if (name != "Monthly Take Home Pay" && name != "Total Fixed Expense")
            {
                lblName.GestureRecognizers.Add(tgrEditFixedCost);
            }

            StackLayout nest = new StackLayout() { Orientation = StackOrientation.Horizontal };
            nest.HorizontalOptions = LayoutOptions.FillAndExpand;
            nest.Children.Add(lblName);

            // Non-deletable rows get a lock icon whose tap explains that they can be renamed but
            // not deleted.
            if (!isDeleted)
            {
                Image imgInfo = new Image() { Source = "LockImage.png" };
                if (Device.RuntimePlatform == "iOS")
                {
                    imgInfo.HeightRequest = 20;
                    imgInfo.WidthRequest = 25;
                }
                else
                {
                    imgInfo.HeightRequest = 15;
                    imgInfo.WidthRequest = 20;
                }
                TapGestureRecognizer tgrInfo = new TapGestureRecognizer();
                tgrInfo.Tapped += async (s, e) =>
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("This expense cannot be deleted, but it can be renamed. Only those without a lock icon can be deleted.");
                };
                imgInfo.GestureRecognizers.Add(tgrInfo);
                nest.Children.Add(imgInfo);
            }
            // Only the total row passes a suffix, so only it gets the hint, and e.g. "1500"
            // becomes "1500 (50%)".
            if (!string.IsNullOrWhiteSpace(savingPercentageText))
            {
                Label txtSavingPercentageText = new Label() { Text = "The percentage below should be around 50%", Margin = new Thickness(0, 5, 0, 5) };
                txtSavingPercentageText.TextColor = Color.Black;
                stackLayoutMain.Children.Add(txtSavingPercentageText);
                txtAmount.Text = txtAmount.Text + savingPercentageText;
            }

            stackLayoutMain.Children.Add(nest);
            stackLayoutMain.Children.Add(txtAmount);

            return stackLayoutMain;
        }

        /// <summary>
        /// Adds a new named cost for the user, logs an insert event and reloads the list. The busy
        /// indicator is turned off before LoadScreen, which turns it on again for the reload.
        /// </summary>
        public async Task AddCostSaveClicked(string budgetName)
        {
            try
            {
                DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                DraviMex.Model.User user = await dataStorageService.GetValue<DraviMex.Model.User>("loggedInUser");
                // Same case-insensitive uniqueness rule as rename. A null name matches nothing and
                // gets the empty-name message below.
                var previousFixedCostList = (await this._userRepo.GetFixedCost(user.UserId)).Where(x => x.FixedCostName.ToLower() == budgetName?.ToLower()).ToList();

                // A name clash returns before anything is saved, leaving the add popup open.
                if (previousFixedCostList.Count > 0)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Name is already exists, please select other name.");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(budgetName))
                {
                    if (user.UserId > 0)
                    {
                        this.aiLoading.IsRunning = true;
                        // Only the name and the user id are passed.
                        await _userRepo.AddFixedCostField(budgetName, user.UserId);

                        IDictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("email", user.Email);
                        parameters.Add("date", DateTime.Now.ToString("yyyy-MM-dd"));
                        parameters.Add("fixedCostName", budgetName);
                        this.serviceFirebase?.InsertSendEvent("insert", parameters);

                        this.cvAddCost.IsVisible = false;
                        DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Saved!");
                        this.aiLoading.IsRunning = false;
                        await LoadScreen();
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
                else
                {
                    this.aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please add value in budget name.");
                }
            }
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                this.cvAddCost.IsVisible = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        public void AddBudgetCancelClicked(object sender, EventArgs e)
        {
            this.cvAddCost.IsVisible = false;
        }

        /// <summary>
        /// Keeps the running total in step with one row's edits by subtracting the value recorded
        /// at focus or at the previous change, then adding the new one. Example: total 1500,
        /// focused row 300, typed to 3000: 1500 - 300 + 3000 = 4200, and the recorded value becomes
        /// 3000; deleting back to 300 gives 4200 - 3000 + 300 = 1500.
        /// </summary>
        public void AmountChanged(object sender, EventArgs e)
        {
            try
            {
                var txt = sender as Entry;
                // Blank becomes "0", so the check below always passes and clearing a row removes
                // its value from the total.
                string txtChangedValue = string.IsNullOrWhiteSpace(txt.Text) ? "0" : txt.Text;
                if (!string.IsNullOrWhiteSpace(txtChangedValue))
                {
                    double amount = 0;
                    if (double.TryParse(txtChangedValue, out amount))
                    {
                        // The take-home pay is the divisor for the percentage. A take-home of 0
                        // makes the percentage infinite or NaN rather than throwing.
                        double monthlyTakeHome = Convert.ToDouble(this.fixedCost.MonthlyTakeHomeFixedCost == "" ? "0" : this.fixedCost.MonthlyTakeHomeFixedCost);
                        this.lastTotalFixedAmount -= this.lastFocusedTextboxValue;
                        this.lastTotalFixedAmount += amount;
                        this.lastFocusedTextboxValue = amount;
                        var savingPercentage = (this.lastTotalFixedAmount / monthlyTakeHome) * 100;
                        this.lastCalculatedPercentage = savingPercentage;

                        // Rewrites the total row's text and refreshes the done popup's remaining
                        // amount and percentage from the take-home Entry.
                        foreach (var item in this.slbudgets.Children)
                        {
                            foreach (View children in ((StackLayout)item).Children)
                            {
                                if (children.StyleId == "Total Fixed Expense")
                                {
                                    ((Entry)children).Text = $"{Math.Round(this.lastTotalFixedAmount, 2)} ({Math.Round(savingPercentage, 2)}%)";
                                }

                                if (children.StyleId == "Monthly Take Home Pay")
                                {
                                    Entry entry = (Entry)children;
                                    // Example: take-home 3000, total 1500, percentage 50: Amount
                                    // 1500 and Percentage 50.
                                    this.cvDoneCost.Amount = Convert.ToDouble(entry.Text) - (lastTotalFixedAmount);
                                    this.cvDoneCost.Percentage = (100 - Math.Round(lastCalculatedPercentage, 2));
                                    this.cvDoneCost.SetText();
                                }
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please enter valid amount");
                    }
                }
            }
            catch (Exception ex)
            {
                this.aiLoading.IsRunning = false;
                this.cvAddCost.IsVisible = false;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Recomputes the percentage against a new take-home value, keeping the current running
        /// total. Example: total 1500 and take-home typed as 2000 give 1500 / 2000 * 100 = 75,
        /// shown as "1500 (75%)". Blank or unreadable text shows a toast and leaves the stored
        /// take-home unchanged.
        /// </summary>
        public void MonthlyTakeHomeChanges(object sender, EventArgs e)
        {
            var txt = sender as Entry;
            string txtChangedValue = txt.Text;
            if (!string.IsNullOrWhiteSpace(txtChangedValue))
            {
                double monthlyTakeHome = 0;
                if (double.TryParse(txtChangedValue, out monthlyTakeHome))
                {
                    // The running total that AmountChanged keeps, so edits made since the load count.
                    double totalFixedExpense = this.lastTotalFixedAmount;
                    // Stored so later AmountChanged calls divide by this new take-home value.
                    this.fixedCost.MonthlyTakeHomeFixedCost = txtChangedValue;
                    var savingPercentage = (totalFixedExpense / monthlyTakeHome) * 100;
                    this.lastCalculatedPercentage = savingPercentage;
                    foreach (var item in this.slbudgets.Children)
                    {
                        foreach (View children in ((StackLayout)item).Children)
                        {
                            if (children.StyleId == "Total Fixed Expense")
                            {
                                ((Entry)children).Text = $"{totalFixedExpense} ({Math.Round(savingPercentage, 2)}%)";
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please enter valid amount");
                }
            }
            else
            {
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please enter valid amount");
            }
        }

        public void TextboxFocused(object sender, EventArgs e)
        {
            var txt = sender as Entry;
            // Records the row's value before editing starts, for the subtract-then-add step in
            // AmountChanged. Blank or unreadable text, such as a lone minus sign, counts as 0.
            double.TryParse(txt.Text, out this.lastFocusedTextboxValue);
        }

        /// <summary>
        /// Copies each Entry's text into the matching FixedCosts object, checks the values, and
        /// only when all checks pass saves the whole list and shows the done popup. The objects are
        /// updated before the checks, so a refused save still leaves the edited values in
        /// fixedCosts. cvDoneCost is disabled while this runs and re-enabled on both paths.
        /// </summary>
        private async void DoneWithFixedCost(object sender, EventArgs e)
        {
            try
            {
                this.cvDoneCost.IsEnabled = false;
                double monthlyTakeHome = 0;
                double savingGoal = 0;
                var isTakeHomeValid = true;
                var isSavingGoalValid = true;

                var monthlyTakeHomeText = string.Empty;

                // For every cost, every row block is searched for an Entry whose StyleId equals
                // that cost's name.
                foreach (var fixedCost in this.fixedCosts)
                {
                    foreach (var item in this.slbudgets.Children)
                    {
                        foreach (var field in ((StackLayout)item).Children)
                        {
                            if (field.StyleId == fixedCost.FixedCostName)
                            {
                                if (field.StyleId == "Monthly Take Home Pay")
                                {
                                    isTakeHomeValid = double.TryParse((((Entry)field).Text), out monthlyTakeHome);

                                    // A blank or unreadable amount is 0 here and is refused by the checks below.
                                    fixedCost.FixedCostValue = Convert.ToDecimal(monthlyTakeHome);
                                    monthlyTakeHomeText = ((Entry)field).Text;
                                }
                                else if (field.StyleId == "Total Fixed Expense")
                                {
                                    // Example: "1500 (50%)" splits into "1500 ", "50%" and ""; the
                                    // trailing space in the first part is accepted by both parses.
                                    var txt = ((Entry)field).Text.Split('(', ')');
                                    // The total shares isSavingGoalValid and savingGoal with "Saving Goal".
                                    // Whichever of the two is visited later decides the checks
                                    // below.
                                    isSavingGoalValid = double.TryParse(txt[0], out savingGoal);

                                    fixedCost.FixedCostValue = Convert.ToDecimal(txt[0]);
                                }
                                else if (field.StyleId == "Saving Goal")
                                {
                                    isSavingGoalValid = double.TryParse((((Entry)field).Text), out savingGoal);

                                    fixedCost.FixedCostValue = Convert.ToDecimal(((Entry)field).Text);
                                }
                                else if (field.StyleId == fixedCost.FixedCostName)
                                {
                                    // A blank cost counts as 0, as in AmountChanged.
                                    fixedCost.FixedCostValue = Convert.ToDecimal(string.IsNullOrWhiteSpace(((Entry)field).Text) ? "0" : ((Entry)field).Text);
                                }
                            }
                        }
                    }
                }

                // The first failing check shows its toast: take-home readable, take-home above 0,
                // total or saving goal readable and above 0, then take-home at least the running
                // total. Example: take-home 1400 with a running total of 1500 is refused.
                if (!isTakeHomeValid)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please enter valid monthly take home amount.");
                }
                else if (monthlyTakeHome <= 0)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Monthly take home amount must be greater than 0.");
                }
                else if (!isSavingGoalValid)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Please enter valid saving goal amount.");
                }
                else if (savingGoal <= 0)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Saving goal amount must be greater than 0.");
                }
                else if (monthlyTakeHome < this.lastTotalFixedAmount)
                {
                    DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("Monthly take home amount must be greater than fixed cost.");
                }
                else
                {
                    DraviMex.Common.DataStorageService dataStorageService = new DraviMex.Common.DataStorageService();
                    DraviMex.Model.User user = await dataStorageService.GetValue<DraviMex.Model.User>("loggedInUser");
                    if (user.UserId > 0)
                    {
                        // The full list, take-home pay and total included, goes to the repository
                        // in one call.
                        await _userRepo.EditFixedCostField(this.fixedCosts);
                        // Uses the take-home text read above; example: 3000 and a total of 1500
                        // give an Amount of 1500.
                        this.cvDoneCost.Amount = Convert.ToDouble(monthlyTakeHomeText) - (lastTotalFixedAmount);
                        this.cvDoneCost.Percentage = (100 - Math.Round(lastCalculatedPercentage, 2));
                        this.cvDoneCost.SetText();
                        this.cvDoneCost.IsVisible = true;
                        // The popup's click-here action hides it again through OnClickHereClicked.
                        this.cvDoneCost.OnClickHereClicked += OnClickHereClicked;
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
                this.cvDoneCost.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.cvDoneCost.IsEnabled = true;
                DependencyService.Get<IToastMessage>(DependencyFetchTarget.GlobalInstance).DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Hides the done popup; attached in DoneWithFixedCost after a successful save.
        /// </summary>
        private void OnClickHereClicked()
        {
            this.cvDoneCost.IsVisible = false;

        }

        #endregion
    }
}
