/*
 * Keeps a paged list of sale transaction headers for a view, filled by calling the
 * Sale/GetSaleTransactionsList web method through ServiceAPI. LoadItemsCommand resets to page 1,
 * records the server's PageCount and replaces the list, while LoadMoreCommand requests the next
 * page and appends only records whose header ID is new. PageIndex, PageCount, Type and Search are
 * shared between the two commands, so a successful reload has to come first. The HeaderRefresh,
 * BeginRefresh and FooterRefresh delegates report loading progress to the view and must be set
 * before a command runs.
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
    public class SalesTransactionsListViewModel
    {
        /// <summary>
        /// Collection bound by the view; the code adds to it through MarvelSales, which recreates
        /// it if it has been set to null.
        /// </summary>
        public ObservableCollection<SalesTransactionsListView> SalesTransactionsList;
        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }

        /// <summary>
        /// Zero until a reload succeeds, which makes load-more stop immediately before then.
        /// </summary>
        int PageCount = 0;
        public int PageIndex = 1;
        public string Search = "";
        public string Type = "";
        public string StartDate = "2017 - 07 - 01";
        /// <summary>
        /// Built without zero padding, so a single-digit month or day appears as one digit.
        /// </summary>
        public string EndDate = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString();
        public int PageSize = 20;

        public SalesTransactionHeaderRefreshCompleted HeaderRefresh;
        public SalesTransactionFooterBeginRefresh BeginRefresh;
        public SalesTransactionFooterRefreshCompleted FooterRefresh;

        public SalesTransactionsListViewModel()
        {
            SalesTransactionsList = new ObservableCollection<SalesTransactionsListView>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());
        }

        public ObservableCollection<SalesTransactionsListView> MarvelSales
        {
            get
            {
                return SalesTransactionsList ?? (SalesTransactionsList = new ObservableCollection<SalesTransactionsListView>());
            }
        }

        /// <summary>
        /// BeginRefresh is called outside the try, so it runs even when no request follows.
        /// </summary>
        async Task ExecuteLoadMoreCommand()
        {
            BeginRefresh();
            PageIndex += 1;
            // PageCount 2 and PageIndex 2 give an index of 3 here; 2 < 3, so the footer closes and
            // no request is sent.
            if (PageCount < PageIndex)
            {
                FooterRefresh();
                return;
            }
            try
            {
                var SalesTransactionsList = new List<SalesTransactionsListView>();
                // Search is URL-escaped and null becomes empty; EndDate and the other values are
                // appended without escaping.
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Sale", "GetSaleTransactionsList", "&Type=" + Type + "&SearchText=" + Uri.EscapeDataString(Search ?? "") + "&StartDate=&EndDate=" + EndDate + "&PageSize=" + PageSize.ToString() + "&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                SalesTransactionsList = JsonConvert.DeserializeObject<List<SalesTransactionsListView>>(_ReturnMessageData["SalesTransactionsHeaderList"].ToString());

                foreach (var sale in SalesTransactionsList)
                {
                    // Existing header IDs are skipped so the appended page shows no repeats; the
                    // lookup is a linear scan of the list.
                    var SaleO = MarvelSales.Where(m => m.SalesTransactionsHeaderID == sale.SalesTransactionsHeaderID).FirstOrDefault();
                    if (SaleO == null)
                        MarvelSales.Add(sale);
                }

                FooterRefresh();
            }
            catch
            {
                // Undoing the increment lets the next scroll retry the page that failed.
                PageIndex -= 1;
                FooterRefresh();
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                // Type is reset on every reload, and load-more then sends the same value.
                Type = "AllSales";

                var SalesTransactionsList = new List<SalesTransactionsListView>();
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Sale", "GetSaleTransactionsList", "&Type=" + Type + "&SearchText=" + Uri.EscapeDataString(Search ?? "") + "&StartDate=&EndDate=" + EndDate + "&PageSize=" + PageSize.ToString() + "&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                SalesTransactionsList = JsonConvert.DeserializeObject<List<SalesTransactionsListView>>(_ReturnMessageData["SalesTransactionsHeaderList"].ToString());
                // A missing or non-numeric PageCount throws before Clear, leaving the previous
                // list intact.
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());
                MarvelSales.Clear();

                foreach (var Sale in SalesTransactionsList)
                {
                    var SaleO = MarvelSales.Where(m => m.SalesTransactionsHeaderID == Sale.SalesTransactionsHeaderID).FirstOrDefault();
                    if (SaleO == null)
                        MarvelSales.Add(Sale);
                }

                HeaderRefresh();
            }
            catch
            {
                // Called in the catch as well so the header indicator ends after a failure.
                HeaderRefresh();
            }
        }
    }
}
