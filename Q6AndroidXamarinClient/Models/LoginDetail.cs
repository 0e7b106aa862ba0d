/*
 * Holds a company ID, email, password and web API Guid token as plain settable properties.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class LoginDetail
    {
        public string CompanyID { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public Guid WebApiTOKEN { get; set; }
    }
}
