/*
 * Shows tips in a web view whose source is set to a remote page on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Tips : ContentPage
	{
		public Tips()
		{
			InitializeComponent();
            wbTips.Source = "http://melleza.example/fitfinnew/Common/MellezaTips";
		}
	}
}
