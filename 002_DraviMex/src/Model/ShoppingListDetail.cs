/*
 * Holds shopping list line items and related messages: ShoppingListDetail is one stored line,
 * EditShoppingList its editable subset, and ShoppingListDetailsResponse a list's lines with
 * estimated and selected totals. CommonResponse is a bare success flag.
 */
namespace DraviMex.Model
{
    public class ShoppingListDetail
    {
        [Newtonsoft.Json.JsonProperty("Id")]
        public int Id { get; set; }
        [Newtonsoft.Json.JsonProperty("ShoppingListId")]
        public int ShoppingListId { get; set; }
        [Newtonsoft.Json.JsonProperty("ItemName")]
        public string ItemName { get; set; }
        /// <summary>
        /// Amount is a float while the totals in ShoppingListDetailsResponse are decimal, so moving
        /// values between them may round.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Amount")]
        public float Amount { get; set; }
        [Newtonsoft.Json.JsonProperty("Qty")]
        public int Qty { get; set; }
        [Newtonsoft.Json.JsonProperty("IsActive")]
        public bool IsActive { get; set; }
        /// <summary>
        /// The JSON key "OrderNumber" is bound to the property Order, so the two names differ.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("OrderNumber")]
        public int Order { get; set; }
        [Newtonsoft.Json.JsonProperty("ActiveOrder")]
        public int ActiveOrder { get; set; }
        [Newtonsoft.Json.JsonProperty("VendorName")]
        public string VendorName { get; set; }
        /// <summary>
        /// IsFromStore has no attribute and is serialized under its own name.
        /// </summary>
        public bool IsFromStore { get; set; }
    }
    public class CommonResponse
    {
        public bool Success { get; set; }
    }
    public class EditShoppingList
    {
        public int Id { get; set; }
        public int ShoppingListId { get; set; }
        public string ItemName { get; set; }
        public float Amount { get; set; }
        public int Qty { get; set; }
        public string VendorName { get; set; }
    }

    public class ShoppingListDetailsResponse
    {
        public decimal EstimatedTotal { get; set; }
        public decimal SelectedTotal { get; set; }
        public System.Collections.Generic.List<ShoppingListDetail> Details { get; set; }
    }
}
