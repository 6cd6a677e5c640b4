// Stand-in for DraviMex's servers (the app's REST server and its older server can't be had
// here): what they keep, in memory. Every answer is computed from what was stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Backend
{
    public class Account
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ZipCode { get; set; }
        public bool NewsLetter { get; set; }
        public string AccessToken { get; set; }
        public bool FirstLoginDone { get; set; }
    }

    public class Budget
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }

    public class Spending
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int BudgetId { get; set; }
        public string StoreName { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }

    public class FixedCost
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
        public bool IsDeletable { get; set; }
    }

    public class StoredReceipt
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int BudgetId { get; set; }
        public int ExpenseId { get; set; }
        public string VendorName { get; set; }
        public DateTime DateTime { get; set; }
        public decimal Total { get; set; }
        public string ReceiptPath { get; set; }
        public byte[] File { get; set; }
    }

    public class BoughtItem
    {
        public int ReceiptId { get; set; }
        public int UserId { get; set; }
        public string ItemName { get; set; }
        public decimal Amount { get; set; }
        public string VendorName { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ListItem
    {
        public int Id { get; set; }
        public string ItemName { get; set; }
        public string VendorName { get; set; }
        public decimal Amount { get; set; }
        public int Qty { get; set; }
        public bool IsActive { get; set; }
        public int OrderNumber { get; set; }
    }

    public class ShoppingList
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string ListName { get; set; }
        public bool IsFromStore { get; set; }
        public List<ListItem> Items { get; } = new List<ListItem>();

        public decimal EstimatedTotal => Items.Sum(i => i.Amount * i.Qty);
        public decimal SelectedTotal => Items.Where(i => i.IsActive).Sum(i => i.Amount * i.Qty);
    }

    public class Store
    {
        int _nextId;

        public List<Account> Accounts { get; } = new List<Account>();
        public List<Budget> Budgets { get; } = new List<Budget>();
        public List<Spending> Spendings { get; } = new List<Spending>();
        public List<FixedCost> FixedCosts { get; } = new List<FixedCost>();
        public List<StoredReceipt> Receipts { get; } = new List<StoredReceipt>();
        public List<BoughtItem> Items { get; } = new List<BoughtItem>();
        public List<ShoppingList> ShoppingLists { get; } = new List<ShoppingList>();

        /// <summary>The messages the app shows while a receipt is being read.</summary>
        public List<string> PopupMessages { get; } = Enumerable.Range(1, 21)
            .Select(i => "Reading your receipt, step " + i + " of 21...").ToList();

        public int NextId() => ++_nextId;

        /// <summary>What a budget has had spent on it in the month of the given date.</summary>
        public decimal SpentInMonth(Budget budget, DateTime date) => Spendings
            .Where(s => s.BudgetId == budget.Id && s.Date.Year == date.Year && s.Date.Month == date.Month)
            .Sum(s => s.Amount);
    }
}
