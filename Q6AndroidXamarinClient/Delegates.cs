/*
 * CustomerViewModel shows how each Header/Footer trio is used. HeaderRefreshCompleted fires after
 * a first-page reload, whether it succeeded or not. FooterBeginRefresh fires before a further page
 * is requested. FooterRefreshCompleted fires after that request finishes or fails, or when there
 * are no more pages. None carries data; the page reads the view model's collection itself.
 */
namespace Q6AndroidXamarinClient
{
    // Notices a view model sends to its page. They live in the root namespace,
    // the one both the view models and the pages see.

    #region Sale

    public delegate void SalesTransactionHeaderRefreshCompleted();

    public delegate void SalesTransactionFooterBeginRefresh();

    public delegate void SalesTransactionFooterRefreshCompleted();

    public delegate void EditSalesDetailListNotice();

    #endregion

    #region Purchase

    public delegate void PurchasesTransactionHeaderRefreshCompleted();

    public delegate void PurchasesTransactionFooterBeginRefresh();

    public delegate void PurchasesTransactionFooterRefreshCompleted();

    /// <summary>
    /// Raised by PurchasesTransactionsDetailViewModel once a detail load ends, whether it succeeded
    /// or not.
    /// </summary>
    public delegate void EditPurchasesDetailListViewNoti();

    #endregion

    #region Contact

    public delegate void CustomerHeaderRefreshCompleted();

    public delegate void CustomerFooterBeginRefresh();

    public delegate void CustomerFooterRefreshCompleted();

    public delegate void SupplierHeaderRefreshCompleted();

    public delegate void SupplierFooterBeginRefresh();

    public delegate void SupplierFooterRefreshCompleted();

    #endregion

    #region Inventory and Account

    public delegate void InventoryHeaderRefreshCompleted();

    public delegate void InventoryFooterBeginRefresh();

    public delegate void InventoryFooterRefreshCompleted();

    public delegate void AccountViewHeaderRefreshCompleted();

    public delegate void AccountViewFooterBeginRefresh();

    public delegate void AccountViewFooterRefreshCompleted();

    #endregion
}
