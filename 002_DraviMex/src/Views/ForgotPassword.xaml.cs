/*
 * Sends a password reset request for the email typed into txtEmailId through UserRepo and reports
 * the outcome with toast messages. The button is disabled and a spinner runs while the request is
 * in flight.
 */
using System;
using System.Threading.Tasks;
using DraviMex.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        UserRepo _userRepo;

        public ForgotPassword()
        {
            InitializeComponent();
            _userRepo = new UserRepo();

        }

        private async void btnResetPass_Clicked(object sender, EventArgs e)
        {
            try
            {
                btnResetPass.IsEnabled = false;
                aiLoading.IsRunning = true;
                string strEmail = txtEmailId.Text;
                // A blank email skips the request and only asks for an address.
                if (!string.IsNullOrWhiteSpace(strEmail))
                {
                    var result = await _userRepo.ForgotPassword(strEmail);

                    // When Success is false, no message is shown and the button is just
                    // re-enabled.
                    if(result.Success)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage("Reset Password link has been sent to your email address...");
                    }
                   
                }
                else
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter email address");
                }
                btnResetPass.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any exception from the request shows a generic error toast and turns the button
                // back on, so the user can try again.
                aiLoading.IsRunning = false;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                btnResetPass.IsEnabled = true;
            }
            aiLoading.IsRunning = false;
        }
    }
}
