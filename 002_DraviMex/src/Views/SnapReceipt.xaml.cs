/*
 * Drives a receipt-capture flow by switching which child view is visible. The user takes a photo
 * or picks one from the gallery, and its path is kept in selectedFilePath. Choosing a budget then
 * uploads the file through UserRepo.AddReceipt while waiting messages are shown. The returned
 * vendor, date, total and ids fill the scan-results view, and saving that view edits the receipt
 * and pushes a result page. Each step that talks to the repository first reads the stored
 * "loggedInUser" and checks for a positive UserId.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnapReceipt : Bases.BaseContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused for every budget and receipt call on this
        /// page.
        /// </summary>
        UserRepo _userRepo;
        DateTime curDate = DateTime.Now;
        /// <summary>
        /// Set only when the camera or gallery returns a file, and read by SaveSelectedBudget to
        /// load the bytes to upload.
        /// </summary>
        private string selectedFilePath = "";



        public SnapReceipt()
        {
            // Must run before the event wiring below, because the cv* and aiLoading fields are
            // created from the XAML here.
            InitializeComponent();
            _userRepo = new UserRepo();

            // Each child view raises these events and the page reacts by changing views or calling
            // the repository, so the child views never touch each other directly.
            cvBudgetSelection.OnOkClicked += SaveSelectedBudget;
            cvBudgetSelection.OnCreateClicked += ShowAddBudget;

            cvAddBudget.OnCancelClicked += AddBudgetCancelClicked;
            cvAddBudget.OnSaveClicked += AddBudgetSaveClicked;

            cvScanResults.OnSaveClicked += SaveReceiptScanResults;

            // The waiting view's Next button binds a new random message while the upload is still
            // running.
            cvWaitingMessages.OnNextClicked += GetWaitMessage;

            // Makes the page open on the choice between camera, gallery and cancel.
            cvSnapReceiptOption.IsVisible = true;

            this.cvSnapReceiptOption.OnTabTakePhoto += OpenCamera;
            this.cvSnapReceiptOption.OnTabGalleryLibrary += OpenGalleryLibrary;
            this.cvSnapReceiptOption.OnTabCancel += GotoHomePage;
        }

        public override void Init()
        {
            // Brings the option chooser back each time Init runs, returning the page to its first
            // step.
            cvSnapReceiptOption.IsVisible = true;
        }

        private void ShowAddBudget()
        {
            cvAddBudget.IsVisible = true;
            cvBudgetSelection.IsVisible = false;
        }

        private void OpenCamera()
        {
            this.cvSnapReceiptOption.IsVisible = false;
            // Not awaited, so this returns at once while the permission check and capture go on;
            // InitializeCamera catches its own exceptions.
            InitializeCamera();
        }
        private void OpenGalleryLibrary()
        {
            this.cvSnapReceiptOption.IsVisible = false;
            InitializeOpenGalleryLibrary();
        }
        private void GotoHomePage()
        {
            this.cvSnapReceiptOption.IsVisible = false;
            // Expects this page's grandparent to be the TabPage; switching to Children[0] moves
            // the user to the first tab.
            var tabbedPage = Parent.Parent as TabPage;
            tabbedPage.CurrentPage = tabbedPage.Children[0];
        }


        /// <summary>
        /// The amount must parse as a double before anything else is checked, yet the original
        /// string is what gets saved. For example, "12.5" passes and "abc" shows "Invalid amount.".
        /// A blank amount also fails TryParse, so the "Please add value" message below only appears
        /// for a blank name with a valid amount.
        /// </summary>
        public async Task AddBudgetSaveClicked(string budgetName, string budgetAmount)
        {
            try
            {
                aiLoading.IsRunning = true;
                double amt = 0;
                if (!double.TryParse(budgetAmount, out amt))
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>().DisplayMessage($"Invalid amount.");
                    return;
                }
                if (!string.IsNullOrWhiteSpace(budgetName) && !string.IsNullOrWhiteSpace(budgetAmount))
                {
                    var dataStorageService = new DataStorageService();
                    var loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                    // A UserId of zero or less is treated as an expired session and replaces the
                    // main page with the login page.
                    if (loggedInUser.UserId > 0)
                    {
                        await _userRepo.AddBudget(loggedInUser, budgetName, budgetAmount);
                        aiLoading.IsRunning = false;
                        cvAddBudget.IsVisible = false;
                        DependencyService.Get<IToastMessage>().DisplayMessage($"Saved!");
                        // Budgets are fetched again so the new budget is listed before the
                        // selection view reappears.
                        await cvBudgetSelection.FetchBudgetsAsync();
                        cvBudgetSelection.IsVisible = true;
                    }
                    else
                    {
                        //Session expired, Please login again
                        Application.Current.MainPage = new NavigationPage(new MainPage()) {BarBackgroundColor = Color.DarkGreen, Title = "Login"};
                    }
                }
                else
                {
                    aiLoading.IsRunning = false;
                    DependencyService.Get<IToastMessage>()
                        .DisplayMessage($"Please add value in budget name and amount.");
                }

            }
            catch(Exception ex)
            {
                aiLoading.IsRunning = false;
                // On failure the add-budget view is closed but the selection view is not shown
                // again.
                cvAddBudget.IsVisible = false;
                DependencyService.Get<IToastMessage>().DisplayMessage($"There was an error while processing your request. Please try again after a little bit.");
                return;
            }
        }

        public void AddBudgetCancelClicked(object sender, EventArgs e)
        {
            // Returns to the budget list without saving anything.
            cvAddBudget.IsVisible = false;
            cvBudgetSelection.IsVisible = true;
        }

        /// <summary>
        /// Convert.ToInt32 on budgetId throws FormatException for non-numeric text, and the catch
        /// below turns that into the generic error toast.
        /// </summary>
        async Task SaveSelectedBudget(string budgetId, string budgetName)
        {
            try
            {
                aiLoading.IsRunning = true;
                var dataStorageService = new DataStorageService();
                var loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                // A stored user with UserId 0 or less skips the upload and is sent to the login
                // page, as an expired session is elsewhere on this page.
                if (loggedInUser.UserId > 0)
                {
                    // Reads the whole image into memory before the upload starts; a missing or
                    // unreadable file throws into the catch.
                    var filebuffer = StreamFile(selectedFilePath);
                    string path = System.IO.Path.GetFileName(selectedFilePath);
                    // The task is started but not awaited here, so the upload runs while the page
                    // shows the spinner and then the waiting messages.
                    var addReceipt = _userRepo.AddReceipt(loggedInUser.UserId, filebuffer, path, Convert.ToInt32(budgetId),selectedFilePath);
                    // The spinner always shows for a fixed three seconds before the first waiting
                    // message appears.
                    await Task.Delay(3000);
                    aiLoading.IsRunning = false;
                    await GetWaitMessage();
                    cvWaitingMessages.IsVisible = true;
                    // Polls every 500 ms. While it waits, the waiting view's Next button can call
                    // GetWaitMessage to change the message.
                    while (!addReceipt.IsCompleted)
                    {
                        await Task.Delay(500);
                    }
                    aiLoading.IsRunning = false;
                    // If the upload task faulted, reading Result throws, and the catch hides the
                    // waiting view and shows the error toast.
                    var storeName = addReceipt.Result.Data.VendorName;
                    var storeDate = addReceipt.Result.Data.DateTime.ToString();
                    var storeAmount = addReceipt.Result.Data.Total.ToString();
                    DependencyService.Get<IToastMessage>().DisplayMessage($"Data successfully saved!");
                    cvWaitingMessages.IsVisible = false;
                    // A field equal to the literal text "NULL" leaves the scan-results view's
                    // current value unchanged; the date and total were turned into text above.
                    if (storeName != "NULL")
                    {
                        cvScanResults.StoreName = storeName;
                    }

                    if (storeAmount != "NULL")
                    {
                        cvScanResults.BudgetAmount = storeAmount;
                    }

                    if (storeDate != "NULL")
                    {
                        DateTime date = DateTime.Now;
                        // The date text came from DateTime.ToString, so it is parsed back with the
                        // same culture. If that fails, the current time is used instead.
                        if (DateTime.TryParse(storeDate, out date))
                        {
                            cvScanResults.BudgetDate = date;
                        }
                        else
                        {
                            cvScanResults.BudgetDate = System.DateTime.Now;
                        }                        
                    }
                    // The ids are kept as text in the scan-results view so SaveReceiptScanResults
                    // can read them back with Convert.ToInt32.
                    cvScanResults.ReceiptId = addReceipt.Result.Data.ReceiptId.ToString();
                    cvScanResults.OrderId = addReceipt.Result.Data.ExpenseId.ToString();
                    cvScanResults.BudgetId = addReceipt.Result.Data.BudgetId.ToString();
                    cvBudgetSelection.IsVisible = false;
                    cvScanResults.IsVisible = true;
                    aiLoading.IsRunning = false;
                }
                else
                {
                    //Session expired, Please login again
                    Application.Current.MainPage = new NavigationPage(new MainPage()) {BarBackgroundColor = Color.DarkGreen, Title = "Login"};
                }
            }
            catch(Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage($"There was an error while processing your request. Please try again after a little bit.");
                aiLoading.IsRunning = false;
                cvWaitingMessages.IsVisible = false;
                return;
            }
        }
        /// <summary>
        /// Sizes the buffer to the file length. Convert.ToInt32 throws OverflowException for a file
        /// longer than int.MaxValue bytes.
        /// </summary>
        byte[] StreamFile(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
            // Closes the stream so the file is released before the bytes are handed to the upload.
            fs.Close();
            return bytes;
        }

        async Task GetWaitMessage()
        {
            Random rand = new Random();
            // Next(0, 20) returns 0 through 19 inclusive, and that index is passed to
            // BindWaitingMessages.
            int randNumber = rand.Next(0, 20);
            aiLoading.IsRunning = true;
            await cvWaitingMessages.BindWaitingMessages(randNumber);
            aiLoading.IsRunning = false;
        }

        /// <summary>
        /// Checks the store name, then the date, then the amount; the first blank one shows its own
        /// toast and stops the save.
        /// </summary>
        async Task SaveReceiptScanResults(string storeName, string date, string amount)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(storeName))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage($"Please enter store name!");
                    return;
                }
                if (String.IsNullOrWhiteSpace(date))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage($"Please select valid date!");
                    return;
                }
                if (String.IsNullOrWhiteSpace(amount))
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage($"Please enter amount!");
                    return;
                }
                aiLoading.IsRunning = true;
                var dataStorageService = new DataStorageService();
                var loggedInUser = await dataStorageService.GetValue<User>("loggedInUser");
                // Unlike the other handlers, a non-positive UserId here only stops the spinner and
                // does not go to the login page.
                if (loggedInUser.UserId > 0)
                {
                    var receipt = new Receipt();

                    receipt.ReceiptId = Convert.ToInt32(cvScanResults.ReceiptId);
                    receipt.BudgetId = Convert.ToInt32(cvScanResults.BudgetId);
                    receipt.VendorName = storeName;
                    // Convert.ToDateTime and Convert.ToDecimal use the current culture, and text
                    // they cannot parse throws FormatException into the catch.
                    receipt.DateTime = Convert.ToDateTime(date);
                    receipt.Total = Convert.ToDecimal(amount);
                    await _userRepo.EditReceipt(receipt);
                    cvScanResults.IsVisible = false;
                    // The fields are cleared only after PushAsync completes, so a failed
                    // navigation leaves the typed values in place.
                    await this.Navigation.PushAsync(new ReceiptSearchResult("2", "", "", "", ""));
                    cvScanResults.StoreName = "";
                    cvScanResults.BudgetAmount = "";
                }
                aiLoading.IsRunning = false;
            }
            catch(Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage($"There was an error while processing your request. Please try again after a little bit.");
                aiLoading.IsRunning = false;
                return;
            }
        }
        async Task InitializeCamera()
        {
            try
            {
                // Hides every later step first, so a new capture never shows stale budget or scan
                // data.
                cvScanResults.IsVisible = false;
                cvWaitingMessages.IsVisible = false;
                cvBudgetSelection.IsVisible = false;


                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                // When access is not yet granted, a rationale toast may show, then access is
                // requested. The status is updated only if the result contains a Camera entry.
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage($"Melleza needs camera permission.");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    if(results.ContainsKey(Permission.Camera))
                    {
                        status = results[Permission.Camera];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    // Stops early when the device has no usable camera, leaving every step view
                    // hidden.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage($"No camera avaialble.");
                        return;
                    }

                    // Uses the rear camera and limits the longest side to 1200 pixels at quality
                    // 92. A Guid in the name keeps each capture from overwriting an earlier one.
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = "melleza",
                        Name = $"myPhoto_{Guid.NewGuid()}.jpg",
                        RotateImage = true,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 1200,
                        CompressionQuality = 92
                    });
                    // A null file leaves selectedFilePath as it was and no step view visible.
                    if (file != null)
                    {
                        selectedFilePath = file.Path;
                        // The selection view is shown before its budgets finish loading.
                        cvBudgetSelection.IsVisible = true;
                        await cvBudgetSelection.FetchBudgetsAsync();
                        return;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Camera Denied", "Can not continue, try again.", "OK");
                }                
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage($"There was an error while processing your request. Please try again after a little bit.");
                return;
            }
        }

        async Task InitializeOpenGalleryLibrary()
        {
            try
            {
                cvScanResults.IsVisible = false;
                cvWaitingMessages.IsVisible = false;
                cvBudgetSelection.IsVisible = false;

                // Follows the camera flow but asks for Photos access and only checks
                // IsPickPhotoSupported, since no camera is needed.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage($"Melleza needs Photos permission.");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos });
                    if (results.ContainsKey(Permission.Photos))
                    {
                        status = results[Permission.Photos];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        DependencyService.Get<IToastMessage>().DisplayMessage($"No Photos avaialble.");
                        return;
                    }

                    // Picked images are resized and compressed like captured photos, so both
                    // sources upload at the same size limit.
                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        RotateImage = true,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 1200,
                        CompressionQuality = 92
                    });
                    if (file != null)
                    {
                        selectedFilePath = file.Path;
                        cvBudgetSelection.IsVisible = true;
                        await cvBudgetSelection.FetchBudgetsAsync();
                        return;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Photos Denied", "Can not continue, try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToastMessage>().DisplayMessage($"There was an error while processing your request. Please try again after a little bit.");
            }
        }

        void ContentPage_Appearing(object sender, EventArgs e)
        {
            // Forwards the Appearing event from the XAML to OnAppearing, so any OnAppearing
            // override runs when the page appears.
            OnAppearing();
        }
    }
}
