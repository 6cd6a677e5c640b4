/*
 * Code-behind for a XAML content view; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BudgetWarning : ContentView
    {

        public BudgetWarning()
        {
            InitializeComponent();
        }
    }
}
