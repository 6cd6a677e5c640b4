/*
 * Registration screen logic. It chains keyboard focus from email through password, confirm
 * password and zip code to the register button, and lets a tap on a label toggle the newsletter
 * checkbox. On a register click it checks the fields in a fixed order and shows the first failure
 * as a toast. Once all checks pass, it builds a UserReg from the entries and sends it through the
 * repository held in _userRepo. An empty reply counts as success and pushes MainPage, while any
 * other text is shown to the user. The login button instead replaces the whole app root with a new
 * navigation page.
 */
using DraviMex.Model;
using DraviMex.Repositories;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.Common;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registration : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused for every registration attempt on this page.
        /// </summary>
        UserRepo _userRepo;

        public Registration()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
            txtRegEmail.Focus();

            // Each Completed handler moves focus to the next field, so the keyboard's return key
            // walks the form in order.
            txtRegEmail.Completed += (sender, e) =>
            {
                txtRegPassword.Focus();
            };

            txtRegPassword.Completed += (sender, e) =>
            {
                txtRegcPassword.Focus();
            };

            txtRegcPassword.Completed += (sender, e) =>
            {
                txtRegZip.Focus();
            };

            txtRegZip.Completed += (sender, e) =>
            {
                btnregister.Focus();
            };


            // Tapping the label flips the checkbox, so the label acts like the box itself.
            lbSubscribe.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => { await checkboxCheckUncheck(); })
            });

        }

        async void Reg_Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Checks stop at the first failure, so one click shows one message; with an empty
                // email and mismatched passwords, only the email prompt appears.
                if (string.IsNullOrEmpty(txtRegEmail.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter email address");
                }
                else if (string.IsNullOrEmpty(txtRegPassword.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter password");
                }
                else if (string.IsNullOrEmpty(txtRegcPassword.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter confirm password");
                }
                else if (string.IsNullOrEmpty(txtRegZip.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter zipcode");
                }
                else if (txtRegPassword.Text != txtRegcPassword.Text)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Password must match with confirm password");
                }
                else if (!EmailValidation.IsValidEmail(txtRegEmail.Text))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter valid email address");
                }
                else
                {
                    // Disabling the button while the request runs blocks a second submission.
                    btnregister.IsEnabled = false;
                    aiLoading.IsRunning = true;
                    UserReg userReg = new UserReg();
                    userReg.Email = txtRegEmail.Text;
                    userReg.Password = txtRegPassword.Text;
                    userReg.ZipCode = txtRegZip.Text;
                    userReg.NewsLetter = cbSubscribe.Checked.Value;

                    string result = await _userRepo.UserRegistration(userReg);
                    // The repository signals success with a null or empty string; any returned
                    // text is treated as an error message.
                    if (!string.IsNullOrEmpty(result))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage(result);
                    }
                    else
                    {
                        await Navigation.PushAsync(new MainPage());
                        DependencyService.Get<IToastMessage>().DisplayMessage("You have been successfully registered");
                    }
                    aiLoading.IsRunning = false;
                }

                // Also reached after a validation failure, so the button ends enabled on every
                // path that does not throw.
                btnregister.IsEnabled = true;
            }
            catch (Exception)
            {
                // Any exception, including one from navigation, resets the button and spinner
                // before showing the generic message.
                btnregister.IsEnabled = true;
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        void Login_Button_Clicked(object sender, EventArgs e)
        {
            var loginPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.DarkGreen
            };
            loginPage.Title = "Login";
            // Replacing the root page rather than pushing drops the registration page and its back
            // stack.
            Application.Current.MainPage = loginPage;
        }

        async Task checkboxCheckUncheck()
        {
            // Only an explicit true becomes false; false or an unset value becomes true.
            if (cbSubscribe.Checked == true)
            {
                cbSubscribe.Checked = false;
            }
            else
            {
                cbSubscribe.Checked = true;
            }
        }
    }
}
