/*
 * A content view that passes the entered cost name to a caller-supplied async save callback and
 * then clears the entry, while cancel clicks are forwarded unchanged to a second callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddCost : ContentView
	{
        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }

		public AddCost ()
		{
            InitializeComponent();
            btnSave.Clicked += Save_Clicked;
            btnCancel.Clicked += Cancel_Clicked;
        }

        public delegate Task OnSaveClickedDelegate(string costName);
        public delegate void OnCancelClickedDelegate(object sender, EventArgs e);

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled until the awaited callback completes, so extra taps cannot
            // start another save meanwhile.
            btnSave.IsEnabled = false;
            var costName = txtCostName.Text;
            await OnSaveClicked?.Invoke(costName);
            // Clearing happens only after the save callback's task finishes.
            txtCostName.Text = string.Empty;
            btnSave.IsEnabled = true;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(sender, e);
        }
    }
}
