/*
 * Holds plain data classes for accounts, inventory, purchase and sale transactions, and the
 * request bundles that carry them, with no logic beyond default values and constructors. Each
 * detail class carries a header ID Guid named like its header's key, which is how detail rows are
 * tied to a header. View classes keep display names, rates and totals next to the IDs, and nothing
 * here keeps those copies in step. The parameter classes pair a LoginDetail with one record, or
 * with a header, a detail list and an UploadedDocuments. Their constructors fill every reference
 * member so callers can set fields without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Q6AndroidXamarinClient.Models
{
    /// <summary>
    /// Flat record with account, bank, opening balance and flag groups. Every member is an
    /// auto-property, so unset values are Guid.Empty, null, 0 or false.
    /// </summary>
    public class AccountViewList // our view list does not same as table view, we'll define these seperate models...
    {
        #region Account

        public Guid AccountID { get; set; }

        public string AccountName { get; set; }

        public int AccountNumber { get; set; }

        /// <summary>
        /// Null means no tax code is set. The name, purpose and rate below are stored beside it
        /// rather than looked up, so changing the ID does not change them.
        /// </summary>
        public Guid? TaxCodeID { get; set; }

        public string TaxCodeName { get; set; }
        public string TaxCodePurpose { get; set; }
        /// <summary>
        /// Defaults to 0 when unset, so a missing rate cannot be told apart from a zero rate.
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal CurrentBalance { get; set; }
        public string AccountType { get; set; }

        public string AccountNumberPrifix { get; set; }

        /// <summary>
        /// Stored as its own string, not built from AccountName and AccountNumber, so setting
        /// either of those leaves this value unchanged.
        /// </summary>
        public string AccountNameWithAccountNo { get; set; }
        #endregion

        #region Bank

        public string Description { get; set; }

        public string BSBNumber { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountName { get; set; }

        public string CompanyTradingName { get; set; }

        // the table has IsCreateABAFile record as bit, but our view list has it as bool, just convert them....
        public bool IsCreateABAFile { get; set; }

        /// <summary>
        /// Plain strings with no format or length check here.
        /// </summary>
        public string BankCode { get; set; }

        public string DirectEntryUserID { get; set; }

        #endregion

        #region Opening Balance

        public string OpeningBalanceType { get; set; }

        /// <summary>
        /// The type string and the amount are separate fields. OpeningBalanceDate stays null until
        /// assigned.
        /// </summary>
        public decimal OpeningBalance { get; set; }

        public DateTime? OpeningBalanceDate { get; set; }

        #endregion

        #region Other Infomation

        /// <summary>
        /// Defaults to 0, so records that never set it all share the same sort position.
        /// </summary>
        public int SortNo { get; set; }

        public bool IsIncludeOpeningBalance { get; set; }

        #endregion

        #region Common Infomation

        /// <summary>
        /// Each flag is an independent bool. Nothing here enforces combinations, such as IsBank
        /// together with IsCreditCard.
        /// </summary>
        public bool IsPurchase { get; set; }

        public bool IsSale { get; set; }

        public bool IsBuy { get; set; }

        public bool IsSell { get; set; }

        public bool IsInventory { get; set; }

        public bool IsBank { get; set; }
        
        public bool IsDeposit { get; set; }

        public bool IsBuiltIn { get; set; }

        public bool IsInactive { get; set; }

        public bool IsAccountLinked { get; set; }
        public bool IsCreditCard { get; set; }
        #endregion
    }

    /// <summary>
    /// The group is itself the list of accounts, so Add and Remove raise CollectionChanged for
    /// bound views. AccountTypeName and ShortName are plain auto-properties and raise no change
    /// notification when reassigned.
    /// </summary>
    public class AccountType :
        System.Collections.ObjectModel.ObservableCollection<AccountViewList>
    {
        public string AccountTypeName { get; set; }
        public string ShortName { get; set; }
    }

    /// <summary>
    /// One line of a purchase. Quantity, UnitPrice, Discount and Amount are stored independently,
    /// and no code here derives Amount from the others.
    /// </summary>
    public class PurchasesTransactionsDetail
    {
        #region Sales Transaction Detail

        public Guid PurchasesTransactionsDetailID { get; set; }

        public Guid PurchasesTransactionsHeaderID { get; set; }

        public decimal Quantity { get; set; }

        public Guid? InventoryID { get; set; }

        /// <summary>
        /// Both IDs are nullable, and nothing here requires that one of them be set.
        /// </summary>
        public Guid? AccountID { get; set; }

        public Guid? TaxCodeID { get; set; }

        public string Description { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? Discount { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// The explicit false matches the bool default, so new rows start as not deleted.
        /// </summary>
        public bool IsDeleted { get; set; } = false;

        public int SortNo { get; set; }

        #endregion

    }

    /// <summary>
    /// Stored header shape with ID-only references. Unlike the view, its ID is Guid.Empty until
    /// assigned.
    /// </summary>
    public class PurchasesTransactionsHeader
    {
        #region Purchases Transaction Header

        public Guid PurchasesTransactionsHeaderID { get; set; }

        public string ReferenceNo { get; set; }
        public string PurchasesType { get; set; }

        public string PurchasesStatus { get; set; }

        /// <summary>
        /// Non-nullable dates default to DateTime.MinValue when unset. Optional dates such as
        /// ClosedDate and DueDate use DateTime? instead.
        /// </summary>
        public DateTime TransactionDate { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public Guid SupplierID { get; set; }

        public string ShipToAddress { get; set; }

        public string SupplierInv { get; set; }

        public string Memo { get; set; }

        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// The three totals are stored, not computed. Nothing here checks that TotalAmount equals
        /// SubTotal plus TaxTotal.
        /// </summary>
        public decimal SubTotal { get; set; }//Total Excl.Tax

        public decimal TaxTotal { get; set; }//Tax

        public decimal TotalAmount { get; set; }//Total Incl. Tax

        /// <summary>
        /// A new header starts tax-inclusive, while a new PurchasesTransactionsHeaderView starts
        /// false. A mapping between them that skips this field therefore changes the value.
        /// </summary>
        public bool TaxInclusive { get; set; } = true;

        public DateTime? DueDate { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsCreatedByRecurring { get; set; }

        /// <summary>
        /// Null when the header was not produced from a template.
        /// </summary>
        public Guid? RecurringTemplateID { get; set; }

        public bool HasLinkedDoc { get; set; }

        public bool IsShowOnPDF { get; set; }

        #endregion
    }
    // UI display purpose
    public class PurchasesTransactionsHeaderView
    {
        #region Purchases Transaction

        /// <summary>
        /// Guid.NewGuid() runs on each construction, so every new view, including the one built by
        /// PurchasesTransactionsParameter, already has a unique ID.
        /// </summary>
        public Guid PurchasesTransactionsHeaderID { get; set; } = Guid.NewGuid();

        public Guid SupplierID { get; set; }

        public string SupplierInv { get; set; }

        // View Data
        public string SupplierName { get; set; }

        public string ReferenceNo { get; set; }

        public string PurchasesStatus { get; set; }

        public string PurchasesType { get; set; }

        public string Memo { get; set; }

        public string ShipToAddress { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public decimal SubTotal { get; set; }

        public decimal TaxTotal { get; set; }

        /// <summary>
        /// Tax is held alongside TaxTotal as a separate value. Nothing here relates the two.
        /// </summary>
        public decimal Tax { get; set; }

        public decimal TotalAmount { get; set; }

        public bool TaxInclusive { get; set; }

        public DateTime? DueDate { get; set; }

        /// <summary>
        /// Stored value; nothing here derives it from TotalAmount.
        /// </summary>
        public decimal AmountDue { get; set; }

        public DateTime? ClosedDate { get; set; }

        public bool HasLinkedDoc { get; set; }

        public bool IsShowOnPDF { get; set; }
        #endregion

        #region Conversion(View Data)
        /// <summary>
        /// Null when no document is linked. LinkDocumentFileSize is nullable here but non-nullable
        /// in SalesTransactionsHeader.
        /// </summary>
        public Guid? UploadedDocumentsID { get; set; }

        public string LinkDocumentFileName { get; set; }

        public decimal? LinkDocumentFileSize { get; set; }

        /// <summary>
        /// Raw file bytes. They travel with the view whenever it is passed or serialized.
        /// </summary>
        public Byte[] LinkDocumentFile { get; set; }
        #endregion
    }

    /// <summary>
    /// Request bundle for saving or loading a purchase: login, header view, detail rows and an
    /// attached document.
    /// </summary>
    public class PurchasesTransactionsParameter
    {
        public LoginDetail LoginDetail { get; set; }
        public PurchasesTransactionsHeaderView PurchasesTransactionsHeader { get; set; }

        public List<PurchasesTransactionsDetailView> PurchasesTransactionsDetail { get; set; }

        public UploadedDocuments UploadedDocuments { get; set; }

        // service side only..
        public bool NeedValidate { get; set; }

        /// <summary>
        /// Every reference member gets a fresh empty instance, so a new parameter never holds
        /// nulls. NeedValidate stays false until set.
        /// </summary>
        public PurchasesTransactionsParameter()
        {
            LoginDetail = new LoginDetail();
            PurchasesTransactionsHeader = new PurchasesTransactionsHeaderView();

            // Starts empty rather than null, so Add works right away, and an unfilled request
            // sends zero rows.
            PurchasesTransactionsDetail = new List<PurchasesTransactionsDetailView>();

            UploadedDocuments = new UploadedDocuments();
        }
    }

    /// <summary>
    /// Pairs login details with one customer record. NeedValidate defaults to false.
    /// </summary>
    public class CustomerParameter
    {
        public LoginDetail LoginDetail { get; set; }
        public CustomerView Customer { get; set; }

        // service side only..
        public bool NeedValidate { get; set; }

        /// <summary>
        /// Both members are filled so callers can assign customer fields directly.
        /// </summary>
        public CustomerParameter()
        {
            LoginDetail = new LoginDetail();
            Customer = new CustomerView();
        }
    }

    /// <summary>
    /// Inventory item shape for lists and detail screens. It carries display strings and, in the
    /// conversion region, the IDs and rates behind them.
    /// </summary>
    public class InventoryView // our view list does not same as table view, we'll define these seperate models...
    {
        #region Inventory

        public Guid InventoryID { get; set; }

        public string InventoryName { get; set; }

        public string Inventorytype { get; set; }

        public bool IsBuy { get; set; }

        public bool IsSell { get; set; }

        public bool IsInventory { get; set; }

        public bool IsInactive { get; set; }
        #endregion

        #region Product Details

        public string SupplierPartNumber { get; set; }

        public string CategoryName { get; set; }

        public string AssetAccountNameWithAccountNo { get; set; }
        #endregion

        #region Purchases Transaction Details

        public string PurchaseDescription { get; set; }

        /// <summary>
        /// Nullable, so null (no price set) differs from a price of 0.
        /// </summary>
        public decimal? PurchasePrice { get; set; }

        /// <summary>
        /// Says whether PurchasePrice already includes tax. Nothing here adjusts the price by the
        /// rate.
        /// </summary>
        public bool IsPurchasePriceTaxInclusive { get; set; }

        public string PurchaseAccountNameWithAccountNo { get; set; }

        public string PurchaseTaxCodeName { get; set; }

        public decimal? MinQuantityForRestockingAlert { get; set; }
        #endregion

        #region Sales Transaction Details

        public string SaleDescription { get; set; }

        public decimal? SellingPrice { get; set; }

        public bool IsSalePriceTaxInclusive { get; set; }

        public string SaleTaxCodeName { get; set; }

        public string SaleAccountNameWithAccountNo { get; set; }
        #endregion

        #region Supplier Details
        public string SupplierName { get; set; }
        /// <summary>
        /// All stock figures are nullable, so null means no value rather than zero stock.
        /// </summary>
        public decimal? QuantityOnHand { get; set; }

        public decimal? CurrentValue { get; set; }

        public decimal? AverageCost { get; set; }

        public decimal? Committed { get; set; }

        public decimal? OnOrder { get; set; }

        public decimal? Available { get; set; }
        #endregion

        #region Conversion(View Data)

        /// <summary>
        /// IDs matching the display names above. Each is null when the item has no such link.
        /// </summary>
        public Guid? AssetAccountID { get; set; }

        public Guid? PurchaseAccountID { get; set; }

        public Guid? SaleAccountID { get; set; }

        public Guid? PurchaseTaxCodeID { get; set; }

        /// <summary>
        /// Rate and purpose copied beside the tax code ID. They can go stale if the tax code
        /// changes elsewhere.
        /// </summary>
        public decimal? PurchaseTaxCodeRate { get; set; }

        public string PurchaseTaxCodePurpose { get; set; }

        public Guid? SaleTaxCodeID { get; set; }

        public decimal? SaleTaxCodeRate { get; set; }

        public string SaleTaxCodePurpose { get; set; }
        #endregion
    }

    /// <summary>
    /// Purchase line for display. It adds the inventory, account and tax names and the tax rate
    /// beside their IDs.
    /// </summary>
    public class PurchasesTransactionsDetailView
    {
        #region Sales Transaction Detail

        public Guid PurchasesTransactionsDetailID { get; set; }

        public Guid PurchasesTransactionsHeaderID { get; set; }

        public decimal Quantity { get; set; }

        public Guid? InventoryID { get; set; }

        public string InventoryName { get; set; }

        public Guid? AccountID { get; set; }

        public string AccountNameWithAccountNo { get; set; }

        public Guid? TaxCodeID { get; set; }

        public string TaxCodeName { get; set; }

        public decimal? TaxCodeRate { get; set; }

        public string Description { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? Discount { get; set; }

        /// <summary>
        /// Stored beside Amount. Neither value is computed from UnitPrice, Quantity, Discount or
        /// TaxCodeRate here.
        /// </summary>
        public decimal AmountWithoutTax { get; set; }

        public decimal Amount { get; set; }

        public bool IsDeleted { get; set; } = false;

        public int SortNo { get; set; }

        #endregion
    }

    /// <summary>
    /// Sale line in stored shape. It has the same fields as PurchasesTransactionsDetail, keyed by
    /// sales IDs.
    /// </summary>
    public class SalesTransactionsDetail
    {
        #region Sales Transaction Detail

        public Guid SalesTransactionsDetailID { get; set; }

        public Guid SalesTransactionsHeaderID { get; set; }

        public decimal Quantity { get; set; }

        public Guid? InventoryID { get; set; }

        public Guid? AccountID { get; set; }

        public Guid? TaxCodeID { get; set; }

        public string Description { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? Discount { get; set; }

        public decimal Amount { get; set; }

        public bool IsDeleted { get; set; } = false;

        public int SortNo { get; set; }

        #endregion
    }

    /// <summary>
    /// Sale line for display. It has the same members as PurchasesTransactionsDetailView in a
    /// different order, so copies between the two must map by name.
    /// </summary>
    public class SalesTransactionsDetailView
    {
        #region Sales Transaction Detail

        public Guid SalesTransactionsDetailID { get; set; }

        public Guid SalesTransactionsHeaderID { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        public decimal? Discount { get; set; }

        public Guid? TaxCodeID { get; set; }

        public Guid? AccountID { get; set; }

        public Guid? InventoryID { get; set; }

        public string AccountNameWithAccountNo { get; set; }

        public string InventoryName { get; set; }

        public string TaxCodeName { get; set; }

        public string Description { get; set; }

        public decimal? TaxCodeRate { get; set; }

        public decimal AmountWithoutTax { get; set; }

        public int SortNo { get; set; }

        public bool IsDeleted { get; set; } = false;

        #endregion
    }

    /// <summary>
    /// Sale header that also holds display data, the linked document and currency fields.
    /// SalesTransactionsParameter uses it directly as its header.
    /// </summary>
    public class SalesTransactionsHeader
    {
        #region Sales Transaction Header

        public Guid SalesTransactionsHeaderID { get; set; }

        public Guid CustomerID { get; set; }

        public string CustomerPurchaseNo { get; set; }

        public DateTime TransactionDate { get; set; }

        public string ReferenceNo { get; set; }

        public string SalesStatus { get; set; }

        public string SalesType { get; set; }

        public string Memo { get; set; }

        public string ShipToAddress { get; set; }

        public decimal SubTotal { get; set; }

        public decimal TaxTotal { get; set; }

        public decimal Tax { get; set; }

        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Defaults to false, unlike PurchasesTransactionsHeader, which starts true.
        /// </summary>
        public bool TaxInclusive { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public DateTime? ClosedDate { get; set; }

        public decimal AmountDue { get; set; }

        // View Data
        public string CustomerName { get; set; }

        public string CustomerEmail { get; set; }

        public bool HasLinkedDoc { get; set; }

        public bool IsShowOnPDF { get; set; }
        #endregion

        #region Conversion(View Data)
        public Guid? UploadedDocumentsID { get; set; }

        public string LinkDocumentFileName { get; set; }

        /// <summary>
        /// Non-nullable, so it reads 0 when no document is linked.
        /// </summary>
        public decimal LinkDocumentFileSize { get; set; }

        public Byte[] LinkDocumentFile { get; set; }
        #endregion

        #region Currency(View Data)

        public string HomeCurrencyCode { get; set; }

        /// <summary>
        /// Null when no exchange rate is set. Nothing here converts amounts with it.
        /// </summary>
        public decimal? ExchangeRate { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public string ForeignCurrencyName { get; set; }
        #endregion
    }

    /// <summary>
    /// One summary row per sale for list screens. Overdueby is a ready-made string, and
    /// SalesStatusString is kept apart from the raw SalesStatus.
    /// </summary>
    public class SalesTransactionsListView
    {
        public Guid SalesTransactionsHeaderID { get; set; }
        public string Overdueby { get; set; }
        public Guid CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string ReferenceNo { get; set; }
        public string SalesStatus { get; set; }
        public string SalesStatusString { get; set; }
        public string SalesType { get; set; }
        public string Memo { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime? ClosedDate { get; set; }
        public bool HasLinkedDoc { get; set; }
        public decimal AmountDue { get; set; }
    }

    /// <summary>
    /// Purchase counterpart of SalesTransactionsListView with the same kinds of fields, keyed by
    /// supplier.
    /// </summary>
    public class PurchasesTransactionsListView
    {
        public Guid PurchasesTransactionsHeaderID { get; set; }
        public string Overdueby { get; set; }
        public Guid SupplierID { get; set; }
        public string SupplierName { get; set; }
        public string ReferenceNo { get; set; }
        public string PurchasesType { get; set; }
        public string PurchasesStatus { get; set; }
        public string PurchasesStatusString { get; set; }
        public string Memo { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal AmountDue { get; set; }
        public bool HasLinkedDoc { get; set; }
        public DateTime? ClosedDate { get; set; }
    }

    /// <summary>
    /// Request bundle for a sale. It follows the same pattern as PurchasesTransactionsParameter,
    /// but its header is SalesTransactionsHeader.
    /// </summary>
    public class SalesTransactionsParameter
    {
        public LoginDetail LoginDetail { get; set; }
        public SalesTransactionsHeader SalesTransactionsHeader { get; set; }

        public List<SalesTransactionsDetailView> SalesTransactionsDetail { get; set; }

        public UploadedDocuments UploadedDocuments { get; set; }

        public bool NeedValidate { get; set; }

        /// <summary>
        /// Filled like the purchase constructor, except the header's ID stays Guid.Empty because
        /// SalesTransactionsHeader has no initializer.
        /// </summary>
        public SalesTransactionsParameter()
        {
            LoginDetail = new LoginDetail();
            SalesTransactionsHeader = new SalesTransactionsHeader();

            SalesTransactionsDetail = new List<SalesTransactionsDetailView>();

            UploadedDocuments = new UploadedDocuments();
        }

    }

    /// <summary>
    /// Pairs login details with one supplier record, like CustomerParameter.
    /// </summary>
    public class SupplierParameter
    {
        public LoginDetail LoginDetail { get; set; }
        public SupplierView Supplier { get; set; }

        public bool NeedValidate { get; set; }

        /// <summary>
        /// Both members are filled so supplier fields can be set without null checks.
        /// </summary>
        public SupplierParameter()
        {
            LoginDetail = new LoginDetail();
            Supplier = new SupplierView();
        }
    }
}
