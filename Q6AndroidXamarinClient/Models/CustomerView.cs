/*
 * Customer record exchanged with the web API as JSON. CustomerViewModel deserializes lists of it
 * from the "CustomerList" field of GetCustomerList replies. It carries identity, contact, bank and
 * tax defaults, plus physical, postal and shipping addresses stored as flat fields.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class CustomerView
    {
        public string ABN { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public string BSBNumber { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// The key CustomerViewModel uses to drop duplicates when pages are merged.
        /// </summary>
        public Guid CustomerID { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// The number that goes with DefaultDueDateOption: a day of the month or a count of days,
        /// depending on the option. May be null.
        /// </summary>
        public int? DefaultDueDate { get; set; }
        /// <summary>
        /// Holds a DueDateOption value from 1 to 4, or null.
        /// </summary>
        public int? DefaultDueDateOption { get; set; }
        public Guid? DefaultSalesAccountID { get; set; }
        public decimal DefaultSalesDiscount { get; set; }
        public Guid? DefaultSalesTaxCodeID { get; set; }
        public string DefaultSalesTaxCodeName { get; set; }
        public decimal? DefaultSalesTaxCodeRate { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// CustomerViewModel requests lists with IsLoadInactive=false, so inactive customers are
        /// not expected in its list.
        /// </summary>
        public bool IsInactive { get; set; }
        public bool IsSameAsPhysicalAddress { get; set; }
        public bool IsSameAsPostalAddress { get; set; }
        public string LastName { get; set; }
        public string Memos { get; set; }
        public string PaymentMemos { get; set; }
        public string Phone { get; set; }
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
        public string ShippingAddress { get; set; }
        public string ShippingAddressLine2 { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingCountry { get; set; }
        public string ShippingPostalCode { get; set; }
        public string ShippingState { get; set; }
        public string StatementText { get; set; }
        public string Title { get; set; }
    }
}
