/*
 * Shows the IDs from a scanned receipt and lets the user edit the store name, amount and budget
 * date, then passes those values to an async save callback supplied by the caller. Property
 * setters write their values straight into the XAML controls. The date that gets saved lives in
 * budgetDates, which the date-picker handler and the text-changed handler keep in step with the
 * date text box; it is sent as a yyyy-MM-dd string.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiptScanResults : ContentView
    {


        #region Properties and Delegates

        /// <summary>
        /// Called by the OK button with the store name text, the date string and the amount text;
        /// while it is null, clicking OK only disables and re-enables the button.
        /// </summary>
        public OnSaveClickedDelegate OnSaveClicked { get; set; }

        public string ReceiptId
        {
            get { return _receiptId; }
            set
            {
                _receiptId = value;
                lblReceiptId.Text = ReceiptId;
            }
        }

        public string BudgetId
        {
            get { return _budgetId; }
            set
            {
                _budgetId = value;
                lblBudgetId.Text = BudgetId;
            }
        }

        public string OrderId
        {
            get { return _orderId; }
            set
            {
                _orderId = value;
                lblOrderId.Text = OrderId;
            }
        }

        public string StoreName
        {
            get { return _storeName; }
            set
            {
                _storeName = value;
                txtStoreName.Text = StoreName;
            }
        }

        public string BudgetAmount
        {
            get { return _budgetAmount; }
            set
            {
                _budgetAmount = value;
                txtAmount.Text = BudgetAmount;
            }
        }

        /// <summary>
        /// Moves the picker control only; saving reads budgetDates, not this field.
        /// </summary>
        public DateTime BudgetDate
        {
            get { return _budgetDate; }
            set
            {
                _budgetDate = value;
                dtBudgetDate.Date = _budgetDate;
            }
        }
        #endregion

        #region Local Variables
        /// <summary>
        /// The date that is saved; it is null when the text box is empty or does not parse, so the
        /// callback then gets a null date string.
        /// </summary>
        public DateTime? budgetDates;
        private string _receiptId;
        private string _budgetId;
        private string _orderId;
        private string _storeName;
        private string _budgetAmount;
        private DateTime _budgetDate = DateTime.Now;
        #endregion


        public ReceiptScanResults()
        {
            InitializeComponent();
            // A new view starts with today's date in the text box, and Convert.ToDateTime turns
            // that string back into today at midnight.
            if (string.IsNullOrWhiteSpace(txtBudgetDate.Text))
            {
                txtBudgetDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
                budgetDates = Convert.ToDateTime(txtBudgetDate.Text);
            }
            btnOk.Clicked += Save_Clicked;

        }
        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Keeps the button from starting a second save while the callback is still awaited.
            btnOk.IsEnabled = false;


            if (OnSaveClicked != null)
            {
                await OnSaveClicked(txtStoreName.Text, budgetDates?.Date.ToString("yyyy-MM-dd"), txtAmount.Text);
            }

            btnOk.IsEnabled = true;
        }

        void dtBudgetDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Skips the write when the text already shows the picked date, so the text-changed
            // handler is not run again for nothing.
            if(txtBudgetDate.Text != dtBudgetDate.Date.ToString("yyyy-MM-dd"))
            {
                txtBudgetDate.Text = dtBudgetDate.Date.ToString("yyyy-MM-dd");
                budgetDates = Convert.ToDateTime(txtBudgetDate.Text);
            }
        }

        public delegate Task OnSaveClickedDelegate(string storeName, string date, string amount);

        async void BudgetDate_Tapped(object sender, EventArgs e)
        {
            await Task.Delay(1);
            dtBudgetDate.Focus();
        }

        async void txtBudgetDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtBudgetDate.Text != string.Empty)
                {
                    CultureInfo provider = CultureInfo.InvariantCulture;
                    // Only an exact yyyy-MM-dd string in the invariant culture parses; a month
                    // written as 7 instead of 07 fails and clears budgetDates.
                    if (DateTime.TryParseExact(txtBudgetDate.Text, "yyyy-MM-dd", provider, DateTimeStyles.None, out DateTime result))
                    {
                        budgetDates = result;
                    }
                    else
                    {
                        budgetDates = null;
                    }
                }
                else
                {
                    budgetDates = null;
                }
            }
            catch (Exception)
            {
                budgetDates = null;
            }
        }
    }
}
