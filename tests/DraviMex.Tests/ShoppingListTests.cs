/*
 * Drives the shopping-list pages of the My Items tab for a new signed-in Shopper. Its Walmart
 * receipt, uploaded in the constructor, gives the items Milk 3.50 and Bread 2.25. Lists are made
 * either through the app's pages or through SaveList straight into UserRepo. They are then reached
 * with Lists and Open, which wait for the list page and for the named list to appear before
 * tapping it. Checks read rows on the main thread through Names and Items. Where the screen is not
 * enough, they read the backend back through UserRepo. The tests cover the quick multi-store list,
 * sorting of lists, taking and reordering items, item and list editing, and the errors shown when
 * a list has been deleted meanwhile.
 */
using System;
using System.Linq;
using AndroidHost;
using DraviMex.Model;
using DraviMex.Repositories;
using DraviMex.Views;
using Xamarin.Forms;
using Xunit;

namespace DraviMex.Tests
{
    public class ShoppingListTests
    {
        readonly Shopper _shopper = new Shopper();

        public ShoppingListTests()
        {
            // Runs after the field initializer, so the Shopper is already signed in when this
            // receipt is uploaded.
            _shopper.Upload("Walmart", 1, "Milk 3.50", "Bread 2.25", "TOTAL 5.75");
        }

        /// <summary>A list saved as the Create Shopping List page saves one; gives its id.</summary>
        int SaveList(string name, params (string Item, decimal Amount)[] items) =>
            new UserRepo().SaveShoppingList(_shopper.User.UserId, name, items.Select(i => new Model.CreateNewShoppingList { ItemName = i.Item, VendorName = "Walmart", Amount = i.Amount, Qty = 1 }).ToList(), false, _shopper.User.AccessToken).Result;

        static ShoppingList Lists()
        {
            // Opens My Items and its Shopping Lists entry and returns the list page, whose rows
            // may still be loading.
            Phone.OpenTab<MyItems>(3);
            Phone.Do("tap Shopping Lists");
            return Phone.WaitForPage<ShoppingList>();
        }

        /// <summary>
        /// A null ItemsSource reads as no names, so polls keep waiting.
        /// </summary>
        static string[] Names(ShoppingList page) => Phone.On(() => page.FindByName<ListView>("lstShopping").ItemsSource?.Cast<ShoppingListResultResponse>().Select(l => l.ListName).ToArray() ?? new string[0]);

        /// <summary>
        /// Reads the Syncfusion list's DataSource items. There is no null guard, so it is called
        /// only once the page shows that list.
        /// </summary>
        static ShoppingListDetail[] Items(Page page) => Phone.On(() => page.FindByName<Syncfusion.ListView.XForms.SfListView>("lstShoppingList").DataSource.Items.Cast<ShoppingListDetail>().ToArray());

        static IndividualShoppingList Open(string list)
        {
            var page = Lists();
            // The tap finds its row by text, so it waits until the named list is among the rows.
            Phone.Until(() => Names(page).Contains(list), "the list " + list);
            Phone.Do("tap " + list);
            return Phone.WaitForPage<IndividualShoppingList>();
        }

