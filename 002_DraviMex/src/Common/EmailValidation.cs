/*
 * Checks an address against one regular expression, and returns false for null input or any other
 * exception.
 */
using System.Text.RegularExpressions;
namespace DraviMex.Common
{
    public static class EmailValidation
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                string regex = @"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$";
                var checkEmail = new Regex(regex).Match(email).Success;
                if (checkEmail == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
