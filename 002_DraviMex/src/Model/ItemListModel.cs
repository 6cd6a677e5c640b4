/*
 * Defines the payloads for finding and changing purchased items. SearchedItemInput carries a
 * filter and paging request, and SearchedItemRes returns SearchedItems rows with a TotalCount.
 * ItemListModel selects items by user, vendor and name, and ItemUpdate pairs an item's old name
 * and amount with the new ones.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DraviMex.Model
{
    public class SearchedItems
    {
        public string DateTimeStr { get; set; }
        public string ItemName { get; set; }
        public decimal Total { get; set; }
        public string VendorName { get; set; }
        /// <summary>
        /// A DateTime value and a preformatted DateTimeStr are both carried, so display text need
        /// not be built from the date.
        /// </summary>
        public DateTime DateTime { get; set; }

    }
    public class SearchedItemRes
    {
        public int TotalCount { get; set; }
        public List<SearchedItems> Items { get; set; }

    }
    public class ItemListModel
    {
        public Int64 UserId { get; set; }
        public string VendorName { get; set; }
        public string ItemName { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class ItemUpdate
    {
        public int UserId { get; set; }
        public string OldItemName { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// OldAmount is a string while Amount is a decimal, so the old value is sent as text.
        /// </summary>
        public string OldAmount { get; set; }
        public decimal Amount { get; set; }
        public string StoreName { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class SearchedItemInput
    {
        public int UserId { get; set; }
        public string ItemName { get; set; }
        public string VendorName { get; set; }
        public bool All { get; set; }
        /// <summary>
        /// Offset and Limit pick a window of results; OrderByColumn and Order are plain strings
        /// naming the sort.
        /// </summary>
        public int Offset { get; set; }
        public int Limit { get; set; }
        public string OrderByColumn { get; set; }
        public string Order { get; set; }
    }
}
