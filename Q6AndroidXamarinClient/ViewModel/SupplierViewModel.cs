/*
 * Keeps a paged list of active suppliers for a view, filled by calling the
 * Purchase/GetSupplierList web method through ServiceAPI with a fixed page size of 15.
 * LoadItemsCommand starts again at page 1, stores the reported PageCount and replaces the list,
 * and LoadMoreCommand fetches the following page and appends suppliers whose SupplierID is not yet
 * present. The two commands share PageIndex, PageCount and Search, so a reload must succeed before
 * more pages load. The refresh delegates must be assigned by the view beforehand, as they are
 * called directly.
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
    public class SupplierViewModel
    {
        public SupplierHeaderRefreshCompleted SupplierHeaderRefresh;
        public SupplierFooterBeginRefresh BeginRefresh;
        public SupplierFooterRefreshCompleted SupplierFooterRefresh;
        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }

        /// <summary>
        /// Stays 0 until the first successful reload, so load-more returns without a request until
        /// then.
        /// </summary>
        int PageCount = 0;
        public int PageIndex = 1;

        public string Search = "";
        public Command SearchCommand { get; private set; }
        public ObservableCollection<SupplierView> Suppliers = new ObservableCollection<SupplierView>();

        public SupplierViewModel()
        {
            Suppliers = new ObservableCollection<SupplierView>();            
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());
        }

        /// <summary>
        /// Returns Suppliers, recreating it if the public field was set to null.
        /// </summary>
        public ObservableCollection<SupplierView> MarvelSuppliers
        {
            get
            {
                return Suppliers ?? (Suppliers = new ObservableCollection<SupplierView>());
            }
        }

        async Task ExecuteLoadMoreCommand()
        {
            // Runs before the page check, so the view sees loading start even when no request is
            // made.
            BeginRefresh();
            PageIndex += 1;
            // With PageCount 4, scrolling past page 4 makes PageIndex 5, and 4 < 5 ends the call
            // without a request.
            if (PageCount < PageIndex)
            {
                SupplierFooterRefresh();
                return;
            }
            try
            {
                var SupplierList = new List<SupplierView>();
                // Only the search text is escaped; the page size of 15 and IsLoadInactive=false
                // are fixed in the query.
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Purchase", "GetSupplierList", "&Search=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                SupplierList = JsonConvert.DeserializeObject<List<SupplierView>>(_ReturnMessageData["SupplierList"].ToString());
                foreach (var _Supplier in SupplierList)
                {
                    // Skips suppliers already listed so overlapping pages do not repeat rows; each
                    // lookup scans the list.
                    var SupplierTemp = MarvelSuppliers.Where(m => m.SupplierID == _Supplier.SupplierID).FirstOrDefault();
                    if (SupplierTemp == null)
                        MarvelSuppliers.Add(_Supplier);
                }
                SupplierFooterRefresh();
            }
            catch
            {
                // Restores the previous index so the same page is asked for again next time.
                PageIndex -= 1;
                SupplierFooterRefresh();
            }
        }
        
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                var SupplierList = new List<SupplierView>();
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Purchase", "GetSupplierList", "&Search=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                SupplierList = JsonConvert.DeserializeObject<List<SupplierView>>(_ReturnMessageData["SupplierList"].ToString());
                // Parsing happens before Clear, so a bad response leaves the current suppliers
                // displayed.
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());
                MarvelSuppliers.Clear();
                foreach (var _Supplier in SupplierList)
                {
                    var SupplierTemp = MarvelSuppliers.Where(m => m.SupplierID == _Supplier.SupplierID).FirstOrDefault();
                    if (SupplierTemp == null)
                        MarvelSuppliers.Add(_Supplier);
                }
                SupplierHeaderRefresh();
            }
            catch
            {
                // The header refresh also ends on failure so the view stops its loading indicator.
                SupplierHeaderRefresh();
            }

        }
    }
}