        [Fact]
        public void QuickListIsMadeOfTheCheckedItemsAndOpened()
        {
            // A Target receipt adds Milk 4.00. The universal list then holds three rows: Milk and
            // Bread of Walmart and Milk of Target.
            _shopper.Upload("Target", 2, "Milk 4.00", "TOTAL 4.00");
            Lists();
            Phone.Do("tap Universal Item List");
            var page = Phone.WaitForPage<DraviMex.Views.CreateNewShoppingList>();
            Phone.Do("tap Create Shopping List");
            // Creating a list with nothing checked is refused with a toast.
            Phone.WaitFor("TOAST: Please select at least one item.");
            // Counts the CheckboxView descendants of the list view, one for each row shown.
            Phone.Until(() => Phone.On(() => Launcher.Descendants(page.FindByName<ListView>("lstCreateNewShoppingList")).OfType<CheckboxView>().Count()) == 3, "the items to check");
            // The old rows come into view again while the search loads anew.
            Phone.On(() =>
            {
                // The filter and the scroll go in one main-thread call, so the scroll lands before
                // the filtered search ends. Phone.Do would wait in between.
                Launcher.Touch("type txtItemListName Milk");
                Launcher.Touch("scroll lstCreateNewShoppingList");
            });
            // The Milk filter leaves two rows, one for each store.
            Phone.Until(() => Phone.On(() => Launcher.Descendants(page.FindByName<ListView>("lstCreateNewShoppingList")).OfType<CheckboxView>().Count()) == 2, "the item searched");
            Phone.Do("tap imgItemClear");
            // imgItemClear empties the filter and brings all three rows back.
            Phone.Until(() => Phone.On(() => Launcher.Descendants(page.FindByName<ListView>("lstCreateNewShoppingList")).OfType<CheckboxView>().Count()) == 3, "the items again");
            // The printed log must show no crash of the app from the rows reloading while
            // scrolled.
            Assert.DoesNotContain("FATAL EXCEPTION", Phone.Printed);
            // A box whose state was never set is checked by its first tap.
            Assert.True(Phone.On(() =>
            {
                var box = new CheckboxView();
                box.SendClicked();
                return box.Checked;
            }));

            // Clicks each box on the list once, which checks all three rows, as a first click
            // checks a box never set.
            Phone.On(() => Launcher.Descendants(page.FindByName<ListView>("lstCreateNewShoppingList")).OfType<CheckboxView>().ToList().ForEach(box => box.SendClicked()));
            // Unchecking Walmart's milk leaves Target's.
            Phone.Do("click 3.50/CheckboxView", "tap Create Shopping List");

            // Saving opens the new list at once.
            Phone.WaitFor("TOAST: Shopping list has been successfully saved.");
            var list = Phone.WaitForPage<IndividualShoppingList>();
            // Items from two stores give the name Multi-Store List and show the store label.
            Assert.Equal(("Multi-Store List", true), Phone.On(() => (list.FindByName<Label>("lblListName").Text, list.FindByName<View>("slStoreName").IsVisible)));
            // Walmart's Milk was unchecked, leaving Bread of Walmart and Milk of Target.
            Phone.Until(() => Items(list).Select(i => i.ItemName + " " + i.VendorName).OrderBy(n => n).SequenceEqual(new[] { "Bread Walmart", "Milk Target" }), "the list's items");
        }

        [Fact]
        public void ListsAreSortedByNameAndByEstimatedTotal()
        {
            // Totals 30, 10 and 20 are saved under names out of order, so neither saving order nor
            // total order matches name order.
            SaveList("Beta", ("Milk", 30m));
            SaveList("Alpha", ("Milk", 10m));
            SaveList("Gamma", ("Milk", 20m));
            var page = Lists();
            Phone.Until(() => Names(page).Length == 3, "the lists");

            // The old rows come into view again while the sort loads the lists anew.
            Phone.On(() =>
            {
                // The first tap's direction is not fixed by the test, so the check below accepts
                // both orders.
                Launcher.Touch("tap List Name");
                Launcher.Touch("scroll lstShopping");
            });
            Phone.Until(() => Names(page).SequenceEqual(new[] { "Alpha", "Beta", "Gamma" }) || Names(page).SequenceEqual(new[] { "Gamma", "Beta", "Alpha" }), "lists by name");
            Assert.DoesNotContain("FATAL EXCEPTION", Phone.Printed);
            // The order reached is kept so the next tap can be checked as its exact reverse.
            var byName = Names(page);
            Phone.Do("tap List Name");
            Phone.Until(() => Names(page).SequenceEqual(byName.Reverse()), "lists by name the other way");
            Phone.Do("tap Estimated Total");
            // By total the order is Alpha 10, Gamma 20, Beta 30, ascending or descending.
            Phone.Until(() => Names(page).SequenceEqual(new[] { "Alpha", "Gamma", "Beta" }) || Names(page).SequenceEqual(new[] { "Beta", "Gamma", "Alpha" }), "lists by total");
        }

        static void Take(string item)
        {
            // Waits until the list view is visible, as the deleted-list test also waits for it to
            // show again, then picks the row by its item name.
            Phone.Until(() => Phone.On(() => Phone.Find<View>("lstShoppingList")?.IsVisible) == true, "the list shown");
            Phone.Do("pick lstShoppingList " + item);
        }

