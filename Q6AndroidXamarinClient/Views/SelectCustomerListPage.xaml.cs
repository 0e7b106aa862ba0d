/*
 * Shows a pull-to-refresh list of customers, filtered by a search bar, and hands the tapped
 * customer back to the caller through a delegate before closing. The constructor connects the view
 * model's refresh callbacks to the list and footer controls, binds the view model, and starts a
 * refresh. Search input sets the view model's filter and refreshes again, and the list's refresh
 * handler runs the view model's load command.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Models;
using System.Threading.Tasks;
using Q6AndroidXamarinClient.ViewModel;
using Q6AndroidXamarinClient.Common;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCustomerListPage : ContentPage
    {
        /// <summary>
        /// Must be assigned before an item is tapped, because the selection handler invokes it
        /// without a check.
        /// </summary>
        public SelectedCustomer selectedCustomer;

        CustomerViewModel viewModel = new CustomerViewModel();
        
        public SelectCustomerListPage()
        {
            InitializeComponent();
            SetNavigationBar();

            #region Bind ViewModel Delegate

            viewModel.CustomerHeaderRefresh = () =>
            {
                // Ending the list's refresh spinner is posted to the main thread, because it
                // touches a UI control.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    CustomerListView.EndRefresh();
                });
            };

            // Shows the footer spinner and text while data loads; the footer callback below hides
            // it again.
            viewModel.BeginRefresh = () =>
            {
                footerLayout.IsVisible = true;
                footerActivity.IsRunning = true;
                footerRefreshTips.Text = "Refreshing Data";
            };
            viewModel.CustomerFooterRefresh = () =>
            {
                footerLayout.IsVisible = false;
            };
            #endregion

            BindingContext = viewModel;
            // Triggers the first load as soon as the page is built.
            CustomerListView.BeginRefresh();
        }

        private void SetNavigationBar()
        {
            NavigationBar navBar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBack, NavigationBar.BarAlignEnum.baTop);
            navBar.BarColor = Color.FromHex("#2196F3");
            navBar.Title = "Customer List";
            navBar.TitleColor = Color.White;
            navBar.TitleSize = 20;

            // Inserting at index 0 makes the bar the first child of rootGrid.
            rootGrid.Children.Insert(0, navBar);
            navBar.BtnBack.Text = "Cancel";
            navBar.BtnBack.TextColor = Color.White;
        }
        /// <summary>
        /// The page is popped whatever was selected, but only a CustomerView is passed to the
        /// delegate.
        /// </summary>
        async void InfiniteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is CustomerView customer)
            {
                selectedCustomer(customer);
            }
            await Navigation.PopAsync();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so each change restarts the refresh with the new filter.
            viewModel.Search = searchBar.Text;
            CustomerListView.BeginRefresh();
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.Search = searchBar.Text;
            CustomerListView.BeginRefresh();
        }

        void CustomerListView_Refreshing(object sender, EventArgs e)
        {
            //refresh data
            viewModel.LoadItemsCommand.Execute(null);
        }

        void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // Clears the hint while typing; the unfocus handler restores it.
            searchBar.Placeholder = "";
        }

        void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "Customer Name";
        }
    }

}
