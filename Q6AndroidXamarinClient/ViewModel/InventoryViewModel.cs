/*
 * Loads inventory items 15 at a time from Item/GetInventoryListView, filtered by SearchText and
 * Property, into the Inventories collection. LoadItemsCommand resets to page 1, stores PageCount
 * and replaces the list. LoadMoreCommand requests the next page and appends it. In both paths,
 * items whose InventoryID is already in the list are skipped. Completion is signalled through the
 * header and footer delegates, which must be set before either command runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Q6AndroidXamarinClient.Data;

namespace Q6AndroidXamarinClient.ViewModel
{
    #region Inventory
    public class InventoryViewModel
    {

        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }
        public ObservableCollection<InventoryView> Inventories;

        /// <summary>
        /// Filled only by a full reload; while it is 0, every LoadMore stops before sending a
        /// request.
        /// </summary>
        private int PageCount = 0;
        public int PageIndex = 1;
        public string SearchText = "";
        /// <summary>
        /// Inserted into the query as is, unlike SearchText, so it must already be a valid query
        /// value.
        /// </summary>
        public string Property = "";
        public Command SearchCommand { get; private set; }
        public InventoryHeaderRefreshCompleted InventoryHeaderRefresh;
        public InventoryFooterBeginRefresh BeginRefresh;
        public InventoryFooterRefreshCompleted InventoryFooterRefresh;
        public InventoryViewModel()
        {
            Inventories = new ObservableCollection<InventoryView>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());

        }
        public ObservableCollection<InventoryView> MarvelInventories
        {
            // Recreates the collection if the public field has been set to null, so the paging
            // code always has a list to add to.
            get { return Inventories ?? (Inventories = new ObservableCollection<InventoryView>()); }
        }
        async Task ExecuteLoadMoreCommand()
        {
            BeginRefresh();
            PageIndex++;
            // Example: PageCount 2 and PageIndex 2 become PageIndex 3; 2 < 3, so the footer is
            // closed without a request and PageIndex stays at 3.
            if (PageCount < PageIndex)
            {
                InventoryFooterRefresh();
                return;
            }

            try
            {
                List<InventoryView> InventoryList = new List<InventoryView>();
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Item", "GetInventoryListView", "&Property=" + Property + "&InventoryName=" + Uri.EscapeDataString(SearchText ?? "") + "&IsIncludeInactive=false&PageSize=15&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                InventoryList = JsonConvert.DeserializeObject<List<InventoryView>>(_ReturnMessageData["InventoryTreeList"].ToString());
                foreach (InventoryView _Inventory in InventoryList)
                {
                    // A linear scan for each item, so n new items checked against m loaded ones
                    // cost about n×m comparisons; the first copy of an InventoryID is kept.
                    var InventoryTemp = MarvelInventories.Where(m => m.InventoryID == _Inventory.InventoryID).FirstOrDefault();
                    if (InventoryTemp == null)
                        MarvelInventories.Add(_Inventory);
                }
                InventoryFooterRefresh();

            }
            catch(Exception ex)
            {
                // Undoes the increment so the failed page is requested again on the next LoadMore.
                PageIndex--;
                InventoryFooterRefresh();
                System.Diagnostics.Debug.WriteLine("==================Error: "+ex.Message);
            }

        }
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                List<InventoryView> InventoryList = new List<InventoryView>();
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Item", "GetInventoryListView", "&Property=" + Property + "&InventoryName=" + Uri.EscapeDataString(SearchText ?? "") + "&IsIncludeInactive=false&PageSize=15&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                InventoryList = JsonConvert.DeserializeObject<List<InventoryView>>(_ReturnMessageData["InventoryTreeList"].ToString());
                // Parsing and PageCount come before Clear, so a null response or a malformed reply
                // leaves the current list in place.
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());

                MarvelInventories.Clear();
                foreach (InventoryView _Inventory in InventoryList)
                {
                    var InventoryTemp = MarvelInventories.Where(m => m.InventoryID == _Inventory.InventoryID).FirstOrDefault();
                    if (InventoryTemp == null)
                        MarvelInventories.Add(_Inventory);
                }
               

                InventoryHeaderRefresh();
               
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("==================== Error: " + ex.Message);
                InventoryHeaderRefresh();
            }


        }
        #endregion
    }
}
