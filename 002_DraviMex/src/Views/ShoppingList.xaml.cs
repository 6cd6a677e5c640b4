/*
 * Shows the signed-in user's shopping lists one page at a time, with sorting by list name or
 * estimated total, an editor overlay for renaming or deleting a list, and navigation to the create
 * and detail pages. The shoppings collection, offset, column and the two descending flags are
 * shared by every method. A sort, rename or delete replaces shoppings, sets offset back to 1 and
 * calls GetShoppingList, which appends one page and advances offset. Scrolling the last loaded row
 * into view fetches the next page. Each handler reads the user id from the stored credentials and
 * sends the user to the login page when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraviMex.Common;
using System.Collections.ObjectModel;
using DraviMex.Model;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.DataSource;
using DraviMex.Repositories;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingList : ContentPage
    {
		#region variables

		/// <summary>
		/// Repository used for every fetch, update and delete on this page.
		/// </summary>
		UserRepo _userRepo;
		#endregion

		#region Constructor
		public ShoppingList()
		{
			InitializeComponent();

			_userRepo = new UserRepo();

			offset = 1;

			// Starts an empty page collection before the first fetch, which requests page 1 with
			// no sort column.
			shoppings = new ObservableCollection<ShoppingListResultResponse>();
			shoppings.Clear();
			GetShoppingList();

			// The editor overlay reports its save, delete and cancel buttons through these three
			// handlers.
			cvEditList.OnSaveClicked += UpdateShoppingList;

			cvEditList.OnDeleteClicked += DeleteShoppingList;

			cvEditList.OnCancelClicked += CancelShoppingList;

		}
		#endregion

		#region Custom Methods

		public void CancelShoppingList()
		{
			cvEditList.IsVisible = false;
		}

		private async void UpdateShoppingList(string listName, string shoppingId)
		{
			try
			{
				// A blank name only shows a message and leaves the editor open; a blank shoppingId
				// does nothing.
				if (string.IsNullOrWhiteSpace(listName))
				{
					DependencyService.Get<IToastMessage>().DisplayMessage("Please enter list name.");
				}
				else if (!string.IsNullOrWhiteSpace(shoppingId))
				{

					int userId = 0;

					DataStorageService data = new DataStorageService();
					// The first stored credential entry is parsed as the user id; if there are no
					// credentials, userId stays 0 and is passed on as is.
					var credentials = await data.GetValue<List<string>>(EnumType.UserSettingsOption.Credentials.ToString());

					if (credentials != null && credentials.Count > 0)
					{
						userId = Convert.ToInt32(credentials[0]);
					}

					aiLoading.IsRunning = true;
					await _userRepo.UpdateShoppingList(userId, listName, shoppingId);

					cvEditList.IsVisible = false;
					aiLoading.IsRunning = false;

					DependencyService.Get<IToastMessage>().DisplayMessage("Shopping List has been updated successfully.");

					// GetShoppingList appends to shoppings, so a fresh collection and page 1 are
					// needed for the renamed list to show without the old rows.
					shoppings = new ObservableCollection<ShoppingListResultResponse>();
					offset = 1;

					await GetShoppingList();
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
				aiLoading.IsRunning = false;
			}
		}

		private async void DeleteShoppingList(string shoppingId)
		{
			try
			{
				aiLoading.IsRunning = true;
				if (!string.IsNullOrWhiteSpace(shoppingId))
				{

					int userId = 0;

					DataStorageService data = new DataStorageService();
					var credentials = await data.GetValue<List<string>>(EnumType.UserSettingsOption.Credentials.ToString());

					if (credentials != null && credentials.Count > 0)
					{
						userId = Convert.ToInt32(credentials[0]);
					}

					await _userRepo.DeleteShoppingList(userId, shoppingId);

					cvEditList.IsVisible = false;
					aiLoading.IsRunning = false;

					DependencyService.Get<IToastMessage>().DisplayMessage("Shopping List has been deleted successfully.");

					// Same rebuild as after a rename, so the deleted row disappears instead of
					// staying among the appended pages.
					shoppings = new ObservableCollection<ShoppingListResultResponse>();
					offset = 1;

					await GetShoppingList();
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
				aiLoading.IsRunning = false;
			}
		}

		async Task GetShoppingList()
		{
			try
			{
				#region api call

				int userId = 0;

				DataStorageService data = new DataStorageService();
				var credentials = await data.GetValue<List<string>>(EnumType.UserSettingsOption.Credentials.ToString());

				if (credentials != null && credentials.Count > 0)
				{
					userId = Convert.ToInt32(credentials[0]);
				}
				// A user id of 0 means no stored login, which leads to the login page instead of a
				// fetch.
				if (userId > 0)
				{
					aiLoading.IsRunning = true;

                    // The flag follows the current column: "EstimatedTotal" uses isEstimatedDesc,
                    // and anything else, including the empty column before any sort, uses
                    // isListNameDesc, which starts false and gives "ASC".
                    bool isDescending = column == "EstimatedTotal" ? isEstimatedDesc : isListNameDesc;
					ShoppingListResult result = await _userRepo.GetShoppingList<ObservableCollection<ShoppingListResult>>(userId,isDescending ? "DESC" : "ASC", offset, column);

					if (result.Items != null && result.Items.Count > 0)
					{
						// Detaching the source before adding rows lets the list bind again
						// afterwards to whatever collection shoppings now holds.
						lstShopping.ItemsSource = null;
						foreach (ShoppingListResultResponse item in new ObservableCollection<ShoppingListResultResponse>(result.Items.Select(x =>
							new ShoppingListResultResponse
							{
								ShoppingId = x.ShoppingId,
								ListName = x.ListName,
								EstimatedTotal = x.EstimatedTotal,
								SelectedTotal = x.SelectedTotal,
								IsFromStore = x.IsFromStore,
								TotalCount = x.TotalCount


							}).ToList()))
						{
							// Caps the rows at the server's total; for example, with TotalCount
							// 12, 10 rows loaded and a 5-item page, only 2 are added.
							if (shoppings.Count < result.TotalCount)
							{
								shoppings.Add(item);

							}
						}

						lstShopping.ItemsSource = null;
						lstShopping.ItemsSource = shoppings;
						// Half of 100 units per row; 7 rows give 700 / 2 = 350 under integer
						// division.
						lstShopping.HeightRequest = (shoppings.Count * 100) / 2;
						// Advances only after a non-empty page, so an empty page asks for the same
						// offset again next time.
						offset = offset + 1;
					}
					else
					{
						// An empty first page after a rebuild shows the empty list, not the old rows.
						lstShopping.ItemsSource = shoppings;
					}

					#endregion
				}
				else
				{
					// Replaces the whole navigation root with the login page rather than pushing
					// onto the stack.
					Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
				}

			}
			catch (Exception ex)
			{
				aiLoading.IsRunning = false;
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
			}
			// Runs after both success and a caught error, so the spinner stops either way.
			aiLoading.IsRunning = false;
		}



		async void ListTapped(object sender, EventArgs e)
		{
			try
			{
				int userId = 0;

				DataStorageService data = new DataStorageService();
				var credentials = await data.GetValue<List<string>>(EnumType.UserSettingsOption.Credentials.ToString());

				if (credentials != null && credentials.Count > 0)
				{
					userId = Convert.ToInt32(credentials[0]);
				}

				if (userId > 0)
				{
					// The tapped Image sits three StackLayouts below the row; child 0 of the row
					// holds the shopping id, and child 4 is a StackLayout whose first child is the
					// name label.
					string shoppingId = (((((((sender as Image).Parent as StackLayout).Parent as StackLayout).Parent as StackLayout).Children[0]) as Label).Text);
					string listName = (((((((((sender as Image).Parent as StackLayout).Parent as StackLayout).Parent as StackLayout).Children[4]) as StackLayout).Children[0]) as Label).Text);

					cvEditList.ListName = listName;
					cvEditList.ShoppingId = shoppingId;

					// Showing the overlay is all this does; the save and delete handlers do the
					// actual work.
					cvEditList.IsVisible = true;
				}
				else
				{
					Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
			}
		}

		public async void AddQuickList(object sender, EventArgs e)
		{
			try
			{
				int userId = 0;

				DataStorageService data = new DataStorageService();
				var credentials = await data.GetValue<List<string>>(EnumType.UserSettingsOption.Credentials.ToString());

				if (credentials != null && credentials.Count > 0)
				{
					userId = Convert.ToInt32(credentials[0]);
				}

				if (userId > 0)
				{
					// Passes the user id with two empty strings to the create page.
					await Navigation.PushAsync(new CreateNewShoppingList(userId, "", ""));
				}
				else
				{
					Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.DarkGreen, Title = "Login" };
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
			}
		}

		async void IndividualShoppingListPage(object sender, EventArgs e)
		{
			try
			{
				Label lbl = (sender as Label);

				// The tapped label's grandparent is the row StackLayout, so children 0 to 3 are
				// the hidden ShoppingId, EstimatedTotal, SelectedTotal and IsFromStore labels in
				// template order; the list name is the tapped label's own text.
				string shoppingId = (((lbl.Parent.Parent as StackLayout).Children[0]) as Label).Text;
				string estimatedTotal = (((lbl.Parent.Parent as StackLayout).Children[1]) as Label).Text;
				string selectedTotal = (((lbl.Parent.Parent as StackLayout).Children[2]) as Label).Text;
				string isFromStore = (((lbl.Parent.Parent as StackLayout).Children[3]) as Label).Text;

				await Navigation.PushAsync(new IndividualShoppingList(lbl.Text, shoppingId, estimatedTotal, selectedTotal, isFromStore));

			}
			catch (Exception ex)
			{
				DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
			}
		}

        #region Sorting method
        /// <summary>
        /// Direction strings are kept lowercase and compared against the lowercased enum names, so
        /// each tap flips between "asc" and "desc".
        /// </summary>
        string sortListNameDir = EnumType.SortDirection.ASC.ToString().ToLower();
        string sortEstimatedDir = EnumType.SortDirection.ASC.ToString().ToLower();
        bool isListNameDesc;
		bool isEstimatedDesc;
		/// <summary>
		/// One-based page number for the next fetch.
		/// </summary>
		int offset;
		/// <summary>
		/// Rows accumulated across pages; resets replace it instead of clearing it.
		/// </summary>
		ObservableCollection<ShoppingListResultResponse> shoppings;
        /// <summary>
        /// Empty until the first sort tap, and passed unchanged to the repository.
        /// </summary>
        string column = string.Empty;

        async void SortListName(object sender, EventArgs e)
		{
			shoppings = new ObservableCollection<ShoppingListResultResponse>();
			offset = 1;

            // The first tap goes to descending and sets isListNameDesc; the next tap returns to
            // ascending. sortEstimatedDir is left as it was, so that column keeps its own toggle
            // position.
            if (sortListNameDir == EnumType.SortDirection.ASC.ToString().ToLower())
			{
                sortListNameDir = EnumType.SortDirection.DESC.ToString().ToLower();
                // Clearing the other column's flag means only the current column's flag can be
                // true.
                isEstimatedDesc = false;
                isListNameDesc = true;
				column = EnumType.Column.ListName.ToString();

				await GetShoppingList();
			}
			else
			{
                sortListNameDir = EnumType.SortDirection.ASC.ToString().ToLower();
                isListNameDesc = false;
				isEstimatedDesc = false;
				column = EnumType.Column.ListName.ToString();
				await GetShoppingList();
			}
		}

		async void SortEstimatedTotal(object sender, EventArgs e)
		{
			shoppings = new ObservableCollection<ShoppingListResultResponse>();
			offset = 1;

            // Mirrors SortListName: the first tap sorts descending by estimated total, and the
            // next tap sorts ascending.
            if (sortEstimatedDir == EnumType.SortDirection.ASC.ToString().ToLower())
			{
                sortEstimatedDir = EnumType.SortDirection.DESC.ToString().ToLower();
				isListNameDesc = false;
				isEstimatedDesc = true;
                column = EnumType.Column.EstimatedTotal.ToString();
                await GetShoppingList();
			}
			else
			{
                sortEstimatedDir = EnumType.SortDirection.ASC.ToString().ToLower();
				isEstimatedDesc = false;
				isListNameDesc = false;
                column = EnumType.Column.EstimatedTotal.ToString();
                await GetShoppingList();
			}
		}
		#endregion


		#endregion

		async void LstShopping_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{

            // Loads the next page only when the last loaded item scrolls into view; a collection
            // that a sort, rename or delete has just emptied has no last item. While a page loads
            // (the spinner runs), the row appearing again starts no second load of the same page.
            if (!aiLoading.IsRunning && shoppings.LastOrDefault() == (e.Item as ShoppingListResultResponse))
			{
			    // Set here before the await because GetShoppingList reads the credentials before
			    // starting the spinner itself, and a second appearing event in that gap would
			    // otherwise request the same page again.
			    aiLoading.IsRunning = true;
                await GetShoppingList();
				aiLoading.IsRunning = false;

			}

		}
	}
}
