using System;
using Newtonsoft.Json;

namespace DraviMex.Model
{
    /// <summary>
    /// JSON key "BudgetName" is read into FieldName; keep the attribute if the property is renamed.
    /// </summary>
    public class Field
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }
        [JsonProperty("UserId")]
        public Int64 UserId { get; set; }
        [JsonProperty("BudgetName")]
        public string FieldName { get; set; }
        /// <summary>
        /// A string, like BudgetInfo.MonthlySpent, not a number.
        /// </summary>
        [JsonProperty("MonthlySpent")]
        public string MonthlySpent { get; set; }
        [JsonProperty("IsDeleted")]
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// The same budget record as Field, read under its own JSON name "BudgetName".
    /// </summary>
    public class BudgetList
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        public string BudgetName { get; set; }
    }
}