        [Fact]
        public void ItemsAreTakenReorderedAndTheBudgetChecked()
        {
            // Amounts are Milk 3, Bread 2 and Eggs 4.
            SaveList("Weekly", ("Milk", 3m), ("Bread", 2m), ("Eggs", 4m));
            var list = Open("Weekly");
            Phone.Until(() => Items(list).Length == 3, "the items");

            Take("Bread");
            // Taking only Bread makes the selected total its amount, shown as 2.0.
            Phone.Until(() => Phone.On(() => list.FindByName<Label>("lblSelectedTotal").Text) == "2.0", "the taken item's total");
            Take("Eggs");
            // Taken items move to the top in the order taken, ahead of the untaken Milk.
            Phone.Until(() => Items(list).Select(i => i.ItemName).SequenceEqual(new[] { "Bread", "Eggs", "Milk" }), "the taken items first");

            Phone.Do("drag lstShoppingList Eggs 2");
            // In Bread, Eggs, Milk, index 2 is Milk's place among the untaken items, so dropping
            // Eggs there is refused.
            Phone.WaitFor("TOAST: You can't drop item at this position!");
            Phone.Do("drag lstShoppingList Eggs 0");
            // Index 0 keeps Eggs among the taken items. The new order is read from the backend
            // through the list id of the first row.
            Phone.Until(() => new UserRepo().GetShoppingListDetails(_shopper.User.UserId, Items(list)[0].ShoppingListId, _shopper.User.AccessToken).Result.Details.Select(i => i.ItemName).SequenceEqual(new[] { "Eggs", "Bread", "Milk" }), "the item moved");
            Take("Bread");
            // Taking Bread a second time puts it back among the untaken items, after Milk.
            Phone.Until(() => Items(list).Select(i => i.ItemName).SequenceEqual(new[] { "Eggs", "Milk", "Bread" }), "Bread put back");
            Phone.Do("drag lstShoppingList Bread 1");
            // An untaken item can move within the untaken part: Bread to index 1 gives Eggs,
            // Bread, Milk.
            Phone.Until(() => new UserRepo().GetShoppingListDetails(_shopper.User.UserId, Items(list)[0].ShoppingListId, _shopper.User.AccessToken).Result.Details.Select(i => i.ItemName).SequenceEqual(new[] { "Eggs", "Bread", "Milk" }), "the item not taken moved");

            Phone.Do("tap Check Budget");
            var home = Phone.WaitForPage<Home>();
            Phone.Until(() => Phone.On(() => home.FindByName<Label>("lblBackToShopList").IsVisible), "the way back to the list");
            Phone.Do("tap lblBackToShopList");
            // Check Budget leads to Home, and its back label must return to the very same list
            // page object, not a new one.
            Assert.Same(list, Phone.WaitForPage<IndividualShoppingList>());
        }

