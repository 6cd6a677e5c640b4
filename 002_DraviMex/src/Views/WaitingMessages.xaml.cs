/*
 * Code-behind for a view that shows one waiting message from the user repository and passes its
 * Next button to a callback the caller supplies.
 */
using DraviMex.Repositories;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingMessages : ContentView
    {
        UserRepo _userRepo;
        public delegate Task OnSaveClickedDelegate();
        public OnSaveClickedDelegate OnNextClicked { get; set; }
        public WaitingMessages()
        {
            InitializeComponent();
            _userRepo = new UserRepo();
        }

        /// <summary>
        /// Shows the entry at index; a blank entry starts another fetch with a random index from 1
        /// to 20, repeating until a non-blank message turns up.
        /// </summary>
        public async Task BindWaitingMessages(int index)
        {
            var messages = await _userRepo.GetWaitingMessages(index);
            var result = messages[index];
            if (string.IsNullOrWhiteSpace(result.ToString()))
            {
                var random = new Random();
                await BindWaitingMessages(random.Next(1, 21));
            }
            else
            {
                lblWaitingMessage.Text = result;
            }
        }

        /// <summary>
        /// Does nothing when no callback is assigned.
        /// </summary>
        private async void Next_Clicked(object sender, EventArgs e)
        {
            if (OnNextClicked != null)
            {
                await OnNextClicked();
            }
        }
    }
}
