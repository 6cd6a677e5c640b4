/*
 * Supplies a bindable list of suggestion strings for an autocomplete control. Each Bind method
 * runs only when the user id given to the constructor is positive. It fetches strings from the
 * user repository and replaces Items with a new collection filled from them, so the last Bind call
 * to finish decides what is shown. The async Bind methods read the signed-in user from storage
 * under the key "loggedInUser" to get ids and the access token. Items and SelectedItem go through
 * SetProperty, which raises PropertyChanged only when the value really changes.
 */
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraviMex.ViewModel
{
    public class AutoComplete : INotifyPropertyChanged
    {
        private ObservableCollection<string> _items;
        public event PropertyChangedEventHandler PropertyChanged;
        UserRepo _userRepo = new UserRepo();
        private Command<string> _searchCommand;
        private Command<string> _cellSelectedCommand;
        private string _selectedItem;
        /// <summary>
        /// Zero by default; a value of zero or less makes every Bind method return without touching
        /// Items.
        /// </summary>
        private long _userId = 0;

        public AutoComplete(long userId)
        {
            _userId = userId;
        }
        public async Task BindStores()
        {
            // Failures in the storage or repository calls, including a missing stored user, are
            // caught here and reported as a toast instead of reaching the caller.
            try
            {
                if (_userId > 0)
                {
                    var dataStorage = new DataStorageService();
                    var loggedInUser = await dataStorage.GetValue<User>("loggedInUser");
                    // Stores are requested with the stored user's own id and admin flag; _userId
                    // only decides whether the call happens.
                    var stores = new ObservableCollection<string>(await _userRepo.GetStores(loggedInUser.UserId, loggedInUser.IsAdmin, loggedInUser.AccessToken));
                    // Assigning a fresh collection raises one PropertyChanged for Items; each
                    // later Add raises its own collection-change notification.
                    Items = new ObservableCollection<string>();
                    for (int i = 0; i < stores.Count; i++)
                    {
                        Items.Add(stores[i]);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
            }
        }

        /// <summary>
        /// Unlike BindStores, exceptions here propagate to the caller, and the constructor's
        /// _userId is passed to the repository instead of the stored user's id.
        /// </summary>
        public async Task BindListNames()
        {
            if (_userId > 0)
            {
                var dataStorage = new DataStorageService();
                var loggedInUser = await dataStorage.GetValue<User>("loggedInUser");
                var lists = await _userRepo.GetShoppingListAutoComplete(_userId, loggedInUser.AccessToken);
                Items = new ObservableCollection<string>();
                for (int i = 0; i < lists.Count; i++)
                {
                    Items.Add(lists[i]);
                }
            }
        }

        public async Task BindItems(bool forAdmin)
        {
            if (_userId > 0)
            {
                var dataStorage = new DataStorageService();
                var loggedInUser = await dataStorage.GetValue<User>("loggedInUser");
                var items = await _userRepo.GetItemNames(loggedInUser.UserId, loggedInUser.IsAdmin, loggedInUser.AccessToken);
                Items = new ObservableCollection<string>();
                for (int i = 0; i < items.Count; i++)
                {
                    Items.Add(items[i]);
                }
            }
        }

        public void BindLists()
        {
            if (_userId > 0)
            {
                // Synchronous; the repository result must be a JSON array of strings, or
                // DeserializeObject throws.
                var results = JsonConvert.DeserializeObject<List<string>>(_userRepo.GetListName(_userId));
                Items = new ObservableCollection<string>();
                for (int i = 0; i < results.Count; i++)
                {
                    Items.Add(results[i]);
                }
            }
        }

        public ObservableCollection<string> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public Command<string> CellSelectedCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same instance; its
                // action does nothing.
                return _cellSelectedCommand ?? (_cellSelectedCommand = new Command<string>((parameter) =>
                {
                    return;
                }));
            }
        }

        public Command<string> SearchCommand
        {
            get
            {
                // CanExecute is false for null or empty text, so the command reports it cannot run
                // until something is typed.
                return _searchCommand ?? (_searchCommand = new Command<string>((obj) =>
                {
                    return;
                },
                (obj) => !string.IsNullOrEmpty(obj)));
            }
        }

        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// default comparer; CallerMemberName supplies the property name, e.g. "Items" from the
        /// Items setter.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, e);
        }
    }
}
