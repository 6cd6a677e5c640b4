/*
 * Shows a receipt for editing and hands the edited values back to whoever hosts the view. The host
 * fills the controls through the property setters and supplies the three delegates. Each button
 * handler reads the controls back as strings and passes them to the matching delegate. The date is
 * held in two places: the picker and budgetDates. The date handlers keep budgetDates in step with
 * the text field, and Save takes its date from budgetDates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReceipt : ContentView
    {
        /// <summary>
        /// Holds the date Save sends. It is null whenever the text field is empty or does not parse
        /// as yyyy-MM-dd, and then Save passes a null date.
        /// </summary>
        public DateTime? budgetDates;
        private int _receiptId;
        private string _storeName;
        private DateTime _date;
        private List<Model.BudgetList> _budgets;
        private Model.BudgetList _selectedBudget;
        private string _amount;
        public delegate void OnSaveClickedDelegate(int receiptId, string storeName, string date, string amount, string budgetName);
        public delegate Task OnDeleteClickedDelegate(int receiptId, string storeName, string date, string amount, string budgetName);
        public delegate void OnCancelClickedDelegate(object sender, EventArgs e);
        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }
        public int ReceiptId { get { return _receiptId; } set { _receiptId = value; } }
        public string StoreName
        {
            get { return _storeName; }
            set { _storeName = value; txtStoreName.Text = StoreName; }
        }
        public DateTime Date
        {
            get { return _date; }
            // The text field gets the same yyyy-MM-dd form that txtBudgetDate_TextChanged parses,
            // so a date set here can be read back into budgetDates.
            set { _date = value; dtBudgetDate.Date = Date; txtBudgetDate.Text = Date.ToString("yyyy-MM-dd"); }
        }
        public List<Model.BudgetList> Budgets
        {
            get
            {
                return this._budgets;
            }
            set
            {
                this._budgets = value;
                // The old picker items are cleared only when the new list has entries. With an
                // empty list, the existing items stay and no selection is made.
                if (_budgets.Count > 0 && prBudget != null )
                    if (prBudget.Items.Count > 0)
                        prBudget.Items.Clear();
                for (int i = 0; i < _budgets.Count; i++)
                {
                    prBudget.Items.Add(_budgets[i].BudgetName);
                }
                if (Budgets.Count > 0)
                {
                    // This re-applies the name of any budget already selected, so it survives the
                    // picker being refilled.
                    prBudget.SelectedItem = _selectedBudget?.BudgetName;
                }
            }
        }
        public Model.BudgetList SelectedBudget
        {
            get { return this._selectedBudget; }
            set
            {
                // The picker is updated and SelectedBudget change notification is raised only when
                // a different object is assigned.
                if (this._selectedBudget != value)
                {
                    this._selectedBudget = value;
                    prBudget.SelectedItem = value.BudgetName;
                    this.OnPropertyChanged("SelectedBudget");
                }
            }
        }
        public string Amount
        {
            get { return _amount; }
            set { _amount = value; txtAmount.Text = Amount; }
        }
        public EditReceipt()
        {
            InitializeComponent ();          
            btnSave.Clicked += Save_Clicked;
            btnCancel.Clicked += Cancel_Clicked;
            btnDelete.Clicked += Delete_Clicked;
        }
        private async void Save_Clicked(object sender, EventArgs e)
        {
            string storeName = txtStoreName.Text;
            string amount = txtAmount.Text;
            // Taking .Date drops any time part, so the host always gets a bare yyyy-MM-dd string,
            // or null.
            string date = budgetDates?.Date.ToString("yyyy-MM-dd");
            // With no budget picked, budgetName is null and the host refuses the save. Delete does
            // the same.
            string budgetName = prBudget.SelectedItem?.ToString();
            OnSaveClicked?.Invoke(ReceiptId, storeName, date, amount, budgetName);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(sender, e);
        }

        private void Delete_Clicked(object sender, EventArgs e)
        {
            string storeName = txtStoreName.Text;
            string amount = txtAmount.Text;
            // Unlike Save, this reads the picker directly and uses the current culture's default
            // DateTime format, which includes a time, rather than yyyy-MM-dd.
            string date = dtBudgetDate.Date.ToString();
            string budgetName = prBudget.SelectedItem?.ToString();
            OnDeleteClicked?.Invoke(ReceiptId, storeName, date, amount, budgetName);

        }

        private void dtBudgetDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            txtBudgetDate.Text = dtBudgetDate.Date.ToString("yyyy-MM-dd");
            // The round trip through text and Convert.ToDateTime with the current culture gives
            // midnight of the chosen day.
            budgetDates = Convert.ToDateTime(txtBudgetDate.Text);
        }

        private async void BudgetDate_Tapped(object sender, EventArgs e)
        {
            // Focus on the picker opens its date dialog. Awaiting the short delay makes that call
            // run after this tap handler has returned.
            await Task.Delay(1);
            dtBudgetDate.Focus();
        }

        private async void txtBudgetDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtBudgetDate.Text != string.Empty)
                {
                    CultureInfo culture = CultureInfo.InvariantCulture;
                    DateTime dt;
                    // The exact parse rejects any other layout. For example, "12/03" fails, so
                    // budgetDates becomes null rather than a guessed date.
                    if (DateTime.TryParseExact(txtBudgetDate.Text, "yyyy-MM-dd", culture, DateTimeStyles.None, out dt))
                    {
                        budgetDates = dt;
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
