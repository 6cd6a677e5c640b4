/*
 * Hosts the app's tabs in a bottom bar and keeps the signed-in user's id. Whenever the selected
 * tab changes, every page on that tab's navigation stack is re-initialised, any receipt search
 * page gets the user id, and the tab pops back to its first screen. A flag can skip this for a
 * single change.
 */
using System;
using DraviMex.Bases;
using DraviMex.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabPage : BottomBarPage
    {
        /// <summary>
        /// When true, the next tab change skips the reset and the pop, then clears the flag, so it
        /// covers only that one change.
        /// </summary>
        public bool preventNavigationToRoot;

        private long _userId;
        public TabPage(long userId,bool firstTimeLogin = false)
        {
            InitializeComponent();
            _userId = userId;
            CurrentPageChanged += TabPage_CurrentPageChanged;
            BarTextColor = Xamarin.Forms.Color.DarkGreen;
            if (firstTimeLogin)
            {
                // On first login, the third tab (index 2) is selected at start.
                CurrentPage = Children[2];
            }
           
        }

        private void TabPage_CurrentPageChanged(object sender, System.EventArgs e)
        {
            if (preventNavigationToRoot)
            {
                preventNavigationToRoot = false; 
                return;
            }

            var navigationPage = CurrentPage as NavigationPage;
            if (navigationPage.Navigation.NavigationStack.Count > 0)
            {
                // Every page in the stack gets Init before the pop, including the root page.
                for (int i = 0; i < navigationPage.Navigation.NavigationStack.Count; i++)
                {
                    var page = navigationPage.Navigation.NavigationStack[i];
                    if (page is BaseContentPage)
                        (page as BaseContentPage).Init();

                    if (page is ReceiptSearch)
                    {
                        (page as ReceiptSearch).UserId = _userId;
                    }
                }
                // Pops the whole stack at once, back to the tab's first screen.
                navigationPage.PopToRootAsync();
            }
        }
    }
}
