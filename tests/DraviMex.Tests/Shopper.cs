using System;
using System.Linq;
using System.Text;
using DraviMex.Common;
using DraviMex.Model;
using DraviMex.Repositories;

namespace DraviMex.Tests
{
    /// <summary>
    /// Starts the app signed in with a new account that has a budget "Food", and uploads receipts
    /// to it through the app's own UserRepo, as the Snap Receipt page does.
    /// </summary>
    class Shopper
    {
        readonly int _budgetId;

        public Shopper()
        {
            Phone.NewStorage();
            Phone.Start();
            Phone.SignIn();
            User = new DataStorageService().GetValue<User>("loggedInUser").Result;
            new UserRepo().AddBudget(User, "Food", "300").Wait();
            _budgetId = (int)new UserRepo().GetBudgetFields(User).Result.Single().Id;
        }

        public User User { get; }

        /// <summary>A receipt of the store, dated that many days ago, with these lines.</summary>
        public void Upload(string store, int daysAgo, params string[] lines)
        {
            var text = store + "\n" + DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd") + "\n" + string.Join("\n", lines) + "\n";
            new UserRepo().AddReceipt(User.UserId, Encoding.UTF8.GetBytes(text), "receipt.jpg", _budgetId, "receipt.jpg").Wait();
        }
    }
}
