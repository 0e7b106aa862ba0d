/*
 * A Xamarin.Forms page lists inventory items from an InventoryViewModel and hands the tapped item
 * back to its opener. The constructor connects three view-model callbacks to the pull-to-refresh
 * spinner and the footer loading strip, binds the view model, and then starts a refresh. Search
 * edits and pull-to-refresh both run the same LoadItemsCommand with the current SearchText.
 */
using System;
using Xamarin.Forms;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;
using System.Threading.Tasks;

namespace Q6AndroidXamarinClient.Views
{
    public partial class InventoryListPage : ContentPage
    {
        /// <summary>
        /// The opener must assign this delegate before an item is tapped, because invoking a null
        /// delegate throws.
        /// </summary>
        public SeletedInventoryView _SeletedInventoryView;

        InventoryViewModel viewModel = new InventoryViewModel();
        public InventoryListPage(string Property)
        {
            this.InitializeComponent();
            SetNavigationBar();


            viewModel.Property = Property;
            viewModel.InventoryHeaderRefresh = () =>
            {
                // The list view is only touched from inside this main-thread block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    inventoryListView.EndRefresh();
                });
            };
            // Shows the footer strip with its spinner and text while data loads;
            // InventoryFooterRefresh hides it again.
            viewModel.BeginRefresh = () =>
            {
                footerLayout.IsVisible = true;
                footerActivity.IsRunning = true;
                footerRefreshTips.Text = "Refreshing Data";
            };
            viewModel.InventoryFooterRefresh = () =>{
                footerLayout.IsVisible = false;
            };

            BindingContext = viewModel;

            // Shows the list's refresh indicator for the first load; InventoryHeaderRefresh ends
            // it.
            inventoryListView.BeginRefresh();
        }

        private void SetNavigationBar()
        {
            NavigationBar navigationBar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBack, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                TitleColor = Color.White,
                TitleSize = 20,
                Title = "Inventory"
            };
            // Index 0 makes the bar the first child of rootGrid.
            this.rootGrid.Children.Insert(0, navigationBar);

            navigationBar.BtnBack.Text = "Cancel";
            navigationBar.BtnBack.TextColor = Color.White;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search text is copied into the view model before the command runs so that the
            // load filters by it.
            viewModel.SearchText = this.searchBar.Text;
            viewModel.LoadItemsCommand.Execute(null);
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.SearchText = this.searchBar.Text;
            viewModel.LoadItemsCommand.Execute(null);
        }

        private async void InfiniteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (InventoryView)e.SelectedItem;
            if (item != null)
            {
                _SeletedInventoryView(item);
            }
            // The page is popped even when the selection is null.
            await Navigation.PopAsync();
        }

        private void InfiniteListView_Refreshing(object sender, EventArgs e)
        {
            viewModel.LoadItemsCommand.Execute(null);
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // The placeholder is cleared while the search bar has focus and put back when it loses
            // focus.
            searchBar.Placeholder = "";
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "Inventory Name";
        }


    }
}
