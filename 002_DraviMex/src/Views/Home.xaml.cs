/*
 * Builds the home tab that shows the logged-in user's month-to-date variable spending: one summary
 * row for the month, then one row per budget. Each row has a colored progress bar and a ratio text
 * that is split on '/'. Loading runs through GetBudgets, which reads the stored user and fetches
 * expenses, budget fields and unmarked money from UserRepo. It then rebuilds slMonthTotalContainer
 * and may show a warning dialog. The add and edit budget dialogs raise delegates that this page
 * handles by calling UserRepo and then reloading through GetBudgets. Tapping a bar opens
 * BudgetHistory; when the stored user has no positive UserId, the handlers replace the app root
 * with a login page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.Common;
using DraviMex.Model;
using Xamarin;
using DraviMex.Bases;
using DraviMex.Repositories;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : BaseContentPage
    {
        /// <summary>
        /// Set from outside before Init runs. Init reads it once to show the back-to-shop-list link
        /// with a smaller add-expense font, then resets it to false, so the link appears only for
        /// the next Init after it is set.
        /// </summary>
        public bool displayLinkForBackToShopList = false;
        /// <summary>
        /// Created in the constructor and shared by every handler for all repository calls.
        /// </summary>
        UserRepo _userRepo = null;
        DateTime curDate = DateTime.Now;
        public Home()
        {
            InitializeComponent();
            _userRepo = new UserRepo();

            // The header date uses the month abbreviation, two-digit day and four-digit year of
            // the device clock at construction; Init does not refresh it.
            String strText = DateTime.Now.ToString("MMM dd, yyyy");
            lblTodayDate.Text = "Variable Spending Summary (" + strText + ")";

            // Init starts the first load here, before the dialog delegates below are subscribed;
            // loading uses only controls already created by InitializeComponent.
            Init();

            lblTodayDate.FontAttributes = FontAttributes.Bold;
            lblTodayDate.FontSize = 15;

            // The edit dialog reports cancel, delete and save through its own delegates. Each one
            // is routed to a handler below that hides the dialog, and delete and save also reload
            // the list.
            cvEditBudget.OnCancelClicked += new EditBudget.OnCancelClickedDelegate(EditBudgetCancelClicked);
            cvEditBudget.OnDeleteClicked += new EditBudget.OnDeleteClickedDelegate(EditBudgetDeleteClicked);
            cvEditBudget.OnSaveClicked += new EditBudget.OnSaveClickedDelegate(EditBudgetSaveClicked);


            var gAddBudget = new TapGestureRecognizer();
            // Tapping the add image only shows the dialog; saving is handled by
            // AddBudgetSaveClicked.
            gAddBudget.Tapped += async (s, e) => {
                cvAddBudget.IsVisible = true;
            };

            // The budget warning stays visible until this tap, because GetBudgets only ever sets
            // it visible and never hides it.
            gDismissDialog.Tapped += async (s, e) => {
                cvBudgetWarning.IsVisible = false;
            };

            imgAddBudget.GestureRecognizers.Add(gAddBudget);

            imgAddBudget.HeightRequest = 70;
            imgAddBudget.WidthRequest = 70;

            cvAddBudget.OnCancelClicked += new AddBudget.OnCancelClickedDelegate(AddBudgetCancelClicked);
            cvAddBudget.OnSaveClicked += new AddBudget.OnSaveClickedDelegate(AddBudgetSaveClicked);
        }
        /// <summary>
        /// Refreshes the page: it sets the back link and font size from the flag, starts
        /// GetBudgets, and clears the flag.
        /// </summary>
        public override void Init()
        {

            if (displayLinkForBackToShopList)
            {
                lbAddExpense.FontSize = 12;
                lblBackToShopList.IsVisible = true;
            }
            else
            {
                lbAddExpense.FontSize = 14;
                lblBackToShopList.IsVisible = false;
            }
            // GetBudgets is not awaited, so Init returns once the load reaches its first await,
            // and the flag is reset while the data is still loading.
            GetBudgets();
            displayLinkForBackToShopList = false;
        }
        /// <summary>
        /// Rebuilds the list from scratch. The container is cleared first, so calling it again
        /// after an add, edit or delete replaces the rows instead of appending to them. Any
        /// exception, whether from storage, the repository or the ratio parsing, ends in a generic
        /// error toast with the spinner stopped.
        /// </summary>
        async Task GetBudgets()
        {
            try
            {
                aiLoading.IsRunning = true;
                slMonthTotalContainer.Children.Clear();




                // Today's date as yyyy-MM-dd is passed with the user id to GetVariableExpenses.
                String dateNew = DateTime.Now.ToString("yyyy-MM-dd");
                DataStorageService ds = new DataStorageService();
                User loggedInUser = await ds.GetValue<User>("loggedInUser");
                // Nothing is loaded for a non-positive UserId; the spinner is still stopped after
                // the try block.
                if (loggedInUser.UserId > 0)
                {
                    String lblTitle = String.Empty;
                    //Running month 
                    String mainBudgetRatio = String.Empty;
                    double mainBudgetRatioValue = 0;

                    VariableExpense variableExpense = await _userRepo.GetVariableExpenses(loggedInUser.UserId, dateNew);

                    // The fields are round-tripped through JSON, so whatever GetBudgetFields
                    // returns is converted into a List<Field> by matching property names.
                    List<Field> fields = JsonConvert.DeserializeObject<List<Field>>
                        (JsonConvert.SerializeObject(await _userRepo.GetBudgetFields(loggedInUser)));

                    // With both results, the month row is followed by one row per matched budget.
                    // With expenses only, just the month row is drawn. With no expenses, no rows
                    // are drawn, but unmarked money is still shown.
                    if ((variableExpense != null) && (fields != null))
                    {
                        // The month row is titled with the month abbreviation plus MTD and uses id
                        // 0 and isMonthBudget true, so it gets no edit icon and its bar opens the
                        // monthly history.
                        lblTitle = DateTime.Now.ToString("MMM") + " MTD";
                        mainBudgetRatioValue = Convert.ToDouble(variableExpense.PercentExpense);
                        mainBudgetRatio = variableExpense.TotalRatio;

                        slMonthTotalContainer.Children.Add(GetLayoutForBudget(lblTitle, 0, mainBudgetRatioValue, mainBudgetRatio, true));

                        for (int i = 0; i < variableExpense.BudgetExpenses.Count; i++)
                        {
                            String name = variableExpense.BudgetExpenses[i].Budget;//available budget group by month
                            // Each expense row is matched to a budget field by name, skipping
                            // deleted fields. A row that no field matches (its budget deleted or
                            // renamed) is not drawn; the rows after it still are.
                            Field fl = fields.FirstOrDefault(t => !t.IsDeleted && t.FieldName == name);//user budget whole details
                            if (fl == null)
                            {
                                continue;
                            }
                            // Expense is treated as a percentage; GetLayoutForBudget divides it by
                            // 100 for the bar.
                            double percentage = Convert.ToDouble(variableExpense.BudgetExpenses[i].Expense);
                            string valueText = variableExpense.BudgetExpenses[i].Ratio;

                            long budgetId = fl.Id;

                            slMonthTotalContainer.Children.Add(
                                        GetLayoutForBudget(name, budgetId, percentage, valueText)
                                        );
                        }
                    }
                    else if (variableExpense != null)
                    {
                        lblTitle = DateTime.Now.ToString("MMM") + " MTD";
                        mainBudgetRatioValue = Convert.ToDouble(variableExpense.PercentExpense);
                        mainBudgetRatio = variableExpense.TotalRatio;

                        slMonthTotalContainer.Children.Add(GetLayoutForBudget(lblTitle, 0, mainBudgetRatioValue, mainBudgetRatio, true));
                    }
                    // Unmarked money is fetched whenever the user id is positive, whichever branch
                    // above ran.
                    UnmarkedAmount unmarkedMoney = await _userRepo.GetUnmarkedMoney(loggedInUser.UserId);
                    lblUnmarked.Text = "Unmarked money (Potential Savings): " + unmarkedMoney.UnmarkedMoney;
                    // The warning check runs only when the month ratio is present and the unmarked
                    // text contains '('. Example: ratio 300/1000 and unmarked text starting 800(
                    // give remaining 1000 - 800 = 200, and 300 > 200 shows the warning. With 200(
                    // the remaining amount is 800, so no warning appears.
                    if (!string.IsNullOrWhiteSpace(mainBudgetRatio))
                    {
                        string[] arr = mainBudgetRatio.Split('/');

                        // double.Parse throws on a part that is not a number, and a ratio without
                        // '/' makes arr[1] throw; both cases land in the catch below.
                        double leftRatio = double.Parse(arr[0]);
                        double rightFraction = double.Parse(arr[1]);

                        string currentAmount = unmarkedMoney.UnmarkedMoney;

                        if (currentAmount.Contains("("))
                        {
                            int index = currentAmount.IndexOf("(");
                            // Only the text before the first '(' is parsed as the amount.
                            string finalAmountStr = currentAmount.Substring(0, index);
                            double remainingAmount = rightFraction - double.Parse(finalAmountStr);

                            if (leftRatio > remainingAmount)
                            {
                                cvBudgetWarning.IsVisible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
            aiLoading.IsRunning = false;
        }
        /// <summary>
        /// The add-expense control stays disabled while the user is read and AddExpense is pushed.
        /// It is re-enabled both after the push returns and in the catch. With a non-positive
        /// UserId, nothing is pushed.
        /// </summary>
        public async void AddExpenseManully(object sender, EventArgs e)
        {
            try
            {
                lbAddExpense.IsEnabled = false;
                DataStorageService ds = new DataStorageService();
                User loggedInUser = await ds.GetValue<User>("loggedInUser");

                if (loggedInUser.UserId > 0)
                {
                    await Navigation.PushAsync(new AddExpense(loggedInUser.UserId));
                }
                lbAddExpense.IsEnabled = true;
            }
            catch (Exception ex)
            {
                lbAddExpense.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        /// <summary>
        /// The amount is validated before the name, so an empty or non-numeric amount reports
        /// Invalid amount even when the name is also empty. The repository receives the original
        /// amount string, not dblAmount.
        /// </summary>
        public async Task AddBudgetSaveClicked(String budgetName, String budgetAmount)
        {
            try
            {
                aiLoading.IsRunning = true;

                double dblAmount = 0;
                if (!double.TryParse(budgetAmount, out dblAmount))
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Invalid amount.");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(budgetName) && !string.IsNullOrWhiteSpace(budgetAmount))
                {
                    DataStorageService ds = new DataStorageService();
                    User loggedInUser = await ds.GetValue<User>("loggedInUser");

                    if (loggedInUser.UserId > 0)
                    {
                        await _userRepo.AddBudget(loggedInUser, budgetName, budgetAmount);
                        // GetBudgets is started without awaiting, so the dialog closes and Saved!
                        // shows while the list is still reloading.
                        GetBudgets();

                        aiLoading.IsRunning = false;
                        cvAddBudget.IsVisible = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");
                        return;
                    }
                    else
                    {
                        // A non-positive UserId replaces the whole navigation stack with a new
                        // login page.
                        Application.Current.MainPage = new NavigationPage(new MainPage())
                        {
                            BarBackgroundColor = Color.DarkGreen,
                            Title = "Login"
                        };
                    }
                }
                else
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in budget name and amount.");
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                cvAddBudget.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        public void AddBudgetCancelClicked(object sender, EventArgs e)
        {
            cvAddBudget.IsVisible = false;
        }
        /// <summary>
        /// This handler checks for an empty name and amount before parsing the amount.
        /// Convert.ToInt32 throws OverflowException for an id outside the int range, which ends in
        /// the catch and closes the dialog.
        /// </summary>
        public async void EditBudgetSaveClicked(long budgetId, String budgetOldName, String budgetName, String budgetAmount)
        {
            try
            {

                aiLoading.IsRunning = true;

                if (!string.IsNullOrWhiteSpace(budgetName) && !string.IsNullOrWhiteSpace(budgetAmount))
                {
                    double dblAmount = 0;
                    if (!double.TryParse(budgetAmount, out dblAmount))
                    {
                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Invalid amount.");
                        return;
                    }

                    DataStorageService ds = new DataStorageService();
                    User loggedInUser = await ds.GetValue<User>("loggedInUser");

                    if (loggedInUser.UserId > 0)
                    {
                        await _userRepo.EditBudget(loggedInUser.UserId, Convert.ToInt32(budgetId), budgetName, budgetAmount);
                        // The dialog is hidden before the awaited reload, so Saved! appears only
                        // after the rows have been rebuilt.
                        cvEditBudget.IsVisible = false;
                        await GetBudgets();

                        aiLoading.IsRunning = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage("Saved!");
                        return;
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
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please add value in budget name and amount.");
                }
            }
            catch (Exception ex)
            {
                aiLoading.IsRunning = false;
                cvEditBudget.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        /// <summary>
        /// Hides the edit dialog and shows the spinner before deleting, then awaits the reload, so
        /// the deleted budget's row is gone when the spinner stops. The id is narrowed with
        /// Convert.ToInt32, as in the edit handler.
        /// </summary>
        public async Task EditBudgetDeleteClicked(long budgetId, String budgetName)
        {
            try
            {
                DataStorageService ds = new DataStorageService();
                User loggedInUser = await ds.GetValue<User>("loggedInUser");

                if (loggedInUser.UserId > 0)
                {
                    cvEditBudget.IsVisible = false;

                    aiLoading.IsRunning = true;

                    await _userRepo.DeleteBudget(Convert.ToInt32(budgetId), loggedInUser.UserId);
                    await GetBudgets();
                    aiLoading.IsRunning = false;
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
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }
        public void EditBudgetCancelClicked(object sender, EventArgs e)
        {
            cvEditBudget.IsVisible = false;
        }
        /// <summary>
        /// Opens BudgetHistory either for a budget name or, with isBudget false, for the month
        /// summary. It has no error handling of its own, so any exception passes to the tap handler
        /// that awaited it.
        /// </summary>
        async Task SeekBarClicked(String budgetName, bool isBudget)
        {
            DataStorageService ds = new DataStorageService();
            User loggedInUser = await ds.GetValue<User>("loggedInUser");

            if (loggedInUser.UserId > 0)
            {

                await Navigation.PushAsync(new BudgetHistory(budgetName, isBudget, loggedInUser.UserId));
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
        /// <summary>
        /// Builds one row: a header holding the name, an edit icon for non-month rows and the ratio
        /// text aligned right, placed above a tappable progress bar. percentage is on a 0-100
        /// scale, and the edit tap captures budgetId and budgetValueText.
        /// </summary>
        StackLayout GetLayoutForBudget(String budgetName, long budgetId, double percentage, String budgetValueText, bool isMonthBudget = false)
        {

            StackLayout slHolder = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 20, 0, 0)
            };

            StackLayout slHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout slNameHolder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            StackLayout slHolderBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            CustomProgressBar customProgressBar = new CustomProgressBar();

            // The bar color follows the fraction: 60 gives 0.6 (green), 90 gives 0.9 (yellow) and
            // 120 gives 1.2 (red). A negative value also falls to red, because it fails both
            // earlier ranges.
            var progress = percentage / 100;
            customProgressBar.Margin = new Thickness(0, 10, 0, 0);
            customProgressBar.HorizontalOptions = LayoutOptions.Center;
            // InputTransparent lets taps on the bar reach the recognizer on slHolderBar.
            customProgressBar.InputTransparent = true;
            customProgressBar.Progress = progress;
            if (progress >= 0 && progress <= .75)
            {
                customProgressBar.ForegroundColor = Color.FromHex("#006622");
            }
            else if (progress > .75 && progress <= 1)
            {
                customProgressBar.ForegroundColor = Color.FromHex("#ffcc00");
            }
            else
            {
                customProgressBar.ForegroundColor = Color.FromHex("#e60000");
            }
            customProgressBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            slHolderBar.Children.Add(customProgressBar);

            var gSeekBarClicked = new TapGestureRecognizer();
            // The month row opens history under a fixed title with isBudget false; budget rows
            // pass their own name with isBudget true.
            gSeekBarClicked.Tapped += async (s, e) => {
                if (isMonthBudget)
                {
                    await SeekBarClicked("Variable Spending Summary by month", false);
                }
                else
                {
                    await SeekBarClicked(budgetName, true);
                }
            };

            slHolderBar.GestureRecognizers.Add(gSeekBarClicked);

            Label lbl = new Label
            {
                Text = budgetName,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };

            slNameHolder.Children.Add(lbl);

            if (!isMonthBudget)
            {
                Image imgEdit = new Image { Source = "Pencil.png" };

                // The pencil is 25 wide and 20 high on iOS, and 20 wide and 15 high elsewhere.
                if (Device.RuntimePlatform == "iOS")
                {
                    imgEdit.HeightRequest = 20;
                    imgEdit.WidthRequest = 25;
                }
                else
                {
                    imgEdit.HeightRequest = 15;
                    imgEdit.WidthRequest = 20;
                }

                var gEditBudget = new TapGestureRecognizer();
                gEditBudget.Tapped += async (s, e) =>
                {
                    cvEditBudget.IsVisible = true;
                    cvEditBudget.BudgetName = budgetName;

                    // The edit dialog is prefilled with the part after '/' as the amount; for
                    // 250/400 that is 400. A text without '/' throws here, inside the tap handler
                    // rather than inside the GetBudgets catch.
                    string[] arr = budgetValueText.Split('/');

                    string amount = arr[1];

                    cvEditBudget.BudgetAmount = amount;
                    cvEditBudget.BudgetId = budgetId;
                };

                imgEdit.GestureRecognizers.Add(gEditBudget);
                slNameHolder.Children.Add(imgEdit);
            }
            slHeader.Children.Add(slNameHolder);

            Label lblCurrentBudgetValue = new Label
            {
                Text = budgetValueText,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            slHeader.Children.Add(lblCurrentBudgetValue);

            slHolder.Children.Add(slHeader);
            slHolder.Children.Add(slHolderBar);

            return slHolder;
        }
        /// <summary>
        /// Switches the grandparent TabPage to its fourth child (index 3), after setting
        /// preventNavigationToRoot. The as cast yields null when the grandparent is not a TabPage.
        /// </summary>
        void BackToShopList_Tapped(object sender, EventArgs e)
        {
            var tabpage = (this.Parent.Parent as TabPage);
            tabpage.preventNavigationToRoot = true;
            tabpage.CurrentPage = tabpage.Children[3];
        }
    }
}
