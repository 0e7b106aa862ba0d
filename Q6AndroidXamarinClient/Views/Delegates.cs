/*
 * A page that picks or edits something receives one of these and calls it with the result. The
 * opener then updates its own state without the child knowing the opener's type. The sale and
 * purchase line callbacks pass the edited detail line together with its transaction header.
 */
using System;
using Q6AndroidXamarinClient.Models;

namespace Q6AndroidXamarinClient.Views
{
    // Callbacks a page hands back to the page that pushed it

    #region Sale

    public delegate void EditSaleSaveItemClicked();

    public delegate void AddItemSalesTransaction(SalesTransactionsDetailView salesTransactionsDetail, SalesTransactionsHeader salesTransactionsHeader);

    /// <summary>
    /// Has the same signature as AddItemSalesTransaction but is a distinct type, so a handler of
    /// one cannot be assigned where the other is expected.
    /// </summary>
    public delegate void EditItemSalesTransaction(SalesTransactionsDetailView salesTransactionsDetail, SalesTransactionsHeader salesTransactionsHeader);

    public delegate void SelectedSalesTransaction(SalesTransactionsDetailView salesTransactionsDetail, SalesTransactionsHeader salesTransactionsHeader);

    public delegate void SelectedSaleType(string saleType);

    public delegate void SelectedCustomer(CustomerView customer);

    #endregion

    #region Purchase

    public delegate void EditPurchaseSaveSuccess();

    public delegate void AddPurchasesTransactionsDetailViewCallBack(PurchasesTransactionsDetailView purchasesTransactionsDetail, PurchasesTransactionsHeader purchasesTransactionsHeader);

    /// <summary>
    /// A distinct type from AddPurchasesTransactionsDetailViewCallBack despite the identical
    /// signature, so add and edit handlers are not interchangeable.
    /// </summary>
    public delegate void EditPurchasesTransactionsDetailViewCallBack(PurchasesTransactionsDetailView purchasesTransactionsDetail, PurchasesTransactionsHeader purchasesTransactionsHeader);

    public delegate void SelectedPurchasesType(string purchasesType);

    public delegate void SeletedSuppliers(SupplierView supplier);

    #endregion

    #region Detail Line and Header Fields

    public delegate void SeletedInventoryView(InventoryView inventory);

    public delegate void SeletedAccount(AccountViewList account);

    public delegate void SeletedTaxCode(TaxCodeView taxCode);

    public delegate void DetailDescription(string description);

    public delegate void DateSelected(DateTime date);

    public delegate void MemoValue(string memo);

    public delegate void SeletedImage(byte[] imageBytes);

    #endregion
}
