/*
 * Shows a searchable list of accounts and hands the one the user picks back through a delegate.
 * The constructor passes the purchase and sale flags to an AccountViewModel and subscribes to its
 * refresh events, which stop the list's pull-to-refresh spinner and show or hide a footer
 * indicator. It then binds the view model and starts a refresh. Search text changes and the search
 * button both copy the text into the view model and rerun LoadItemsCommand, as does the list's
 * refreshing handler. Selecting an item invokes the delegate and then pops this page from
 * navigation.
 */
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountListPage : ContentPage
    {
        /// <summary>
        /// Receives the chosen row on selection; it is invoked without a null check, so it must be
        /// assigned before an item can be selected.
        /// </summary>
        public SeletedAccount _SeletedAccountView;
        private AccountViewModel viewModel = new AccountViewModel();

        public AccountListPage(bool IsPurchase, bool IsSale)
        {
            InitializeComponent();

            SetNavigationBar();

            viewModel.IsPurchase = IsPurchase;
            viewModel.IsSale = IsSale;

            viewModel.AccountViewHeaderRefresh += () =>
            {
                // Runs the end-of-refresh on the UI thread, where list controls are updated.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    accountListView.EndRefresh();
                });
            };

            viewModel.BeginRefresh += () =>
            {
                footerLayout.IsVisible = true;
                footerActivity.IsRunning = true;
                footerRefreshTips.Text = "Refreshing Data";
            };

            viewModel.AccountViewFooterRefresh += () =>
            {
                footerLayout.IsVisible = false;
            };

            BindingContext = viewModel;
            // Called after the flags and BindingContext are set, so the first refresh sees both.
            accountListView.BeginRefresh();
        }

        private void SetNavigationBar()
        {
            NavigationBar _NavigationBar = new NavigationBar(
                                                this,
                                                NavigationBar.BarBtnEnum.bbBack,
                                                NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                TitleColor = Color.White,
                TitleSize = 20,
                Title = "Account",
            };

            // Index 0 puts the bar ahead of the grid's other children.
            this.rootGrid.Children.Insert(0, _NavigationBar);
            _NavigationBar.BtnBack.Text = "Cancel";
            _NavigationBar.BtnBack.TextColor = Color.White;
        }

        #region View Event

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.AccountNameOrAccountNo = searchBar.Text;
            viewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Reloads on every text change, so typing triggers one load per keystroke.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.AccountNameOrAccountNo = searchBar.Text;
            viewModel.LoadItemsCommand.Execute(null);
        }

        async void InfiniteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection skips the delegate but still reaches PopAsync, so the page closes
            // either way.
            var _AccountView = (AccountViewList)e.SelectedItem;

            if (_AccountView != null)
            {
                _SeletedAccountView.Invoke(_AccountView);
            }

            await Navigation.PopAsync();
        }
        #endregion

        private void InfiniteListView_Refreshing(object sender, EventArgs e)
        {
            viewModel.LoadItemsCommand.Execute(null);
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "";
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "Account No, Account Name";
        }
    }
}
