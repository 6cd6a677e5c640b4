// Backend stand-in: shopping lists and their items. Items taken (IsActive) come first; the
// selected total is what they come to, the estimated total what the whole list comes to.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Backend
{
    static class ShoppingLists
    {
        static List<ListItem> Ordered(ShoppingList list) => list.Items.OrderByDescending(i => i.IsActive).ThenBy(i => i.OrderNumber).ToList();

        static void Renumber(List<ListItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].OrderNumber = i + 1;
            }
        }

        static ListItem Item(Store store, JToken row, int orderNumber) => new ListItem
        {
            Id = store.NextId(),
            ItemName = (string)row["ItemName"] ?? (string)row["itemName"],
            VendorName = (string)row["VendorName"],
            Amount = (decimal?)row["Amount"] ?? 0,
            Qty = Math.Max(1, (int?)row["Qty"] ?? 1),
            OrderNumber = orderNumber
        };

        public static void Map(RouteGroupBuilder user, Store store)
        {
            ShoppingList Find(int userId, int listId) => store.ShoppingLists.First(l => l.UserId == userId && l.Id == listId);
            IResult Success() => Program.Json(new { Success = true });

            user.MapPost("/shoppinglist/get", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var column = ((string)body["OrderByColumn"] ?? "").ToLowerInvariant();
                    var rows = store.ShoppingLists.Where(l => l.UserId == id);
                    var ordered = Program.Order(rows, l => column == "listname" ? l.ListName : column == "estimatedtotal" ? l.EstimatedTotal : (object)l.Id, (string)body["Order"]).ToList();
                    return Program.Json(new
                    {
                        TotalCount = ordered.Count,
                        Items = Program.Page(ordered, false, (int)body["Offset"], (int)body["Limit"])
                            .Select(l => new { id = l.Id, l.ListName, l.EstimatedTotal, l.SelectedTotal, l.IsFromStore, TotalCount = ordered.Count })
                    });
                }
            });

            user.MapPost("/shoppinglist", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var list = new ShoppingList { Id = store.NextId(), UserId = id, ListName = (string)body["ListName"], IsFromStore = (bool?)body["IsFromStore"] ?? false };
                    foreach (var row in body["Details"] ?? new JArray())
                    {
                        list.Items.Add(Item(store, row, list.Items.Count + 1));
                    }
                    store.ShoppingLists.Add(list);
                    return Program.Json(new { ShoppingListId = list.Id });
                }
            });

            user.MapPut("/shoppinglist/listName", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    Find(id, int.Parse((string)body["Id"])).ListName = (string)body["ListName"];
                    return Success();
                }
            });

            user.MapDelete("/shoppinglist/{listId:int}", (int id, int listId) =>
            {
                lock (store)
                {
                    store.ShoppingLists.Remove(Find(id, listId));
                    return Success();
                }
            });

            user.MapGet("/shoppinglist/{listId:int}/details", (int id, int listId) =>
            {
                lock (store)
                {
                    var list = Find(id, listId);
                    return Program.Json(new
                    {
                        list.SelectedTotal,
                        list.EstimatedTotal,
                        Details = Ordered(list).Select(i => new { i.Id, ShoppingListId = list.Id, i.ItemName, i.Amount, i.Qty, i.IsActive, i.OrderNumber, ActiveOrder = i.IsActive ? i.OrderNumber : 0, i.VendorName })
                    });
                }
            });

            user.MapPut("/shoppinglist/{listId:int}/details/{itemId:int}/togglestatus", (int id, int listId, int itemId) =>
            {
                lock (store)
                {
                    var list = Find(id, listId);
                    var item = list.Items.First(i => i.Id == itemId);
                    item.IsActive = !item.IsActive;
                    item.OrderNumber = int.MaxValue;
                    Renumber(Ordered(list));
                    return Success();
                }
            });

            user.MapPut("/shoppinglist/{listId:int}/details/{itemId:int}/reorder/{position:int}", (int id, int listId, int itemId, int position) =>
            {
                lock (store)
                {
                    var items = Ordered(Find(id, listId));
                    var item = items.First(i => i.Id == itemId);
                    items.Remove(item);
                    // An item stays among the items of its own state: taken ones first.
                    var taken = items.Count(i => i.IsActive);
                    var index = Math.Max(0, Math.Min(position - 1, items.Count));
                    index = item.IsActive ? Math.Min(index, taken) : Math.Max(index, taken);
                    items.Insert(index, item);
                    Renumber(items);
                    return Success();
                }
            });

            user.MapPost("/shoppinglist/{listId:int}/details", async (int id, int listId, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var list = Find(id, listId);
                    list.Items.Add(Item(store, body, list.Items.Count + 1));
                    return Success();
                }
            });

            user.MapPut("/shoppinglist/{listId:int}/details", async (int id, int listId, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var item = Find(id, listId).Items.First(i => i.Id == (int)body["Id"]);
                    var changed = Item(store, body, item.OrderNumber);
                    item.ItemName = changed.ItemName;
                    item.VendorName = string.IsNullOrEmpty(changed.VendorName) ? item.VendorName : changed.VendorName;
                    item.Amount = changed.Amount;
                    item.Qty = changed.Qty;
                    return Success();
                }
            });

            user.MapDelete("/shoppinglist/{listId:int}/shoppinglistDetail/{itemId:int}", (int id, int listId, int itemId) =>
            {
                lock (store)
                {
                    Find(id, listId).Items.RemoveAll(i => i.Id == itemId);
                    return Program.Json("Deleted");
                }
            });

            user.MapDelete("/shoppinglist/{listId:int}/shoppinglistDetail", (int id, int listId) =>
            {
                lock (store)
                {
                    Find(id, listId).Items.Clear();
                    return Success();
                }
            });

            user.MapGet("/shoppinglistitemnames", (int id) =>
            {
                lock (store)
                {
                    return Program.Json(store.ShoppingLists.Where(l => l.UserId == id).SelectMany(l => l.Items).Select(i => i.ItemName).Distinct().OrderBy(n => n).ToList());
                }
            });
        }
    }
}
