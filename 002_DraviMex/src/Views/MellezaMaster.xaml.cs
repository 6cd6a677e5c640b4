/*
 * Builds the app's slide-out menu page. The constructor puts a tab page in the detail area, hides
 * the menu, and starts filling the username label from the stored logged-in user. Each menu tap
 * pushes a page onto the navigation stack of the selected tab, then closes the menu. Logout
 * replaces the whole main page with a login page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.Common;
using DraviMex.Model;


namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MellezaMaster : MasterDetailPage
    {
        public MellezaMaster(long userId, bool firstTimeLogin = false)
        {
            InitializeComponent();
            Detail = new TabPage(userId, firstTimeLogin);
            IsPresented = false;
            // GetEmail is not awaited, so the constructor returns before the stored user is read
            // and the label may fill in after the page appears.
            GetEmail();
            if (Device.RuntimePlatform == "iOS")
            {
                // Only on iOS is the menu header given a fixed height of 90.
                slHumberMenu.HeightRequest = 90;
            }
        }
        private async void GetEmail()
        {
            DataStorageService dataStorage = new DataStorageService();
            var loggedInUser = await dataStorage.GetValue<User>("loggedInUser");
            // The label stays empty unless a user is stored with a positive UserId and a non-empty
            // Email.
            if (loggedInUser != null && loggedInUser.UserId > 0 && !string.IsNullOrEmpty(loggedInUser.Email))
            {
                lblUsername.Text = loggedInUser.Email;
            }
        }
        void Tips_Tapped(object sender, EventArgs e)
        {
            (((Application.Current.MainPage as MellezaMaster).Detail as TabPage).CurrentPage).Navigation.PushAsync(new Tips());
            IsPresented = false;
        }
        void AboutUs_Tapped(object sender, EventArgs e)
        {
            (((Application.Current.MainPage as MellezaMaster).Detail as TabPage).CurrentPage).Navigation.PushAsync(new AboutUs());
            IsPresented = false;
        }

        void ContactUs_Tapped(object sender, EventArgs e)
        {
            (((Application.Current.MainPage as MellezaMaster).Detail as TabPage).CurrentPage).Navigation.PushAsync(new ContactUs());
            IsPresented = false;
        }

        void PrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            IsPresented = false;
            (((Application.Current.MainPage as MellezaMaster).Detail as TabPage).CurrentPage).Navigation.PushAsync(new PrivacyPolicy());
        }
        void TC_Tapped(object sender, EventArgs e)
        {
            IsPresented = false;
            (((Application.Current.MainPage as MellezaMaster).Detail as TabPage).CurrentPage).Navigation.PushAsync(new TermsAndCondition());
        }

        void Logout_Tapped(object sender, EventArgs e)
        {
            var navPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.DarkGreen,
                Title = "Login"
            };
            // Replacing the main page removes this menu page and all its tabs from view.
            Application.Current.MainPage = navPage;
            IsPresented = false;
        }
    }
}
