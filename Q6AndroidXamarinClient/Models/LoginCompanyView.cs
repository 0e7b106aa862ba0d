/*
 * Holds the account and company record that the login call returns; FirstLogin builds it with
 * JsonConvert from ReturnValue, so properties are filled by matching JSON key names. The whole
 * object is kept in UserInfo.LoginCompany. Only Email, Password, CompanyID, FirstName and LastName
 * are copied into preferences. A missing key leaves the property at its default value.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class LoginCompanyView
    {
        public string CompanyID { get; set; }
        public DateTime CreateDate { get; set; }
        public string CultureInfo { get; set; }
        public string CurrencyCode { get; set; }
        public Guid CurrencyID { get; set; }
        public string CurrencyName { get; set; }
        public string Email { get; set; }
        public string EncryptionPwd { get; set; }
        public DateTime EndFinancialYear { get; set; }
        public DateTime EndPayrollYear { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// The nullable IsInactive, IsTrial and TrialPeriod accept a JSON null, while a null for a
        /// non-nullable DateTime, Guid or bool fails the conversion.
        /// </summary>
        public bool? IsInactive { get; set; }
        public bool IsMulticurrencyEnabled { get; set; }
        public bool? IsTrial { get; set; }
        public string LastMonthOfFinancialYear { get; set; }
        public string LastMonthOfPayrollYear { get; set; }
        public string LastName { get; set; }
        public string LastSignIP { get; set; }
        public string LoginFirstName { get; set; }
        public string LoginLastName { get; set; }
        /// <summary>
        /// Stored as it is under the Password preference key by FirstLogin.
        /// </summary>
        public string Password { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalAddressLine2 { get; set; }
        public string PhysicalCity { get; set; }
        public string PhysicalCountry { get; set; }
        public string PhysicalPostalCode { get; set; }
        public string PhysicalState { get; set; }
        public string PostalAddress { get; set; }
        public string PostalAddressLine2 { get; set; }
        public string PostalCity { get; set; }
        public string PostalCountry { get; set; }
        public string PostalPostalCode { get; set; }
        public string PostalState { get; set; }
        public string RealCompanyName { get; set; }
        public string ShippingAddress { get; set; }
        public string ShippingAddressLine2 { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingCountry { get; set; }
        public string ShippingPostalCode { get; set; }
        public string ShippingState { get; set; }
        public string SmtpServerEmail { get; set; }
        public DateTime StartFinancialYear { get; set; }
        public DateTime StartPayrollYear { get; set; }
        public int? TrialPeriod { get; set; }
    }
}
