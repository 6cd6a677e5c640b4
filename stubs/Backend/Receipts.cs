// Backend stand-in: receipts. No OCR can be had, so an uploaded receipt is read as text, the way
// the scanner would hand it on: the first line is the store, a line that parses as a date is the
// date, "TOTAL <amount>" is the total, every other "<name> <amount>" line is a bought item. What
// can't be read comes back as "NULL" (a date as the day of the upload and a total as 0, which the
// app reads as a date and a number). The file is kept and served at the receipt's address.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Backend
{
    static class Receipts
    {
        public static void Map(RouteGroupBuilder api, RouteGroupBuilder user, WebApplication app, Store store)
        {
            user.MapPost("/receipt", async (int id, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var file = form.Files["File"];
                var bytes = new byte[file.Length];
                using (var stream = new MemoryStream(bytes))
                {
                    await file.CopyToAsync(stream);
                }
                lock (store)
                {
                    var receipt = new StoredReceipt { Id = store.NextId(), UserId = id, BudgetId = int.Parse(form["BudgetId"]), File = bytes, DateTime = DateTime.Today };
                    receipt.ReceiptPath = "Content/pictures/receipt_" + receipt.Id + Path.GetExtension(file.FileName);
                    Read(store, receipt, Encoding.UTF8.GetString(bytes));
                    var expense = new Spending { Id = store.NextId(), UserId = id, BudgetId = receipt.BudgetId, StoreName = receipt.VendorName, Amount = receipt.Total, Date = receipt.DateTime };
                    receipt.ExpenseId = expense.Id;
                    store.Receipts.Add(receipt);
                    store.Spendings.Add(expense);
                    return Program.Json(new { Data = Row(receipt) });
                }
            });

            user.MapPut("/receipt", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var receipt = store.Receipts.First(r => r.UserId == id && r.Id == (int)body["ReceiptId"]);
                    receipt.BudgetId = (int)body["BudgetId"];
                    receipt.VendorName = (string)body["VendorName"];
                    receipt.DateTime = (DateTime)body["DateTime"];
                    receipt.Total = (decimal)body["Total"];
                    var expense = store.Spendings.First(s => s.Id == receipt.ExpenseId);
                    expense.BudgetId = receipt.BudgetId;
                    expense.StoreName = receipt.VendorName;
                    expense.Date = receipt.DateTime;
                    expense.Amount = receipt.Total;
                    foreach (var item in store.Items.Where(i => i.ReceiptId == receipt.Id))
                    {
                        item.VendorName = receipt.VendorName;
                        item.DateTime = receipt.DateTime;
                    }
                    return Program.Json(null);
                }
            });

            user.MapDelete("/receipt/{receiptId:int}", (int id, int receiptId) =>
            {
                lock (store)
                {
                    var receipt = store.Receipts.First(r => r.UserId == id && r.Id == receiptId);
                    store.Receipts.Remove(receipt);
                    store.Spendings.RemoveAll(s => s.Id == receipt.ExpenseId);
                    store.Items.RemoveAll(i => i.ReceiptId == receipt.Id);
                    return Program.Json("Deleted");
                }
            });

            user.MapPost("/receipts/get", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var rows = store.Receipts.Where(r => r.UserId == id);
                    var flag = (int)body["FilterFlag"];
                    if (flag == 1 || flag == 2)
                    {
                        var from = DateTime.Today.AddDays(flag == 1 ? -7 : -30);
                        rows = rows.Where(r => r.DateTime >= from);
                    }
                    var fromDate = Program.Date((string)body["FromDate"]);
                    var toDate = Program.Date((string)body["ToDate"]);
                    var vendor = (string)body["VendorName"];
                    var keyword = (string)body["Keyword"];
                    rows = rows.Where(r => (fromDate == null || r.DateTime >= fromDate) && (toDate == null || r.DateTime < toDate.Value.AddDays(1))
                        && (string.IsNullOrEmpty(vendor) || Contains(r.VendorName, vendor))
                        && (string.IsNullOrEmpty(keyword) || Contains(r.VendorName, keyword) || store.Items.Any(i => i.ReceiptId == r.Id && Contains(i.ItemName, keyword))));
                    var column = ((string)body["OrderByColumn"] ?? "").ToLowerInvariant();
                    var ordered = Program.Order(rows, r => column == "total" ? r.Total : column == "vendorname" ? (object)r.VendorName : r.DateTime, (string)body["Order"]).ToList();
                    var page = Program.Page(ordered, (bool)body["All"], (int)body["Offset"], (int)body["Limit"]);
                    return Program.Json(new { TotalCount = ordered.Count, Receipts = page.Select(r => new JObject(JObject.FromObject(Row(r))) { ["ResultsCount"] = ordered.Count, ["Id"] = r.Id }) });
                }
            });

            app.MapGet("/Content/pictures/{name}", (string name) =>
            {
                lock (store)
                {
                    var receipt = store.Receipts.FirstOrDefault(r => Path.GetFileName(r.ReceiptPath) == name);
                    return receipt == null ? Results.NotFound() : Results.Bytes(receipt.File, "application/octet-stream");
                }
            }).RequireHost("receipts.example");
        }

        static bool Contains(string text, string part) => text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        static object Row(StoredReceipt receipt) => new
        {
            ReceiptId = receipt.Id,
            receipt.UserId,
            receipt.BudgetId,
            receipt.ReceiptPath,
            receipt.VendorName,
            receipt.DateTime,
            receipt.ExpenseId,
            receipt.Total
        };

        /// <summary>Reads the receipt's text as the scanner would hand it on.</summary>
        static void Read(Store store, StoredReceipt receipt, string text)
        {
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            receipt.VendorName = lines.Count > 0 && Amount(lines[0]) == null && Program.Date(lines[0]) == null ? lines[0] : "NULL";
            foreach (var line in lines.Skip(receipt.VendorName == "NULL" ? 0 : 1))
            {
                var amount = Amount(line);
                var name = amount == null ? null : line.Substring(0, line.LastIndexOf(' ')).Trim();
                if (Program.Date(line) is DateTime date)
                {
                    receipt.DateTime = date;
                }
                else if (amount != null && string.Equals(name, "TOTAL", StringComparison.OrdinalIgnoreCase))
                {
                    receipt.Total = amount.Value;
                }
                else if (amount != null)
                {
                    store.Items.Add(new BoughtItem { ReceiptId = receipt.Id, UserId = receipt.UserId, ItemName = name, Amount = amount.Value, VendorName = receipt.VendorName, DateTime = receipt.DateTime });
                }
            }
            foreach (var item in store.Items.Where(i => i.ReceiptId == receipt.Id))
            {
                item.DateTime = receipt.DateTime;
            }
        }

        /// <summary>The amount that ends a "<name> <amount>" line, or null.</summary>
        static decimal? Amount(string line)
        {
            var space = line.LastIndexOf(' ');
            return space > 0 && decimal.TryParse(line.Substring(space + 1).TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) ? amount : (decimal?)null;
        }
    }
}
