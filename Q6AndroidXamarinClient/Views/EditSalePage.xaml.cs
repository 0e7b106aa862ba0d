/*
 * Drives a page that creates or edits one sales transaction: a header with sales type, customer,
 * dates, memo, totals and an optional attached image, plus a list of detail lines. In Edit mode
 * the constructor asks the view model to load the sale, and the view model's notice callback then
 * fills the header fields and derives each line's tax-exclusive amount. In Add mode the
 * constructor seeds defaults, all stamped with the current time. Adding or tapping a line opens a
 * line-editor page, and its callback updates the shared view-model collection and recomputes the
 * subtotal and total entries. Save copies the header and lines into a parameter object with the
 * login details, posts it to an add or edit endpoint, then pops the page and calls the owner's
 * save callback.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Data;
using System.Collections.ObjectModel;
using Q6AndroidXamarinClient.ViewModel;
using Q6AndroidXamarinClient.Common;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Diagnostics;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSalePage : ContentPage
    {
        /// <summary>
        /// Customer picked in Customer_Tapped. It is handed to each line page and, in Add mode,
        /// supplies the ship-to address. Until a customer is picked it is an empty view.
        /// </summary>
        Models.CustomerView Customer = new Models.CustomerView();
        SelectCustomerListPage _CustomerListPage = new SelectCustomerListPage();
        SalesTransactionsHeader _SalesTransactionsHeader = new SalesTransactionsHeader();
        /// <summary>
        /// Shared state for the whole page: _SaleHeader holds the header values read at save time,
        /// and SalesTransactionsDetail holds the lines that are listed, totalled and posted.
        /// </summary>
        SalesTransactionsDetailViewModel viewModel = new SalesTransactionsDetailViewModel();
        private Models.SalesTransactionsDetailView _SalesTransactionsDetailView;
        /// <summary>
        /// When not null, save marks the header HasLinkedDoc and sends these bytes as an uploaded
        /// document. In Edit mode it is filled from the loaded header's linked file.
        /// </summary>
        private byte[] AttachedImageBytes;
        /// <summary>
        /// Assigned at the end of the parameterized constructor. The parameterless constructor
        /// leaves it at the enum default.
        /// </summary>
        private Q6AndroidXamarinClient.Models.OperateType operateType;
        private Q6AndroidXamarinClient.Models.OperateType operateTypeForDetail;
        private Guid SalesTransactionsHeaderID;
        /// <summary>
        /// Called after a successful save, once the page has been popped, so the owner can react to
        /// the change.
        /// </summary>
        public EditSaleSaveItemClicked _EditSaleSaveItemClicked;
        /// <summary>
        /// Gate against opening several line pages from repeated taps. The first selection clears
        /// it, and OnAppearing sets it again when the user returns to this page.
        /// </summary>
        private bool IsListViewClick;

        /// <summary>
        /// Builds only the UI and toolbar. No mode is set and no data is loaded.
        /// </summary>
        public EditSalePage()
        {
            InitializeComponent();

            SetToolBar();
        }

        /// <summary>
        /// Shows a two-second toast and returns true when no customer name is displayed. Callers go
        /// on only when it returns false.
        /// </summary>
        private bool IsCustomerEmpty() {
            if (string.IsNullOrEmpty(entCustomer.Text))
            {
                HUDProvider.ShowWarning("The Customer must be selected", 2000, ToastPosition.Bottom);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The mode decides the setup. Edit loads an existing sale by its header ID, and Add seeds
        /// a new header. Any other value only builds the UI.
        /// </summary>
        public EditSalePage(Guid? _SalesTransactionsHeaderID, Models.OperateType? operateTypeValue)
        {

            InitializeComponent();

            SetToolBar();

            // Sized from however many lines the view model holds right now. The load and line
            // callbacks resize it again as lines change.
            SetDetailListViewHeight();

            if (operateTypeValue == Models.OperateType.Edit)
            {
                HUDProvider.ShowLoading("Loading Sales Details");
                // The customer of an existing sale is fixed, so its tap gesture is disabled. Its
                // row is also greyed once the data loads.
                CustomerTap.IsEnabled = false;
                if (_SalesTransactionsHeaderID != null)
                {
                    viewModel.SalesTransactionsHeaderID = (Guid)_SalesTransactionsHeaderID;
                    SalesTransactionsHeaderID = (Guid)_SalesTransactionsHeaderID;
                }

                // Runs after the view model has loaded the sale and its lines. It fills the
                // on-screen fields from the loaded header.
                viewModel.detailListViewNotice = new EditSalesDetailListNotice(() =>
                {
                    SetDetailListViewHeight();

                    //Set value to sales header info 
                    if (viewModel._SaleHeader != null)
                    {
                        SalesTypeValue.Text = viewModel._SaleHeader.SalesType;
                        entCustomer.Text = viewModel._SaleHeader.CustomerName;

                        //DueDate
                        if (viewModel._SaleHeader.DueDate != null)
                        {
                            DateTime _dueDate = (DateTime)viewModel._SaleHeader.DueDate;
                            // Dates are shown day first, then month, then a four-digit year.
                            DueDateValue.Text = _dueDate.ToString("dd/MM/yyyy");
                        }

                        //TransactionDate
                        TransactionDateValue.Text = viewModel._SaleHeader.TransactionDate.ToString("dd/MM/yyyy");

                        // F2 keeps two decimals, so 12.5 shows as "12.50". Save parses these same
                        // strings back with decimal.Parse.
                        entSubTotal.Text = String.Format("{0:F2}", viewModel._SaleHeader.SubTotal);
                        entTotal.Text = String.Format("{0:F2}", viewModel._SaleHeader.TotalAmount);
                        entMemoValue.Text = viewModel._SaleHeader.Memo;
                        // Sales type and customer are shown grey with grey arrows to mark them as
                        // not editable in Edit mode.
                        SalesTypeValue.TextColor = Color.Gray;
                        entCustomer.TextColor = Color.Gray;
                        salesTypeArrow.Source = "arrow_gray.png";
                        customerArrowIcon.Source = "arrow_gray.png";

                        // A linked document ID means the header came with an attached file.
                        // Keeping its bytes makes a later save send it again.
                        if (viewModel._SaleHeader.UploadedDocumentsID != null)
                        {
                            AttachedImageBytes = viewModel._SaleHeader.LinkDocumentFile;
                            SetImageInfo(true);
                        }
                        else
                            SetImageInfo(false);
                    }


                    ObservableCollection<SalesTransactionsDetailView> SalesTransactionsDetailCollection = viewModel.SalesTransactionsDetail;
                    for (int i = 0; i < SalesTransactionsDetailCollection.Count; i++)
                    {
                        SalesTransactionsDetailView _theData = SalesTransactionsDetailCollection[i];
                        if (_theData.TaxCodeID != null)
                        {
                            decimal _TaxCodeRate = (decimal)_theData.TaxCodeRate;
                            decimal _Amount = _theData.Amount;
                            // Recovers the tax-exclusive amount from a tax-inclusive one, for
                            // example Amount 110 with rate 10 gives 110 / 1.1 = 100. Lines without
                            // a tax code keep the AmountWithoutTax they were loaded with. A line
                            // with a tax code must carry a rate, or the cast throws.
                            viewModel.SalesTransactionsDetail[i].AmountWithoutTax = _Amount / (1 + _TaxCodeRate / 100);
                        }
                    }

                    // The loading overlay opened above is hidden only here, so it stays up until
                    // the load notice fires.
                    HUDProvider.HideLoading();
                });

                // The notice is attached before the load runs, so it is in place when loading
                // finishes.
                viewModel.LoadItemsCommand.Execute(null);
                this.SaleDetailListView.BindingContext = viewModel;
            }
            else if (operateTypeValue == Models.OperateType.Add)
            {
                // In Add mode the notice only resizes the list, marks the header tax-inclusive and
                // runs the load command again.
                viewModel.detailListViewNotice = new EditSalesDetailListNotice(() =>
                {
                    SetDetailListViewHeight();
                    viewModel._SaleHeader.TaxInclusive = true;
                    if (viewModel._SaleHeader != null)
                    {
                        viewModel.LoadItemsCommand.Execute(null);
                    }
                });
                this.SaleDetailListView.BindingContext = viewModel;

                // The sales type can be chosen only in Add mode. In Edit mode no tap is attached
                // to its frame.
                TapGestureRecognizer salesTypeTap = new TapGestureRecognizer();

                salesTypeTap.Tapped += SelectedSaleType;
                SalesTypeFrame.GestureRecognizers.Add(salesTypeTap);
                // The default "Invoice" is written to both the label and the header, so a save
                // without touching it still sends a sales type.
                SalesTypeValue.Text = "Invoice";
                viewModel._SaleHeader.SalesType = SalesTypeValue.Text;

                // One timestamp feeds the due, closed, transaction and create times. A new sale
                // therefore starts with matching dates and passes the rule that the due date is
                // not earlier than the transaction date.
                DateTime transDueDateValue = DateTime.Now;
                DueDateValue.Text = transDueDateValue.ToString("dd/MM/yyyy");
                viewModel._SaleHeader.DueDate = transDueDateValue;
                viewModel._SaleHeader.ClosedDate = transDueDateValue;

                TransactionDateValue.Text = transDueDateValue.ToString("dd/MM/yyyy");
                viewModel._SaleHeader.TransactionDate = transDueDateValue;

                viewModel._SaleHeader.CreateTime = transDueDateValue;
            }

            // A null mode leaves operateType at its default. The handlers attached above read it
            // only later, when they run.
            if (operateTypeValue != null)
                this.operateType = (Q6AndroidXamarinClient.Models.OperateType)operateTypeValue;
        }

        /// <summary>
        /// Runs on first show and again on returning from a line or customer page. It re-enables
        /// list selection and, in Add mode, marks the header tax-inclusive again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsListViewClick = true;

            if (this.operateType == Models.OperateType.Add)
                viewModel._SaleHeader.TaxInclusive = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Fixed 44-unit rows, so three lines give a height of 132.
        /// </summary>
        private void SetDetailListViewHeight()
        {
            int _rowHeight = 44;
            this.deleteItemLayout.HeightRequest = _rowHeight * viewModel.SalesTransactionsDetail.Count;
        }

        private void SetToolBar()
        {


            // The toolbar is a back button relabelled Cancel and a right button wired to save. It
            // is inserted at index 0 so it sits first in the toolBar container.
            Q6AndroidXamarinClient.Common.NavigationBar toolBarList = new Q6AndroidXamarinClient.Common.NavigationBar(this, Q6AndroidXamarinClient.Common.NavigationBar.BarBtnEnum.bbBackRight, Q6AndroidXamarinClient.Common.NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Edit Sales",
                TitleColor = Color.White,
                TitleSize = 20
            };

            toolBarList.BtnBack.Text = "Cancel";
            toolBarList.BtnBack.TextColor = Color.White;

            toolBarList.BtnRight.Text = "Save";
            toolBarList.BtnRight.TextColor = Color.White;

            toolBarList.BtnRight.Click += SaveButton_Clicked;
            this.toolBar.Children.Insert(0, toolBarList);
        }

        /// <summary>
        /// Fills the header object already held by the parameter, attaches any image, and only then
        /// validates. The parameter is therefore filled even when the returned message reports
        /// failure.
        /// </summary>
        protected Models.ReturnMessage GetSalesHeader(Models.SalesTransactionsParameter salesTransactionsParameter)
        {
            Models.SalesTransactionsHeader _SalesTransactionsHeader = salesTransactionsParameter.SalesTransactionsHeader;

            if (this.operateType == Models.OperateType.Add)
            {
                // A new sale gets a fresh ID here. The save loop copies this ID into every new
                // line, so this method must run before that loop.
                _SalesTransactionsHeader.SalesTransactionsHeaderID = Guid.NewGuid();
                _SalesTransactionsHeader.CustomerID = viewModel._SaleHeader.CustomerID;
                _SalesTransactionsHeader.LastModifiedTime = DateTime.Now;
                _SalesTransactionsHeader.SalesStatus = "Open";
                _SalesTransactionsHeader.CustomerName = viewModel._SaleHeader.CustomerName;

                _SalesTransactionsHeader.CustomerPurchaseNo = "";
                _SalesTransactionsHeader.TaxInclusive = true;
                _SalesTransactionsHeader.IsShowOnPDF = false;
                _SalesTransactionsHeader.CreateTime = DateTime.Now;
                // Joins the selected customer's six shipping parts with newlines. A null part
                // becomes an empty string in the concatenation, so the address always has six
                // lines.
                _SalesTransactionsHeader.ShipToAddress = Customer.ShippingAddress + "\n" + Customer.ShippingAddressLine2 + "\n" + Customer.ShippingCity + "\n" + Customer.ShippingState + "\n" + Customer.ShippingPostalCode + "\n" + Customer.ShippingCountry;
            }
            else
            {
                // Edit mode carries over the loaded header's values that this page does not let
                // the user change.
                _SalesTransactionsHeader.LastModifiedTime = viewModel._SaleHeader.LastModifiedTime;
                _SalesTransactionsHeader.SalesStatus = viewModel._SaleHeader.SalesStatus;
                _SalesTransactionsHeader.CustomerID = viewModel._SaleHeader.CustomerID;

                _SalesTransactionsHeader.CustomerPurchaseNo = viewModel._SaleHeader.CustomerPurchaseNo;
                _SalesTransactionsHeader.ShipToAddress = viewModel._SaleHeader.ShipToAddress;
                _SalesTransactionsHeader.TaxInclusive = viewModel._SaleHeader.TaxInclusive;
                _SalesTransactionsHeader.IsShowOnPDF = viewModel._SaleHeader.IsShowOnPDF;
                _SalesTransactionsHeader.TaxTotal = viewModel._SaleHeader.TaxTotal;
            }

            if (AttachedImageBytes == null)
            {
                _SalesTransactionsHeader.HasLinkedDoc = false;
                salesTransactionsParameter.UploadedDocuments = null;
            }
            else
            {
                _SalesTransactionsHeader.HasLinkedDoc = true;
                salesTransactionsParameter.UploadedDocuments = GetImageFileData();
            }

            _SalesTransactionsHeader.TransactionDate = viewModel._SaleHeader.TransactionDate;
            // The closed date is set to the due date in both modes.
            _SalesTransactionsHeader.ClosedDate = viewModel._SaleHeader.DueDate;
            _SalesTransactionsHeader.DueDate = viewModel._SaleHeader.DueDate;


            _SalesTransactionsHeader.SalesType = viewModel._SaleHeader.SalesType;
            _SalesTransactionsHeader.ReferenceNo = viewModel._SaleHeader.ReferenceNo;
            // Totals come from the displayed entry text and are not recomputed here. Empty text
            // makes decimal.Parse throw, and the catch in SaveButton_Clicked shows that error.
            _SalesTransactionsHeader.SubTotal = decimal.Parse(entSubTotal.Text == null ? "" : entSubTotal.Text.Trim());
            _SalesTransactionsHeader.TotalAmount = decimal.Parse(entTotal.Text == null ? "" : entTotal.Text.Trim());

            // An empty memo defaults to "Sale:" followed by the customer name.
            if (string.IsNullOrEmpty(entMemoValue.Text))
            {
                _SalesTransactionsHeader.Memo = "Sale:" + viewModel._SaleHeader.CustomerName;
            }
            else
            {
                _SalesTransactionsHeader.Memo = entMemoValue.Text.Trim();
            }



            // The only rule checked here: the due date may equal the transaction date but not come
            // before it.
            if (viewModel._SaleHeader.DueDate < viewModel._SaleHeader.TransactionDate)
                return new Models.ReturnMessage("Due date can not be earlier than transaction date!", false);
            return new Models.ReturnMessage("", true);
        }

        /// <summary>
        /// Wraps the attached bytes as a new document with a fixed file name, a fresh ID and a size
        /// equal to the byte count.
        /// </summary>
        private Models.UploadedDocuments GetImageFileData()
        {
            int dataSize = AttachedImageBytes.Length;
            Models.UploadedDocuments _UploadedDocuments = new Models.UploadedDocuments
            {
                File = AttachedImageBytes,
                FileName = "AttachedPhoneImage",
                FileSize = dataSize,
                HasLinkedTransaction = false,
                UploadedDate = DateTime.Now,
                UploadedDocumentsID = Guid.NewGuid()
            };

            return _UploadedDocuments;
        }
        /// <summary>
        /// Save flow: check required fields, build the header, copy the lines, check the customer,
        /// then post to AddSale or EditSale depending on the mode.
        /// </summary>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The alert branches below hide this overlay before showing their message.
                HUDProvider.ShowLoading("Saving");

                if (string.IsNullOrEmpty(SalesTypeValue.Text) && string.IsNullOrEmpty(entCustomer.Text))
                {
                    HUDProvider.HideLoading();
                    await DisplayAlert("Error: ", "The SalesType, Customer Can not be empty", "OK");
                    return;
                }

                // A sale must have at least one line before it can be saved.
                if (viewModel.SalesTransactionsDetail.Count <= 0)
                {
                    HUDProvider.HideLoading();
                    await DisplayAlert("Information message: ", "You need to add at least one data line before you save sale transaction !", "OK");
                    return;
                }

                Models.SalesTransactionsParameter _SalesTransactionsParameter = new Models.SalesTransactionsParameter();
                List<Models.SalesTransactionsDetailView> salesTransactionsDetailList = new List<Models.SalesTransactionsDetailView>{ };

                // Each request carries the app-wide login values along with the sale data.
                _SalesTransactionsParameter.LoginDetail.CompanyID = App.CompanyID;
                _SalesTransactionsParameter.LoginDetail.Email = App.Email;
                _SalesTransactionsParameter.LoginDetail.Password = App.Password;
                _SalesTransactionsParameter.LoginDetail.WebApiTOKEN = App.WebApiTOKEN;

                // Must come before the line loop, because in Add mode the lines take the header ID
                // generated here.
                Models.ReturnMessage HeaderReturnMessage = GetSalesHeader(_SalesTransactionsParameter);
                if (!HeaderReturnMessage.IsSuccessed)
                {
                    HUDProvider.ShowError(HeaderReturnMessage.Message, 3000, ToastPosition.Bottom);
                    return;
                }

                // Copies each line into a fresh object. Amount is recomputed as Quantity ×
                // UnitPrice, for example 3 × 20 = 60, while the displayed total sums the lines'
                // stored Amount. SortNo keeps the on-screen order, and a null description is sent
                // as "".
                for (int i = 0; i < viewModel.SalesTransactionsDetail.Count; i++)
                {
                    Models.SalesTransactionsDetailView _SalesTransactionsDetailView = new Models.SalesTransactionsDetailView()
                    {
                        Quantity = viewModel.SalesTransactionsDetail[i].Quantity,
                        AmountWithoutTax = viewModel.SalesTransactionsDetail[i].AmountWithoutTax,

                        InventoryID = viewModel.SalesTransactionsDetail[i].InventoryID,
                        InventoryName = viewModel.SalesTransactionsDetail[i].InventoryName,
                        AccountID = viewModel.SalesTransactionsDetail[i].AccountID,
                        AccountNameWithAccountNo = viewModel.SalesTransactionsDetail[i].AccountNameWithAccountNo,

                        Description = viewModel.SalesTransactionsDetail[i].Description == null ? "" : viewModel.SalesTransactionsDetail[i].Description,
                        UnitPrice = viewModel.SalesTransactionsDetail[i].UnitPrice,
                        TaxCodeID = viewModel.SalesTransactionsDetail[i].TaxCodeID,
                        TaxCodeName = viewModel.SalesTransactionsDetail[i].TaxCodeName,

                        Discount = viewModel.SalesTransactionsDetail[i].Discount,
                        Amount = viewModel.SalesTransactionsDetail[i].Quantity * viewModel.SalesTransactionsDetail[i].UnitPrice,
                        TaxCodeRate = viewModel.SalesTransactionsDetail[i].TaxCodeRate,

                        IsDeleted = false,
                        SortNo = i
                    };

                    // Add mode gives every line a new ID linked to the new header. Edit mode keeps
                    // each line's existing IDs. Any other mode leaves them at their defaults.
                    switch (operateType)
                    {
                        case Models.OperateType.Add:
                            _SalesTransactionsDetailView.SalesTransactionsDetailID = Guid.NewGuid();
                            _SalesTransactionsDetailView.SalesTransactionsHeaderID = _SalesTransactionsParameter.SalesTransactionsHeader.SalesTransactionsHeaderID;
                            break;
                        case Models.OperateType.Edit:
                            _SalesTransactionsDetailView.SalesTransactionsDetailID = viewModel.SalesTransactionsDetail[i].SalesTransactionsDetailID;
                            _SalesTransactionsDetailView.SalesTransactionsHeaderID = viewModel.SalesTransactionsDetail[i].SalesTransactionsHeaderID;
                            break;
                        default:
                            break;
                    }
                    salesTransactionsDetailList.Add(_SalesTransactionsDetailView);
                }
                _SalesTransactionsParameter.SalesTransactionsDetail = salesTransactionsDetailList;


                Models.ReturnMessage _ReturnMessage = new Models.ReturnMessage();

                // Checked after the parameter is built. On failure nothing is posted and the page
                // stays open.
                if (VerificationCustomer())
                {
                    if (operateType == Models.OperateType.Add)
                    {
                        _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Sale", "AddSale", _SalesTransactionsParameter);
                    }
                    else if (operateType == Models.OperateType.Edit)
                    {
                        // Edit mode posts under the ID of the sale that was loaded.
                        _SalesTransactionsParameter.SalesTransactionsHeader.SalesTransactionsHeaderID = this.viewModel.SalesTransactionsHeaderID;
                        _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Sale", "EditSale", _SalesTransactionsParameter);
                    }

                    HUDProvider.HideLoading();
                    // On success a 500 ms toast is shown, the page waits the same 500 ms, pops
                    // itself, and then notifies the owner. On failure the server message is shown.
                    if (_ReturnMessage.IsSuccessed)
                    {
                        HUDProvider.ShowSuccess("Save Successfully !", 500, ToastPosition.Bottom);
                        await Task.Delay(500);
                        await Navigation.PopAsync();
                        _EditSaleSaveItemClicked();
                    }
                    else
                        await DisplayAlert(null, _ReturnMessage.Message, "ok");
                }


            }
            catch (Exception ex)
            {
                // Any exception from parsing, building or posting ends here, and its message is
                // shown to the user.
                HUDProvider.HideLoading();
                await DisplayAlert(null, ex.Message, "ok");
            }
        }

        /// <summary>
        /// Whitespace-only names count as empty because the text is trimmed. On failure it hides
        /// the loading overlay, shows an alert and returns false.
        /// </summary>
        public bool VerificationCustomer()
        {
            string transCustomer = entCustomer.Text == null ? "" : entCustomer.Text.Trim();
            if (transCustomer == null || transCustomer == "")
            {
                HUDProvider.HideLoading();
                DisplayAlert(null, "A customer must be selected!", "ok");
                return false;
            }
            return true;

        }

        /// <summary>
        /// Leaves the page without posting anything. Edits exist only in this page's view model.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Needs a customer first. It opens the line page in Add mode with the live header and the
        /// chosen customer. Its callback appends the returned line, resizes the list and recomputes
        /// the totals.
        /// </summary>
        private async void AddItem_Tapped(object sender, EventArgs args)
        {
            if (!IsCustomerEmpty()) {
                this.operateTypeForDetail = Q6AndroidXamarinClient.Models.OperateType.Add;

                SaleDetailDataLinePage _SaleDetailDataLinePage = new SaleDetailDataLinePage(operateTypeForDetail, true)
                {
                    Customer = Customer,
                    _SalesTransactionsHeader = viewModel._SaleHeader,
                    addItemSalesTransaction = new AddItemSalesTransaction((SalesTransactionsDetailView selectedSalesTransactionDetail, SalesTransactionsHeader selectedSalesTransactionHeader) =>
                    {
                        this._SalesTransactionsDetailView = selectedSalesTransactionDetail;
                        this._SalesTransactionsHeader = selectedSalesTransactionHeader;
                        this.viewModel.SalesTransactionsDetail.Add(selectedSalesTransactionDetail);

                        SetDetailListViewHeight();

                        SalesDetailPageCallBack();

                    })
                };
                await Navigation.PushAsync(_SaleDetailDataLinePage);
            }
        }

        /// <summary>
        /// Sums AmountWithoutTax into the subtotal and Amount into the total, then caps each at
        /// 999999999999. For example, lines of 100/110 and 50/55 show "150.00" and "165.00".
        /// </summary>
        private void SalesDetailPageCallBack()
        {
            SetDetailListViewHeight();
            decimal subTotalValue = 0;
            decimal totalValue = 0;
            decimal maxLimit = 999999999999;

            for (int i = 0; i < viewModel.SalesTransactionsDetail.Count; i++)
            {
                var _theData = viewModel.SalesTransactionsDetail[i];
                subTotalValue = subTotalValue + _theData.AmountWithoutTax;
                totalValue = totalValue + _theData.Amount;
            }

            if (subTotalValue > maxLimit)
            {
                subTotalValue = maxLimit;
            }
            if (totalValue > maxLimit)
            {
                totalValue = maxLimit;
            }
            this.entSubTotal.Text = string.Format("{0:F2}", subTotalValue);
            this.entTotal.Text = string.Format("{0:F2}", totalValue);
        }

        /// <summary>
        /// Opens the line page in Edit mode for the tapped line, once per visit to this page.
        /// </summary>
        private async void SaleDetailListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (IsListViewClick)
            {

                IsListViewClick = false;

                if (!IsCustomerEmpty())
                {
                    // A null selection carries no line to edit.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }
                    ((InfiniteListView)sender).SelectedItem = null;


                    try
                    {
                        this.operateTypeForDetail = Q6AndroidXamarinClient.Models.OperateType.Edit;
                        // The selected object is the one held in the view model's collection. The
                        // line page is bound to it, so its changes apply to that line.
                        this._SalesTransactionsDetailView = e.SelectedItem as SalesTransactionsDetailView;

                        // The callback clears ItemsSource and sets it again so the list rebuilds
                        // its rows, then recomputes the totals.
                        SaleDetailDataLinePage _SaleDetailDataLinePage = new SaleDetailDataLinePage(_SalesTransactionsDetailView, operateTypeForDetail, false)
                        {
                            Customer = Customer,
                            BindingContext = _SalesTransactionsDetailView,
                            _SalesTransactionsHeader = viewModel._SaleHeader,
                            editItemSalesTransaction = new EditItemSalesTransaction((SalesTransactionsDetailView selectedSalesTransactionDetail, SalesTransactionsHeader selectedSalesTransactionHeader) =>
                            {
                                SetDetailListViewHeight();

                                SaleDetailListView.ItemsSource = null;
                                SaleDetailListView.ItemsSource = viewModel.MarvelSalesTransactionsDetail;

                                this._SalesTransactionsHeader = selectedSalesTransactionHeader;

                                SalesDetailPageCallBack();
                            })
                        };
                        await Navigation.PushAsync(_SaleDetailDataLinePage);
                    }
                    catch (Exception ex)
                    {
                        // If the line page cannot be opened, OnAppearing will not run again, so
                        // selection is re-enabled here.
                        System.Diagnostics.Debug.WriteLine($"================================================= Error: { ex.Message}");
                        IsListViewClick = true;
                    }

                }
            }

            ((InfiniteListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// The context menu's CommandParameter is the line to remove. After removal the totals are
        /// recomputed, and the list height drops to zero when no lines remain.
        /// </summary>
        private void DeletedMenuItem_Clicked(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            viewModel.SalesTransactionsDetail.Remove((Models.SalesTransactionsDetailView)menuItem.CommandParameter);
            SalesDetailPageCallBack();

            if (viewModel.SalesTransactionsDetail.Count == 0)
            {
                deleteItemLayout.HeightRequest = 0;
            }
            else
            {
                SetDetailListViewHeight();

            }
        }

        /// <summary>
        /// Opens the customer list. Its callback stores the chosen customer, writes its name and ID
        /// into the header, then calls LoadDueDate.
        /// </summary>
        private async void Customer_Tapped(object sender, EventArgs e)
        {
            SelectCustomerListPage selectedCustomerList = new SelectCustomerListPage()
            {
                selectedCustomer = new SelectedCustomer((Models.CustomerView _SelectedCustomer) =>
                {
                    this.Customer = _SelectedCustomer;
                    this.entCustomer.Text = _SelectedCustomer.CustomerName;
                    viewModel._SaleHeader.CustomerID = _SelectedCustomer.CustomerID;
                    viewModel._SaleHeader.CustomerName = _SelectedCustomer.CustomerName;
                    LoadDueDate();
                })
            };
            await Navigation.PushAsync(selectedCustomerList);
        }

    }
}
