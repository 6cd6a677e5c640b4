/*
 * Shows a Xamarin.Forms form for adding or editing one shopping list item. The host fills it
 * through properties whose setters push each value into its control, and it supplies delegates for
 * save, delete and cancel. Init must run after UserId is set, because it builds the AutoComplete
 * binding context from that id. On save, the name, store, amount and quantity are read straight
 * from the controls; amount and quantity are parsed, and the host's delegate is awaited only when
 * both parse.
 */
using DraviMex.ViewModel;
using System;

using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditShoppingItemDetails : ContentView
    {
        public delegate void OnCancelClickedDelegate();
        public delegate Task OnDeleteClickedDelegate(int shoppingListId, int itemId);
        /// <summary>
        /// The save callback gets the values read from the controls at tap time, not the backing
        /// fields; only the two ids come from the fields.
        /// </summary>
        public delegate Task OnSaveClickedDelegate(int shoppingListId, int itemId, string itemName, string storeName, float amount, int qty);

        /// <summary>
        /// The host assigns these; if the save delegate is null, the save handler awaits
        /// Task.CompletedTask instead.
        /// </summary>
        public OnSaveClickedDelegate OnSaveClicked { get; set; }
        public OnDeleteClickedDelegate OnDeleteClicked { get; set; }
        public OnCancelClickedDelegate OnCancelClicked { get; set; }

        List<string> _stores;
        public List<string> Stores
        {
            get { return _stores; }
            // Replacing the list resets the picker's items; StoreName selects from whatever list
            // is set at that moment.
            set { _stores = value; prStores.ItemsSource = _stores; }
        }

        long _userId;

        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }


        int _itemId;
        public int ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        int _shoppingListId;

        public int ShoppingListId
        {
            get { return _shoppingListId; }
            set { _shoppingListId = value; }
        }

        bool _isfromStore;
        public bool IsFromStore
        {
            get { return _isfromStore; }
            // An item that comes from a store cannot have its store changed, so the picker is
            // disabled.
            set { _isfromStore = value; prStores.IsEnabled = !_isfromStore; }
        }

        string _itemName;
        public string ItemName
        {
            get { return _itemName; }
            // The binding is one-way: typing later changes the text box but not this field, so the
            // getter returns the last value set.
            set { _itemName = value; txtItemName.Text = _itemName; }
        }

        string _storeName;
        public string StoreName
        {
            get { return _storeName; }
            set { _storeName = value; prStores.SelectedItem = _storeName; }
        }

        float _amount;
        public float Amount
        {
            get { return _amount; }
            // ToString and float.TryParse both use the current culture, so a value such as 2.5 set
            // here parses back on save.
            set { _amount = value; txtAmount.Text = _amount.ToString(); }
        }

        int _qty;
        public int Qty
        {
            get { return _qty; }
            set { _qty = value; txtQty.Text = _qty.ToString(); }
        }

        bool _isForAddItem;

        public bool IsForAddItem
        {
            get { return _isForAddItem; }
            set
            {
                _isForAddItem = value;
                // Add mode shows the store picker and hides Delete; edit mode does the reverse and
                // uses a smaller height.
                if (_isForAddItem)
                {
                    lblName.Text = "Add Shopping List Item";
                    slMain.HeightRequest = 450f;
                    prStores.IsVisible = true;
                    lblStoreName.IsVisible = true;
                    btnDelete.IsVisible = false;
                }
                else
                {
                    lblName.Text = "Edit Shopping List Item";
                    slMain.HeightRequest = 390f;
                    prStores.IsVisible = false;
                    lblStoreName.IsVisible = false;
                    btnDelete.IsVisible = true;
                }
            }
        }

        public EditShoppingItemDetails()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // The context is built from the current UserId, so UserId must be set first.
            var ac = new AutoComplete(UserId);
            ac.BindStores();
            BindingContext = ac;
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke();
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Save is disabled while the input is checked and the host's save runs, so a
                // second tap cannot save twice. It is enabled again once the save has finished, or
                // failed.
                btnSave.IsEnabled = false;
                bool isValid = true;
                float amount = 0;
                // Text such as "abc" fails here; for quantity, "2.5" fails int.TryParse, and the
                // toast is shown instead of saving.
                if (!float.TryParse(txtAmount.Text, out amount)) { isValid = false; }
                int qty = 0;
                if (!int.TryParse(txtQty.Text, out qty)) { isValid = false; }
                if (isValid)
                    await (OnSaveClicked?.Invoke(ShoppingListId, ItemId, txtItemName.Text, prStores.SelectedItem == null ? string.Empty : prStores.SelectedItem.ToString(), amount, qty) ?? Task.CompletedTask);
                else
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("Please enter valid value amount and quantity.");
                }
                btnSave.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Exceptions from the host's save delegate land here, so Save is enabled again.
                btnSave.IsEnabled = true;
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }


        }

        private void btnDelete_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once while the host's
            // delete runs.
            OnDeleteClicked?.Invoke(ShoppingListId, ItemId);
        }
    }
}
