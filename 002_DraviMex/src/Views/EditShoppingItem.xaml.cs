/*
 * Shows a Xamarin.Forms form for editing a shopping item's name and amount. The name field is an
 * autocomplete control whose suggestions come from the logged-in user's data. Setting ItemName or
 * Amount pushes the values into the controls. The Save, Delete and Cancel buttons call whatever
 * delegates the owner assigned. Focusing or typing in the name field enlarges the main layout, and
 * choosing a suggestion shrinks it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.ViewModel;
using XLabs.Forms.Controls;
using DraviMex.Common;
using DraviMex.Model;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditShoppingItem : ContentView
    {
        #region Properties
        /// <summary>
        /// Any callback may be left unassigned, because each click handler substitutes an empty
        /// delegate when it is null.
        /// </summary>
        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }
        public delegate void OnCancelClickedDelegate();
        public delegate void OnSaveClickedDelegate(string itemName, string amount);
        public delegate void OnDeleteClickedDelegate();
        private string _itemName;
        public string ItemName
        {
            get { return _itemName; }
            set
            {
                // The value is written both to the Entry nested inside the autocomplete control
                // and to the control's Text, keeping the two in step.
                _itemName = value;
                (((txtItemName.Children[0] as StackLayout).Children[0] as StackLayout).Children[0] as Entry).Text = value;
                txtItemName.Text = value;
            }
        }
        private string _amount;
        public string Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                txtAmount.Text = value;
            }
        }
        #endregion

        #region ctor
        public EditShoppingItem()
        {
            InitializeComponent();
            // BindItems is not awaited, so the constructor returns before the binding context is
            // set; the name field is shown only once binding finishes.
            BindItems();
            txtItemName.SuggestionBackgroundColor = Color.FromHex("#D3D3D3");
        }
        #endregion

        #region Methods
        public async System.Threading.Tasks.Task BindItems()
        {
            var dataStorageService = new DataStorageService();
            // Suggestions are built for the user stored under "loggedInUser".
            User objUser = await dataStorageService.GetValue<User>("loggedInUser");
            AutoComplete autoComplete = new AutoComplete(objUser.UserId);
            await autoComplete.BindItems(false);
            this.BindingContext = autoComplete;
            txtItemName.IsVisible = true;
        }
        #endregion

        #region Events
        void Save_Clicked(object sender, EventArgs e)
        {
            // The button is re-enabled only after the callback returns.
            btnSave.IsEnabled = false;
            (OnSaveClicked ?? delegate { })(txtItemName.Text, txtAmount.Text);
            btnSave.IsEnabled = true;
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            (OnCancelClicked ?? delegate { })();
        }

        void Delete_Clicked(object sender, EventArgs e)
        {
            btnDelete.IsEnabled = false;
            (OnDeleteClicked ?? delegate { })();
            btnDelete.IsEnabled = true;
        }

        void txtItemName_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // A chosen suggestion shrinks the layout to 300, down from the 450 used while the
            // suggestion list is open.
            slMain.HeightRequest = 300;
        }

        void txtItemName_Focused(object sender, FocusEventArgs e)
        {
            slMain.HeightRequest = 450;
        }

        void txtItemName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This checks the actual Height rather than HeightRequest, so typing after a selection
            // restores the height to 450.
            if (slMain.Height != 450)
            {
                slMain.HeightRequest = 450;
            }
        }
        #endregion
    }
}
