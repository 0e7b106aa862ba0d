/*
 * Shows a searchable, pull-to-refresh supplier list and hands the tapped supplier back through the
 * _SeletedSuppliers delegate before popping the page. The constructor gives SupplierViewModel
 * three callbacks so it can end the list's refresh and show or hide the footer spinner, then
 * starts the first load. Search handlers set viewModel.Search and restart the list refresh, and
 * each refresh runs LoadItemsCommand.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;
using ScnViewGestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSupplierListPage : ContentPage
    {


        private SupplierViewModel viewModel = new SupplierViewModel();

        /// <summary>
        /// Must be assigned by the opening page before any item is selected, because the selection
        /// handler invokes it without a null check.
        /// </summary>
        public Views.SeletedSuppliers _SeletedSuppliers;

        public SelectSupplierListPage()
        {
            InitializeComponent();

            SetNavigationBar();

            viewModel.SupplierHeaderRefresh = () =>
            {
                // EndRefresh touches the list view, so the callback is marshalled onto the UI
                // thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    SupplierListView.EndRefresh();
                });
            };

            viewModel.BeginRefresh = () =>
            {
                footerLayout.IsVisible = true;
                footerActivity.IsRunning = true;
                footerRefreshTips.Text = "Refreshing Data";
            };

            viewModel.SupplierFooterRefresh = () =>
            {
                footerLayout.IsVisible = false;
            };

            this.BindingContext = viewModel;

            // Runs after BindingContext is set so the first load goes through the same refresh
            // path as a pull or a search.
            SupplierListView.BeginRefresh();


        }

        private void SetNavigationBar()
        {
            NavigationBar _NavigationBar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBack, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Supplier",
                TitleSize = 20,
                TitleColor = Color.White
            };
            // Index 0 puts the bar before the page's other content in rootGrid.
            rootGrid.Children.Insert(0, _NavigationBar);
            _NavigationBar.BtnBack.Text = "Cancel";
            _NavigationBar.BtnBack.TextColor = Color.White;
        }

        async void InfiniteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var supplier = e.SelectedItem as SupplierView;
            if (supplier != null)
            {
                _SeletedSuppliers(supplier);
            }
            // The page pops even when the selection is null, so nothing is passed back in that
            // case.
            await Navigation.PopAsync();
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Search = searchBar.Text;
            SupplierListView.BeginRefresh();
        }

        void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Same as TextChanged, so pressing search just forces a reload with the current text.
            viewModel.Search = searchBar.Text;
            SupplierListView.BeginRefresh();
        }

        void SupplierListView_Refreshing(object sender, EventArgs e)
        {
            viewModel.LoadItemsCommand.Execute(null);
        }

        void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "";
        }

        void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "Supplier Name";
        }
    }
}
