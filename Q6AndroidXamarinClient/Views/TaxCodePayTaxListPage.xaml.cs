/*
 * Lets the user pick a tax code of a given type from a searchable, pull-to-refresh list and hands
 * it back to the page that opened it. The constructor wires the view model's callbacks to the
 * list's refresh spinner and a footer "Refreshing Data" indicator, then starts a refresh whose
 * Refreshing handler runs LoadItemsCommand. Search text is copied into the view model's Search
 * before each reload. Choosing an item passes it to _SeletedTaxCode and pops the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Q6AndroidXamarinClient.ViewModel;
using Q6AndroidXamarinClient.Common;

namespace Q6AndroidXamarinClient.Views
{
    public partial class TaxCodePayTaxListPage : ContentPage
    {

        /// <summary>
        /// The opening page assigns this callback to receive the chosen TaxCodeView.
        /// </summary>
        public SeletedTaxCode _SeletedTaxCode;
        TaxCodePayTaxViewModel viewModelPayTax = new TaxCodePayTaxViewModel();
        public TaxCodePayTaxListPage(string TaxCodeType)
        {
            InitializeComponent();
            SetNavigationBar();
            viewModelPayTax.TaxCodeType = TaxCodeType;
            // The callback may run off the UI thread, so ending the list's spinner is marshalled
            // to the main thread.
            viewModelPayTax.TaxCodeHeaderRefresh = () => {
                Device.BeginInvokeOnMainThread(()=> {
                    Task.WaitAll();
                    this.PayTaxListView.EndRefresh();
                });

            };
            viewModelPayTax.BeginRefresh = () => {
                this.footerLayoutPayTax.IsVisible = true;
                this.footerActivityPayTax.IsRunning = true;
                this.footerRefreshTipsPayTax.Text = "Refreshing Data";

            };
            viewModelPayTax.TaxCodeFooterRefresh = () => {
                this.footerLayoutPayTax.IsVisible = false;


            };
            this.BindingContext = viewModelPayTax;
            // Raises Refreshing, which triggers the first load, so the callbacks and binding
            // context are set up before this call.
            PayTaxListView.BeginRefresh();
        }


        void SetNavigationBar()
        {
            NavigationBar Bar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBack, NavigationBar.BarAlignEnum.baTop);
            Bar.BarColor = Color.FromHex("#2196F3");
            Bar.Title = "Tax Code";
            Bar.TitleColor = Color.White;
            Bar.TitleSize = 20;
            // Inserting at index 0 places the bar ahead of the grid's existing children.
            this.rootGrid.Children.Insert(0, Bar);
            Bar.BtnBack.Text = "Cancel";
            Bar.BtnBack.TextColor = Color.White;
        }

        void SearchPayTax_SearchButtonPressed(System.Object sender, System.EventArgs e)
        {
            viewModelPayTax.Search = this.searchPayTax.Text;
            viewModelPayTax.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Each keystroke reloads the list, just like pressing the search button.
        /// </summary>
        void SearchPayTax_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            viewModelPayTax.Search = this.searchPayTax.Text;
            viewModelPayTax.LoadItemsCommand.Execute(null);
        }

        async void PayTaxListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            Q6AndroidXamarinClient.Models.TaxCodeView _TaxCodeView = (Q6AndroidXamarinClient.Models.TaxCodeView)e.SelectedItem;
            if (_TaxCodeView != null)
            {
                _SeletedTaxCode(_TaxCodeView);
            }
            // The page is popped even when the selection is null.
            await Navigation.PopAsync();

        }

        void PayTaxListView_Refreshing(System.Object sender, System.EventArgs e)
        {
            viewModelPayTax.LoadItemsCommand.Execute(null);
        }

        void SearchBar_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The placeholder is hidden while focused and restored on unfocus.
            this.searchPayTax.Placeholder = "";
        }

        void SearchBar_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            this.searchPayTax.Placeholder = "TaxCode Name";
        }
    }
}
