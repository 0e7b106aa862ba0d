/*
 * Regex checks for phone numbers and email addresses. Each method builds its pattern on every call
 * and returns whether the whole input matches. A null input makes Regex.IsMatch throw.
 */
using System.Text.RegularExpressions;

namespace Q6AndroidXamarinClient.Common
{
    public static class CommonSystem
    {
        #region verification the email

        public static bool IsMobilePhone(string input)
        {
            var strRegex = @"(^(?:\(?[0\+]?\d{1,3}\)?)[\s-]?(?:0|\d{1,4})[\s-]?(?:(?:13\d{9})|(?:\d{7,8}))$)";

            var re = new Regex(strRegex);

            return re.IsMatch(input);

        }

        public static bool IsPhone(string input)
        {
            var strRegex = @"(^(?:\(?[0\+]\d{2,3}\)?)[\s-]?(?:(?:\(0{1,3}\))?[0\d]{1,4})[\s-](?:[\d]{7,8}|[\d]{3,4}[\s-][\d]{3,4})$)";
            var re = new Regex(strRegex);

            return re.IsMatch(input);
        }


        public static bool IsEmail(string input)
        {
            var strRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            var re = new Regex(strRegex);

            return re.IsMatch(input);
        }

        #endregion
    }
}
