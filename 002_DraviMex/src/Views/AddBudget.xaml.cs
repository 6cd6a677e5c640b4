/*
 * Provides a reusable form for entering a budget name and amount, and leaves the saving and
 * cancelling to the hosting page. The host assigns OnSaveClicked and OnCancelClicked, and the
 * button handlers pass the text-box values to those callbacks and then clear the boxes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms.Control.Helpers;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddBudget : ContentView
    {
        /// <summary>
        /// Returns a Task so that the form can wait for the host's save to finish before it resets.
        /// </summary>
        public delegate Task OnSaveClickedDelegate(string budgetName,string budgetAmount);
        public OnSaveClickedDelegate OnSaveClicked { get; set; }

        public delegate void OnCancelClickedDelegate(object sender, EventArgs e);
        public OnCancelClickedDelegate OnCancelClicked { get; set; }
        public AddBudget()
        {
            InitializeComponent();
            btnSave.Clicked += Save_Clicked;
            btnCancel.Clicked += Cancel_Clicked;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            
            // Stays disabled until the awaited save completes, so repeated taps cannot start a
            // second save in the meantime.
            btnSave.IsEnabled = false;
            var budgetName = txtBudgetName.Text;
            var budgetAmount = txtBudgetAmount.Text;
            await OnSaveClicked?.Invoke(budgetName, budgetAmount);
            txtBudgetName.Text = "";
            txtBudgetAmount.Text = "";
            btnSave.IsEnabled = true;

        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            txtBudgetName.Text = "";
            txtBudgetAmount.Text = "";
            OnCancelClicked?.Invoke(sender,e);
        }
    }
}
