/*
 * A reusable panel for editing one budget. Setting BudgetId, BudgetName and BudgetAmount fills its
 * labels and entry boxes, and each of its three buttons calls a delegate that the host assigns.
 * Save passes the edited text together with the name recorded when BudgetName was last set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBudget : ContentView
    {

        public delegate void OnSaveClickedDelegate(long budgetId, string budgetOldName, string budgetName, string budgetAmount);
        public delegate Task OnDeleteClickedDelegate(long budgetId, string budgetName);
        public delegate void OnCancelClickedDelegate(object sender, EventArgs e);

        private string _budgetName;
        private string _budgetAmount;
        private long _budgetId;

        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }

        public string BudgetName
        {
            set
            {
                _budgetName = value;
                txtBudgetName.Text = BudgetName;
                // The hidden label keeps the name as loaded while the user edits txtBudgetName, so
                // Save can report both the old and the new name.
                lblOldBudgetName.Text = BudgetName;
            }
            get { return _budgetName; }
        }
        public string BudgetAmount
        {
            set
            {
                _budgetAmount = value;
                txtBudgetAmount.Text = BudgetAmount;
            }
            get { return _budgetAmount; }
        }
        public long BudgetId
        {
            set
            {
                _budgetId = value;
                lblBudgetId.Text = BudgetId.ToString();
            }
            get { return _budgetId; }
        }

        public EditBudget()
        {
            InitializeComponent();
            btnSave.Clicked += Save_Clicked;
            btnDelete.Clicked += Delete_Clicked;
            btnCancel.Clicked += Cancel_Clicked;
        }

        void Save_Clicked(object sender, EventArgs e)
        {
            // Reads the entry boxes rather than the backing fields, so unsaved edits reach the
            // handler. The amount stays a string for the host to parse.
            OnSaveClicked?.Invoke(BudgetId, lblOldBudgetName.Text, txtBudgetName.Text, txtBudgetAmount.Text);
        }

        void Delete_Clicked(object sender, EventArgs e)
        {
            // Uses the name as last set, not the entry text, so typing a new name does not change
            // which budget is deleted.
            OnDeleteClicked?.Invoke(BudgetId, BudgetName);
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(sender, e);
        }
    }
}
