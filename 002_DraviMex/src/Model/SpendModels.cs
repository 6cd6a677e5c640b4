/*
 * Defines spending summaries: SpendByStoreInput asks for a filtered, sorted page, and
 * SpendByStoreRes and SpendByProductRes return a TotalCount with rows of per-store or per-product
 * totals.
 */
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class SpendByProduct
    {
        [JsonProperty("ItemName")]
        public string ItemName { get; set; }
        /// <summary>
        /// The JSON keys "TotalAmount" and "TotalQty" are bound to TotalAmt and Qty, so the C#
        /// names differ from the JSON ones.
        /// </summary>
        [JsonProperty("TotalAmount")]
        public decimal TotalAmt { get; set; }
        [JsonProperty("TotalQty")]
        public int Qty { get; set; }
    }
    public class SpendByProductRes
    {
        public int TotalCount { get; set; }
        public System.Collections.Generic.List<SpendByProduct> Items { get; set; }
    }

    /// <summary>
    /// Has the same shape as SpendByProduct but no attributes, so it serializes as ItemName,
    /// TotalAmt and Qty instead of TotalAmount and TotalQty.
    /// </summary>
    public class SpendByProductResponse
    {
        public string ItemName { get; set; }
        public decimal TotalAmt { get; set; }
        public int Qty { get; set; }
    }

    public class SpendByStore
    {
        /// <summary>
        /// The JSON key "VendorName" is bound to StoreName.
        /// </summary>
        [JsonProperty("VendorName")]
        public string StoreName { get; set; }
        [JsonProperty("TotalAmount")]
        public decimal TotalAmt { get; set; }
    }
    public class SpendByStoreRes
    {
        public int TotalCount { get; set; }
        public System.Collections.Generic.List<SpendByStore> Vendors { get; set; }
    }

    public class SpendByStoreInput
    {
        public int UserId { get; set; }
        public bool All { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public string OrderByColumn { get; set; }
        public string Order { get; set; }
        /// <summary>
        /// Keyword and the date strings narrow the request; their format is left to the receiver.
        /// </summary>
        public string Keyword { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }
}
