/*
 * Shows an editor for a named fixed cost and passes its save, delete and cancel clicks to
 * delegates the host assigns. The host sets BudgetName, BudgetAmount and BtnDelete before showing
 * it. Each click does nothing if its delegate is unset.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFixedCost : ContentView
    {
        public delegate Task OnSaveClickedDelegate(string budgetOldName, string budgetName);
        public OnSaveClickedDelegate OnSaveClicked { get; set; }

        public delegate Task OnDeleteClickedDelegate(string budgetName, string budgetAmount);
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }

        public delegate void OnCancelClickedDelegate(object sender, EventArgs e);
        public OnCancelClickedDelegate OnCancelClicked { get; set; }

        private string _budgetName;
        public string BudgetName
        {
            get => _budgetName;
            set
            {
                _budgetName = value;
                // Setting the name fills both the editable entry and lblOldBudgetName. Typing
                // changes only the entry, so the label keeps the original name until the property
                // is set again.
                txtBudgetName.Text = BudgetName;
                lblOldBudgetName.Text = BudgetName;
            }
        }

        private string _budgetAmount;
        public string BudgetAmount
        {
            get => _budgetAmount;
            set
            {
                // The amount has no control here and is only passed on by Delete_Clicked.
                _budgetAmount = value;
            }
        }

        private bool _btnDelete;
        public bool BtnDelete
        {
            get => _btnDelete;
            set
            {
                _btnDelete = value;
                btnDelete.IsVisible = _btnDelete;
            }
        }
      

        public EditFixedCost()
        {
            // The handlers are attached after InitializeComponent because the buttons only exist
            // once it has run.
            InitializeComponent();

            btnSave.Clicked += Save_Clicked;
            btnDelete.Clicked += Delete_Clicked;
            btnCancel.Clicked += Cancel_Clicked;
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            // For example, if the name was set to "Rent" and the user typed "Housing", this passes
            // ("Rent", "Housing").
            OnSaveClicked?.Invoke(lblOldBudgetName.Text, txtBudgetName.Text);
        }

        private void Delete_Clicked(object sender, EventArgs e)
        {
            // This passes the stored properties, so text edited in the entry but not saved is not
            // included.
            OnDeleteClicked?.Invoke(BudgetName, BudgetAmount);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(sender, e);
        }



    }
}
