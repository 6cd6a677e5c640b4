/*
 * Shows an about-us web page inside a content page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUs : ContentPage
    {
        public AboutUs()
        {
            InitializeComponent();
            
            // Set after InitializeComponent, because wbAboutUs exists only once the XAML has
            // loaded.
            wbAboutUs.Source = "http://info.example/site/Common/AboutUs";
        }


    }
}
