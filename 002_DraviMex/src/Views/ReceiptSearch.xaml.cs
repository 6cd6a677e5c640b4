/*
 * Gathers receipt search criteria and opens a ReceiptSearchResult page with them. Init clears the
 * inputs and loads store suggestions through an AutoComplete built for UserId, so UserId must be
 * set before Init runs. The two quick links push results with a fixed flag and empty criteria. The
 * search button sends its own flag plus the two date texts, store name and keyword. Date pickers
 * are focused from tap handlers and write their chosen dates into the text fields that the search
 * reads.
 */
using DraviMex.Bases;
using DraviMex.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace DraviMex.Views
{
    public partial class ReceiptSearch : BaseContentPage
    {
        /// <summary>
        /// The three flag strings are passed unchanged as the first argument to
        /// ReceiptSearchResult.
        /// </summary>
        private string _flagLastSevenDays = "1";
        private string _flagLastThirtyDays = "2";
        private string _flag = "3";
        string fromDates = string.Empty;
        string toDates = string.Empty;
        private long _userId;
        public long UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
        public ReceiptSearch()
        {
            InitializeComponent();
        }
        public override void Init()
        {
            txtFromDate.Text = string.Empty;
            txtToDate.Text = string.Empty;
            // Reaches the Entry nested three levels deep inside txtStoreName (StackLayout,
            // StackLayout, Entry) to clear its typed text as well as the control's Text. If that
            // layout changes, a cast yields null and this line throws.
            Entry storeNameText = (((txtStoreName.Children[0] as StackLayout).Children[0] as StackLayout).Children[0] as Entry);
            storeNameText.Text = string.Empty;
            txtStoreName.Text = string.Empty;
            txtKeyword.Text = string.Empty;
            BindStores();
            txtStoreName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");
        }
        /// <summary>
        /// BindingContext is replaced only after the store list finishes loading. Because the
        /// method is async void, Init returns before the suggestions are bound.
        /// </summary>
        public async void BindStores()
        {
            AutoComplete autoComplete = new AutoComplete(UserId);
            await autoComplete.BindStores();
            BindingContext = autoComplete;
        }

        async void lblLastSevenDays_tapped(object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ReceiptSearchResult(_flagLastSevenDays, "", "", "", ""));
            }
            catch (Exception )
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

        }
        async void lblLastThirtyDays_tapped(object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ReceiptSearchResult(_flagLastThirtyDays, "", "", "", ""));
            }
            catch (Exception )
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

        }

        async void SearchReceipt_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Compares the pickers' dates, not the text fields, so unpicked pickers still take
                // part in the check with their current values.
                if (dtToDate.Date < dtFromDate.Date)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("End date should not be less than start date.");
                    return;
                }
                // Disabling the button blocks repeat taps while the results page is pushed. Both
                // the normal path and the catch re-enable it.
                btnSearchReceipt.IsEnabled = false;
                await Navigation.PushAsync(new ReceiptSearchResult(_flag, txtFromDate.Text, txtToDate.Text, txtStoreName.Text, txtKeyword.Text));
                btnSearchReceipt.IsEnabled = true;
            }
            catch (Exception)
            {
                btnSearchReceipt.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }

        }


        async void FromDate_Tapped(object sender, System.EventArgs e)
        {
            // Awaiting a short delay lets the tap handler return before Focus is called on the
            // picker.
            await Task.Delay(1);
            dtFromDate.Focus();
        }
        void dtFromDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Stores the date as year-month-day digits, and this text is what the search sends.
            txtFromDate.Text = dtFromDate.Date.ToString("yyyy-MM-dd");
            fromDates = txtFromDate.Text;
        }

        async void ToDate_Tapped(object sender, System.EventArgs e)
        {
            await Task.Delay(1);
            dtToDate.Focus();
        }
        void dtToDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            txtToDate.Text = dtToDate.Date.ToString("yyyy-MM-dd");
            toDates = txtToDate.Text;
        }
    }
}
