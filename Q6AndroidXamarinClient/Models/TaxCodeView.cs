/*
 * Holds one tax code: ID, name, type, decimal rate and description, flags for built-in, collected,
 * deleted and inactive states, the linked account's ID and display name, purpose text and a sort
 * number, all as plain settable properties.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class TaxCodeView
    {
        public Guid TaxCodeID { get; set; }
        public string TaxCodeName { get; set; }
        public string TaxCodeType { get; set; }
        public decimal TaxRate { get; set; }
        public string TaxDescription { get; set; }
        public string BASItemCode { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsCollectTax { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsInactive { get; set; }
        public Guid LinkedAccountID { get; set; }
        public string LinkedAccountNameWithAccountNo { get; set; }
        public bool LinkedWithAccounts { get; set; }
        public string Purpose { get; set; }
        public int SortNo { get; set; }
    }
}
