// Stand-in for DraviMex's servers (they can't be had here): the routes the app calls, on both
// hosts, routed by Host and path (api.example: the REST server; legacy.example: the older server;
// receipts.example: the receipt pictures), held in memory by Store. The app reaches it through
// https_proxy (Tls), so the addresses in the app stay as they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => Tls.Use(kestrel, builder.Configuration["pem"]));
            var app = builder.Build();
            var store = new Store();
            var api = app.MapGroup("/mobilenew/api").RequireHost("api.example");
            var user = api.MapGroup("/user/{id:int}").AddEndpointFilter(async (context, next) =>
            {
                var id = Convert.ToInt32(context.HttpContext.Request.RouteValues["id"]);
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                lock (store)
                {
                    if (!store.Accounts.Any(a => a.UserId == id && header == "bearer " + a.AccessToken))
                    {
                        return Results.Unauthorized();
                    }
                }
                return await next(context);
            });
            var legacy = app.MapGroup("/newusers").RequireHost("legacy.example");

            Accounts.Map(api, legacy, store);
            Budgets.Map(user, store);
            FixedCosts.Map(user, store);
            Receipts.Map(api, user, app, store);
            Items.Map(user, store);
            ShoppingLists.Map(user, store);
            return app;
        }

        /// <summary>The request's JSON body.</summary>
        public static async Task<JToken> Body(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        public static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        /// <summary>What PostAPI reads from a 400: an array of answers with the error message.</summary>
        public static IResult Error(string message) => Results.Text(JsonConvert.SerializeObject(new[] { new { ErrorMessage = message } }), "application/json", statusCode: 400);

        public static string Money(decimal value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        public static DateTime? Date(string text) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;

        /// <summary>One page of rows: Offset is the page number from 1, and All or no Limit gives every row.</summary>
        public static IEnumerable<T> Page<T>(IEnumerable<T> rows, bool all, int offset, int limit) =>
            all || limit <= 0 ? rows : rows.Skip(Math.Max(0, offset - 1) * limit).Take(limit);

        public static IOrderedEnumerable<T> Order<T>(IEnumerable<T> rows, Func<T, object> key, string order) =>
            string.Equals(order, "ASC", StringComparison.OrdinalIgnoreCase) ? rows.OrderBy(key) : rows.OrderByDescending(key);
    }
}