        [Fact]
        public void ListItemsAreAddedEditedAndDeletedThenTheListFinished()
        {
            SaveList("Weekly", ("Milk", 3m), ("Bread", 2m));
            Open("Weekly");
            Phone.Do("tap Edit List");
            var edit = Phone.WaitForPage<EditShoppingListPage>();
            Phone.Until(() => Items(edit).Length == 2, "the items");

            Phone.Do("tap Add New Item");
            Phone.Until(() => Phone.Find<View>("cvEditShoppingItem")?.IsVisible == true, "the item form");
            // Saving with an empty item name is refused.
            Phone.Do("click btnSave");
            Phone.WaitFor("TOAST: Please enter item name.");
            // The stores picker is filled from the user's stores, and Walmart comes from the
            // receipt.
            Phone.Until(() => Phone.On(() => Phone.Find<Picker>("prStores").Items.Contains("Walmart")), "the stores");
            Phone.Do("type txtItemName Eggs", "type prStores Walmart", "type txtAmount 4", "type txtQty 2");
            // Tapped twice before the first save has ended: saved once.
            Phone.On(() =>
            {
                // Two direct clicks in one main-thread call, with no settling between, so the
                // second click lands while the first save is still running.
                var save = (Button)Launcher.Find(Launcher.ShownPage(), "btnSave");
                save.SendClicked();
                save.SendClicked();
            });
            Phone.WaitFor("TOAST: Shopping list has been successfully saved.");
            Phone.Until(() => Items(edit).Any(i => i.ItemName == "Eggs" && i.Qty == 2 && i.VendorName == "Walmart"), "the new item");

            Phone.Do("tap Milk");
            // Exactly one Eggs row shows that the double click saved once.
            Assert.Single(Items(edit), i => i.ItemName == "Eggs");
            Phone.Until(() => Phone.Find<Entry>("txtItemName")?.Text == "Milk", "the item form");
            Phone.Do("type txtAmount a lot", "click btnSave");
            // A non-numeric amount is refused with a toast.
            Phone.WaitFor("TOAST: Please enter valid value amount and quantity.");
            Phone.Do("type txtItemName Oat Milk", "type txtAmount 3.5", "click btnSave");
            // The store stays Walmart after the name and amount change.
            Phone.Until(() => Items(edit).Any(i => i.ItemName == "Oat Milk" && i.Amount == 3.5f && i.VendorName == "Walmart"), "the edited item");

            Phone.Do("tap Bread");
            Phone.Until(() => Phone.Find<Entry>("txtItemName")?.Text == "Bread", "the item form");
            Phone.Do("click btnDelete");
            Phone.WaitFor("TOAST: Item has been successfully deleted.");
            Phone.Until(() => Items(edit).All(i => i.ItemName != "Bread"), "the item gone");

            Phone.Do("tap Delete All Items");
            // The alert line is printed with [Yes], the answer taken, before the removal toast.
            Phone.WaitFor("ALERT: Delete: Do you really want to delete? [Yes]");
            Phone.WaitFor("TOAST: All items are removed from shopping list.");
            Phone.Until(() => Items(edit).Length == 0, "no items left");

            Phone.Do("tap Finish");
            // Finish returns to the list page, still named Weekly.
            Assert.Equal("Weekly", Phone.On(() => Phone.WaitForPage<IndividualShoppingList>().FindByName<Label>("lblListName").Text));
        }

        [Fact]
        public void ItemsOfAListDeletedMeanwhileCannotBeTakenOrDeletedAndSaySo()
        {
            // The id is kept so the list can be deleted behind the app's back.
            var id = SaveList("Weekly", ("Milk", 3m));
            var list = Open("Weekly");
            Phone.Until(() => Items(list).Length == 1, "the items");
            // Deleted on another phone.
            new UserRepo().DeleteShoppingList(_shopper.User.UserId, id.ToString()).Wait();
            Take("Milk");
            // Taking an item of the vanished list gives the generic error toast.
            Phone.WaitFor("TOAST: There was an error while processing your request. Please try again after a little bit.");
            Phone.Until(() => Phone.On(() => list.FindByName<View>("lstShoppingList").IsVisible), "the list shown again");
            Phone.Do("tap Edit List");
            Phone.WaitForPage<EditShoppingListPage>();
            // Opening the edit page prints the error a second time. Two occurrences split the log
            // into three parts.
            Phone.Until(() => Phone.Printed.Split("TOAST: There was an error").Length == 3, "the error of the edit page");

            Phone.Do("tap Delete All Items");

            Phone.WaitFor("ALERT: Delete: Do you really want to delete? [Yes]");
            // Deleting all items fails too: the third occurrence makes four parts.
            Phone.Until(() => Phone.Printed.Split("TOAST: There was an error").Length == 4, "the error again");
        }

        [Fact]
        public void ListIsRenamedAndDeleted()
        {
            SaveList("Weekly", ("Milk", 3m));
            var page = Lists();
            Phone.Until(() => Names(page).Contains("Weekly"), "the list");
            // The pencil image of the Weekly row opens the rename form, where an empty name is
            // refused.
            Phone.Do("tap Weekly/Pencil.png", "type txtListName ", "click btnSave");
            Phone.WaitFor("TOAST: Please enter list name.");
            Phone.Do("type txtListName Monthly", "click btnSave");
            Phone.WaitFor("TOAST: Shopping List has been updated successfully.");
            Phone.Until(() => Names(page).SequenceEqual(new[] { "Monthly" }), "the new name");

            Phone.Do("tap Monthly/Pencil.png", "click btnDelete");
            Phone.WaitFor("TOAST: Shopping List has been deleted successfully.");
            // The backend holds no list any more, and the page must then show none.
            Assert.Empty(new UserRepo().GetShoppingList<object>(_shopper.User.UserId, "ASC").Result.Items);
            Phone.Until(() => Names(page).Length == 0, "no list shown");
        }
    }
}
