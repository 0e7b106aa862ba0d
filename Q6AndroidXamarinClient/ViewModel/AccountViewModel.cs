/*
 * Loads the chart of accounts page by page from Account/GetChartOfAccountList and exposes it as
 * groups of accounts keyed by account type. LoadItemsCommand restarts at page 1, records the
 * server's PageCount and replaces the groups. LoadMoreCommand fetches the next page and appends
 * its groups. Both commands report completion through delegates the view must assign before
 * running either one: header refresh for reloads, and begin and footer refresh for paging. The
 * search text and the purchase and sale flags are read at call time to build the query.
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
    #region Account

    public class AccountViewModel
    {

        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }

        /// <summary>
        /// Set only by a full reload. While it is 0, LoadMore stops at once, because the first
        /// increment makes PageIndex 2, which already exceeds it.
        /// </summary>
        private int PageCount = 0;
        public int PageIndex = 1;
        public string AccountNameOrAccountNo = "";
        public bool IsPurchase = false;
        public bool IsSale = false;
        public ObservableCollection<AccountType> groupedType = new ObservableCollection<AccountType>();
        public AccountViewHeaderRefreshCompleted AccountViewHeaderRefresh;
        public AccountViewFooterBeginRefresh BeginRefresh;
        public AccountViewFooterRefreshCompleted AccountViewFooterRefresh;
        public AccountViewModel()
        {
            groupedType = new ObservableCollection<AccountType>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());
        }
        public ObservableCollection<AccountType> MarvelAccounts
        {
            get { return groupedType ?? (groupedType = new ObservableCollection<AccountType>()); }
        }
        async Task ExecuteLoadMoreCommand()
        {
            // BeginRefresh runs outside the try block, so it is called even when no page remains
            // to load.
            BeginRefresh();
            PageIndex++;
            // Example: with PageCount 3 and PageIndex 3, the increment gives 4; 3 < 4 holds, so
            // the footer is closed, no request is sent and PageIndex stays at 4.
            if (PageCount < PageIndex)
            {
                AccountViewFooterRefresh();
                return;
            }
            try
            {
                List<AccountViewList> AccountList = new List<AccountViewList>();
                // Booleans format as "True" or "False", for example
                // "&IsPurchase=False&IsSale=True"; only the search text is escaped with
                // Uri.EscapeDataString.
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Account", "GetChartOfAccountList", "&AccountNameOrAccountNo=" + Uri.EscapeDataString(AccountNameOrAccountNo ?? "") + "&IsPurchase=" + IsPurchase + "&IsSale=" + IsSale + "&IsLoadCurrentBalance=false&IsLoadInactive=false&PageSize=2000&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                AccountList = JsonConvert.DeserializeObject<List<AccountViewList>>(_ReturnMessageData["AccountList"].ToString());
                // Each account type on this page becomes a new group appended after the existing
                // ones; it is not merged into a group with the same name from an earlier page.
                var accountsByType = AccountList.GroupBy(m => m.AccountType).ToList();
                foreach (var accounts in accountsByType)
                {
                    AccountType _AccountType = new AccountType() { AccountTypeName = accounts.Key, ShortName = "" };
                    foreach (var accountView in accounts)
                    {
                        _AccountType.Add(accountView);
                    }
                    groupedType.Add(_AccountType);
                }
                AccountViewFooterRefresh();
            }
            catch
            {
                // Rolls back the increment so the next LoadMore requests the same page again.
                PageIndex--;
                AccountViewFooterRefresh();
            }
        }
        async Task ExecuteLoadItemsCommand()
        {

            try
            {
                PageIndex = 1;
                List<AccountViewList> AccountList = new List<AccountViewList>();
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Account", "GetChartOfAccountList", "&AccountNameOrAccountNo=" + Uri.EscapeDataString(AccountNameOrAccountNo ?? "") + "&IsPurchase=" + IsPurchase + "&IsSale=" + IsSale + "&IsLoadCurrentBalance=false&IsLoadInactive=false&PageSize=2000&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                AccountList = JsonConvert.DeserializeObject<List<AccountViewList>>(_ReturnMessageData["AccountList"].ToString());
                // Any failure up to here, such as a null response, a missing key or a bad number,
                // jumps to the catch before Clear, so the previous groups stay in place.
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());
                groupedType.Clear();
                var accountsByType = AccountList.GroupBy(m => m.AccountType).ToList();
                foreach (var accounts in accountsByType)
                {
                    AccountType _AccountType = new AccountType();
                    _AccountType.AccountTypeName = accounts.Key;
                    _AccountType.ShortName = "";
                    foreach (var accountView in accounts)
                    {
                        _AccountType.Add(accountView);
                    }
                    groupedType.Add(_AccountType);

                }
                AccountViewHeaderRefresh();
            }
            catch
            {

                AccountViewHeaderRefresh();
            }


        }

    }
    #endregion
}
