/*
 * Shows a searchable, pull-to-refresh list of purchase transactions and opens EditPurchasePage to
 * add or edit one. The constructor connects the view model's header and footer refresh callbacks
 * to the list spinner and footer indicator, binds the page to the view model, then starts a
 * refresh whose Refreshing handler runs the view model's load command. Search handlers copy the
 * search text into the view model before running the same load command on a background task. Add
 * and edit both pass EditPurchasePage a callback that refreshes the list after a successful save.
 */
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseListPage : ContentPage
    {
        PurchasesTransactionsListViewModel viewModel = new PurchasesTransactionsListViewModel();
        OperateType operateType;
        /// <summary>
        /// Guards against opening more than one edit page from repeated selections; it is cleared
        /// on the first selection and set back to true when the page reappears.
        /// </summary>
        bool IsListViewClick = true;
        public PurchaseListPage()
        {
            InitializeComponent();
            SetNavigationBar();
            viewModel.HeaderRefresh = () =>
            {
                // EndRefresh touches the list control, so it is queued to the main thread because
                // loads can also run from background tasks started by the search handlers.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    PurchaseList.EndRefresh();
                });
            };
            viewModel.FooterBeginRefresh = () =>
            {
                // Shows the footer spinner with its tip while the view model loads more items;
                // FooterRefresh hides the footer again.
                footerLayout.IsVisible = true;
                footerActivity.IsRunning = true;
                footerRefreshTips.Text = "Refreshing Data";
            };
            viewModel.FooterRefresh = () =>
            {
                footerLayout.IsVisible = false;
            };
            BindingContext = viewModel;
            PurchaseList.BeginRefresh();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsListViewClick = true;
        }

        private void SetNavigationBar()
        {
            var bar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Purchase",
                TitleColor = Color.White,
                TitleSize = 20
            };
            bar.BtnRight.Text = "+";
            bar.BtnRight.FontSize = 30;
            bar.BtnRight.TextColor = Color.White;
            bar.BtnRight.Click += AddButton_Clicked;
            rootGrid.Children.Insert(0, bar);
        }

        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged fires on every edit, so each keystroke stores the new filter and reloads
            // the list.
            viewModel.Search = searchBar.Text;
            await Task.Run(() =>
            {
                viewModel.LoadItemsCommand.Execute(null);
            });
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            operateType = OperateType.Add;
            try
            {
                // No header ID is passed because the purchase does not exist yet.
                var AddNewPurchasePage = new EditPurchasePage(null, operateType)
                {
                    _EditPurchaseSaveSuccess = () =>
                    {
                        PurchaseList.BeginRefresh();
                    }
                };
                await Navigation.PushAsync(AddNewPurchasePage);
            }
            catch (Exception exc)
            {
                HUDProvider.ShowUnknownError(exc.Message);
            }

        }

        private void PurchaseList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (IsListViewClick)
            {
                IsListViewClick = false;
                // Clearing SelectedItem below raises ItemSelected again with a null item; that
                // second call finds the flag false and skips straight to clearing the selection.
                if (((InfiniteListView)sender).SelectedItem == null)
                    return;
                ((InfiniteListView)sender).SelectedItem = null;
                Task.Run(() =>
                {
                    // e still carries the tapped row even though the list selection has already
                    // been cleared.
                    var Purchases = e.SelectedItem as PurchasesTransactionsListView;
                    var purchasesTransactionsHeaderID = Purchases.PurchasesTransactionsHeaderID;
                    operateType = OperateType.Edit;
                    // Navigation must run on the main thread, so the push is marshalled back from
                    // the background task.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Navigation.PushAsync(new EditPurchasePage(purchasesTransactionsHeaderID, operateType) { BindingContext = Purchases, _EditPurchaseSaveSuccess = () => { PurchaseList.BeginRefresh(); } });
                        }
                        catch (Exception exc)
                        {
                            HUDProvider.ShowUnknownError(exc.Message);
                        }

                    });
                });
            }
            ((InfiniteListView)sender).SelectedItem = null;
        }

        private async void PurchaseList_Refreshing(object sender, EventArgs e)
        {
                viewModel.LoadItemsCommand.Execute(null);
        }

        private async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.Search = searchBar.Text;
            await Task.Run(() =>
            {
                viewModel.LoadItemsCommand.Execute(null);
            });
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // The placeholder is hidden while typing and restored on unfocus with the fields the
            // search matches.
            searchBar.Placeholder = "";
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "ReferenceNo,Supplier,Memo,Amount";
        }
    }
}
