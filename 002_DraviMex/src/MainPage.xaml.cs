/*
 * Login page: on construction it prefills the email field, and the password right after
 * registration, from local storage, and wires the Return key to move focus from email to password
 * to the login button. A login tap validates the inputs in order and shows a toast for the first
 * problem. Only then does it call the user repository. A positive user id tags analytics, stores
 * the credentials and first-login flag, and replaces the app's root page. Registration and
 * forgot-password taps push new pages.
 */
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using DraviMex.Repositories;
using DraviMex.Common;
using System.Collections.Generic;
using DraviMex.Model;
using DraviMex.Views;

namespace DraviMex
{
    public partial class MainPage : ContentPage
    {
        UserRepo _userRepo;
        /// <summary>
        /// Every call on this service goes through ?., so analytics is simply skipped when
        /// DependencyService finds no registered implementation.
        /// </summary>
        IFirebaseAnalyticsService service;
       
       public MainPage()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            txtEmailAddress.Focus();
            // This is async void and is not awaited, so the constructor returns before storage is
            // read and the fields fill in later.
            GetEmailAndPassword();
            service = DependencyService.Get<IFirebaseAnalyticsService>();
            txtEmailAddress.Completed += (sender, e) => txtPassword.Focus();
            txtPassword.Completed += (sender, e) => btnLogin.Focus();
        }
        //Email Validation
        public bool IsValidEmail(string emailaddress)
        {
            // Validity means only that MailAddress parses the text: "a@b" passes, while "ab"
            // throws FormatException and yields false.
            try
            {
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the same result as IsValidEmail for every input.
        /// </summary>
        private bool isMyDomainEmail(string email)
        {
            bool isValid = false;
            if (IsValidEmail(email))
            {
                isValid = true;
            }
            return isValid;
        }


        private async void Login_Button_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The button stays disabled across the awaited login so repeated taps cannot start
                // overlapping requests.
                btnLogin.IsEnabled = false;
                aiLoading.IsRunning = true;

                // Login validation uses EmailValidation.IsValidEmail rather than this class's
                // method.
                if (string.IsNullOrWhiteSpace(txtEmailAddress.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter email address");
                }
                else if (!EmailValidation.IsValidEmail(txtEmailAddress.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter valid email address");
                }
                else if (string.IsNullOrWhiteSpace(txtPassword.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter password");
                }
                else
                {
                    string password = txtPassword.Text;
                    string username = txtEmailAddress.Text;
                    var userData = await _userRepo.Login(username, password);
                    var userId = userData.UserId;
                    var errorMessage = userData.ErrorMessage;
                    // A user id above zero means success. Otherwise the server's error message is
                    // shown if present, else a generic one.
                    if (userId > 0)
                    {
                        DataStorageService storageService = new DataStorageService();
                        // Order matters for readers of "Credentials": index 0 is the user id as
                        // text and index 1 is the email.
                        var savedCredential = new List<string> { userId.ToString(), userData.Email };
                        service?.SetUserId(userId.ToString());
                        service?.SetUserProperty("Email", userData.Email);
                        await storageService.SaveValue<List<string>>("Credentials", savedCredential);
                        await storageService.SaveValue<string>("isFirstTimeLogin", userData.IsFirstTimeLoggedIn ? "true" : "false");
                        // Swapping the root page drops this page and its navigation stack, though
                        // the remaining lines of this handler still run.
                        Application.Current.MainPage = new MellezaMaster(userId, userData.IsFirstTimeLoggedIn);
                    }
                    else if (!string.IsNullOrEmpty(errorMessage))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage(errorMessage);
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Incorrect Username and Password");
                    }
                }

                // This runs on every non-throwing path, including after a successful login.
                btnLogin.IsEnabled = true;


            }
            catch (Exception ex)
            {
                // Exceptions from the awaited login or storage calls land here, restoring the
                // spinner and button before showing a generic toast.
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                btnLogin.IsEnabled = true;
            }

            aiLoading.IsRunning = false;

        }

        async void Reg_Button_Clicked(object sender, EventArgs e)
        {

            // This pushes onto the app root page's navigation, whereas ForgotPassword_Tapped uses
            // this page's own Navigation.
            await Application.Current.MainPage.Navigation.PushAsync(new Registration());
        }

        private async void GetEmailAndPassword()
        {
            DataStorageService storageService = new DataStorageService();
            // Priority is the one-shot registration credential, then the last logged-in user's
            // email, else an empty field.
            var savedCredential = await storageService.GetValue<RegisterUserCredential>("registerUserCredential");
            var userLoggedIn = await storageService.GetValue<User>("loggedInUser");
            if (savedCredential != null && !string.IsNullOrEmpty(savedCredential.Username))
            {

                txtEmailAddress.Text = savedCredential.Username;
                txtPassword.Text = savedCredential.Password;
                // Saving null clears the stored credential, so the password is prefilled only once
                // after registration.
                await storageService.SaveValue<RegisterUserCredential>("registerUserCredential", null);

            }
            else if(userLoggedIn != null && !string.IsNullOrEmpty(userLoggedIn.Email))
            {
                txtEmailAddress.Text = userLoggedIn.Email;
            }
            else
            {
                txtEmailAddress.Text = "";
            }

        }

        public async void ForgotPassword_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any failure to push the page is shown as a generic toast instead of propagating
                // out of the async void handler.
                await Navigation.PushAsync(new ForgotPassword());

            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

    }
}
