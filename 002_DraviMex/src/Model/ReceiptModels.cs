/*
 * Defines receipt records and the messages around them. Receipt is a full receipt and ReceiptData
 * wraps one under Data. ReceiptInputModel asks for a filtered, sorted page, and ReceiptResult
 * answers with a TotalCount and ReceiptSearchResultResponse rows. ReceiptUpdateModel carries a
 * receipt id with new budget, vendor, date and total. None of these types have JsonProperty
 * attributes, so their JSON keys are their property names.
 */
using System;

namespace DraviMex.Model
{
    public class Receipt
    {
        public int ReceiptId { get; set; }
        public int UserId { get; set; }
        public int BudgetId { get; set; }
        public string ReceiptPath { get; set; }
        public string File { get; set; }
        public string VendorName { get; set; }
        public DateTime DateTime { get; set; }
        public int ExpenseId { get; set; }
        public string PhoneFax { get; set; }
        public string Address { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal TotalTax { get; set; }
        public string PurchaseType { get; set; }
        public string Tender { get; set; }
        public string BankCard { get; set; }
    }

    public class ReceiptData
    {
        public Receipt Data { get; set; }
    }

    public class ReceiptSearchResultResponse
    {
        public int ResultsCount { get; set; }
        public int Id { get; set; }
        public int ReceiptId { get; set; }
        public int UserId { get; set; }
        public int BudgetId { get; set; }
        public string ReceiptPath { get; set; }
        public string File { get; set; }
        public string VendorName { get; set; }

        /// <summary>
        /// The date and the three amounts are nullable here, unlike in Receipt, so a JSON null for
        /// them binds as null instead of needing a value.
        /// </summary>
        public DateTime? DateTime { get; set; }    
        public string PhoneFax { get; set; }
        public string Address { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? Total { get; set; }
        public decimal? TotalTax { get; set; }
        public string PurchaseType { get; set; }
        public string Tender { get; set; }
        public string BankCard { get; set; }
        public bool ReceiptAvailable {get;set;}
        /// <summary>
        /// Carries the date as text beside the nullable DateTime value.
        /// </summary>
        public string DateTimeStr { get; set; }
    }

    public class ReceiptResult
    {
        public int TotalCount { get; set; }
        public System.Collections.Generic.List<ReceiptSearchResultResponse> Receipts { get; set; }
    }

    public class ReceiptInputModel
    {
        public bool All { get; set; }
        /// <summary>
        /// UserId is a long here, while Receipt and ReceiptSearchResultResponse hold it as an int.
        /// </summary>
        public long UserId { get; set; }
        public int FilterFlag { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public string OrderByColumn { get; set; }
        public string Order { get; set; }
        /// <summary>
        /// The date range travels as strings, so its format must be one the receiving side parses.
        /// </summary>
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string VendorName { get; set; }
        public string Keyword { get; set; }
    }
    public class ReceiptUpdateModel
    {
        /// <summary>
        /// The receipt is named by ReceiptId; only the four fields that follow are carried with it.
        /// </summary>
        public int ReceiptId { get; set; }
        public int BudgetId { get; set; }
        public string VendorName { get; set; }
        public DateTime DateTime { get; set; }
        public decimal Total { get; set; }
    }
}
