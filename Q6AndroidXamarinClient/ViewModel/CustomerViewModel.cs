/*
 * Pages through customers from the web API into one ObservableCollection. ExecuteLoadItemsCommand
 * reloads page 1, records PageCount and replaces the list. ExecuteLoadMoreCommand requests the
 * next page and appends customers not already present. The two share Search, PageIndex and
 * PageCount. The three delegate fields are invoked without null checks, so they must be set before
 * either command runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Q6AndroidXamarinClient.ViewModel
{
    public class CustomerViewModel
    {
        public CustomerHeaderRefreshCompleted CustomerHeaderRefresh;
        public CustomerFooterBeginRefresh BeginRefresh;
        public CustomerFooterRefreshCompleted CustomerFooterRefresh;
        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }

        /// <summary>
        /// Set only by a first-page load. Until one succeeds it stays 0, so load-more finds nothing
        /// to fetch.
        /// </summary>
        int PageCount = 0;
        public int PageIndex = 1;

        public string Search = "";
        public ObservableCollection<CustomerView> Customers = new ObservableCollection<CustomerView>();

        public CustomerViewModel()
        {
            Customers = new ObservableCollection<CustomerView>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());
        }

        public ObservableCollection<CustomerView> MarvelCustomers
        {
            get
            {
                return Customers ?? (Customers = new ObservableCollection<CustomerView>());
            }
        }

        async Task ExecuteLoadMoreCommand()
        {
            BeginRefresh();
            PageIndex += 1;
            // With PageCount 3 and pages 1 to 3 loaded, the increment gives 4 and the request is
            // skipped. PageIndex then stays past the end until the next full load sets it back to
            // 1.
            if (PageCount < PageIndex)
            {
                CustomerFooterRefresh();
                return;
            }
            try
            {
                var CustomerList = new List<CustomerView>();
                // The id argument carries extra query parameters that start with "&". Search is
                // escaped so spaces or "&" in it cannot break the query. The page size of 15
                // matches the first-page load.
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Sale", "GetCustomerList", "&Search=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                CustomerList = JsonConvert.DeserializeObject<List<CustomerView>>(_ReturnMessageData["CustomerList"].ToString());
                foreach (var _Customer in CustomerList)
                {
                    // Skips customers already listed, matched by CustomerID, in case the server's
                    // pages overlap.
                    var CustomerTemp = MarvelCustomers.Where(m => m.CustomerID == _Customer.CustomerID).FirstOrDefault();
                    if (CustomerTemp == null)
                        MarvelCustomers.Add(_Customer);
                }
                CustomerFooterRefresh();
            }
            catch
            {
                // Undoes the increment so the next attempt asks for the same page.
                PageIndex -= 1;
                CustomerFooterRefresh();
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                var CustomerList = new List<CustomerView>();
                string _ResponseJson = await new ServiceAPI().GetWebApiUrl("Sale", "GetCustomerList", "&Search=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex.ToString());
                JObject _ReturnMessageData = JObject.Parse(_ResponseJson);
                CustomerList = JsonConvert.DeserializeObject<List<CustomerView>>(_ReturnMessageData["CustomerList"].ToString());
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());
                // Cleared only after the reply has parsed, so a failed reload keeps the old list
                // on screen.
                MarvelCustomers.Clear();
                foreach (var _Customer in CustomerList)
                {
                    var CustomerTemp = MarvelCustomers.Where(m => m.CustomerID == _Customer.CustomerID).FirstOrDefault();
                    if (CustomerTemp == null)
                        MarvelCustomers.Add(_Customer);
                }
                CustomerHeaderRefresh();
            }
            catch
            {
                CustomerHeaderRefresh();
            }

        }
    }
}
