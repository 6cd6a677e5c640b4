// Backend stand-in: accounts (register, sign in with a bearer token, forgot password, the
// first-sign-in flag) and the popup messages.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend
{
    static class Accounts
    {
        public static void Map(RouteGroupBuilder api, RouteGroupBuilder legacy, Store store)
        {
            api.MapPost("/register", async (HttpRequest request) =>
            {
                var body = await Program.Body(request);
                var email = (string)body["Email"];
                lock (store)
                {
                    if (store.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Program.Error("This email address is already registered.");
                    }
                    var account = new Account
                    {
                        UserId = store.NextId(),
                        Email = email,
                        Password = (string)body["Password"],
                        ZipCode = (string)body["ZipCode"],
                        NewsLetter = (bool?)body["NewsLetter"] ?? false
                    };
                    store.Accounts.Add(account);
                    store.FixedCosts.Add(new FixedCost { Id = store.NextId(), UserId = account.UserId, Name = "Monthly Take Home Pay" });
                    store.FixedCosts.Add(new FixedCost { Id = store.NextId(), UserId = account.UserId, Name = "Total Fixed Expense" });
                    return Program.Json(new { account.Email, account.ZipCode, account.NewsLetter });
                }
            });

            api.MapPost("/login", async (HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var account = store.Accounts.FirstOrDefault(a => string.Equals(a.Email, (string)body["Username"], StringComparison.OrdinalIgnoreCase) && a.Password == (string)body["Password"]);
                    if (account == null)
                    {
                        return Program.Error("Invalid email address or password.");
                    }
                    account.AccessToken = Guid.NewGuid().ToString("N");
                    return Program.Json(new
                    {
                        data = new
                        {
                            account.UserId,
                            Username = account.Email,
                            account.Email,
                            account.ZipCode,
                            account.NewsLetter,
                            account.AccessToken,
                            IsAdmin = false,
                            IsFirstTimeLoggedIn = !account.FirstLoginDone
                        }
                    });
                }
            });

            api.MapPost("/forgotpassword", async (HttpRequest request) =>
            {
                var body = await Program.Body(request);
                lock (store)
                {
                    var known = store.Accounts.Any(a => string.Equals(a.Email, (string)body["Email"], StringComparison.OrdinalIgnoreCase));
                    if (known)
                    {
                        Console.WriteLine("MAIL: password reset link sent to " + body["Email"]);
                    }
                    return Program.Json(new { Email = (string)body["Email"], Success = known });
                }
            });

            api.MapGet("/base/popupmessages", () => Program.Json(store.PopupMessages));

            legacy.MapGet("/UpdateUserFirstTimeLoggedIn", (int userId, bool isFirstTimeLoggedIn) =>
            {
                lock (store)
                {
                    var account = store.Accounts.First(a => a.UserId == userId);
                    account.FirstLoginDone = isFirstTimeLoggedIn;
                    return Program.Json(account.FirstLoginDone);
                }
            });
        }
    }
}
