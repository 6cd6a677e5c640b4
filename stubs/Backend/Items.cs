// Backend stand-in: the items bought on the stored receipts, the stores spent at, and spend
// grouped by item and by store between two dates.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend
{
    static class Items
    {
        static bool Matches(string text, string part) => string.IsNullOrEmpty(part) || (text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);

        public static void Map(RouteGroupBuilder user, Store store)
        {
            user.MapPost("/items/get", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var column = ((string)body["OrderByColumn"] ?? "").ToLowerInvariant();
                    var rows = store.Items.Where(i => i.UserId == id && Matches(i.ItemName, (string)body["ItemName"]) && Matches(i.VendorName, (string)body["VendorName"]));
                    var ordered = Program.Order(rows, i => column == "total" ? i.Amount : column == "itemname" ? i.ItemName : column == "vendorname" ? (object)i.VendorName : i.DateTime, (string)body["Order"]).ToList();
                    return Program.Json(new
                    {
                        TotalCount = ordered.Count,
                        Items = Program.Page(ordered, (bool)body["All"], (int)body["Offset"], (int)body["Limit"])
                            .Select(i => new { DateTimeStr = i.DateTime.ToString("yyyy-MM-dd"), i.ItemName, Total = i.Amount, i.VendorName, i.DateTime })
                    });
                }
            });

            user.MapPut("/item", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var oldAmount = decimal.Parse((string)body["OldAmount"], CultureInfo.InvariantCulture);
                    var items = store.Items.Where(i => i.UserId == id && i.ItemName == (string)body["OldItemName"] && i.Amount == oldAmount && (string.IsNullOrEmpty((string)body["StoreName"]) || i.VendorName == (string)body["StoreName"])).ToList();
                    foreach (var item in items)
                    {
                        item.ItemName = (string)body["ItemName"];
                        item.Amount = (decimal)body["Amount"];
                    }
                    return Program.Json(items.Count + " updated");
                }
            });

            user.MapPost("/item/delete", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var count = store.Items.RemoveAll(i => i.UserId == id && i.ItemName == (string)body["ItemName"] && (string.IsNullOrEmpty((string)body["VendorName"]) || i.VendorName == (string)body["VendorName"]));
                    return Program.Json(count + " deleted");
                }
            });

            user.MapGet("/vendorNames", (int id) =>
            {
                lock (store)
                {
                    return Program.Json(store.Spendings.Where(s => s.UserId == id && s.StoreName != "NULL").Select(s => s.StoreName).Distinct().OrderBy(s => s).ToList());
                }
            });

            user.MapGet("/admin/{forAdmin}/Items", (int id) =>
            {
                lock (store)
                {
                    return Program.Json(store.Items.Where(i => i.UserId == id).Select(i => i.ItemName).Distinct().OrderBy(s => s).ToList());
                }
            });

            user.MapPost("/spentbyitems/get", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var from = Program.Date((string)body["FromDate"]);
                    var to = Program.Date((string)body["ToDate"]);
                    var column = ((string)body["OrderByColumn"] ?? "").ToLowerInvariant();
                    var groups = store.Items.Where(i => i.UserId == id && InRange(i.DateTime, from, to) && Matches(i.ItemName, (string)body["Keyword"]))
                        .GroupBy(i => i.ItemName).Select(g => new { ItemName = g.Key, TotalAmount = g.Sum(i => i.Amount), TotalQty = g.Count() });
                    var ordered = Program.Order(groups, g => column == "itemname" ? g.ItemName : column == "totalqty" ? g.TotalQty : (object)g.TotalAmount, (string)body["Order"]).ToList();
                    return Program.Json(new { TotalCount = ordered.Count, Items = Program.Page(ordered, (bool)body["All"], (int)body["Offset"], (int)body["Limit"]) });
                }
            });

            user.MapPost("/spentbyvendors/get", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var from = Program.Date((string)body["FromDate"]);
                    var to = Program.Date((string)body["ToDate"]);
                    var column = ((string)body["OrderByColumn"] ?? "").ToLowerInvariant();
                    var groups = store.Spendings.Where(s => s.UserId == id && InRange(s.Date, from, to) && Matches(s.StoreName, (string)body["Keyword"]))
                        .GroupBy(s => s.StoreName).Select(g => new { VendorName = g.Key, TotalAmount = g.Sum(s => s.Amount) });
                    var ordered = Program.Order(groups, g => column == "vendorname" ? g.VendorName : (object)g.TotalAmount, (string)body["Order"]).ToList();
                    return Program.Json(new { TotalCount = ordered.Count, Vendors = Program.Page(ordered, (bool)body["All"], (int)body["Offset"], (int)body["Limit"]) });
                }
            });
        }

        static bool InRange(DateTime date, DateTime? from, DateTime? to) => (from == null || date >= from) && (to == null || date < to.Value.AddDays(1));
    }
}
