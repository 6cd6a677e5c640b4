using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DoneFixedCostPopup : ContentView
    {
        private double _percentage;
        private double _amount;
        public delegate void OnClickHereClickedDelegate();
        public OnClickHereClickedDelegate OnClickHereClicked { get; set; }
        public double Percentage
        {
            get { return _percentage; }
            set
            {
                _percentage = value;
            }
        }
        public double Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
            }
        }
        public DoneFixedCostPopup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Call this after setting Amount and Percentage, because their setters do not refresh the
        /// label.
        /// </summary>
        public void SetText()
        {
            // Amount shows with grouping and two decimals, so 1234.5 becomes "1,234.50". Percentage
            // is inserted unformatted.
            DoneInfoMessage.Text = $"The difference between your take home pay and fixed expenses is {Amount.ToString("#,##0.00")} (this is {Percentage}% of your take home pay). This is the amount you can spend on variable expenses like groceries, dining out, entertainment, etc. HOWEVER, it is recommended that you try to save about 20% of your take home pay. MelleZa will help you track your savings percentage at the bottom of the Variable Spending Summary page.";
        }
        async void ClickHere(object sender, EventArgs e)
        {
            // The callback runs first, and then the first tab is selected.
            OnClickHereClicked?.Invoke();
            // This requires MainPage to be a MellezaMaster whose Detail is a TabbedPage with at
            // least one child.
            TabbedPage tab = (Application.Current.MainPage as MellezaMaster).Detail as TabbedPage;
           tab.CurrentPage = tab.Children[0];
        }
    }
}
