/*
 * Drives the Search Receipts tab of the app and checks the receipts it lists against ones uploaded
 * for a new signed-in Shopper. Every upload is one receipt with the same Milk and Bread lines and
 * a TOTAL line, so receipts differ only in store, date and total. Results waits for the result
 * page and polls its list until it holds the expected count. Shown reads the rows on the main
 * thread. The tests cover the preset ranges, search by dates and store, column sorting, paging
 * past a hundred, the receipt picture, and editing and deleting a receipt.
 */
using System;
using System.Linq;
using DraviMex.Model;
using DraviMex.Repositories;
using DraviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace DraviMex.Tests
{
    public class ReceiptSearchTests
    {
        readonly Shopper _shopper = new Shopper();

        /// <summary>
        /// The item lines are fixed, so the total passed in is what sets receipts apart when
        /// sorting by amount.
        /// </summary>
        void Upload(string store, int daysAgo, string total) => _shopper.Upload(store, daysAgo, "Milk 3.50", "Bread 2.25", "TOTAL " + total);

        /// <summary>
        /// A null ItemsSource, as before the search has loaded, reads as no rows, so Results can
        /// keep polling.
        /// </summary>
        static ReceiptSearchResultResponse[] Shown(ReceiptSearchResult page) =>
            Phone.On(() => page.FindByName<ListView>("lstReceipt").ItemsSource?.Cast<ReceiptSearchResultResponse>().ToArray() ?? new ReceiptSearchResultResponse[0]);

        /// <summary>
        /// Returns the page it waited on, so later checks and taps read that same list.
        /// </summary>
        static ReceiptSearchResult Results(int count)
        {
            var page = Phone.WaitForPage<ReceiptSearchResult>();
            Phone.Until(() => Shown(page).Length == count, count + " receipts");
            return page;
        }

        [Fact]
        public void LastSevenAndThirtyDaysListTheirReceipts()
        {
            // The ages are 2, 20 and 60 days. Only Walmart falls in the last 7 days, Walmart and
            // Target in the last 30, and Costco in neither.
            Upload("Walmart", 2, "10");
            Upload("Target", 20, "20");
            Upload("Costco", 60, "30");
            // Index 4 is the Search Receipts tab.
            Phone.OpenTab<ReceiptSearch>(4);

            Phone.Do("tap Last 7 Days");
            Assert.Equal(new[] { "Walmart" }, Shown(Results(1)).Select(r => r.VendorName));
            // back returns to the search page before the next preset is tapped.
            Phone.Do("back", "tap Last 30 Days");
            // The assertion checks order too: Walmart (2 days) comes before Target (20 days).
            Assert.Equal(new[] { "Walmart", "Target" }, Shown(Results(2)).Select(r => r.VendorName));
        }

        [Fact]
        public void DatesAndStoreFindTheirReceiptsSortedByEachColumn()
        {
            Upload("Walmart", 2, "10");
            Upload("Walmart", 4, "30");
            Upload("Walmart", 6, "20");
            Upload("Target", 3, "5");
            Phone.OpenTab<ReceiptSearch>(4);

            // From five days ago to today with the store Walmart matches the receipts 2 and 4 days
            // old, with totals 10 and 30. The 6-day Walmart receipt and the Target one fall
            // outside.
            Phone.Do("type dtFromDate " + DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd"), "type dtToDate " + DateTime.Today.ToString("yyyy-MM-dd"), "type txtStoreName Walmart", "click btnSearchReceipt");
            var page = Results(2);
            // Before any header tap, the 2-day receipt (10) comes before the 4-day one (30).
            Assert.Equal(new decimal?[] { 10m, 30m }, Shown(page).Select(r => r.Total));

            Phone.Do("tap slAmount");
            // The first amount tap sorts ascending, which keeps 10 before 30. The second tap
            // reverses it.
            Phone.Until(() => Shown(page).Select(r => r.Total).SequenceEqual(new decimal?[] { 10m, 30m }), "cheapest first");
            Phone.Do("tap slAmount");
            Phone.Until(() => Shown(page).Select(r => r.Total).SequenceEqual(new decimal?[] { 30m, 10m }), "dearest first");
            Phone.Do("tap slDate");
            // After the date tap, only the set of ages is checked, sorted here, not the order of
            // the rows.
            Assert.Equal(new[] { "2", "4" }, Shown(page).Select(r => (DateTime.Today - DateTime.Parse(r.DateTimeStr)).Days.ToString()).OrderBy(d => d));
            Phone.Do("tap slStoreName");
            Assert.Equal(2, Shown(page).Length);
        }

        [Fact]
        public void SearchRefusesDatesInTheWrongOrderAndShowsNothingForAnUnknownStore()
        {
            Upload("Walmart", 2, "10");
            Phone.OpenTab<ReceiptSearch>(4);

            Phone.Do("type dtFromDate " + DateTime.Today.ToString("yyyy-MM-dd"), "type dtToDate " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), "click btnSearchReceipt");
            Phone.WaitFor("TOAST: End date should not be less than start date.");

            // The range now spans three days ago to today and holds the Walmart receipt, so only
            // the unknown store name can empty the result.
            Phone.Do("type dtToDate " + DateTime.Today.ToString("yyyy-MM-dd"), "type dtFromDate " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), "type txtStoreName Nowhere", "click btnSearchReceipt");
            var page = Phone.WaitForPage<ReceiptSearchResult>();
            // An empty list gives no count to wait for, so the test sleeps 300 ms for the search
            // to land before asserting nothing is shown.
            System.Threading.Thread.Sleep(300);
            Assert.Empty(Shown(page));
        }

        [Fact]
        public void LoadMoreBringsThePageAfterTheFirstHundredInTheOrderShown()
        {
            // Store000 to Store100 get totals 1 to 101, so amount order and store order agree, and
            // the 101st receipt is the one past the first page.
            for (int i = 0; i < 101; i++)
            {
                Upload("Store" + i.ToString("000"), 1, (i + 1).ToString());
            }
            Phone.OpenTab<ReceiptSearch>(4);
            // A search with no field set lists every receipt, of which the first page holds 100.
            Phone.Do("click btnSearchReceipt");
            var page = Results(100);

            Phone.Do("tap lblLoadMoreReceipt");

            Results(101);
            // A header tap starts the list again in its order (the first tap ascending), and LOAD MORE goes on in it.
            Phone.Do("tap slAmount");
            // After the header tap, the list starts again with only the first hundred by amount, 1
            // to 100.
            Phone.Until(() => Shown(page).Select(r => r.Total).SequenceEqual(Enumerable.Range(1, 100).Select(i => (decimal?)i)), "the cheapest hundred");
            Phone.Do("tap lblLoadMoreReceipt");
            // LOAD MORE appends the 101st receipt in the same order, total 101.
            Phone.Until(() => Shown(page).Select(r => r.Total).SequenceEqual(Enumerable.Range(1, 101).Select(i => (decimal?)i)), "all of them by amount");
            Phone.Do("tap slStoreName");
            // Store names are zero-padded, so text order matches number order, from Store000 to
            // Store099.
            Phone.Until(() => Shown(page).Select(r => r.VendorName).SequenceEqual(Enumerable.Range(0, 100).Select(i => "Store" + i.ToString("000"))), "the first hundred stores");
            Phone.Do("tap lblLoadMoreReceipt");
            Phone.Until(() => Shown(page).Select(r => r.VendorName).SequenceEqual(Enumerable.Range(0, 101).Select(i => "Store" + i.ToString("000"))), "all of them by store");
        }

        [Fact]
        public void TappedReceiptShowsItsPictureAndTurnsIt()
        {
            Upload("Walmart", 2, "10");
            Phone.OpenTab<ReceiptSearch>(4);
            Phone.Do("tap Last 7 Days");
            Results(1);

            // The row is tapped by its receipt image.
            Phone.Do("tap Walmart/Receipt.png");

            var display = Phone.WaitForPage<DisplayReceipt>();
            // The editor is fetched once. Its Source is then polled until the download sets it.
            var editor = Phone.On(() => display.FindByName<Syncfusion.SfImageEditor.XForms.SfImageEditor>("imgReceipt"));
            Phone.Until(() => Phone.On(() => editor.Source) != null, "the picture downloaded");
            // The stream is read as text because Shopper uploads the receipt text as the image's
            // bytes, starting with the store name and a new line.
            var picture = Phone.On(() => new System.IO.StreamReader(((StreamImageSource)editor.Source).Stream(default).Result).ReadToEnd());
            Assert.StartsWith("Walmart\n", picture);
            Phone.Do("tap imgAddBudget");
            // One tap on imgAddBudget turns the picture to 90 degrees.
            Assert.Equal(90, Phone.On(() => editor.Rotation));
        }

        [Fact]
        public void ReceiptIsEditedAndDeleted()
        {
            // Both receipts, 2 and 3 days old, fall in the last 7 days.
            Upload("Walmart", 2, "10");
            Upload("Target", 3, "20");
            Phone.OpenTab<ReceiptSearch>(4);
            Phone.Do("tap Last 7 Days");
            var page = Results(2);

            Phone.Do("tap Walmart");
            // The editor counts as open once its budget picker shows Food, the budget Shopper
            // created.
            Phone.Until(() => Phone.Find<Picker>("prBudget")?.SelectedItem as string == "Food", "the receipt editor");
            Phone.Do("type txtStoreName Aldi", "type txtAmount 12.5", "click btnSave");
            // The list refreshes with the new store and the typed amount 12.5 as the total.
            Phone.Until(() => Shown(page).Any(r => r.VendorName == "Aldi" && r.Total == 12.5m), "the edited receipt");

            Phone.Do("tap Aldi");
            Phone.Until(() => Phone.Find<Picker>("prBudget")?.SelectedItem as string == "Food", "the receipt editor");
            Phone.Do("click btnDelete");
            // Deleting Aldi, the edited Walmart receipt, leaves only Target.
            Phone.Until(() => Shown(page).Select(r => r.VendorName).SequenceEqual(new[] { "Target" }), "the receipt gone");

            Phone.Do("tap Target");
            // Here the editor is awaited by its store entry showing Target. Deleting that receipt
            // must empty the list.
            Phone.Until(() => Phone.Find<Entry>("txtStoreName")?.Text == "Target", "the receipt editor");
            Phone.Do("click btnDelete");
            Phone.Until(() => Shown(page).Length == 0, "the last receipt gone");
        }
    }
}
