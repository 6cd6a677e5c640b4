/*
 * Shows a page whose web view loads a fixed contact page over plain HTTP.
 */
using DraviMex.Common;
using Plugin.Permissions.Abstractions;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUs : ContentPage
    {
        public ContactUs()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which assigns the wbContactUs field from the
            // XAML.
            wbContactUs.Source = "http://budgetsite.example/portal/Common/ContactUs";
        }
    }
}
