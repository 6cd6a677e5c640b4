// Backend stand-in: fixed costs. The first two rows are always the monthly take-home pay and the
// total of the other costs, which is computed, as the Fixed Costs page reads them by position.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend
{
    static class FixedCosts
    {
        public static decimal Total(IEnumerable<FixedCost> costs) => costs.Where(f => f.IsDeletable).Sum(f => f.Value);

        static List<object> Rows(Store store, int userId)
        {
            var costs = store.FixedCosts.Where(f => f.UserId == userId).ToList();
            costs.Single(f => f.Name == "Total Fixed Expense").Value = Total(costs);
            var takeHome = costs.Single(f => f.Name == "Monthly Take Home Pay").Value;
            return costs.Select(f => Row(f, takeHome, costs)).ToList();
        }

        static object Row(FixedCost cost, decimal takeHome, List<FixedCost> costs) => new
        {
            cost.Id,
            cost.UserId,
            FixedCostName = cost.Name,
            FixedCostValue = cost.Value,
            cost.IsDeletable,
            TotalFixedCostExpense = Program.Money(Total(costs)),
            MonthlyTakeHomeFixedCost = Program.Money(takeHome)
        };

        public static void Map(RouteGroupBuilder user, Store store)
        {
            user.MapGet("/fixedcosts", (int id) =>
            {
                lock (store)
                {
                    return Program.Json(Rows(store, id));
                }
            });

            user.MapPost("/fixedcost", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var cost = new FixedCost { Id = store.NextId(), UserId = id, Name = (string)body["FixedCostName"], IsDeletable = true };
                    store.FixedCosts.Add(cost);
                    return Program.Json(Rows(store, id).Last());
                }
            });

            user.MapPut("/fixedcost", async (int id, HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    foreach (var row in body)
                    {
                        var cost = store.FixedCosts.FirstOrDefault(f => f.UserId == id && f.Id == (int)row["Id"]);
                        if (cost != null)
                        {
                            cost.Name = cost.IsDeletable ? (string)row["FixedCostName"] : cost.Name;
                            cost.Value = (decimal)row["FixedCostValue"];
                        }
                    }
                    return Program.Json(Rows(store, id)[1]);
                }
            });

            user.MapDelete("/fixedcost/{costId:int}", (int id, int costId) =>
            {
                lock (store)
                {
                    store.FixedCosts.RemoveAll(f => f.UserId == id && f.Id == costId && f.IsDeletable);
                    return Program.Json(Rows(store, id)[1]);
                }
            });
        }
    }
}
