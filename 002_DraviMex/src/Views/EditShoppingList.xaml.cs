/*
 * Shows a Xamarin.Forms view for renaming a shopping list and passes Save, Delete and Cancel taps
 * to callbacks that the host assigns. The host sets ListName, which also fills the text box, and
 * ShoppingId. Save passes the box's current text, so the edited name reaches the callback.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditShoppingList : ContentView
    {
        public delegate void OnSaveClickedDelegate(string listName, string shopingId);
        public delegate void OnDeleteClickedDelegate(string shopingId);
        public delegate void OnCancelClickedDelegate();

        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }

        private string _listName;
        public string ListName
        {
            get
            {
                return _listName;
            }
            set
            {
                _listName = value;
                // Only this setter writes to the text box; typing there never updates _listName.
                txtListName.Text = value;
            }              
        }

        private string _shoppingId;
        public string ShoppingId
        {
            get
            {
                return _shoppingId;
            }
            set
            {
                // The id is only stored and handed back to the Save and Delete callbacks, null if
                // never set.
                _shoppingId = value;
            }
        }

        

        public EditShoppingList()
        {
            InitializeComponent();
        }

        void Save_Clicked(Object sender, EventArgs e)
        {
            // if event handler defined.. call it
            OnSaveClicked?.Invoke(txtListName.Text, ShoppingId);
        }
        void Cancel_Clicked(Object sender, EventArgs e)
        {
            // A callback that was never assigned is skipped, so the tap does nothing.
            OnCancelClicked?.Invoke();
        }
        void Delete_Clicked(Object sender, EventArgs e)
        {
            OnDeleteClicked?.Invoke(ShoppingId);
        }
    }
}
