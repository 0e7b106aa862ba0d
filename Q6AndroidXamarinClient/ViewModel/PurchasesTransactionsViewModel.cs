/*
 * Loads one purchase transaction, its header and its detail lines, from the web API by
 * PurchasesTransactionsHeaderID. The caller sets that ID and detailListViewNoti and runs
 * LoadItemsCommand. Once the notice fires, it reads PurchaseHeaderView and the detail collection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.ViewModel
{
    #region Purchases

    public class PurchasesTransactionsDetailViewModel
    {
        public ObservableCollection<PurchasesTransactionsDetailView> PurchasesTransactionsDetail;
        public Command LoadItemsCommand { get; set; }
        public PurchasesTransactionsHeaderView PurchaseHeaderView;
        /// <summary>
        /// Must be set before loading; if left as Guid.Empty, the request asks for the empty ID.
        /// </summary>
        public Guid PurchasesTransactionsHeaderID = Guid.Empty;
        public EditPurchasesDetailListViewNoti detailListViewNoti;
        public PurchasesTransactionsDetailViewModel()
        {
            PurchasesTransactionsDetail = new ObservableCollection<PurchasesTransactionsDetailView>();
            PurchaseHeaderView = new PurchasesTransactionsHeaderView();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }
        public ObservableCollection<PurchasesTransactionsDetailView> MarvelPurchasesTransactionsDetail
        {
            get { return PurchasesTransactionsDetail ?? (PurchasesTransactionsDetail = new ObservableCollection<PurchasesTransactionsDetailView>()); }
        }


        async Task ExecuteLoadItemsCommand()
        {

            try
            {
                List<PurchasesTransactionsDetailView> PurchasesList = new List<PurchasesTransactionsDetailView>();

                // The Guid is appended in its default hyphenated form.
                var _ResponseJson = await new ServiceAPI().GetWebApiUrl("Purchase", "GetPurchasesTransactionsByID", "&PurchasesTransactionsHeaderID=" + PurchasesTransactionsHeaderID);
                var _ReturnMessageData = JObject.Parse(_ResponseJson);
                PurchasesList = JsonConvert.DeserializeObject<List<PurchasesTransactionsDetailView>>(_ReturnMessageData["PurchasesTransactionsDetailList"].ToString());
                var _PurchaseHeader = JsonConvert.DeserializeObject<PurchasesTransactionsHeaderView>(_ReturnMessageData["PurchasesTransactionsHeader"].ToString());

                // A null header in the reply keeps the previous one, which starts as an empty
                // PurchasesTransactionsHeaderView.
                if (_PurchaseHeader != null)
                {
                    PurchaseHeaderView = _PurchaseHeader;
                }

                // Cleared only after both parts have parsed, so a failed load leaves the old lines
                // in place.
                MarvelPurchasesTransactionsDetail.Clear();

                // A null detail list is treated as empty.
                foreach (var Purchase in PurchasesList ?? new List<PurchasesTransactionsDetailView>())
                {
                    MarvelPurchasesTransactionsDetail.Add(Purchase);

                }

            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller keeps the old data and still gets the notice
                // below.
                System.Diagnostics.Debug.WriteLine("==================== Error: " + ex.Message);
            }

            //also on failure: the page hides its loading HUD here
            detailListViewNoti?.Invoke();

        }

    }
    #endregion
}
