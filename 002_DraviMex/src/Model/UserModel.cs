/*
 * Defines user account messages and budget expense summaries. RegisterUserCredential and UserReg
 * carry sign-up data, UserAPIResponse wraps a User with an error message and code, and ForgotPass
 * holds an email with a success flag. Expense records one amount against a budget, and
 * VariableExpense groups BudgetExpense rows under a percentage and a ratio.
 */
using System;
using System.Collections.Generic;

namespace DraviMex.Model
{
    public class RegisterUserCredential
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class UserAPIResponse
    {
        /// <summary>
        /// The lowercase property name means this member is serialized under the key "data".
        /// </summary>
        public User data { get; set; }

        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
    }

    public class VariableExpense
    {
        public decimal PercentExpense { get; set; }
        /// <summary>
        /// Ratios are kept as strings while amounts are decimal, so ratios stay in whatever text
        /// form they arrive in.
        /// </summary>
        public string TotalRatio { get; set; }
        public List<BudgetExpense> BudgetExpenses { get; set; }
    }

    public class BudgetExpense
    {
        public string Budget { get; set; }
        public decimal Expense { get; set; }
        public string Ratio { get; set; }
    }
    public class UnmarkedAmount
    {
        public string UnmarkedMoney { get; set; }
    }

    /// <summary>
    /// The signed-in user as the server answers it and as it is saved under "loggedInUser".
    /// </summary>
    public class User
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ZipCode { get; set; }
        public bool NewsLetter { get; set; }
        public string AccessToken { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsFirstTimeLoggedIn { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class UserReg
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ZipCode { get; set; }
        public bool NewsLetter { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ForgotPass
    {
        public string Email { get; set; }
        public bool Success { get; set; }
    }

    public class Expense
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string StoreName { get; set; }
        public int BudgetId { get; set; }
        /// <summary>
        /// ExpenseAmount is a float, unlike the decimal amounts in the other models.
        /// </summary>
        public float ExpenseAmount { get; set; }
        public DateTime ExpenseDate { get; set; }
    }
}
