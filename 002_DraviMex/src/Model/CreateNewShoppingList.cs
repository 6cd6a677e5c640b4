/*
 * Describes one item in a new shopping list; ShoppingListRequest carries a list of these in its
 * Details property.
 */
using System;

namespace DraviMex.Model
{
    public class CreateNewShoppingList
    {
        [Newtonsoft.Json.JsonProperty("IsChecked")]
        public bool IsChecked { get; set; }
        [Newtonsoft.Json.JsonProperty("itemName")]
        public string ItemName { get; set; }
        [Newtonsoft.Json.JsonProperty("VendorName")]
        public string VendorName { get; set; }
        /// <summary>
        /// The JSON key "DateTime" is bound to the property Date, so renaming the property leaves
        /// the JSON key unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateTime")]
        public DateTime Date { get; set; }
        [Newtonsoft.Json.JsonProperty("Amount")]
        public decimal Amount { get; set; }
        /// <summary>
        /// DateTimeStr and Qty have no attribute, so they are serialized under their C# names.
        /// </summary>
        public string DateTimeStr { get; set; }
        public int Qty { get; set; }
    }
}
