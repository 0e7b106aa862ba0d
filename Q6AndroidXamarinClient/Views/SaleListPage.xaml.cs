/*
 * Shows a searchable, pull-to-refresh list of sales transactions and opens an edit page to add or
 * change one. The constructor hands the view model callbacks that stop the list spinner and show
 * or hide the footer loading row, then starts a refresh. Search input and the edit page's save
 * callback reload the list through the view model's load command or a new refresh. A flag set on
 * each appearance lets one item tap open an editor until the page appears again.
 */
using System;

namespace Q6AndroidXamarinClient.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\SaleListPage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SaleListPage : global::Xamarin.Forms.ContentPage
    {
	private Q6AndroidXamarinClient.Models.OperateType operateType;
	/// <summary>
	/// Set true in OnAppearing and cleared on the first tap, so repeated selection events cannot
	/// push several edit pages before the user returns.
	/// </summary>
	private bool IsListViewClick;

	private Q6AndroidXamarinClient.ViewModel.SalesTransactionsListViewModel viewModel = new Q6AndroidXamarinClient.ViewModel.SalesTransactionsListViewModel();
        
        public SaleListPage ()
	{
	    InitializeComponent ();
	    SetNavigationBar();
	    viewModel.HeaderRefresh = new SalesTransactionHeaderRefreshCompleted(() => {
		// EndRefresh touches the list control, so it is sent to the main thread, whichever thread
		// the view model calls back on.
		Device.BeginInvokeOnMainThread( () => {
		    System.Threading.Tasks.Task.WaitAll();
		    SaleList.EndRefresh();
		});
	    });

	    viewModel.BeginRefresh = new SalesTransactionFooterBeginRefresh(() => {
		footerLayout.IsVisible = true;
		footerActivity.IsRunning = true;
		footerRefreshTips.Text = "Refreshing Data";
	    });

	    viewModel.FooterRefresh = new SalesTransactionFooterRefreshCompleted(() => {
		footerLayout.IsVisible = false;
	    });
	    BindingContext = viewModel;
	    // Puts the list into its refreshing state right away, so the first load goes through the
	    // same refresh path as a user pull.
	    SaleList.BeginRefresh();
	}

	protected override void OnAppearing()
	{
	    base.OnAppearing();

	    IsListViewClick = true;
	}
	
        private void SetNavigationBar()
        {
            var NavBar = new Common.NavigationBar(this,
                Common.NavigationBar.BarBtnEnum.bbRight,
                Common.NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Sale",
                TitleColor = Color.White,
                TitleSize = 20
            };
            NavBar.BtnRight.BackgroundColor = Color.Transparent;
            NavBar.BtnRight.Text = "+";
            NavBar.BtnRight.TextColor = Color.White;
            NavBar.BtnRight.FontSize = 30;
            NavBar.BtnRight.Click += AddButton_Clicked;                
            // Index 0 puts the bar ahead of the children declared in the root grid.
            rootGrid.Children.Insert(0, NavBar);

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Search = searchBar.Text;
	    // Runs on every keystroke, so each change of text reloads the list with the current
	    // filter.
	    viewModel.LoadItemsCommand.Execute(null);
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.Search = searchBar.Text;
	    viewModel.LoadItemsCommand.Execute(null);
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
	{
	    operateType = Models.OperateType.Add;
	    EditSalePage AddNewSalePage = new EditSalePage(null, operateType);
	    // A null header ID with the Add type tells the edit page to create a new sale; saving
	    // refreshes this list.
	    AddNewSalePage._EditSaleSaveItemClicked = new EditSaleSaveItemClicked( () => {
		SaleList.BeginRefresh();
	    });

	    await Navigation.PushAsync(AddNewSalePage, true);
	}

        private async void SaleList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
	    if (IsListViewClick) {
		IsListViewClick = false;

		// Clearing SelectedItem raises this event again with a null item, which is ignored here.
		if (e.SelectedItem == null)
		    return;

		((Common.InfiniteListView)sender).SelectedItem = null;

		Models.SalesTransactionsListView Sales = e.SelectedItem as Models.SalesTransactionsListView;
		Guid _SalesTransactionsHeaderID = Sales.SalesTransactionsHeaderID;

		operateType = Models.OperateType.Edit;

		EditSalePage _EditSalePage = new EditSalePage(_SalesTransactionsHeaderID, operateType)
		{
		    BindingContext = Sales,
		    _EditSaleSaveItemClicked = new EditSaleSaveItemClicked(() =>
		    {
			SaleList.BeginRefresh();
		    })
		};

		await Navigation.PushAsync(_EditSalePage, true);
		
	    }
	    
	    ((Common.InfiniteListView)sender).SelectedItem = null;
        }

        private void SaleList_Refreshing(object sender, System.EventArgs e)
        {
	    viewModel.LoadItemsCommand.Execute(null);
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // The hint text is cleared while typing and restored when focus leaves.
            searchBar.Placeholder = "";
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            searchBar.Placeholder = "ReferenceNo,Customer,Memo,Amount";
        }
    }
}
