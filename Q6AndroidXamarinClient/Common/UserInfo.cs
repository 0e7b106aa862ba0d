using System;
using Q6AndroidXamarinClient.Models;

namespace Q6AndroidXamarinClient.Common
{
    public static class UserInfo
    {
        // Base URL of the Q6 web API, ends with "/"
        public static string APIurl { get; set; } = "http://localhost:5080/";

        // The token the app sends with the login and every request
        public static Guid WebApiTOKEN { get; } = new Guid("6d1a7e2c-4b3f-4e8a-9c1d-2f5b8a7e3c91");

        /// <summary>
        /// Null until assigned; nothing in this class sets it.
        /// </summary>
        public static LoginCompanyView LoginCompany { get; set; }
    }
}
