/*
 * Runs InitializeComponent first, since it creates wbPrivacyPolicy, then sets that control's
 * Source to one fixed web address.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicy : ContentPage
    {
        public PrivacyPolicy()
        {
            InitializeComponent();
            wbPrivacyPolicy.Source = "http://melleza.example/fitfinnew/Common/PrivacyPolicy";
        }
    }
}
