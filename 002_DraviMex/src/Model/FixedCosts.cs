/*
 * Models a user's fixed monthly costs: FixedCosts is one entry, FixedCostsList wraps several under
 * the lowercase key "items", and PutFixedCostsList carries only id, owner, name and value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class FixedCosts
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string FixedCostName { get; set; }
        public decimal FixedCostValue { get; set; }
        public bool IsDeletable { get; set; }
        /// <summary>
        /// Both totals are strings rather than decimals, so they must be parsed before any
        /// arithmetic.
        /// </summary>
        public string TotalFixedCostExpense { get; set; }
        public string MonthlyTakeHomeFixedCost { get; set; }
    }

    public class FixedCostsList
    {
        public List<FixedCosts> items { get; set; }
    }

    public class PutFixedCostsList
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string FixedCostName { get; set; }
        public decimal FixedCostValue { get; set; }
    }
}
