/*
 * Shows the terms and conditions in a web view, whose source is set to a remote page when the page
 * is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndCondition : ContentPage
    {
        public TermsAndCondition()
        {
            InitializeComponent();
            wbTnC.Source = "http://melleza.example/fitfinnew/Common/TermsAndCondition";
        }
    }
}
