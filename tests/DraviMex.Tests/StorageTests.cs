/*
 * Covers DataStorageService saving a User under a key and reading it back, plus
 * EmailValidation.IsValidEmail. Only storage is reset here, and the app is not started.
 */
using System.Threading.Tasks;
using DraviMex.Common;
using DraviMex.Model;
using Xunit;

namespace DraviMex.Tests
{
    public class StorageTests
    {
        public StorageTests()
        {
            Phone.NewStorage();
        }

        [Fact]
        public async Task SavedUserIsReadBackAndAMissingKeyGivesNull()
        {
            var storage = new DataStorageService();
            await storage.SaveValue("loggedInUser", new User { UserId = 7, Email = "ann@mail.com", AccessToken = "token" });

            // A separate instance reads the value back, so the value is not tied to the instance
            // that saved it.
            var user = await new DataStorageService().GetValue<User>("loggedInUser");

            Assert.Equal(7, user.UserId);
            Assert.Equal("ann@mail.com", user.Email);
            Assert.Equal("token", user.AccessToken);
            // A key that was never saved gives null rather than throwing.
            Assert.Null(await storage.GetValue<User>("nothingSavedHere"));
        }

        [Theory]
        [InlineData("ann@mail.com", true)]
        [InlineData("ann@webmail.example.info", true)]
        [InlineData("ann.mail.com", false)]
        [InlineData(null, false)]
        public void EmailValidationTellsGoodFromBad(string email, bool valid)
        {
            Assert.Equal(valid, EmailValidation.IsValidEmail(email));
        }
    }
}
