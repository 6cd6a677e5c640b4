/*
 * Wraps every server call the app makes for users, budgets, fixed costs, expenses, receipts, items
 * and shopping lists, over two channels. Typed calls go through ApiService on relative "/api"
 * paths with an access token. The rest are HttpClient GET requests to absolute addresses on a
 * separate host, carry no token, and hand back the raw response body as a string. Login saves the
 * returned user under the "loggedInUser" storage key, and many methods read that entry back to get
 * AccessToken, so Login must have succeeded before they run. Several list methods turn a column
 * name plus per-column descending flags into Order and OrderByColumn values, falling back to
 * "DESC" when no column matches.
 */
using DraviMex.Common;
using DraviMex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraviMex.Repositories
{
    public class UserRepo
    {
        /// <summary>
        /// Not read by any method shown here.
        /// </summary>
        User userCredentials = new User();

        /// <summary>
        /// Reads back the "loggedInUser" entry that Login writes. UserRegistration also writes
        /// "registerUserCredential" through it.
        /// </summary>
        DataStorageService storageService = new DataStorageService();

        /// <summary>
        /// Sends the typed JSON calls. The third or second argument is the access token; the
        /// unauthenticated endpoints pass string.Empty.
        /// </summary>
        ApiService apiService = new ApiService();

        /// <summary>
        /// One instance is shared by every GET to the absolute addresses; none of those requests
        /// sends an access token.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// Posts the credentials with no token and, on success, persists the returned user so that
        /// later calls can take their token from storage.
        /// </summary>
        public async Task<User> Login(string username, string password)
        {
            try
            {
                User userAuth = new User();
                userAuth.Password = password;
                userAuth.Username = username;

                // Assumes PostAPI returns a non-null response; if it returns null, the
                // ErrorMessage read below throws a NullReferenceException, which the catch
                // rethrows.
                UserAPIResponse response = await this.apiService.PostAPI<UserAPIResponse>("/api/login", userAuth, string.Empty);

                var user = new User();

                // A non-empty ErrorMessage marks a failed login. The caller gets a fresh User
                // carrying only that message, and nothing is stored, so any earlier "loggedInUser"
                // entry stays in place.
                if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    user.ErrorMessage = response.ErrorMessage;
                    return user;
                }
                else
                    user = response.data;

                // Writes through a new DataStorageService rather than the storageService field,
                // under the same key that the other methods read through the field.
                DataStorageService dataStorage = new DataStorageService();
                await dataStorage.SaveValue<User>("loggedInUser", user);

                return user;
            }
            catch(Exception ex){
                // Each catch block in this class rethrows, so callers see the original failure;
                // nothing here logs or converts it.
                throw ex;
            }
        }

        /// <summary>
        /// Creates a budget field through POST. Unlike EditBudget, it takes the token and user id
        /// from the User passed in rather than from storage. The server reply is discarded.
        /// </summary>
        public async Task AddBudget(User user, string fieldName, string monthlySpent)
        {
            try
            {
                Field field = new Field()
                {
                    UserId = user.UserId,
                    FieldName = fieldName,
                    MonthlySpent = monthlySpent
                };

                var apiResponse = await this.apiService.PostAPI<Field>("/api/user/" + user.UserId.ToString() + "/budget", field, user.AccessToken);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same path as AddBudget but with PUT and an Id, so the server can tell which
        /// existing field to change. The token comes from the stored user, while the path uses the
        /// userId argument.
        /// </summary>
        public async Task EditBudget(int userId, int id, string fieldName, string monthlySpent)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");

                Field field = new Field()
                {
                    Id = id,
                    UserId = userId,
                    FieldName = fieldName,
                    MonthlySpent = monthlySpent
                };

                var apiResponse = await this.apiService.PutApi<Field>("/api/user/" + userId.ToString() + "/budget", field, user.AccessToken);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeleteBudget(int id, int userId)
        {
            try
            {
                // Deletes one budget, addressed by its id in the last path segment. The response
                // body is typed as string and is not used.
                User user = await this.storageService.GetValue<User>("loggedInUser");
                var apiResponse = await this.apiService.DeleteApi<string>("/api/user/" + userId.ToString() + "/budget/" + id.ToString(), user.AccessToken);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns string.Empty on success and the server's error text on failure, so callers test
        /// for an empty result rather than catching an exception.
        /// </summary>
        public async Task<string> UserRegistration(UserReg userReg)
        {
            try
            {
                // Only Email, Password, ZipCode and NewsLetter are copied into a User, which
                // becomes the body posted with no token.
                User objuser = new User();
                objuser.Email = userReg.Email;
                objuser.Password = userReg.Password;
                objuser.ZipCode = userReg.ZipCode;
                objuser.NewsLetter = userReg.NewsLetter;
                var apiResponse = await this.apiService.PostAPI<UserReg>("/api/register", objuser, string.Empty);

                // A null response skips this branch and falls through to the success path, so the
                // credentials are still stored and string.Empty is returned.
                if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.ErrorMessage))
                {
                    return apiResponse.ErrorMessage.ToString();
                }

                // Saves the email as Username together with the password, so the entry under
                // "registerUserCredential" holds login-shaped credentials.
                RegisterUserCredential credential = new RegisterUserCredential();
                credential.Username = userReg.Email;
                credential.Password = userReg.Password;

                await this.storageService.SaveValue<RegisterUserCredential>("registerUserCredential", credential);
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parsing happens before any request: float.Parse and DateTime.Parse use the current
        /// culture and throw FormatException on malformed text. With an invariant-style culture,
        /// for example, "12.50" becomes 12.5f.
        /// </summary>
        public async Task<Expense> AddExpenseManually(int userId, string storeName, string amount, int budgetId, string date)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");

                Expense expense = new Expense()
                {
                    UserId = userId,
                    StoreName = storeName,
                    BudgetId = budgetId,
                    ExpenseAmount = float.Parse(amount),
                    ExpenseDate = DateTime.Parse(date)
                };

                // The Expense echoed back by the server is returned as-is, so callers may get null
                // if ApiService yields no object.
                var apiResponse = await this.apiService.PostAPI<Expense>("/api/user/" + userId.ToString() + "/expense", expense, user.AccessToken);
                return apiResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the budget list with the token on the User passed in, not the stored one, so it
        /// works before anything has been saved.
        /// </summary>
        public async Task<List<Field>> GetBudgetFields(User user)
        {
            try
            {
                var apiResponse = await this.apiService.GetApi<List<Field>>("/api/user/" + user.UserId.ToString() + "/budgets", user.AccessToken);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sent with an empty token because the user is not signed in when asking for a password
        /// reset.
        /// </summary>
        public async Task<ForgotPass> ForgotPassword(string email)
        {
            try
            {
                var forgotPassword = new ForgotPass()
                {
                    Email = email
                };

                var apiResponse = await this.apiService.PostAPI<ForgotPass>("/api/forgotpassword", forgotPassword, string.Empty);
                return apiResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the raw response body for the caller to parse. GetStringAsync throws
        /// HttpRequestException on a non-success status.
        /// </summary>
        public async Task<string> GetBudgets(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetBudgets/?userId=" + userId);
        }

        /// <summary>
        /// Typed counterpart of the legacy GetBudgets above; it takes the access token from the
        /// caller instead of from storage.
        /// </summary>
        public async Task<List<BudgetList>> GetBudgets(int userId, int budgetId, string accessToken)
        {
            return await apiService.GetApi<List<BudgetList>>("api/user/" + userId.ToString() + "/budgets", accessToken);
        }

        /// <summary>
        /// Fetches a single budget, addressed by both the user id and the budget id in the path.
        /// </summary>
        public async Task<BudgetList> GetBudget(int userId, int budgetId, string accessToken)
        {
            return await apiService.GetApi<BudgetList>("api/user/" + userId.ToString() + "/budget/" + budgetId.ToString(), accessToken);
        }

        /// <summary>
        /// The user id in the path comes from the argument, and the token comes from the stored
        /// login.
        /// </summary>
        public async Task<List<FixedCosts>> GetFixedCost(int userId)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");
                var apiResponse = await this.apiService.GetApi<List<FixedCosts>>("/api/user/" + userId.ToString() + "/fixedcosts", user.AccessToken);

                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends only the name and owner. FixedCostValue is left at its default, and the created
        /// record returned by the server is passed back.
        /// </summary>
        public async Task<FixedCosts> AddFixedCostField(string fixedCostName, int userId)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");

                FixedCosts fixedCost = new FixedCosts()
                {
                    UserId = userId,
                    FixedCostName = fixedCostName,
                };

                var apiResponse = await this.apiService.PostAPI<FixedCosts>("/api/user/" + userId.ToString() + "/fixedcost", fixedCost, user.AccessToken);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the whole list in a single PUT; the path uses the stored user's id, not the UserId
        /// on each item.
        /// </summary>
        public async Task<FixedCosts> EditFixedCostField(List<FixedCosts> fixedCostList)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");

                List<PutFixedCostsList> putFixedCostsList = new List<PutFixedCostsList>();

                // Copies each FixedCosts into the PUT shape field by field. An empty input list
                // still produces a PUT with an empty body list.
                foreach (FixedCosts item in fixedCostList)
                {
                    PutFixedCostsList putFixedCost = new PutFixedCostsList()
                    {
                        UserId = item.UserId,
                        Id = item.Id,
                        FixedCostName = item.FixedCostName,
                        FixedCostValue = item.FixedCostValue
                    };

                    putFixedCostsList.Add(putFixedCost);
                }

                var apiResponse = await this.apiService.PutApi<FixedCosts>("/api/user/" + user.UserId.ToString() + "/fixedcost", putFixedCostsList, user.AccessToken);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes one fixed cost, addressed by its id in the last path segment, and returns
        /// whatever FixedCosts the server sends back.
        /// </summary>
        public async Task<FixedCosts> DeleteFixedCostField(int id, int userId)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");

                var apiResponse = await this.apiService.DeleteApi<FixedCosts>("/api/user/" + userId.ToString() + "/fixedcost/" + id.ToString(), user.AccessToken);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uploads a receipt as form data. The bytes travel both as the file part, named by
        /// fileName, and as the "File" entry in listData, next to the budget id and the device
        /// path.
        /// </summary>
        public async Task<ReceiptData> AddReceipt(int userId, byte[] file, string fileName, int budgetId, string filePath)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");
                //Post file
                //Create URL

                string url = "/api/user/" + userId.ToString() + "/receipt";

                //Additional Parameters
                List<FormData> listData = new List<FormData>();

                // The keys "BudgetId", "File" and "ReceiptPath" are the form field names the
                // endpoint receives, so renaming them changes the request.
                listData.Add(new FormData()
                {
                    Key = "BudgetId",
                    Value = budgetId
                });
                listData.Add(new FormData()
                {
                    Key = "File",
                    Value = file
                });

                listData.Add(new FormData()
                {
                    Key = "ReceiptPath",
                    Value = filePath
                });

                var apiResponse = await this.apiService.FormPostApi<ReceiptData>(url, file, fileName, listData, user.AccessToken);

                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PUTs the whole Receipt object. The path takes the user id from storage, not from the
        /// receipt.
        /// </summary>
        public async Task<Receipt> EditReceipt(Receipt receipt)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");
                var apiResponse = await this.apiService.PutApi<Receipt>("/api/user/" + user.UserId.ToString() + "/receipt", receipt, user.AccessToken);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the list of popup message strings with no token; the index argument plays no
        /// part in the request.
        /// </summary>
        public async Task<List<string>> GetWaitingMessages(int index)
        {
            try
            {
                var apiResponse = await this.apiService.GetApi<List<string>>("/api/base/popupmessages", string.Empty);
                return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The date string is placed directly into the last path segment, so it must not contain
        /// characters that break a URL path.
        /// </summary>
        public async Task<VariableExpense> GetVariableExpenses(int userId, string date)
        {
            User user = await this.storageService.GetValue<User>("loggedInUser");
            var apiResponse = await this.apiService.GetApi<VariableExpense>("/api/user/" + userId.ToString() + "/variableexpenses/" + date, user.AccessToken);
            return apiResponse;
        }

        /// <summary>
        /// Differs from GetUnmarkedmoney below only by letter case. This one is the typed,
        /// token-authenticated version, and the other returns a raw string from the separate host.
        /// </summary>
        public async Task<UnmarkedAmount> GetUnmarkedMoney(int userId)
        {
            User user = await this.storageService.GetValue<User>("loggedInUser");

            var apiResponse = await this.apiService.GetApi<UnmarkedAmount>("/api/user/" + userId.ToString() + "/UnmarkedMoney/", user.AccessToken);
            return apiResponse;
        }

        /// <summary>
        /// Raw body of the user-info lookup on the separate host; the id is sent as the userId
        /// query value.
        /// </summary>
        public async Task<string> GetUserInfo(int id)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetUserInfo/?userId=" + id);
        }

     

        /// <summary>
        /// The date is appended unescaped as the Date query value, so it must already be URL-safe.
        /// </summary>
        public async Task<string> GetPercentages(int userId, string date)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetPercentages/?userId=" + userId + "&Date=" + date);
        }

        public async Task<string> GetUnmarkedmoney(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetUnmarkedmoney/?userId=" + userId);
        }

        /// <summary>
        /// Returns the raw body listing report field names; the caller parses it.
        /// </summary>
        public async Task<string> GetReportFieldNames(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetReportFieldNames/?userId=" + userId);
        }

        /// <summary>
        /// Wraps the items in a ShoppingListRequest; note that isForStore is sent as IsFromStore.
        /// Only the new list's id is returned, and a null response would throw when that id is
        /// read.
        /// </summary>
        public async Task<int> SaveShoppingList(int userId, string listName, List<CreateNewShoppingList> listObject, bool isForStore, string accessToken)
        {
            var request = new ShoppingListRequest
            {
                UserId = userId,
                IsFromStore = isForStore,
                ListName = listName,
                Details = listObject
            };

            var response = await apiService.PostAPI<ShoppingDetailResponseId>(string.Format("/api/user/{0}/shoppinglist", userId),request, accessToken);

            return response.ShoppingListId;
        }

        /// <summary>
        /// Sends both the old and the new name and amount so the server can find the existing item.
        /// Only the new amount is converted with Convert.ToDecimal, which uses the current culture,
        /// returns 0 for null and throws FormatException on non-numeric text.
        /// </summary>
        public async Task<string> UpdateItem(int userId,string oldItemName, string itemName,string oldAmount, string amount, string storeName, bool isAdmin, string accessToken)
        {
            ItemUpdate model = new ItemUpdate();
            model.UserId = userId;
            model.OldItemName = oldItemName;
            model.ItemName = itemName;
            model.OldAmount = oldAmount;
            model.Amount = Convert.ToDecimal(amount);
            model.StoreName = storeName;
            model.IsAdmin = isAdmin;
            return await this.apiService.PutApi<string>(string.Format("/api/user/{0}/item",userId), model, accessToken);
        }

        /// <summary>
        /// Deletion goes through POST to an ".../item/delete" path with an ItemListModel body;
        /// storeName travels as VendorName.
        /// </summary>
        public async Task<string> DeleteItem(int userId, string oldItemName, string oldAmount, string storeName, bool isAdmin, string accessToken)
        {
            var data = new ItemListModel()
            {
                UserId = userId,
                IsAdmin = isAdmin,
                VendorName = storeName,
                ItemName = oldItemName
            };
            return await this.apiService.PostAPI<string>(string.Format("/api/user/{0}/item/delete", userId), data, accessToken);
        }

        /// <summary>
        /// Fire-and-forget from the caller's view: the response body is dropped, and rbText is
        /// appended unescaped.
        /// </summary>
        public async Task SaveVariableExpense(int userId, string rbText)
        {
            await client.GetStringAsync("https://legacy.example/newusers/saveVariableField/?userId=" + userId + "&variableExpense=" + rbText);
        }

        /// <summary>
        /// WebClient.UploadFileTaskAsync reads the local file at path `file` and POSTs its
        /// contents. The same path is also appended as the receiptpath query value. The returned
        /// bytes are the raw server reply, and the using block disposes the client afterwards.
        /// </summary>
        public async Task<byte[]> SaveReceipt(int userId, string file)
        {
            using (WebClient myWebClient = new WebClient())
            {
                Uri urlLoc = new Uri("https://legacy.example/newusers/GetSnapReceipt?userId=" + userId + "&receiptpath=" + file);

                var data = await myWebClient.UploadFileTaskAsync(urlLoc, "POST", file);

                return data;
            }
        }

        /// <summary>
        /// Always sends isFirstTimeLoggedIn=true; there is no way to reset the flag through this
        /// method.
        /// </summary>
        public async Task<string> UpdateUserFirstTimeLoggedIn(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/UpdateUserFirstTimeLoggedIn?userId=" + userId + "&isFirstTimeLoggedIn=true");
        }

        /// <summary>
        /// Every value is appended as given, with no escaping, so vendor or date text containing
        /// '&amp;' or spaces has to be encoded by the caller.
        /// </summary>
        public async Task<string> UpdateReceipt(string receiptId, string vendor, string dateTime, string amount, string orderId, int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/FileUpload/?receiptId=" + receiptId + "&Vendor=" + vendor + "&DateTime=" + dateTime + "&totalAmount=" + amount + "&OrderId=" + orderId + "&UserId=" + userId);
        }

        /// <summary>
        /// Every exception, including HttpRequestException for a failed status, is caught and
        /// dropped, so this task completes normally whether or not the delete happened.
        /// </summary>
        public async Task DeleteVariableExpenseField(long userId, string filedName, string Id)
        {
            try
            {
                // Only the field name is escaped; userId is numeric and Id is appended as passed.
                await client.GetStringAsync("https://legacy.example/newusers/deleteVariableExpenseField/?FiledName=" + Uri.EscapeDataString(filedName) + "&userId=" + userId + "&Id=" + Id);
            }
            catch (Exception)
            {

            }
        }

        public async Task RenameVariableExpenseField(int userId, string oldFieldName, string newFiledName, string newAmount, string budgetId)
        {
            // Both names go through Uri.EscapeDataString, so a name like "Gas & Oil" arrives
            // intact. The amount and budgetId are appended as given.
            await client.GetStringAsync("https://legacy.example/newusers/renameVariableExpenseField/?oldFieldName=" + Uri.EscapeDataString(oldFieldName) + "&newFiledName=" + Uri.EscapeDataString(newFiledName) + "&newAmount=" + newAmount + "&userId=" + userId + "&Id=" + budgetId);

        }

        public async Task<string> GetReportFields(int userId, string budgetId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetReportFields/?userId=" + userId + "&budgetId=" + budgetId);
        }

        public async Task<string> GetReportFieldId(int userId, string name)
        {
            // Uses a different path prefix on the same host from the other legacy lookups, and the
            // name is not escaped.
            return await client.GetStringAsync("https://legacy.example/staging/users/GetReportFieldId/?userId=" + userId + "&Name=" + name);
        }

        /// <summary>
        /// Escapes the field name and returns the raw response body.
        /// </summary>
        public async Task<string> SaveField(string fieldName, int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/saveField/?fieldName=" + Uri.EscapeDataString(fieldName) + "&userId=" + userId);
        }

        public async Task<string> GetFieldNames(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetFieldNames/?userId=" + userId);
        }

        /// <summary>
        /// Every parameter after userId defaults to "", and each one is still added to the query,
        /// so unset values go out as empty pairs such as "&amp;water=". Several names change on the
        /// way: txtTotalFixedExpense becomes totalFixedExpenses, txtCarPayment becomes carPayments
        /// and txtDaycare becomes dayCare.
        /// </summary>
        public async Task<string> AddBudgets(int userId, string txtMonthlyTakeHomePay = "", string txtTotalFixedExpense = "", string txtSavingGoal = "", string txtCharityDonation = "", string txtMortgageRent = "", string txtInsurance = "", string txtMedicalPrescription = "", string txtCarPayment = "", string txtHeatingElectricity = "", string txtCabelSatelliteTv = "", string txtCreditCardPayments = "", string txtInvestments = "", string txtInternet = "", string txtMobilePhone = "", string txtWater = "", string txtTrash = "", string txtDaycare = "", string extraField1 = "", string extraField2 = "", string extraField3 = "", string extraField4 = "", string extraField5 = "", string extraField6 = "", string extraField7 = "", string extraField8 = "", string extraField9 = "", string extraField10 = "", string extraField11 = "")
        {
            return await client.GetStringAsync("https://legacy.example/newusers/addBudgets/?userId=" + userId + "&monthlyTakeHomePay=" + txtMonthlyTakeHomePay + "&totalFixedExpenses=" + txtTotalFixedExpense + "&savingGoal=" + txtSavingGoal + "&charityDonation=" + txtCharityDonation + "&mortgageRent=" + txtMortgageRent + "&insurance=" + txtInsurance + "&medicalPrescription=" + txtMedicalPrescription + "&carPayments=" + txtCarPayment + "&heatingElectricity=" + txtHeatingElectricity + "&cabelSatelliteTv=" + txtCabelSatelliteTv + "&creditCardPayments=" + txtCreditCardPayments + "&investments=" + txtInvestments + "&internet=" + txtInternet + "&mobilePhone=" + txtMobilePhone + "&water=" + txtWater + "&trash=" + txtTrash + "&dayCare=" + txtDaycare + "&extraField1=" + extraField1 + "&extraField2=" + extraField2 + "&extraField3=" + extraField3 + "&extraField4=" + extraField4 + "&extraField5=" + extraField5 + "&extraField6=" + extraField6 + "&extraField7=" + extraField7 + "&extraField8=" + extraField8 + "&extraField9=" + extraField9 + "&extraField10=" + extraField10 + "&extraField11=" + extraField11);
        }

        /// <summary>
        /// Both the old and the new name are escaped, so names containing reserved characters
        /// survive the rename.
        /// </summary>
        public async Task UpdateFieldName(string oldField, string newField, int userId)
        {
            await client.GetStringAsync("https://legacy.example/newusers/updateFieldName/?oldField=" + Uri.EscapeDataString(oldField) + "&newField=" + Uri.EscapeDataString(newField) + "&userId=" + userId);
        }

        /// <summary>
        /// fieldValue is appended unescaped, unlike fieldName.
        /// </summary>
        public async Task DeleteField(string fieldName, int userId, string fieldValue)
        {
            await client.GetStringAsync("https://legacy.example/newusers/deleteField?FieldName=" + Uri.EscapeDataString(fieldName) + "&userId=" + userId + "&fieldValue=" + fieldValue);
        }

        /// <summary>
        /// The bool flags are appended with their default ToString, so the query carries "True" or
        /// "False", for example "&amp;isDatedecending=True". The query keys are spelled exactly as
        /// the endpoint expects, including "decending".
        /// </summary>
        public async Task<string> GetReceipts(string flag, int userId, string fromDate = "", string toDate = "", string storeName = "", string keyword = "", bool isVendorNameDecending = false, bool isDateDecending = false, bool isAmountDecending = false, string column = "")
        {
            return await client.GetStringAsync("https://legacy.example/new/api/users/GetReceipts" + "?flag=" + flag + "&userId=" + userId + "&fromDate=" + fromDate + "&toDate=" + toDate + "&storeName=" + storeName + "&keyword=" + keyword + "&isVendorNamedecending=" + isVendorNameDecending + "&isDatedecending=" + isDateDecending + "&isAmountdecending=" + isAmountDecending + "&column=" + column);
        }

        public async Task UpdateReceipt(int receiptId, int userId, string storeName, string date, string amount, int budgetId)
        {
            // The response is stored in a local and then ignored; the method only signals
            // completion or failure.
            var d = await client.GetStringAsync("https://legacy.example/newusers/UpdateReceiptDetail/?receiptId=" + receiptId + "&userId=" + userId + "&vendorName=" + storeName + "&date=" + date + "&amount=" + amount + "&budgetId=" + budgetId);
        }

        public async Task DeleteReceipt(int receiptId, int userId, string storeName, string date, string amount, int budgetId)
        {
            // Sends the receipt identity and details as query values; budgetId does not appear in
            // the query.
            await client.GetStringAsync("https://legacy.example/newusers/DeleteReceiptDetail/?receiptId=" + receiptId + "&userId=" + userId + "&vendorName=" + storeName + "&date=" + date + "&amount=" + amount);
        }


        /// <summary>
        /// Posts a filter body with a fixed Limit of 100 and the caller's Offset, so callers page
        /// through the lists by moving offset. The type parameter T plays no part in the call.
        /// </summary>
        public async Task<ShoppingListResult> GetShoppingList<T>(int userId, string order, int offset = 0, string column = "")
        {
            User user = await this.storageService.GetValue<User>("loggedInUser");
            ShoppingListInputModel list = new ShoppingListInputModel()
            {
                UserId = userId,
                Offset = offset,
                Limit = 100,
                OrderByColumn = column,
                Order = order
            };

            ShoppingListResult apiResult = await this.apiService.PostAPI<ShoppingListResult>("/api/user/" + userId.ToString() + "/shoppinglist/get", list, user.AccessToken);
            return apiResult;
        }

        public async Task<string> GetItemList(int userId, string encodedStoreName, string encodedItemName, bool isItemNameDecending, bool isStoreNameDecending, bool isAmountDecending, bool isDateDecending, string column, bool isAdmin = false)
        {
            // Store and item names are appended exactly as passed, so they must already be
            // URL-encoded. The bools appear in the query as "True" or "False".
            return await client.GetStringAsync("https://legacy.example/newusers/GetItemList/" + "?userId=" + userId + "&StoreName=" + encodedStoreName + "&ItemName=" + encodedItemName + "&isItemNamedecending=" + isItemNameDecending + "&isStoreNamedecending=" + isStoreNameDecending + "&isAmountdecending=" + isAmountDecending + "&isDatedecending=" + isDateDecending + "&column=" + column + "&isAdmin="+ isAdmin);
        }

        /// <summary>
        /// The local order and orderbyColumn are never assigned here, so both fallbacks apply and
        /// the request always sorts "DESC" by "DateTime". All = true and no Limit or Offset is set,
        /// asking for the unpaged result.
        /// </summary>
        public async Task<SearchedItemRes> GetAllSearchedItems(int userId, string encodedStoreName, string encodedItemName, bool isItemNameDecending, bool isStoreNameDecending, bool isAmountDecending, bool isDateDecending, string column, bool isAdmin = false, int offSet = 0, string accessToken = "")
        {
            string order = string.Empty;
            string orderbyColumn = string.Empty;

            var requestModel = new SearchedItemInput()
            {
                UserId = userId,
                ItemName = encodedItemName,
                VendorName = encodedStoreName,
                All = true,
                Order = !string.IsNullOrEmpty(order) ? order : "DESC",
                OrderByColumn = !string.IsNullOrEmpty(orderbyColumn) ? orderbyColumn : "DateTime"
            };
            return await apiService.PostAPI<SearchedItemRes>(string.Format("/api/user/{0}/items/get", userId), requestModel, accessToken); ;
        }

        public async Task<SearchedItemRes> GetSearchedItems(int userId, string encodedStoreName, string encodedItemName, bool isItemNameDecending, bool isStoreNameDecending, bool isAmountDecending, bool isDateDecending, string column, bool isAdmin = false, int offSet = 0, string accessToken = "")
        {
            string order = string.Empty;
            string orderbyColumn = string.Empty;

            // ToLower makes the match case-insensitive, and a null column throws
            // NullReferenceException. "date" and "amount" map to the server column names
            // "DateTime" and "Total", while "itemname" and "vendorname" pass the caller's original
            // spelling through. For example, column "Amount" with isAmountDecending false gives
            // "ASC" by "Total".
            if (column.ToLower() == "date")
            {
                order = (isDateDecending == false) ? "ASC" : "DESC";
                orderbyColumn = "DateTime";
            }
            else if (column.ToLower() == "amount")
            {
                order = (isAmountDecending == false) ? "ASC" : "DESC";
                orderbyColumn = "Total";
            }
            else if (column.ToLower() == "itemname")
            {
                order = (isItemNameDecending == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }
            else if (column.ToLower() == "vendorname")
            {
                order = (isStoreNameDecending == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }

            // When column matches none of the cases, order and orderbyColumn stay empty, and the
            // request falls back to "DESC" by "DateTime". Unlike GetAllSearchedItems, this request
            // is paged at 100 rows from offSet.
            var requestModel = new SearchedItemInput()
            {
                UserId = userId,
                ItemName = encodedItemName,
                VendorName = encodedStoreName,
                Limit = 100,
                Offset = offSet,
                Order = !string.IsNullOrEmpty(order) ? order : "DESC",
                OrderByColumn = !string.IsNullOrEmpty(orderbyColumn) ? orderbyColumn : "DateTime",
                All = false
            };
            return await apiService.PostAPI<SearchedItemRes>(string.Format("/api/user/{0}/items/get", userId), requestModel, accessToken); ;
        }

        /// <summary>
        /// The trimmed store name is appended unescaped, so the caller must encode it.
        /// </summary>
        public async Task<string> MatchStoreName(int userId, string trimmedValue)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/MatchStoreName/?storeName=" + trimmedValue + "&userId=" + userId);
        }

        /// <summary>
        /// Reuses SpendByStoreInput as the request shape; productName goes into Keyword, and the
        /// dates are passed as strings.
        /// </summary>
        public async Task<SpendByProductRes> GetSpendByProduct(int userId, string fromDate, string toDate, string productName, 
            int offSet = 0, string accessToken = "", bool isItemNameDesc = false, bool isAmountDesc = false,bool isQtyDesc = false, string column = "")
        {
            string order = string.Empty;
            string orderbyColumn = string.Empty;

            // With the default column of "", no branch matches, so the request sorts "DESC" by
            // "TotalAmount". For a match, the caller's own spelling of the column, such as
            // "totalQty", is what the server receives.
            if (column.ToLower() == "totalamount")
            {
                order = (isAmountDesc == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }
            else if (column.ToLower() == "itemname")
            {
                order = (isItemNameDesc == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }
            else if(column.ToLower() == "totalqty")
            {
                order = (isQtyDesc == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }

            var requestModel = new SpendByStoreInput()
            {
                All = false,
                Offset = offSet,
                Limit = 100,
                UserId = userId,
                Keyword = productName,
                FromDate = fromDate,
                ToDate = toDate,
                Order = !string.IsNullOrEmpty(order) ? order : "DESC",
                OrderByColumn = !string.IsNullOrEmpty(orderbyColumn) ? orderbyColumn : "TotalAmount"
            };
            return await apiService.PostAPI<SpendByProductRes>(string.Format("/api/user/{0}/spentbyitems/get", userId), requestModel, accessToken);
        }
        /// <summary>
        /// Same request shape and defaults as GetSpendByProduct, but it accepts only "totalamount"
        /// or "vendorname" for sorting and posts to the vendor endpoint with storeName as Keyword.
        /// </summary>
        public async Task<SpendByStoreRes> GetSpendByStore(int userId, string fromDate, string toDate, string storeName, int offSet = 0, string accessToken = "",
            bool isAmountDesc = false, bool isVendorDesc = false, string column = "")
        {
            string order = string.Empty;
            string orderbyColumn = string.Empty;

            if (column.ToLower() == "totalamount")
            {
                order = (isAmountDesc == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }
            else if (column.ToLower() == "vendorname")
            {
                order = (isVendorDesc == false) ? "ASC" : "DESC";
                orderbyColumn = column;
            }

            var requestModel = new SpendByStoreInput()
            {
                All = false,
                Offset = offSet,
                Limit = 100,
                UserId = userId,
                Keyword = storeName,
                FromDate = fromDate,
                ToDate = toDate,
                Order = !string.IsNullOrEmpty(order) ? order : "DESC",
                OrderByColumn = !string.IsNullOrEmpty(orderbyColumn) ? orderbyColumn : "TotalAmount"
            };
            return await apiService.PostAPI<SpendByStoreRes>(string.Format("/api/user/{0}/spentbyvendors/get", userId), requestModel, accessToken);
        }

        /// <summary>
        /// The email must already be encoded, since it is appended to the query as given.
        /// </summary>
        public async Task<string> UserExist(string encodedEmail)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/UserExist?emailAddress=" + encodedEmail);
        }

        /// <summary>
        /// Renames a list through PUT. The list id is a string here, while the detail calls take an
        /// int.
        /// </summary>
        public async Task<UpdateDeleteShoppingListNameResult> UpdateShoppingList(int userId, string listName, string shoppingId)
        {
            var user = await this.storageService.GetValue<User>("loggedInUser");
            var request = new UpdateShoppingListName()
            {
                UserId = userId,
                ListName = listName,
                Id = shoppingId
            };
            return await apiService.PutApi<UpdateDeleteShoppingListNameResult>("/api/user/" + userId.ToString() + "/shoppinglist/listName", request, user.AccessToken);
        }

        /// <summary>
        /// The shopping list id is appended directly as the last path segment, and the token comes
        /// from the stored login.
        /// </summary>
        public async Task<UpdateDeleteShoppingListNameResult> DeleteShoppingList(int userId, string shoppingId)
        {
            var user = await this.storageService.GetValue<User>("loggedInUser");
            return await apiService.DeleteApi<UpdateDeleteShoppingListNameResult>("/api/user/" + userId.ToString() + "/shoppinglist/" + shoppingId, user.AccessToken);
        }

        /// <summary>
        /// Raw-string counterpart of GetShoppingListDetails below, served from the separate host
        /// without a token.
        /// </summary>
        public async Task<string> GetShoppingListDetail(int userId, int shoppingId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetShoppingListDetail/?userId=" + userId + "&ShoppingListId=" + shoppingId);
        }

        public async Task<ShoppingListDetailsResponse> GetShoppingListDetails(int userId, int shoppingId, string accessToken)
        {
            return await apiService.GetApi<ShoppingListDetailsResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/details", userId, shoppingId), accessToken);
        }

        /// <summary>
        /// The PUT has no body; the user, list and item ids in the path alone identify what to
        /// change. The result is the server's Success flag, and a null response throws.
        /// </summary>
        public async Task<bool> ChangeShoppingItemStatus(int userId, int itemId, int shoppingId, string accessToken)
        {
            var apiResult = await apiService.PutApi<CommonResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/details/{2}/togglestatus", userId, shoppingId, itemId), null, accessToken);
            return apiResult.Success;
        }

        /// <summary>
        /// The new position is the last path segment. Like the status toggle, it sends no body and
        /// reports only Success.
        /// </summary>
        public async Task<bool> ChangeItemOrdering(int userId, int itemId, int shoppingId, int position, string accessToken)
        {
            var apiResult = await apiService.PutApi<CommonResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/details/{2}/reorder/{3}", userId, shoppingId, itemId,position), null, accessToken);
            return apiResult.Success;
        }

        public async Task<string> GetSingleShoppingList(int userId, int shoppingId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetSingleShoppingList/?userId=" + userId + "&ShoppingListId=" + shoppingId);
        }

        /// <summary>
        /// Removes a single item, addressed by user, list and item id in the path.
        /// </summary>
        public async Task<string> DeleteShoppingListItem(int userId, int shoppingListId, int itemId, string accessToken)
        {
            return await apiService.DeleteApi<string>(string.Format("/api/user/{0}/shoppinglist/{1}/shoppinglistDetail/{2}", userId, shoppingListId, itemId), accessToken);
        }

        /// <summary>
        /// itemId decides the verb: any value above 0 updates the existing item with PUT, and 0 or
        /// a negative value creates one with POST. For example, itemId 0 posts a new item to the
        /// same ".../details" path with the same body.
        /// </summary>
        public async Task<bool> AddUpdateShoppingListItem(int shoppingListId, int itemId, string itemName, string vendorName, float amount, int qty, int userId, string accessToken)
        {
            var putModel = new EditShoppingList()
            {
                Id = itemId,
                ShoppingListId = shoppingListId,
                ItemName = itemName,
                Amount = amount,
                Qty = qty,
                VendorName = vendorName
            };

            if (itemId > 0)
            {
                var apiResult = await apiService.PutApi<CommonResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/details", userId, shoppingListId), putModel, accessToken);
                return apiResult.Success;
            }
            else
            {
                var apiResult = await apiService.PostAPI<CommonResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/details", userId, shoppingListId), putModel, accessToken);
                return apiResult.Success;
            }
        }

        /// <summary>
        /// Uses the item collection path without an item id, which distinguishes it from
        /// DeleteShoppingListItem.
        /// </summary>
        public async Task<bool> DeleteAllShoppingListItems(int userId, int shoppingListId, string accessToken)
        {
            var apiResult = await apiService.DeleteApi<CommonResponse>(string.Format("/api/user/{0}/shoppinglist/{1}/shoppinglistDetail", userId, shoppingListId), accessToken);
            return apiResult.Success;
        }

        public async Task<string> GetStoreName(int userId)
        {
            return await client.GetStringAsync("https://legacy.example/newusers/GetStoreName/?userId=" + userId);
        }

        /// <summary>
        /// Only the user id and token shape the request; the isAdmin argument is not sent.
        /// </summary>
        public async Task<List<string>> GetStores(long userId, bool isAdmin, string accessToken)
        {
            try
            {
                List<string> apiResult = await apiService.GetApi<List<string>>(string.Format("/api/user/{0}/vendorNames", userId), accessToken);
                return apiResult;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<string>> GetShoppingListAutoComplete(long userId, string accessToken)
        {
            return await apiService.GetApi<List<string>>(string.Format("/api/user/{0}/shoppinglistitemnames",userId), accessToken);
        }

        public async Task<List<string>> GetItemNames(long userId, bool forAdmin, string accessToken)
        {
            // forAdmin is formatted into the path with bool.ToString, so the segment reads "True"
            // or "False".
            return await apiService.GetApi<List<string>>(string.Format("/api/user/{0}/admin/{1}/Items",userId, forAdmin), accessToken);
        }

        /// <summary>
        /// Synchronous: it waits on the request through Result, holding the calling thread until
        /// the reply arrives. Request failures surface wrapped in an AggregateException.
        /// </summary>
        public string GetListName(long userId)
        {
            return client.GetStringAsync("https://legacy.example/newusers/GetListName/?userId=" + userId).Result;
        }

        public async Task<ReceiptResult> GetReceiptsPost<T>(string flag, int userId, string fromDate = "", string toDate = "", string storeName = "", string keyword = "", bool isVendorNameDecending = false, bool isDateDecending = false, bool isAmountDecending = false, string column = "", int offset = 0)
        {
            try
            {
                User user = await this.storageService.GetValue<User>("loggedInUser");
                // Convert.ToInt32 turns a null flag into 0 and throws FormatException on
                // non-numeric text. Any value above 2 is reset to 0, so "5" behaves like "0",
                // while negative values pass through unchanged.
                var filterFlag = Convert.ToInt32(flag);
                filterFlag = (filterFlag > 2) ? 0 : filterFlag;

                string order = string.Empty;
                string orderbyColumn = string.Empty;

                if (column.ToLower() == "date")
                {
                    order = (isDateDecending == false) ? "ASC" : "DESC";
                    orderbyColumn = "DateTime";
                }
                else if (column.ToLower() == "amount")
                {
                    order = (isAmountDecending == false) ? "ASC" : "DESC";
                    orderbyColumn = "Total";
                }
                else if (column.ToLower() == "vendorname")
                {
                    order = (isVendorNameDecending == false) ? "ASC" : "DESC";
                    orderbyColumn = column;
                }

                // Flags 1 and 2 request everything at once (All true, Limit 0, Offset 0). Every
                // other flag, 0 included, asks for a page of 100 from the caller's offset. Null
                // dates are normalised to empty strings.
                var data = new ReceiptInputModel()
                {
                    All = (filterFlag == 1 || filterFlag == 2) ? true : false,
                    FilterFlag = filterFlag,
                    Limit = (filterFlag == 1 || filterFlag == 2) ? 0 : 100,
                    UserId = userId,
                    Offset = (filterFlag == 1 || filterFlag == 2) ? 0 : offset,
                    FromDate = (!string.IsNullOrEmpty(fromDate) ? fromDate : string.Empty),
                    ToDate = (!string.IsNullOrEmpty(toDate) ? toDate : string.Empty),
                    VendorName = storeName,
                    Keyword = keyword,
                    Order = !string.IsNullOrEmpty(order) ? order : "DESC",
                    OrderByColumn = !string.IsNullOrEmpty(orderbyColumn) ? orderbyColumn : "DateTime"
                };

                var apiResponse = await this.apiService.PostAPI<ReceiptResult>("/api/user/" + userId.ToString() + "/receipts/get", data, user.AccessToken);

                // A null reply is replaced by an empty result with TotalCount 0, so callers can
                // read the count without a null check.
                if (apiResponse == null)
                    return new ReceiptResult() { TotalCount = 0 };
                 return apiResponse;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns "DESC" only when all three flags are false; any true flag gives "ASC". For
        /// example, (false, true, false) returns "ASC".
        /// </summary>
        public string GetOrder(bool vendorOrder, bool dateOrder, bool amountOrder)
        {
            string order = string.Empty;

            if (!vendorOrder && !dateOrder && !amountOrder)
            {
                order = "DESC";
            }
            else
            {
                order = "ASC";
            }

            return order;
        }

        /// <summary>
        /// The caller builds the full relative path; this overload only adds the model and token to
        /// a PUT.
        /// </summary>
        public async Task<string> UpdateReceipt(string url, ReceiptUpdateModel model, string accessToken)
        {
            return await apiService.PutApi<string>(url, model, accessToken);
        }

        /// <summary>
        /// The caller supplies the complete path of the receipt to delete.
        /// </summary>
        public async Task<string> DeleteReceipt(string url, string accessToken)
        {
            return await apiService.DeleteApi<string>(url, accessToken);
        }
    }
}
