using System.Collections.Generic;

namespace DraviMex.Model
{
    /// <summary>
    /// Username and password as plain properties; serializing this object writes both as given.
    /// </summary>
    public class RegisterUserCredential
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class UserAPIResponse
    {
        /// <summary>
        /// Lower-case property name; this exact spelling is written to JSON.
        /// </summary>
        public User data { get; set; }

        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
    }

    public class VariableExpense
    {
        public decimal PercentExpense { get; set; }
        /// <summary>
        /// Ratios are strings, while amounts are decimals.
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
        /// <summary>
        /// Held as text, not a number.
        /// </summary>
        public string UnmarkedMoney { get; set; }
    }
}
