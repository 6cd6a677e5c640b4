/*
 * Drives the receipt-snapping flow end to end through the Phone helper. Each test writes a fake
 * receipt picture as plain text into the Pictures folder, then taps through the Snap Receipt tab,
 * the budget selection and the scan results. Picture, Receipt, AddBudget and Snap are the shared
 * steps. Snap clicks a budget by name, so the tests that call it run AddBudget first. Saved
 * receipts are checked by polling the list on the ReceiptSearchResult page.
 */
using System;
using System.IO;
using System.Linq;
using DraviMex.Model;
using DraviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace DraviMex.Tests
{
    public class SnapReceiptTests
    {
        /// <summary>
        /// Runs before each test. It brings the app to the signed-in state that the tabs below
        /// expect.
        /// </summary>
        public SnapReceiptTests()
        {
            Phone.NewStorage();
            Phone.Start();
            Phone.SignIn();
        }

        /// <summary>A picture in the Pictures folder, as the camera or gallery would give it.</summary>
        static void Picture(string text)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            // A fresh GUID in the name keeps every picture distinct. The content is text, not
            // image data, and the tests expect the scan to read store and total back from it.
            File.WriteAllText(Path.Combine(folder, "receipt" + Guid.NewGuid().ToString("N") + ".jpg"), text);
        }

        /// <summary>
        /// The two item lines add up to the total the tests pass, e.g. 3.50 + 2.25 = 5.75. For a
        /// date two days back, the second line is that day as yyyy-MM-dd.
        /// </summary>
        static string Receipt(string store, DateTime date, string total) =>
            store + "\n" + date.ToString("yyyy-MM-dd") + "\nMilk 3.50\nBread 2.25\nTOTAL " + total + "\n";

        static void AddBudget(string name)
        {
            // Tab index 0 is Home. Waiting for the toast makes sure the budget is saved before the
            // caller goes on.
            Phone.OpenTab<Home>(0);
            Phone.Do("tap imgAddBudget", "type txtBudgetName " + name, "type txtBudgetAmount 300", "click btnSave");
            Phone.WaitFor("TOAST: Saved!");
        }

        /// <summary>Snaps a receipt from the source and sends it against the budget; gives the scan results.</summary>
        static ReceiptScanResults Snap(string source, string budget)
        {
            Phone.OpenTab<SnapReceipt>(1);
            Phone.Do("tap " + source);
            // The budget shows as a Button named after it, so this polls until that button appears
            // after the picture is picked.
            Phone.Until(() => Phone.Find<Element>(budget) is Button, "the budget to select");
            Phone.Do("click " + budget, "click btnOk");
            Phone.WaitFor("TOAST: Data successfully saved!");
            // The results view is fetched once, then only its visibility is polled.
            var results = Phone.Find<ReceiptScanResults>("cvScanResults");
            Phone.Until(() => results.IsVisible, "the scan results");
            return results;
        }

        [Fact]
        public void LibraryPictureIsReadAndSavedIntoTheReceiptsList()
        {
            AddBudget("Food");
            var date = DateTime.Today.AddDays(-2);
            Picture(Receipt("Walmart", date, "5.75"));

            var results = Snap("Photo Library", "Food");

            // The library path asks for the storage-read permission, while the camera path below
            // asks for CAMERA.
            Phone.WaitFor("PERMISSION: android.permission.READ_EXTERNAL_STORAGE allowed");
            // The waiting message lives in a sibling view, reached through the results view's
            // parent.
            var waitingMessage = Phone.On(() => ((View)results.Parent).FindByName<WaitingMessages>("cvWaitingMessages").FindByName<Label>("lblWaitingMessage").Text);
            Assert.StartsWith("Reading your receipt, step ", waitingMessage);
            // The scan must recover the store name, the total as a string and the printed date
            // from the receipt text.
            Assert.Equal(("Walmart", "5.75", date), Phone.On(() => (results.StoreName, results.BudgetAmount, results.BudgetDate)));
            Phone.Do("click btnOk");
            var list = Phone.WaitForPage<ReceiptSearchResult>();
            // ItemsSource may still be null, which makes the expression null. Comparing with ==
            // true keeps the poll going until the receipt is listed.
            Phone.Until(() => Phone.On(() => list.FindByName<ListView>("lstReceipt").ItemsSource?.Cast<ReceiptSearchResultResponse>().Any(r => r.VendorName == "Walmart" && r.Total == 5.75m)) == true, "the receipt in the list");
        }

        [Fact]
        public void CameraPhotoReachesTheBudgetSelectionThroughTheCameraPermission()
        {
            AddBudget("Food");
            Picture(Receipt("Target", DateTime.Today, "12.00"));

            var results = Snap("Take Photo", "Food");

            Phone.WaitFor("PERMISSION: android.permission.CAMERA allowed");
            Assert.Equal("Target", Phone.On(() => results.StoreName));
        }

        [Fact]
        public void BudgetCreatedFromTheSelectionCanBeChosen()
        {
            Picture(Receipt("Target", DateTime.Today, "12.00"));
            Phone.OpenTab<SnapReceipt>(1);
            Phone.Do("tap Photo Library");
            // No budget was added here, so the selection offers btnCreateBudget to make one in
            // place.
            Phone.Until(() => Phone.Find<Element>("btnCreateBudget") != null, "the budget selection");

            Phone.Do("click btnCreateBudget", "type txtBudgetName Travel", "type txtBudgetAmount 500", "click btnSave");

            Phone.Until(() => Phone.Find<Element>("Travel") is Button, "the new budget to select");
        }

        [Fact]
        public void UnreadableReceiptIsCompletedByHand()
        {
            AddBudget("Food");
            // An empty picture leaves the scan nothing to read.
            Picture("");

            var results = Snap("Photo Library", "Food");

            // With nothing read, the store field is empty (null counts as empty), the amount is
            // "0.0" and the date falls back to today.
            Assert.Equal(("", "0.0", DateTime.Today), Phone.On(() => (results.FindByName<Entry>("txtStoreName").Text ?? "", results.BudgetAmount, results.BudgetDate.Date)));
            Phone.Do("click btnOk");
            // Saving with an empty store name is refused with this toast, and the fields can then
            // be filled by hand.
            Phone.WaitFor("TOAST: Please enter store name!");
            Phone.Do("type txtStoreName Aldi", "type txtAmount 7.5", "click btnOk");
            var list = Phone.WaitForPage<ReceiptSearchResult>();
            Phone.Until(() => Phone.On(() => list.FindByName<ListView>("lstReceipt").ItemsSource?.Cast<ReceiptSearchResultResponse>().Any(r => r.VendorName == "Aldi" && r.Total == 7.5m)) == true, "the receipt in the list");
        }

        [Fact]
        public void NoPictureLeavesThePagePutAndCancelGoesHome()
        {
            var page = Phone.OpenTab<SnapReceipt>(1);
            Phone.Do("tap Photo Library");
            // No picture was written, so a fixed wait gives the page time to react before checking
            // that the budget selection stayed hidden.
            System.Threading.Thread.Sleep(500);
            Assert.False(Phone.On(() => page.FindByName<View>("cvBudgetSelection").IsVisible));

            // Init is called on the UI side before Cancel is tapped.
            Phone.On(() => page.Init());
            Phone.Do("tap Cancel");
            Phone.WaitForPage<Home>();
        }
    }
}
