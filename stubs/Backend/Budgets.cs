// Backend stand-in: budgets, expenses entered by hand, the month's variable spending and the
// unmarked money. A budget's spent is the sum of its expenses (receipts add theirs too).
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend
{
    static class Budgets
    {
        public static object Field(Budget budget) => new { id = budget.Id, budget.UserId, BudgetName = budget.Name, MonthlySpent = Program.Money(budget.Amount), IsDeleted = false };

        public static void Map(RouteGroupBuilder user, Store store)
        {
            user.MapGet("/budgets", (int id) =>
            {
                lock (store)
                {
                    return Program.Json(store.Budgets.Where(b => b.UserId == id).Select(Field).ToList());
                }
            });

            user.MapGet("/budget/{budgetId:int}", (int id, int budgetId) =>
            {
                lock (store)
                {
                    var budget = store.Budgets.FirstOrDefault(b => b.UserId == id && b.Id == budgetId);
                    return budget == null ? Results.NotFound() : Program.Json(Field(budget));
                }
            });

            user.MapPost("/budget", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var budget = new Budget { Id = store.NextId(), UserId = id, Name = (string)body["BudgetName"], Amount = decimal.Parse((string)body["MonthlySpent"], CultureInfo.InvariantCulture) };
                    store.Budgets.Add(budget);
                    return Program.Json(Field(budget));
                }
            });

            user.MapPut("/budget", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var budget = store.Budgets.First(b => b.UserId == id && b.Id == (int)body["id"]);
                    budget.Name = (string)body["BudgetName"];
                    budget.Amount = decimal.Parse((string)body["MonthlySpent"], CultureInfo.InvariantCulture);
                    return Program.Json(Field(budget));
                }
            });

            user.MapDelete("/budget/{budgetId:int}", (int id, int budgetId) =>
            {
                lock (store)
                {
                    store.Budgets.RemoveAll(b => b.UserId == id && b.Id == budgetId);
                    return Program.Json("Deleted");
                }
            });

            user.MapPost("/expense", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    if (!store.Budgets.Any(b => b.UserId == id && b.Id == (int)body["BudgetId"]))
                    {
                        return Results.NotFound();
                    }
                    var expense = new Spending
                    {
                        Id = store.NextId(),
                        UserId = id,
                        BudgetId = (int)body["BudgetId"],
                        StoreName = (string)body["StoreName"],
                        Amount = (decimal)body["ExpenseAmount"],
                        Date = (DateTime)body["ExpenseDate"]
                    };
                    store.Spendings.Add(expense);
                    return Program.Json(new { expense.Id, expense.UserId, expense.StoreName, expense.BudgetId, ExpenseAmount = expense.Amount, ExpenseDate = expense.Date });
                }
            });

            user.MapGet("/variableexpenses/{date}", (int id, string date) =>
            {
                var day = Program.Date(date) ?? DateTime.Today;
                lock (store)
                {
                    var rows = store.Budgets.Where(b => b.UserId == id).Select(b => new { Budget = b, Spent = store.SpentInMonth(b, day) }).ToList();
                    var spent = rows.Sum(r => r.Spent);
                    var amount = AfterFixedCosts(store, id);
                    return Program.Json(new
                    {
                        PercentExpense = Percent(spent, amount),
                        TotalRatio = Program.Money(spent) + "/" + Program.Money(amount),
                        BudgetExpenses = rows.Select(r => new
                        {
                            Budget = r.Budget.Name,
                            Expense = Percent(r.Spent, r.Budget.Amount),
                            Ratio = Program.Money(r.Spent) + "/" + Program.Money(r.Budget.Amount)
                        })
                    });
                }
            });

            user.MapGet("/UnmarkedMoney", (int id) =>
            {
                lock (store)
                {
                    var takeHome = store.FixedCosts.First(f => f.UserId == id && f.Name == "Monthly Take Home Pay").Value;
                    var unmarked = AfterFixedCosts(store, id) - store.Budgets.Where(b => b.UserId == id).Sum(b => b.Amount);
                    return Program.Json(new { UnmarkedMoney = Program.Money(unmarked) + "(" + Program.Money(Percent(unmarked, takeHome)) + "%)" });
                }
            });
        }

        /// <summary>The month's amount: take-home pay less fixed costs (Home takes the unmarked money off it to get the budgets' total).</summary>
        static decimal AfterFixedCosts(Store store, int id)
        {
            var costs = store.FixedCosts.Where(f => f.UserId == id).ToList();
            return costs.First(f => f.Name == "Monthly Take Home Pay").Value - FixedCosts.Total(costs);
        }

        static decimal Percent(decimal part, decimal whole) => whole == 0 ? 0 : Math.Round(part / whole * 100, 2);
    }
}
