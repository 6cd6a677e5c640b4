/*
 * Starts the app by registering the component license, loading its XAML and showing the main page
 * inside a navigation stack; the lifecycle handlers are empty.
 */
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex
{
	public partial class App : Application
	{
	    public App ()
	    {
           // The license is registered before InitializeComponent and before any page is built.
           SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            InitializeComponent ();
            // Wrapping the page in a NavigationPage gives it a bar and a stack that later pages
            // can be pushed onto.
            MainPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.DarkGreen,
                Title = "Login",
            };
        }

		protected override void OnStart ()
		{
            
        }

		protected override void OnSleep ()
		{
		    
		}

		protected override void OnResume ()
		{
		    
		}
	}
}
