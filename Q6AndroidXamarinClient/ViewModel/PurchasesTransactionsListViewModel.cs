/*
 * Keeps a paged list of purchase transaction headers for a view, filled by calling the
 * Purchase/GetPurchasesTransactionsList web method through ServiceAPI. LoadItemsCommand restarts
 * at page 1, stores the server's PageCount and replaces the list, and LoadMoreCommand fetches the
 * next page and appends records whose header ID is not already shown. Both commands share
 * PageIndex, PageCount and the filter fields, so LoadItemsCommand must succeed once before
 * LoadMoreCommand can fetch anything. The view is told through the refresh delegates when loading
 * starts and ends, and these must be assigned before either command runs because they are invoked
 * without null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Q6AndroidXamarinClient.ViewModel
{
    public class PurchasesTransactionsListViewModel
    {
        /// <summary>
        /// Bound collection the view displays; the methods reach it through MarvelPurchases, which
        /// recreates it if it has been set to null.
        /// </summary>
        public ObservableCollection<PurchasesTransactionsListView> PurchasesTransactionsList;
        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }

        /// <summary>
        /// Page total from the last successful reload; while it is 0, every load-more request stops
        /// before calling the server.
        /// </summary>
        int PageCount = 0;
        public int PageIndex = 1;
        public string Search = "";
        public string Type = "";
        public string StartDate = "2017 - 07 - 01";
        /// <summary>
        /// Parts are not zero padded, so a month of 7 and a day of 4 end the string with "-7-4".
        /// </summary>
        public string EndDate = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString(); 
        public int PageSize = 20;

        public PurchasesTransactionHeaderRefreshCompleted HeaderRefresh;
        public PurchasesTransactionFooterBeginRefresh FooterBeginRefresh;
        public PurchasesTransactionFooterRefreshCompleted FooterRefresh;

        public PurchasesTransactionsListViewModel()
        {
            PurchasesTransactionsList = new ObservableCollection<PurchasesTransactionsListView>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());
        }

        public ObservableCollection<PurchasesTransactionsListView> MarvelPurchases
        {
            get
            {
                return PurchasesTransactionsList ?? (PurchasesTransactionsList = new ObservableCollection<PurchasesTransactionsListView>());
            }
        }

        /// <summary>
        /// PageIndex moves forward before the check, and it moves back only when the request fails.
        /// </summary>
        async Task ExecuteLoadMoreCommand()
        {
            FooterBeginRefresh();
            PageIndex += 1;
            // With PageCount 3 and PageIndex 3, the index becomes 4, and 3 < 4, so the footer is
            // closed without a request; before any reload PageCount is 0, so even page 2 is
            // refused.
            if (PageCount < PageIndex)
            {
                FooterRefresh();
                return;
            }
            try
            {
                // This local hides the field of the same name; the view's list is reached only
                // through MarvelPurchases.
                var PurchasesTransactionsList = new List<PurchasesTransactionsListView>();
                // Only the search text is URL-escaped, and a null search is sent as empty; the
                // other filters are concatenated as they are.
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Purchase", "GetPurchasesTransactionsList", "&Type=" + Type + "&SearchText=" + Uri.EscapeDataString(Search ?? "") + "&StartDate=" + StartDate + "&EndDate=" + EndDate + "&PageSize=" + PageSize.ToString() + "&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                PurchasesTransactionsList = JsonConvert.DeserializeObject<List<PurchasesTransactionsListView>>(_ReturnMessageData["PurchasesTransactionsHeaderList"].ToString());
                foreach (var purchase in PurchasesTransactionsList)
                {
                    // Records whose header ID is already listed are skipped, so pages that overlap
                    // after server-side changes add no duplicates; each check scans the whole
                    // list.
                    var PurchaseO = MarvelPurchases.Where(m => m.PurchasesTransactionsHeaderID == purchase.PurchasesTransactionsHeaderID).FirstOrDefault();
                    if (PurchaseO == null)
                        MarvelPurchases.Add(purchase);
                }
                FooterRefresh();
            }
            catch
            {
                // Stepping back makes the next load-more request the same page again.
                PageIndex -= 1;
                FooterRefresh();
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                // Every reload overwrites Type, so load-more afterwards uses "AllPurchases" unless
                // a caller changes Type in between.
                Type = "AllPurchases";
                var PurchasesTransactionsList = new List<PurchasesTransactionsListView>();
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Purchase", "GetPurchasesTransactionsList", "&Type=" + Type + "&SearchText=" + Uri.EscapeDataString(Search ?? "") + "&StartDate=" + StartDate + "&EndDate=" + EndDate + "&PageSize=" + PageSize.ToString() + "&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                PurchasesTransactionsList = JsonConvert.DeserializeObject<List<PurchasesTransactionsListView>>(_ReturnMessageData["PurchasesTransactionsHeaderList"].ToString());
                // If the list or PageCount cannot be read, the exception occurs before Clear, so
                // the old list stays on screen.
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());
                MarvelPurchases.Clear();
                foreach (var Purchase in PurchasesTransactionsList)
                {
                    // The list is empty at this point, so this check only drops duplicates within
                    // the first page itself.
                    var PurchaseO = MarvelPurchases.Where(m => m.PurchasesTransactionsHeaderID == Purchase.PurchasesTransactionsHeaderID).FirstOrDefault();
                    if (PurchaseO == null)
                        MarvelPurchases.Add(Purchase);
                }
                HeaderRefresh();
            }
            catch
            {
                // The header is completed even on failure so the pull-to-refresh indicator always
                // ends.
                HeaderRefresh();
            }
        }
    }
}
