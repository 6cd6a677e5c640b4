/*
 * Defines shopping list headers and their requests. ShoppingListInputModel asks for a sorted page
 * of a user's lists, and ShoppingListResult returns a TotalCount with ShoppingListResultResponse
 * rows. ShoppingListRequest creates a list from CreateNewShoppingList items, and
 * UpdateShoppingListName carries a new name for a list.
 */
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class ShoppingListResultResponse
    {
        /// <summary>
        /// The JSON key "id" is bound to ShoppingId; the other properties keep their own names.
        /// </summary>
        [JsonProperty("id")]
        public int ShoppingId { get; set; }
        public string ListName { get; set; }
        public decimal EstimatedTotal { get; set; }
        public decimal SelectedTotal { get; set; }
        public bool IsFromStore { get; set; }
        public int TotalCount { get; set; }
    }

    public class ShoppingListResult
    {
        public int TotalCount { get; set; }
        public System.Collections.Generic.List<ShoppingListResultResponse> Items { get; set; }
    }

    public class UpdateShoppingListName
    {
        public int UserId { get; set; }
        public string ListName { get; set; }
        /// <summary>
        /// Id is a string here while ShoppingId is an int, so building this from a list row needs a
        /// conversion.
        /// </summary>
        public string Id { get; set; }
    }
    public class UpdateDeleteShoppingListNameResult
    {
        public bool Success { get; set; }
    }

    public class ShoppingDetailResponseId
    {
        public int ShoppingListId { get; set; }
    }
    public class ShoppingListRequest
    {
        public int UserId { get; set; }
        public string ListName { get; set; }
        public bool IsFromStore { get; set; }
        public System.Collections.Generic.List<CreateNewShoppingList> Details { get; set; }
    }

    public class ShoppingListInputModel
    {
        public int UserId { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public string OrderByColumn { get; set; }
        public string Order { get; set; }
    }
}
