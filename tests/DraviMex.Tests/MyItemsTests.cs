/*
 * Drives the My Items tab of the running app through Phone and checks what it shows against
 * receipts uploaded for a new signed-in Shopper. xUnit builds a new instance for each test, so
 * every test starts the app on new storage with a new account, and its only receipts are the ones
 * its own Upload calls add. Phone.Do waits for the app's async work to end before each touch.
 * Phone.Until polls a check until it holds, and after twenty seconds throws with everything
 * printed. The tests cover Item Search and its sorting, item editing and deletion, and the Spend
 * by Product and Spend by Store reports.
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
    public class MyItemsTests
    {
        readonly Shopper _shopper = new Shopper();

        /// <summary>
        /// Each call adds one receipt of that store, dated daysAgo days before today, with each
        /// item as a line of name then amount, such as "Milk 3.50".
        /// </summary>
        void Upload(string store, int daysAgo, params string[] items) => _shopper.Upload(store, daysAgo, items);

        /// <summary>
        /// Reads the rows on the main thread. A missing view or a null ItemsSource gives an empty
        /// array, so a poll in Until keeps waiting instead of throwing.
        /// </summary>
        static T[] Rows<T>(string list) => Phone.On(() => Phone.Find<ListView>(list)?.ItemsSource?.Cast<T>().ToArray() ?? new T[0]);

        static void Open(string item)
        {
            // Index 3 is the My Items tab. OpenTab waits for its MyItems page before the entry is
            // tapped by its text.
            Phone.OpenTab<MyItems>(3);
            Phone.Do("tap " + item);
        }

        [Fact]
        public void ItemSearchWantsTheStoreOrTheProductButNotBoth()
        {
            Open("Item Search");
            Phone.WaitForPage<ItemSearch>();

            // With both fields empty, the search is refused with a toast.
            Phone.Do("click btnSearch");
            Phone.WaitFor("TOAST: You have to add value either in store or in product name!!!");
            Phone.Do("type txtFilterItemByStore Walmart", "type txtFilterItemByProductName Milk", "click btnSearch");
            // Both fields filled must raise the same message again. Two occurrences split the
            // printed text into three parts.
            Phone.Until(() => Phone.Printed.Split("either in store").Length == 3, "the message again");
        }

        [Fact]
        public void ItemsOfAStoreAreListedAndSortedAndProductsAcrossStores()
        {
            // Three Walmart receipts on three different days plus a Target one. The store search
            // finds three items, and the product search finds Milk at two stores.
            Upload("Walmart", 3, "Milk 3.50");
            Upload("Walmart", 2, "Bread 2.25");
            Upload("Walmart", 1, "Eggs 5");
            Upload("Target", 2, "Milk 4.00");
            Open("Item Search");
            Phone.WaitForPage<ItemSearch>();
            // Waits until the store entry has a BindingContext, taken here as the store
            // suggestions having loaded, before picking from them.
            Phone.Until(() => Phone.Find<Element>("txtFilterItemByStore").BindingContext != null, "the store suggestions");

            // Types a prefix, picks the full store name from the suggestions, then searches by
            // store alone.
            Phone.Do("type txtFilterItemByStore Wal", "pick txtFilterItemByStore Walmart", "click btnSearch");
            Phone.WaitForPage<DraviMex.Views.CreateNewShoppingList>();
            // The default order is newest receipt first: Eggs is one day old, Bread two and Milk
            // three.
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Select(i => i.ItemName).SequenceEqual(new[] { "Eggs", "Bread", "Milk" }), "the store's items, newest first");
            Phone.Do("tap slAmount");
            // The first tap on the amount header sorts dearest first: Eggs 5, Milk 3.50, Bread
            // 2.25. The second tap reverses it.
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Select(i => i.ItemName).SequenceEqual(new[] { "Eggs", "Milk", "Bread" }), "dearest first");
            Phone.Do("tap slAmount");
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Select(i => i.ItemName).SequenceEqual(new[] { "Bread", "Milk", "Eggs" }), "cheapest first");

            Phone.Do("back");
            // The store field still holds Walmart, so it is typed empty first. With both fields
            // filled, the search would be refused as the first test checks.
            Phone.Do("type txtFilterItemByStore ", "type txtFilterItemByProductName Milk", "click btnSearch");
            Phone.WaitForPage<DraviMex.Views.CreateNewShoppingList>();
            // Vendor names are sorted before comparing, so the check ignores the list's order.
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Select(i => i.VendorName).OrderBy(v => v).SequenceEqual(new[] { "Target", "Walmart" }), "the product at both stores");
        }

        [Fact]
        public void ItemIsRenamedAndRepricedThenDeleted()
        {
            // Milk appears at 3.50 and at 4.00, so the product search shows two rows, and pressing
            // 3.50 edits only the first.
            Upload("Walmart", 1, "Milk 3.50", "Bread 2.25");
            Upload("Walmart", 2, "Milk 4.00");
            Open("Item Search");
            Phone.WaitForPage<ItemSearch>();
            Phone.Do("type txtFilterItemByProductName Milk", "click btnSearch");
            Phone.WaitForPage<DraviMex.Views.CreateNewShoppingList>();
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Length == 2, "the item at both prices");

            Phone.Do("press 3.50");
            Phone.Until(() => Phone.Find<View>("cvEditItem")?.IsVisible == true, "the item editor");
            Phone.Do("type txtItemName Whole Milk", "type txtAmount 3.75", "click btnSave");
            Phone.WaitFor("TOAST: Item has been updated successfully.");
            // Reads the items back through the app's UserRepo instead of the screen, so the check
            // sees what was saved on the backend.
            var items = new UserRepo().GetSearchedItems(_shopper.User.UserId, "Walmart", "", false, false, false, false, "", false, 1, _shopper.User.AccessToken).Result.Items;
            // Each item becomes its name plus its total with two decimals, ordered by text. The
            // Milk at 4.00 keeps its old name.
            Assert.Equal(new[] { "Bread 2.25", "Milk 4.00", "Whole Milk 3.75" }, items.Select(i => i.ItemName + " " + i.Total.ToString("F2")).OrderBy(i => i));

            // back returns to Item Search, where the product field is typed again with the new
            // name's first word.
            Phone.Do("back", "type txtFilterItemByProductName Whole", "click btnSearch");
            Phone.Until(() => Rows<SearchedItems>("lstCreateNewShoppingList").Length == 1, "the renamed item");
            Phone.Do("press Whole Milk", "click btnDelete");
            Phone.WaitFor("TOAST: Item has been deleted successfully.");
            items = new UserRepo().GetSearchedItems(_shopper.User.UserId, "Walmart", "", false, false, false, false, "", false, 1, _shopper.User.AccessToken).Result.Items;
            // Only the renamed row is gone. Bread and the other Milk remain.
            Assert.Equal(new[] { "Bread", "Milk" }, items.Select(i => i.ItemName).OrderBy(i => i));
        }

        [Fact]
        public void SpendByProductForDatesSortedAndPagedPastTheFirstHundred()
        {
            // One receipt from yesterday with Item001 to Item100 at 1 each, plus two Milk lines at
            // 3 and 4: 101 products besides Eggs.
            Upload("Walmart", 1, Enumerable.Range(1, 100).Select(i => "Item" + i.ToString("000") + " 1").Concat(new[] { "Milk 3", "Milk 4" }).ToArray());
            // At 9, Eggs is the dearest product, but its receipt is forty days old, so it leads
            // the first list and drops out once the dates are set.
            Upload("Walmart", 40, "Eggs 9");
            Open("Spend by Product");
            Phone.WaitForPage<DraviMex.Views.SpendByProduct>();
            Phone.Until(() => Rows<Model.SpendByProduct>("lstProducts").FirstOrDefault()?.ItemName == "Eggs", "all the products, dearest first");

            // From two days ago to yesterday, which holds only the one-day-old receipt.
            Phone.Do("type dtFromDate " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"), "type dtToDate " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "click SEARCH");
            Phone.Until(() => Rows<Model.SpendByProduct>("lstProducts").FirstOrDefault()?.ItemName == "Milk", "the products of those dates");
            // The two Milk lines make one product: 100 items plus Milk give 101, of which the
            // first page shows 100.
            Assert.Equal(100, Rows<Model.SpendByProduct>("lstProducts").Length);
            // Milk totals 3 + 4 = 7 over a quantity of 2, making it the dearest product in the
            // range.
            Assert.Equal(("Milk", 7m, 2), Phone.On(() => Rows<Model.SpendByProduct>("lstProducts").Select(p => (p.ItemName, p.TotalAmt, p.Qty)).First()));
            Phone.Do("tap LOAD MORE");
            // LOAD MORE brings the 101st product. Eggs stays out because its receipt lies outside
            // the range.
            Phone.Until(() => Rows<Model.SpendByProduct>("lstProducts").Length == 101, "the next page");
            Assert.DoesNotContain(Rows<Model.SpendByProduct>("lstProducts"), p => p.ItemName == "Eggs");

            Phone.Do("type txtProductName nothing", "click SEARCH");
            // A name matching nothing empties the list and hides LOAD MORE.
            Phone.Until(() => Rows<Model.SpendByProduct>("lstProducts").Length == 0 && !Phone.Find<View>("lblLoadMore").IsVisible, "nothing found and nothing more to load");
            // The lower-case milk still finds Milk, and here the header tap runs the search
            // without SEARCH.
            Phone.Do("type txtProductName milk", "tap Item Name");
            Phone.Until(() => Rows<Model.SpendByProduct>("lstProducts").Select(p => p.ItemName).SequenceEqual(new[] { "Milk" }), "the product named");
            // Unlike the empty result, a one-product result leaves LOAD MORE visible.
            Assert.True(Phone.Find<View>("lblLoadMore").IsVisible);
            // A from-date of today against the to-date of yesterday is refused with a toast.
            Phone.Do("type dtFromDate " + DateTime.Today.ToString("yyyy-MM-dd"), "click SEARCH");
            Phone.WaitFor("TOAST: To date should not be less than from date.");
        }

        [Fact]
        public void SpendByStoreForDatesSortedAndPagedAsTheListScrolls()
        {
            // 101 numbered stores plus Walmart make 102 stores, so the first page of 100 leaves
            // two for the next.
            for (int i = 0; i < 101; i++)
            {
                Upload("Store" + i.ToString("000"), 1, "Milk 1");
            }
            Upload("Walmart", 1, "Milk 1");
            Open("Spend by Store");
            Phone.WaitForPage<DraviMex.Views.SpendByStore>();
            Phone.Until(() => Rows<Model.SpendByStore>("lstStores").Length == 100, "the first page");

            // Scrolled twice before the next page has come: it comes once.
            Phone.On(() =>
            {
                // Both scrolls go in one main-thread call through Launcher.Touch instead of
                // Phone.Do, which would wait for the first page load to end before the second
                // scroll.
                AndroidHost.Launcher.Touch("scroll lstStores");
                AndroidHost.Launcher.Touch("scroll lstStores");
            });
            Phone.Until(() => Rows<Model.SpendByStore>("lstStores").Length == 102, "the next page");
            // One more scroll with nothing left must add no rows. 102 distinct names shows that no
            // store came twice.
            Phone.Do("scroll lstStores");
            Assert.Equal(102, Rows<Model.SpendByStore>("lstStores").Select(s => s.StoreName).Distinct().Count());

            Phone.Do("tap Store");
            // The Store header sorts names ascending, putting Store000 first.
            Phone.Until(() => Rows<Model.SpendByStore>("lstStores").FirstOrDefault()?.StoreName == "Store000", "stores from A to Z");
            // Every receipt here is dated yesterday, so a range of only tomorrow holds none.
            Phone.Do("type dtFromDate " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "type dtToDate " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "click SEARCH");
            Phone.Until(() => Rows<Model.SpendByStore>("lstStores").Length == 0, "nothing spent tomorrow");
        }
    }
}
