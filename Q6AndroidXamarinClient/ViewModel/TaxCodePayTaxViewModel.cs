/*
 * Pages tax codes from the web API into one ObservableCollection, filtered by TaxCodeType and by
 * name through Search. It follows CustomerViewModel's pattern. ExecuteLoadItemsCommand reloads
 * page 1, stores PageCount and replaces the list. ExecuteLoadMoreCommand fetches the next page and
 * appends codes not yet listed. The three Action fields are called without null checks, so all
 * three must be set before the commands run.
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
    #region TaxCode
    public class TaxCodePayTaxViewModel
    {

        public Command LoadItemsCommand { get; set; }
        public Command LoadMoreCommand { get; set; }
        public ObservableCollection<TaxCodeView> TaxCodes;

        /// <summary>
        /// Known only after a first-page load. Until one succeeds it is 0, so load-more fetches
        /// nothing.
        /// </summary>
        private int PageCount = 0;
        public int PageIndex = 1;
        public string Search = "";
        /// <summary>
        /// Sent as the TaxCodeType query value on every request; an empty string sends the
        /// parameter with no value.
        /// </summary>
        public string TaxCodeType = "";
        public Action TaxCodeHeaderRefresh;
        public Action BeginRefresh;
        public Action TaxCodeFooterRefresh;
        public TaxCodePayTaxViewModel()
        {
            TaxCodes = new ObservableCollection<TaxCodeView>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadMoreCommand = new Command(async () => await ExecuteLoadMoreCommand());

        }
        public ObservableCollection<TaxCodeView> MarvelTaxCodes
        {
            get { return TaxCodes ?? (TaxCodes = new ObservableCollection<TaxCodeView>()); }
        }
        async Task ExecuteLoadMoreCommand()
        {
            BeginRefresh();
            PageIndex++;
            // For example, with PageCount 2 and page 2 loaded, PageIndex becomes 3 and the request
            // is skipped, so only the footer callback runs. PageIndex goes back to 1 on the next
            // full load.
            if (PageCount < PageIndex)
            {
                TaxCodeFooterRefresh();
                return;
            }

            try
            {
                List<TaxCodeView> TaxCodeList = new List<TaxCodeView>();
                // Search is escaped and sent as TaxCodeName. The page size of 15 matches the
                // first-page request, so page numbers line up.
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("TaxCode", "GetTaxCodeList", "&TaxCodeType=" + TaxCodeType + "&TaxCodeName=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                TaxCodeList = JsonConvert.DeserializeObject<List<TaxCodeView>>(_ReturnMessageData["TaxCodeList"].ToString());
                foreach (TaxCodeView _TaxCode in TaxCodeList)
                {
                    // Skips codes already listed, matched by TaxCodeID, so overlapping pages
                    // cannot show a code twice.
                    var TaxCodeTemp = MarvelTaxCodes.Where(m => m.TaxCodeID == _TaxCode.TaxCodeID).FirstOrDefault();
                    if (TaxCodeTemp == null)
                        MarvelTaxCodes.Add(_TaxCode);
                }
                TaxCodeFooterRefresh();

            }
            catch(Exception ex)
            {
                // Undoes the increment so a retry asks for the same page.
                PageIndex--;
                TaxCodeFooterRefresh();
                System.Diagnostics.Debug.WriteLine("==================Error: "+ex.Message);
            }

        }
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                PageIndex = 1;
                List<TaxCodeView> TaxCodeList = new List<TaxCodeView>();
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("TaxCode", "GetTaxCodeList", "&TaxCodeType=" + TaxCodeType + "&TaxCodeName=" + Uri.EscapeDataString(Search ?? "") + "&IsLoadInactive=false&PageSize=15&PageIndex=" + PageIndex);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                TaxCodeList = JsonConvert.DeserializeObject<List<TaxCodeView>>(_ReturnMessageData["TaxCodeList"].ToString());
                PageCount = int.Parse(_ReturnMessageData["PageCount"].ToString());

                // Cleared only after the reply parses and PageCount is read, so a failed reload
                // keeps the old list.
                MarvelTaxCodes.Clear();
                foreach (TaxCodeView _TaxCode in TaxCodeList)
                {
                    var TaxCodeTemp = MarvelTaxCodes.Where(m => m.TaxCodeID == _TaxCode.TaxCodeID).FirstOrDefault();
                    if (TaxCodeTemp == null)
                        MarvelTaxCodes.Add(_TaxCode);
                }

                TaxCodeHeaderRefresh();

            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("==================== Error: " + ex.Message);
                TaxCodeHeaderRefresh();
            }


        }
    }
    #endregion
}
