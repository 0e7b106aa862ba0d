/*
 * Body of the login request: the app's WebApiTOKEN, the user name, the password and the client IP.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class AccountantUserLoginParameter
    {
        public Guid WebApiTOKEN { get; set; }
        public string LoginUserName { get; set; }
        public string Password { get; set; }
        public string ClientIP { get; set; }
    }
}
