/*
 * Holds one budget category record for a user, with JsonProperty attributes binding the server's
 * JSON keys, such as "userIdfk", to the C# property names.
 */
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class BudgetInfo
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("userIdfk")]
        public int UserId { get; set; }
        [JsonProperty("reportsFiledName")]
        public string ReportsFiledName { get; set; }
        [JsonProperty("monthlySpent")]
        public string MonthlySpent { get; set; }
        [JsonProperty("IsDeleted")]
        public bool IsDeleted { get; set; }
    }
}
