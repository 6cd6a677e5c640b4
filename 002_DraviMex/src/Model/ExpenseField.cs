/*
 * Holds one expense field belonging to a user, with 64-bit ids and JSON keys set by attribute.
 */
using System;
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class ExpenseField
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }
        [JsonProperty("userIdfk")]
        public Int64 UserId { get; set; }
        [JsonProperty("fieldName")]
        public string FieldName { get; set; }
        [JsonProperty("IsDeleted")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// These three properties have no JsonProperty attribute, so their JSON keys are their C#
        /// names.
        /// </summary>
        public string FixedCostName { get; set; }
        public decimal FixedCostValue { get; set; }
        public bool IsDeletable { get; set; }
    }
}
