/*
 * Fetches one sales transaction by SalesTransactionsHeaderID from Sale/GetSalesTransactionsByID
 * and exposes its detail lines and its header as observable collections. ExecuteLoadItemsCommand
 * replaces the contents of both collections and then calls detailListViewNotice so the view can
 * react. SalesTransactionsHeaderID must be set before LoadItemsCommand runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.ViewModel
{
    #region Sales

    public class SalesTransactionsDetailViewModel
    {
        public ObservableCollection<SalesTransactionsDetailView> SalesTransactionsDetail;
        public ObservableCollection<SalesTransactionsHeader> _SalesTransactionsHeader;
        public Command LoadItemsCommand { get; set; }
        public int PageIndex = 1;
        public SalesTransactionsHeader _SaleHeader;
        public string Type = "";
        /// <summary>
        /// Concatenated into the query in the Guid's hyphenated 36-character form; it stays
        /// Guid.Empty until a caller sets it.
        /// </summary>
        public Guid SalesTransactionsHeaderID = Guid.Empty;
        public EditSalesDetailListNotice detailListViewNotice;
        public SalesTransactionsDetailViewModel()
        {
            SalesTransactionsDetail = new ObservableCollection<SalesTransactionsDetailView>();
            _SalesTransactionsHeader = new ObservableCollection<SalesTransactionsHeader>();
            _SaleHeader = new SalesTransactionsHeader();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }
        public ObservableCollection<SalesTransactionsDetailView> MarvelSalesTransactionsDetail
        {
            get { return SalesTransactionsDetail ?? (SalesTransactionsDetail = new ObservableCollection<SalesTransactionsDetailView>()); }
        }
        public ObservableCollection<SalesTransactionsHeader> MarvelSalesTransactionsHeader
        {
            get { return _SalesTransactionsHeader ?? (_SalesTransactionsHeader = new ObservableCollection<SalesTransactionsHeader>()); }
        }


        async Task ExecuteLoadItemsCommand()
        {

            try
            {
                List<SalesTransactionsDetailView> SalesList = new List<SalesTransactionsDetailView>();

                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Sale", "GetSalesTransactionsByID", "&SalesTransactionsHeaderID=" + SalesTransactionsHeaderID);
                // Any failure is swallowed by the catch: with a null response or a missing key,
                // neither collection changes and the notice is not raised.
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                SalesList = JsonConvert.DeserializeObject<List<SalesTransactionsDetailView>>(_ReturnMessageData["SalesTransactionsDetailList"].ToString());
                // Replaces the placeholder header created in the constructor with the one from the
                // reply.
                _SaleHeader = JsonConvert.DeserializeObject<SalesTransactionsHeader>(_ReturnMessageData["SalesTransactionsHeader"].ToString());


                // Lines are cleared and re-added in the same collection instance, so views bound
                // to it see the changes.
                MarvelSalesTransactionsDetail.Clear();

                foreach (var Sale in SalesList)
                {
                    MarvelSalesTransactionsDetail.Add(Sale);

                }

                MarvelSalesTransactionsHeader.Clear();
                // The collection was just cleared, so this lookup finds nothing and the collection
                // ends up holding only this header.
                if (MarvelSalesTransactionsHeader.Where(m => m.SalesTransactionsHeaderID == _SaleHeader.SalesTransactionsHeaderID).FirstOrDefault() == null)
                {
                    MarvelSalesTransactionsHeader.Add(_SaleHeader);

                }
                // Called only after both collections are refilled; if the delegate is unassigned,
                // the call throws into the empty catch.
                detailListViewNotice();

            }
            catch
            {

            }


        }
        #endregion

    }
}
