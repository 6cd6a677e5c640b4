/*
 * Shows fixed-cost budgeting guidance as inline HTML in a web view, and hands the Next button
 * press to an optional asynchronous callback set by the host page. The constructor loads the XAML
 * controls and then fills the web view.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FixedCostInfo : ContentView
    {
        public delegate Task OnSaveClickedDelegate();
        /// <summary>
        /// When left null, pressing Next does nothing.
        /// </summary>
        public OnSaveClickedDelegate OnNextClicked { get; set; }

        public FixedCostInfo()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because costWebView is created there.
            bindFixedCostInfo();
        }

        public void bindFixedCostInfo()
        {
            costWebView.Source = new HtmlWebViewSource{Html="<html><body style='background-color:darkgreen;font-size:0.8em;color:white;'>" +
                                                "<hr>" +
                                                "<label> &#x2022; Your take home pay (after taxes).</label><br /><br />" +
                                                "<label> &#x2022; Your fixed expenses (those that don't change or vary slightly " +
                                                "month-to-month, like rent, car payment, etc.).</label><br /><br />" +
                                                "<label> &#x2022; Your variable spending (this changes month-to-month, like groceries, " +
                                                "going out to eat, etc.).</label><br/><br />" +
                                                "Take a few minutes to identify your fixed expenses. This will help you establish how " +
                                                "much you can spend on your variable expenses each " +
                                                "month.</body></html>"} ;
            // Matches the HTML body's background colour.
            costWebView.BackgroundColor = Color.DarkGreen;      
        }

        async void Next_Clicked(object sender, EventArgs e)
        {
            // A null callback yields Task.CompletedTask, so the await finishes at once instead of
            // throwing.
            await (OnNextClicked?.Invoke() ?? Task.CompletedTask);
        }
    }
}
