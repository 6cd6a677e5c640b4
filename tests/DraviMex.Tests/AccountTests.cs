/*
 * Tests of the account flows, driven through the Phone helper: first and later sign-in, login and
 * registration checks, forgot password, the side menu's pages and tab switching. Each test resets
 * storage and starts the app from the constructor, then issues text commands through Phone.Do and
 * checks the result in one of three ways: stored values, "TOAST:" or "ANALYTICS:" lines passed to
 * Phone.WaitFor, and controls read inside Phone.On. Phone.Until takes a condition and a label for
 * what it waits on, so conditions that the app meets later can be polled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace DraviMex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from empty storage with
        /// the app just started. The storage is reset before Start so the app never sees a login
        /// left by an earlier test.
        /// </summary>
        public AccountTests()
        {
            Phone.NewStorage();
            Phone.Start();
        }

        [Fact]
        public async Task FirstSignInSavesTheUserTellsAnalyticsAndOpensFixedCosts()
        {
            // Phone.SignIn returns the email it used. On a first sign-in the master page's detail
            // is a TabPage whose current tab is a NavigationPage rooted at FixedCosts.
            var email = Phone.SignIn();

            var master = Phone.WaitForPage<MellezaMaster>();
            var tabs = Phone.On(() => (TabPage)master.Detail);
            Assert.IsType<DraviMex.Views.FixedCosts>(Phone.On(() => ((NavigationPage)tabs.CurrentPage).RootPage));
            // The signed-in user is stored under "loggedInUser". "Credentials" holds a two-item
            // list: the user id as text first, then the email.
            var user = await new DataStorageService().GetValue<User>("loggedInUser");
            Assert.Equal(email, user.Email);
            Assert.Equal(new List<string> { user.UserId.ToString(), email }, await new DataStorageService().GetValue<List<string>>("Credentials"));
            // The analytics user id and the Email user property both come from the stored user, so
            // they are checked after it is read.
            Phone.WaitFor("ANALYTICS: user id " + user.UserId);
            Phone.WaitFor("ANALYTICS: user property Email=" + email);
        }

        [Fact]
        public void AfterTheFirstTimeInfoSignInOpensHomeAndLogoutKeepsTheEmail()
        {
            var email = Phone.SignIn();
            // The first sign-in shows cvFixedCostInfo. Closing it with btnNext must also store
            // "isFirstTimeLogin" as the string "false"; .Result blocks on the read inside each
            // poll.
            Phone.Until(() => Phone.Find<View>("cvFixedCostInfo").IsVisible, "the first-time info");
            Phone.Do("click btnNext");
            Phone.Until(() => !Phone.Find<View>("cvFixedCostInfo").IsVisible, "the first-time info to close");
            Phone.Until(() => new DataStorageService().GetValue<string>("isFirstTimeLogin").Result == "false", "the first-time info to stay away");
            Phone.Do("menu", "tap Logout");
            // Logging out returns to MainPage with the email still filled in, so only the password
            // needs typing.
            var login = Phone.WaitForPage<MainPage>();
            Phone.Until(() => Phone.On(() => login.FindByName<Entry>("txtEmailAddress").Text) == email, "the saved email");

            // Login only succeeds here if "secret1" is the password the account got in
            // Phone.SignIn.
            Phone.Do("type txtPassword secret1", "click btnLogin");

            var master = Phone.WaitForPage<MellezaMaster>();
            // Because "isFirstTimeLogin" is now "false", the second sign-in lands on a tab rooted
            // at Home rather than FixedCosts.
            Assert.IsType<Home>(Phone.On(() => ((NavigationPage)((TabPage)master.Detail).CurrentPage).RootPage));
        }

        /// <summary>
        /// The three cases are an address without '@', an empty password, and a well-formed address
        /// with no account in the fresh storage.
        /// </summary>
        [Theory]
        [InlineData("ann.mail.com", "secret1", "Please enter valid email address")]
        [InlineData("ann@mail.com", "", "Please enter password")]
        [InlineData("nobody@mail.com", "secret1", "Invalid email address or password.")]
        public void LoginTellsWhatIsWrong(string email, string password, string message)
        {
            Phone.WaitForPage<MainPage>();

            Phone.Do("type txtEmailAddress " + email, "type txtPassword " + password, "click btnLogin");

            Phone.WaitFor("TOAST: " + message);
        }

        [Fact]
        public void NewAccountFillsTheLoginPageOnceAndCannotBeRegisteredTwice()
        {
            Phone.WaitForPage<MainPage>();
            Phone.Do("click CREATE ACCOUNT");
            Phone.WaitForPage<Registration>();
            Phone.Do("type txtRegEmail twice@mail.com", "type txtRegPassword pw12345", "type txtRegcPassword pw12345", "type txtRegZip 10001", "click btnregister");
            Phone.WaitFor("TOAST: You have been successfully registered");
            var login = Phone.WaitForPage<MainPage>();
            // A successful registration returns to the login page with both fields filled in from
            // the registration form.
            Phone.Until(() => Phone.On(() => login.FindByName<Entry>("txtPassword").Text) == "pw12345", "the password to be filled in");
            Assert.Equal("twice@mail.com", Phone.On(() => login.FindByName<Entry>("txtEmailAddress").Text));

            // Phone.Start without NewStorage restarts the app but keeps stored data. The empty
            // email field shows the fill-in happens only once, while the stored account still
            // makes the second registration of the same address fail.
            Phone.Start();
            login = Phone.WaitForPage<MainPage>();
            Phone.Until(() => Phone.On(() => login.FindByName<Entry>("txtEmailAddress").Text) == "", "an empty login page");
            Phone.Do("click CREATE ACCOUNT");
            Phone.WaitForPage<Registration>();
            Phone.Do("type txtRegEmail twice@mail.com", "type txtRegPassword pw12345", "type txtRegcPassword pw12345", "type txtRegZip 10001", "click btnregister");
            Phone.WaitFor("TOAST: This email address is already registered.");
        }

        /// <summary>
        /// Each case breaks one field: an empty email, a confirmation that differs, an address
        /// without '@', and an empty zip code.
        /// </summary>
        [Theory]
        [InlineData("", "pw", "pw", "10001", "Please enter email address")]
        [InlineData("ann@mail.com", "pw", "other", "10001", "Password must match with confirm password")]
        [InlineData("ann.mail.com", "pw", "pw", "10001", "Please enter valid email address")]
        [InlineData("ann@mail.com", "pw", "pw", "", "Please enter zipcode")]
        public void RegistrationChecksItsFields(string email, string password, string confirm, string zip, string message)
        {
            Phone.WaitForPage<MainPage>();
            Phone.Do("click CREATE ACCOUNT");
            Phone.WaitForPage<Registration>();

            Phone.Do("type txtRegEmail " + email, "type txtRegPassword " + password, "type txtRegcPassword " + confirm, "type txtRegZip " + zip, "click btnregister");

            Phone.WaitFor("TOAST: " + message);
        }

        [Fact]
        public void ForgotPasswordSendsTheLinkForAKnownEmail()
        {
            var email = Phone.SignIn();
            // The account is created by signing in, then the app is restarted to get back to the
            // login page with that account still stored.
            Phone.Start();
            Phone.WaitForPage<MainPage>();
            Phone.Do("tap Click Here");
            Phone.WaitForPage<ForgotPassword>();

            // Pressing the button with the field empty must give the empty-email message before a
            // known address is tried.
            Phone.Do("click btnResetPass");
            Phone.WaitFor("TOAST: Please enter email address");
            Phone.Do("type txtEmailId " + email, "click btnResetPass");

            Phone.WaitFor("TOAST: Reset Password link has been sent to your email address...");
        }

        /// <summary>
        /// Each case names a menu item, the page type it opens, the name of that page's web view
        /// and the address the view must load. The hosts differ between pages, so the whole address
        /// is compared.
        /// </summary>
        [Theory]
        [InlineData("Tips On How To Use MelleZa", typeof(Tips), "wbTips", "http://melleza.example/fitfinnew/Common/MellezaTips")]
        [InlineData("About Us", typeof(AboutUs), "wbAboutUs", "http://info.example/site/Common/AboutUs")]
        [InlineData("Contact Us", typeof(ContactUs), "wbContactUs", "http://budgetsite.example/portal/Common/ContactUs")]
        [InlineData("Privacy Policy", typeof(PrivacyPolicy), "wbPrivacyPolicy", "http://melleza.example/fitfinnew/Common/PrivacyPolicy")]
        [InlineData("Terms and Conditions", typeof(TermsAndCondition), "wbTnC", "http://melleza.example/fitfinnew/Common/TermsAndCondition")]
        public void MenuShowsTheEmailAndOpensItsPagesOnTheCurrentTab(string item, System.Type pageType, string webViewName, string address)
        {
            var email = Phone.SignIn();
            var master = Phone.WaitForPage<MellezaMaster>();
            // The menu header label lblUsername shows the signed-in email.
            Phone.Until(() => Phone.On(() => master.FindByName<Label>("lblUsername").Text) == email, "the email in the menu header");

            Phone.Do("menu", "tap " + item);

            Phone.Until(() => Phone.On(() => AndroidHost.Launcher.ShownPage()).GetType() == pageType, item);
            var tab = Phone.On(() => (NavigationPage)((TabPage)master.Detail).CurrentPage);
            // A count of 2 (the tab's root plus the opened page) shows that the menu pushes onto
            // the current tab instead of replacing its root.
            Assert.Equal(2, Phone.On(() => tab.Navigation.NavigationStack.Count));
            var source = Phone.On(() => (UrlWebViewSource)AndroidHost.Launcher.ShownPage().FindByName<WebView>(webViewName).Source);
            Assert.Equal(address, source.Url);
        }

        [Fact]
        public void ChangingTabPopsTheTabToItsRoot()
        {
            Phone.SignIn();
            // Application.Current.MainPage is the MellezaMaster after sign-in, and its Detail is
            // the TabPage.
            var tabs = Phone.On(() => (TabPage)((MellezaMaster)Application.Current.MainPage).Detail);
            Phone.Do("menu", "tap About Us");
            Phone.Until(() => Phone.On(() => AndroidHost.Launcher.ShownPage()) is AboutUs, "About Us");
            Phone.Do("menu", "tap Contact Us");
            Phone.Until(() => Phone.On(() => AndroidHost.Launcher.ShownPage()) is ContactUs, "Contact Us");
            Phone.Do("menu", "tap Tips On How To Use MelleZa");
            Phone.Until(() => Phone.On(() => AndroidHost.Launcher.ShownPage()) is Tips, "Tips");
            // The first sign-in opens the FixedCosts tab, so all three menu pages were pushed onto
            // that tab's stack.
            var fixedCostsTab = Phone.On(() => (NavigationPage)tabs.CurrentPage);

            // Selecting tab 0 and then tab 2 again is what must reset the stack; tab 2 is the
            // FixedCosts tab, as OpenTab<FixedCosts>(2) in the fixed-cost tests also uses.
            Phone.On(() => tabs.CurrentPage = tabs.Children[0]);
            Phone.On(() => tabs.CurrentPage = tabs.Children[2]);

            // Only the root remains after the switch, and the page shown is FixedCosts itself.
            Phone.Until(() => Phone.On(() => fixedCostsTab.Navigation.NavigationStack.Count) == 1, "the tab back at its root");
            Assert.IsType<DraviMex.Views.FixedCosts>(Phone.On(() => AndroidHost.Launcher.ShownPage()));
        }
    }
}
