/*
 * Shows customers and suppliers in two list views, one visible at a time, and swaps the page's
 * BindingContext between a CustomerViewModel and a SupplierViewModel to match. The constructor
 * hooks view-model callbacks that end pull-to-refresh and show or hide a footer loading bar. It
 * also subscribes to refresh messages from the edit pages and starts with the customer list
 * refreshing. The toggle buttons, search bar and navigation bar's "+" button all read the shared
 * IsCustomer flag to pick a view model or edit page. Tapping a row pushes an edit page bound to
 * that item, and IsListViewClick, re-armed in OnAppearing, lets only one tap navigate per
 * appearance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Q6AndroidXamarinClient.ViewModel;
using Q6AndroidXamarinClient.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Common;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {

        #region Attribute
        /// <summary>
        /// Set true whenever the page appears and cleared by the first handled selection, so
        /// further taps before the pushed page returns do not push another edit page.
        /// </summary>
        private bool IsListViewClick;

        private CustomerViewModel _CustomerViewModel = new CustomerViewModel();
        private SupplierViewModel _SupplierViewModel = new SupplierViewModel();

        /// <summary>
        /// Picks the view model for search, the "+" button and the restored placeholder; every
        /// switching method sets it together with the visible list and BindingContext so they stay
        /// in step.
        /// </summary>
        private bool IsCustomer = true;
        private Color GlobalColor = Color.FromHex("#2196F3");

        //Contact Type
        private String type = "Customer";
        #endregion

        #region Constructor

        public ContactPage()
        {
            InitializeComponent();

            SetNavigationBar();

            // The header callback may arrive off the UI thread, so EndRefresh on the list is
            // posted to the main thread.
            _CustomerViewModel.CustomerHeaderRefresh = new CustomerHeaderRefreshCompleted(delegate
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    customerList.EndRefresh();
                });
            });

            // The footer callbacks show a spinner with "Refreshing Data" while more items load and
            // hide the footer when done; they set controls directly, so they rely on being invoked
            // on the UI thread.
            _CustomerViewModel.BeginRefresh = new CustomerFooterBeginRefresh(delegate
            {
                customerFooterLayout.IsVisible = true;
                customerFooterActivity.IsRunning = true;
                customerFooterRefreshTips.Text = "Refreshing Data";
            });

            _CustomerViewModel.CustomerFooterRefresh = new CustomerFooterRefreshCompleted(delegate
            {
                customerFooterLayout.IsVisible = false;
            });

            // Same wiring as the customer callbacks above, applied to the supplier list and its
            // footer controls.
            _SupplierViewModel.SupplierHeaderRefresh = new SupplierHeaderRefreshCompleted(delegate
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Task.WaitAll();
                    supplierList.EndRefresh();
                });
            });

            _SupplierViewModel.BeginRefresh = new SupplierFooterBeginRefresh(delegate
            {
                supplierFooterLayout.IsVisible = true;
                supplierFooterActivity.IsRunning = true;
                supplierFooterRefreshTips.Text = "Refreshing Data";
            });

            _SupplierViewModel.SupplierFooterRefresh = new SupplierFooterRefreshCompleted(delegate
            {
                supplierFooterLayout.IsVisible = false;
            });

            //Message Subscribe
            MessagingCenter.Subscribe<EditSupplierPage, String>(this, "SupplierRefreshData", (sender, Supplier) =>
            {
                // The message payload becomes the contact type; SupplierOrCustomer only reacts to
                // exactly "Customer" or "Supplier", and any other value leaves the view unchanged
                // while the supplier list is still refreshed.
                type = Supplier;
                SupplierOrCustomer();
                supplierList.BeginRefresh();
            });

            //Message Subscribe
            MessagingCenter.Subscribe<EditCustomerPage, String>(this, "CustomerRefreshData", (sender, Customer) =>
            {
                // Mirrors the supplier subscription for customer edits.
                type = Customer;
                SupplierOrCustomer();
                customerList.BeginRefresh();
            });

            // Initial state is the customer tab with its list put into the refreshing state; the
            // callbacks wired above end it.
            type = "Customer";
            BindingContext = _CustomerViewModel;
            customerList.BeginRefresh();
        }
        #endregion

        #region Method
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-arms row taps each time the page shows, including on return from an edit page.
            IsListViewClick = true;
        }

        /// <summary>
        /// Builds a NavigationBar whose right "+" button opens the add page, and inserts it as
        /// rootGrid's first child spanning two columns.
        /// </summary>
        private void SetNavigationBar()
        {
            NavigationBar navigationbar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = GlobalColor,
                Title = "Contact",
                TitleColor = Color.White,
                TitleSize = 20,
            };
            navigationbar.BtnRight.Text = "+";
            navigationbar.BtnRight.TextColor = Color.White;
            navigationbar.BtnRight.FontSize = 30;
            navigationbar.BtnRight.Click += Add_Clicked;
            rootGrid.Children.Insert(0, navigationbar);
            Grid.SetColumnSpan(navigationbar, 2);
        }

        /// <summary>
        /// Applies the type string to the buttons, lists, search bar and BindingContext but, unlike
        /// the click handlers, leaves button text colours as they are.
        /// </summary>
        private void SupplierOrCustomer()
        {
            if (type == "Customer")
            {
                customerButton.BackgroundColor = GlobalColor;
                supplierButton.BackgroundColor = Color.Transparent;

                supplierList.IsVisible = false;
                customerList.IsVisible = true;

                // Clearing non-empty text raises TextChanged, which reloads the active view model
                // with an empty search.
                searchBar.Text = "";
                searchBar.Placeholder = "Customer Name";

                BindingContext = _CustomerViewModel;
                IsCustomer = true;
            }
            else if (type == "Supplier")
            {
                customerButton.BackgroundColor = Color.Transparent;
                supplierButton.BackgroundColor = GlobalColor;

                customerList.IsVisible = false;
                supplierList.IsVisible = true;

                searchBar.Text = "";
                searchBar.Placeholder = "Supplier Name";

                BindingContext = _SupplierViewModel;
                IsCustomer = false;
            }
        }

        /// <summary>
        /// Runs on every keystroke and on programmatic clears, copying the text into the active
        /// view model's Search and re-running its load command.
        /// </summary>
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsCustomer)
            {
                _CustomerViewModel.Search = searchBar.Text;
                _CustomerViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                BindingContext = _SupplierViewModel;
                _SupplierViewModel.Search = searchBar.Text;
                _SupplierViewModel.LoadItemsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Because searchBar.Text is cleared before IsCustomer changes, a non-empty search triggers
        /// TextChanged while the old tab is still active, reloading the view model being left with
        /// an empty search.
        /// </summary>
        void CustomerButton_Clicked(object sender, EventArgs e)
        {
            customerButton.BackgroundColor = GlobalColor;
            customerButton.TextColor = Color.White;

            supplierButton.BackgroundColor = Color.Transparent;
            supplierButton.TextColor = Color.FromHex("#b3b3b3");

            supplierList.IsVisible = false;
            customerList.IsVisible = true;

            searchBar.Text = "";
            searchBar.Placeholder = "Customer Name";

            IsCustomer = true;
            BindingContext = _CustomerViewModel;
            // Refreshes only an empty collection, so switching back to a loaded tab keeps its
            // items without reloading.
            if (_CustomerViewModel.Customers.Count == 0)
            {
                customerList.BeginRefresh();
            }
        }

        void SupplierButton_Clicked(object sender, EventArgs e)
        {
            customerButton.BackgroundColor = Color.Transparent;
            customerButton.TextColor = Color.FromHex("#b3b3b3");

            supplierButton.BackgroundColor = GlobalColor;
            supplierButton.TextColor = Color.White;

            customerList.IsVisible = false;
            supplierList.IsVisible = true;

            searchBar.Text = "";
            searchBar.Placeholder = "Supplier Name";

            IsCustomer = false;
            BindingContext = _SupplierViewModel;
            if (_SupplierViewModel.Suppliers.Count == 0)
            {
                supplierList.BeginRefresh();
            }
        }

        /// <summary>
        /// Clears the selection so the same row can be tapped again, then pushes EditCustomerPage
        /// bound to the same CustomerView instance rather than a copy.
        /// </summary>
        private async void CustomerList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (IsListViewClick)
            {
                IsListViewClick = false;
                if (e.SelectedItem == null)
                    return;
                ((InfiniteListView)sender).SelectedItem = null;
                CustomerView Customers = e.SelectedItem as CustomerView;
                // A missing DefaultDueDateOption is set to 0 on the list item itself before the
                // edit page sees it.
                if (!Customers.DefaultDueDateOption.HasValue)
                    Customers.DefaultDueDateOption = 0;
                var EditCustomers = new EditCustomerPage { BindingContext = Customers };
                await this.Navigation.PushAsync(EditCustomers);
            }

            ((InfiniteListView)sender).SelectedItem = null;
        }

        //Pull down to Refresh
        private void CustomerList_Refreshing(object sender, EventArgs e)
        {
            // Pull-to-refresh reloads using whatever Search value the view model currently holds.
            _CustomerViewModel.LoadItemsCommand.Execute(null);
        }

        private void SupplierList_Refreshing(object sender, EventArgs e)
        {
            _SupplierViewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Same flow as CustomerList_ItemSelected, opening EditSupplierPage for a SupplierView.
        /// </summary>
        private async void SupplierList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (IsListViewClick)
            {
                IsListViewClick = false;
                if (e.SelectedItem == null)
                    return;
                ((InfiniteListView)sender).SelectedItem = null;
                SupplierView Suppliers = e.SelectedItem as SupplierView;
                if (!Suppliers.DefaultDueDateOption.HasValue)
                    Suppliers.DefaultDueDateOption = 0;
                var EditSupplier = new EditSupplierPage { BindingContext = Suppliers };
                await this.Navigation.PushAsync(EditSupplier);
            }

            ((InfiniteListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// The "+" button opens an edit page with no BindingContext assigned here, for whichever
        /// contact type is active.
        /// </summary>
        private async void Add_Clicked(object sender, EventArgs e)
        {
            if (IsCustomer)
            {
                await Navigation.PushAsync(new EditCustomerPage());
            }
            else
            {
                await Navigation.PushAsync(new EditSupplierPage());
            }
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // The placeholder is hidden while typing and restored for the active type on unfocus.
            searchBar.Placeholder = "";
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            if (IsCustomer)
            {
                searchBar.Placeholder = "Customer Name";
            }
            else
            {
                searchBar.Placeholder = "Supplier Name";
            }
        }

        //Scroll Customer or Supplier List
        private void ScrollCustomerOrSupplier()
        {
            // Slides the lists over 200 ms: the active list moves to x=0 and the other moves a
            // full App.ScreenWidth off screen, to the right for suppliers or to the left for
            // customers.
            if (IsCustomer)
            {
                customerList.TranslateTo(0, 0, 200, Easing.SinOut);
                supplierList.TranslateTo(App.ScreenWidth, 0, 200, Easing.SinOut);
            }
            else
            {
                customerList.TranslateTo(-App.ScreenWidth, 0, 200, Easing.SinOut);
                supplierList.TranslateTo(0, 0, 200, Easing.SinOut);
            }
        }
        #endregion
    }
}
