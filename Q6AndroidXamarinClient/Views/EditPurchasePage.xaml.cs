/*
 * Lets the user create a new purchase transaction or change an existing one, and sends it to the
 * web API. The constructor with arguments chooses the mode. Edit mode loads the header and detail
 * lines through the view model and fills the controls from a callback. Add mode sets default
 * values and lets the user choose the supplier and purchase type. The supplier, attached image
 * bytes and detail lines collected here are read by SaveButton_Clicked. It builds a
 * PurchasesTransactionsParameter through GetPurchasesHeader and a per-line copy, then posts it to
 * "AddPurchase" or "EditPurchase" and leaves the page when the post succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;


namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPurchasePage : ContentPage
    {
        #region --变量--
        /// <summary>
        /// Add or Edit mode for the whole page, stored by the constructor with arguments and read
        /// when saving; it decides which header fields are created and which are copied from the
        /// loaded header.
        /// </summary>
        private OperateType operateType;
        /// <summary>
        /// Mode passed to PurchaseDetailDataLinePage: Add from AddItem_Tapped, Edit when an
        /// existing row is tapped.
        /// </summary>
        private OperateType operateTypeForDetail;

        /// <summary>
        /// The detail row most recently tapped for editing, handed to the detail page as its data
        /// and binding context.
        /// </summary>
        PurchasesTransactionsDetailView PurchasesDetail;
        PurchasesTransactionsDetailViewModel viewModel = new PurchasesTransactionsDetailViewModel();
        /// <summary>
        /// Header object that goes back and forth with the detail page: each detail callback
        /// replaces it, and the next edit passes it back in.
        /// </summary>
        PurchasesTransactionsHeader _PurchasesTransactionsHeader = new PurchasesTransactionsHeader();
        /// <summary>
        /// Supplier picked in Supplier_Tapped; it supplies the ship-to address for a new purchase
        /// and is passed to every detail page.
        /// </summary>
        SupplierView Supplier = new SupplierView();

        /// <summary>
        /// Raw bytes of the linked image; null means no image, which decides HasLinkedDoc and
        /// whether an UploadedDocuments record is sent.
        /// </summary>
        private byte[] AttachedImageBytes;

        /// <summary>
        /// Header ID given to the constructor in Edit mode; the save step writes it over the header
        /// ID before posting "EditPurchase".
        /// </summary>
        Guid PurchasesTransactionsHeaderID;
        /// <summary>
        /// Gate for row taps: cleared when a row opens the detail page and set again when this page
        /// reappears, so repeated selection events open only one page.
        /// </summary>
        bool IsListViewClick;

        /// <summary>
        /// Called after a successful save, once this page has been popped.
        /// </summary>
        public EditPurchaseSaveSuccess _EditPurchaseSaveSuccess;
        #endregion

        #region --构造函数--
        /// <summary>
        /// Builds only the controls and navigation bar; it binds no view model to the list and sets
        /// no operateType.
        /// </summary>
        public EditPurchasePage()
        {
            InitializeComponent();
            SetNavigationBar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from a detail page brings this page back on screen, so row taps are
            // enabled again here.
            IsListViewClick = true;

        }
    

        private void SetNavigationBar()
        {
            // Custom bar with a back button and a right button, aligned to the top; the back
            // button is relabelled Cancel and the right button becomes Save.
            NavigationBar _NB = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Edit Purchase",
                TitleColor = Color.White,
                TitleSize = 20,
            };
            // Index 0 places the bar above every control already declared in rootLayout.
            rootLayout.Children.Insert(0, _NB);
            _NB.BtnBack.Text = "Cancel";
            _NB.BtnBack.TextColor = Color.White;
            _NB.BtnRight.Text = "Save";
            _NB.BtnRight.TextColor = Color.White;
            // Save is wired only to the right bar button, so saving goes through
            // SaveButton_Clicked.
            _NB.BtnRight.Click += SaveButton_Clicked;
        }
        #endregion

        #region --方法--

        /// <summary>
        /// Returns true and shows a two-second warning when no supplier name is shown; adding
        /// items, adding an image and editing rows all depend on it returning false. Text made of
        /// spaces counts as filled here, unlike in VerificationPurchase.
        /// </summary>
        private bool IsSupplierEmpty()
        {
            if (string.IsNullOrEmpty(entSupplier.Text))
            {
                HUDProvider.ShowWarning("The Supplier must be selected", 2000, Acr.UserDialogs.ToastPosition.Bottom);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Main constructor: the mode decides whether existing data is loaded (Edit) or defaults
        /// are filled in and the selectors are made tappable (Add).
        /// </summary>
        public EditPurchasePage(Guid? purchasesTransactionsHeaderID, OperateType? operateTypeValue)
        {
            InitializeComponent();
            SetNavigationBar();

            
            // The detail list binds to the shared view model, so the lines loaded or added there
            // appear in it.
            detailListView.BindingContext = viewModel;
            SetDetailListViewHeight();

            // Edit: show a loading indicator, register the callback that fills the page, then
            // start the load.
            if (operateTypeValue == OperateType.Edit)
            {
                HUDProvider.ShowLoading("Loading Purchase Details");

                if (purchasesTransactionsHeaderID != null)
                {
                    // The ID goes to the view model for loading and to a field for the later
                    // EditPurchase call.
                    viewModel.PurchasesTransactionsHeaderID = (Guid)purchasesTransactionsHeaderID;
                    PurchasesTransactionsHeaderID = (Guid)purchasesTransactionsHeaderID;
                }

                // Registered before the load starts, so it is already in place when the view model
                // finishes.
                viewModel.detailListViewNoti = new EditPurchasesDetailListViewNoti(() =>
                {
                    // The load runs on a worker thread, so every control update is sent back to
                    // the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetDetailListViewHeight();

                        if (viewModel.PurchaseHeaderView != null)
                        {
                            PurchasesTypeValue.Text = viewModel.PurchaseHeaderView.PurchasesType;
                            entSupplier.Text = viewModel.PurchaseHeaderView.SupplierName;


                            // The due date is nullable; when it is null the due date label keeps
                            // its XAML text.
                            if (viewModel.PurchaseHeaderView.DueDate != null)
                            {
                                DateTime paymentDate = (DateTime)viewModel.PurchaseHeaderView.DueDate;
                                DueDateValue.Text = paymentDate.ToString("dd/MM/yyyy");
                            }

                            // F2 gives two decimals, for example 1234.5 shows as "1234.50";
                            // GetPurchasesHeader later parses these texts back with decimal.Parse.
                            entSubTotal.Text = string.Format("{0:F2}", viewModel.PurchaseHeaderView.SubTotal);
                            entTotal.Text = string.Format("{0:F2}", viewModel.PurchaseHeaderView.TotalAmount);
                            TransactionDateValue.Text = viewModel.PurchaseHeaderView.TransactionDate.ToString("dd/MM/yyyy");
                            entMemoValue.Text = viewModel.PurchaseHeaderView.Memo;

                            // Type and supplier are shown grayed out because Edit mode adds no tap
                            // recognizers to their frames, so they cannot be changed.
                            PurchasesTypeValue.TextColor = Color.Gray;
                            entSupplier.TextColor = Color.Gray;
                            purchasesTypeArrowIcon.Source = "arrow_gray.png";
                            supplierArrowIcon.Source = "arrow_gray.png";

                            // Image bytes are taken over only when the header points to an
                            // uploaded document; otherwise AttachedImageBytes stays null and the
                            // save sends no image.
                            if (viewModel.PurchaseHeaderView.UploadedDocumentsID != null)
                            {
                                AttachedImageBytes = viewModel.PurchaseHeaderView.LinkDocumentFile;
                                SetImageInfo(true);
                            }

                            // Rebuilds the pre-tax amount of each taxed line from its stored gross
                            // amount. Example: Amount 110 with TaxCodeRate 10 gives 110 / (1 +
                            // 0.1) = 100. Lines without a tax code keep their loaded value.
                            for (int i = 0; i < viewModel.PurchasesTransactionsDetail.Count; i++)
                            {
                                var detail = viewModel.PurchasesTransactionsDetail[i];

                                if (detail.TaxCodeID != null)
                                {
                                    decimal taxRate = detail.TaxCodeRate.Value;
                                    decimal amount = detail.Amount;

                                    viewModel.PurchasesTransactionsDetail[i].AmountWithoutTax = amount / (1 + taxRate / 100);

                                }

                            }

                            // The loading indicator is hidden only when the header arrived.
                            HUDProvider.HideLoading();
                        }
                    });
                });

                // LoadItemsCommand runs on a worker thread so the page opens without waiting; its
                // completion reaches the page through detailListViewNoti.
                Task.Run(() =>
                {
                    viewModel.LoadItemsCommand.Execute(null);
                });


            }
            else if (operateTypeValue == OperateType.Add)
            {
                // Only Add mode makes the supplier and purchase type frames tappable.
                TapGestureRecognizer SupplierTapped = new TapGestureRecognizer();
                SupplierTapped.Tapped += Supplier_Tapped;
                supplierFrame.GestureRecognizers.Add(SupplierTapped);

                TapGestureRecognizer PurchasesTypeTapped = new TapGestureRecognizer();
                PurchasesTypeTapped.Tapped += SelectedPurchasesType_Click;
                purchasesTypeFrame.GestureRecognizers.Add(PurchasesTypeTapped);

                // A new purchase starts as type "Bill", and the view model gets the same value
                // that the label shows.
                PurchasesTypeValue.Text = "Bill";
                viewModel.PurchaseHeaderView.PurchasesType = PurchasesTypeValue.Text;

                // One timestamp is used for the due, closed, transaction and create dates, so all
                // of them start as the same moment.
                DateTime date = DateTime.Now;                
                DueDateValue.Text = date.ToString("dd/MM/yyyy");
                viewModel.PurchaseHeaderView.DueDate = date;
                viewModel.PurchaseHeaderView.ClosedDate = date;

                TransactionDateValue.Text = date.ToString("dd/MM/yyyy");
                viewModel.PurchaseHeaderView.TransactionDate = date;
                viewModel.PurchaseHeaderView.CreateTime = date;

            }

            // operateType is set only when a mode is passed; with null it keeps its default value.
            if (operateTypeValue != null)
            {
                operateType = (OperateType)operateTypeValue;
            }


        }




        /// <summary>
        /// Sizes the row area to 44 units per detail line, for example 3 lines give 132; it is
        /// called after loading and after every detail change.
        /// </summary>
        private void SetDetailListViewHeight()
        {
            int textCellHeight = 44;
            deleteItemLayout.HeightRequest = textCellHeight * viewModel.PurchasesTransactionsDetail.Count;
        }

        /// <summary>
        /// Switches the image row between the "remove" look (Minus icon, linked-image text) and the
        /// "add" look; only the true case is used in this code.
        /// </summary>
        private void SetImageInfo(bool isHasImage)
        {
            if (isHasImage)
            {
                imagePlusMinus.Source = "Minus.png";
                imageName.Text = "Has a linked image!";
            }
            else
            {
                imagePlusMinus.Source = "Plus.png";
                imageName.Text = "Add an Image";
            }
        }

        /// <summary>
        /// Fills in the purchase header information
        /// </summary>
        /// <param name="purchasesTransactionsParameter"></param>
        /// <returns></returns>
        protected ReturnMessage GetPurchasesHeader(PurchasesTransactionsParameter purchasesTransactionsParameter)
        {
            // Fills the header in the passed parameter object in place and returns only whether
            // validation passed.
            PurchasesTransactionsHeaderView purchasesTransactionsHeader = purchasesTransactionsParameter.PurchasesTransactionsHeader;

            // A new purchase gets a fresh header ID, open status, empty supplier invoice and
            // timestamps now. Its ship-to address is the selected Supplier's shipping fields
            // joined by newlines.
            if (operateType == OperateType.Add)
            {

                purchasesTransactionsHeader.CreateTime = DateTime.Now;
                purchasesTransactionsHeader.SupplierInv = "";
                purchasesTransactionsHeader.PurchasesTransactionsHeaderID = Guid.NewGuid();
                purchasesTransactionsHeader.LastModifiedTime = DateTime.Now;
                purchasesTransactionsHeader.PurchasesStatus = "Open";

                purchasesTransactionsHeader.ShipToAddress = Supplier.ShippingAddress + "\n" + Supplier.ShippingAddressLine2 + "\n" + Supplier.ShippingCity + "\n" + Supplier.ShippingState + "\n" + Supplier.ShippingPostalCode + "\n" + Supplier.ShippingCountry;

            }
            else
            {

                // An edited purchase keeps its loaded ID, status, address, tax mode, supplier
                // invoice and last-modified time.
                purchasesTransactionsHeader.PurchasesTransactionsHeaderID = viewModel.PurchaseHeaderView.PurchasesTransactionsHeaderID;

                purchasesTransactionsHeader.LastModifiedTime = viewModel.PurchaseHeaderView.LastModifiedTime;
                purchasesTransactionsHeader.PurchasesStatus = viewModel.PurchaseHeaderView.PurchasesStatus;
                purchasesTransactionsHeader.ShipToAddress = viewModel.PurchaseHeaderView.ShipToAddress;
                purchasesTransactionsHeader.TaxInclusive = viewModel.PurchaseHeaderView.TaxInclusive;
                purchasesTransactionsHeader.SupplierInv = viewModel.PurchaseHeaderView.SupplierInv;
            }

            // The image bytes decide both the flag and the document record, so the two always
            // agree.
            if (AttachedImageBytes == null)
            {
                purchasesTransactionsHeader.HasLinkedDoc = false;
                purchasesTransactionsParameter.UploadedDocuments = null;
            }
            else
            {
                purchasesTransactionsHeader.HasLinkedDoc = true;
                purchasesTransactionsParameter.UploadedDocuments = GetImageFileData();
            }

            purchasesTransactionsHeader.ReferenceNo = viewModel.PurchaseHeaderView.ReferenceNo;
            // decimal.Parse throws on empty or non-numeric text; SaveButton_Clicked catches that
            // and shows the message in an alert.
            purchasesTransactionsHeader.SubTotal = decimal.Parse(entSubTotal.Text);
            purchasesTransactionsHeader.TotalAmount = decimal.Parse(entTotal.Text);
            purchasesTransactionsHeader.SupplierID = viewModel.PurchaseHeaderView.SupplierID;
            purchasesTransactionsHeader.PurchasesType = viewModel.PurchaseHeaderView.PurchasesType;
            purchasesTransactionsHeader.TransactionDate = viewModel.PurchaseHeaderView.TransactionDate;

            // When no memo is typed, the memo becomes "Purchase:" plus the supplier name; for
            // example supplier "Acme" gives "Purchase:Acme".
            if (string.IsNullOrEmpty(entMemoValue.Text))
            {
                purchasesTransactionsHeader.Memo = "Purchase:" + viewModel.PurchaseHeaderView.SupplierName;
            }
            else
            {
                purchasesTransactionsHeader.Memo = entMemoValue.Text.Trim();
            }

            // ClosedDate is always given the due date.
            purchasesTransactionsHeader.ClosedDate = viewModel.PurchaseHeaderView.DueDate;
            purchasesTransactionsHeader.DueDate = viewModel.PurchaseHeaderView.DueDate;
            // Tax is the difference between the two totals; for example total 110.00 and subtotal
            // 100.00 give 10.00.
            purchasesTransactionsHeader.TaxTotal = decimal.Parse(entTotal.Text) - decimal.Parse(entSubTotal.Text);

            // Checked after all fields are filled, so the parameter is already filled even when
            // this fails. A null DueDate makes the comparison false, so it passes.
            if (viewModel.PurchaseHeaderView.DueDate < viewModel.PurchaseHeaderView.TransactionDate)
                return new ReturnMessage("Due date can not be earlier than transaction date!", false);

            return new ReturnMessage("", true);
        }

        /// <summary>
        /// Packs the current image bytes as a new upload record, with a new ID on every call and
        /// the byte count as FileSize.
        /// </summary>
        private UploadedDocuments GetImageFileData()
        {

            int imageLength = AttachedImageBytes.Length;

            UploadedDocuments _UploadedDocuments = new UploadedDocuments()
            {
                File = AttachedImageBytes,
                FileName = "AttachedPhoneImage",
                FileSize = imageLength,
                HasLinkedTransaction = false,
                UploadedDate = DateTime.Now,
                UploadedDocumentsID = Guid.NewGuid(),

            };

            return _UploadedDocuments;
        }



        /// <summary>
        /// Click the Save button to add or edit purchase data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                // Each early exit below that shows an alert hides the indicator first.
                HUDProvider.ShowLoading("Saving");

                // This alert appears only when the type and the supplier are both empty; a missing
                // supplier alone is caught later by GetPurchasesHeader or VerificationPurchase.
                if (string.IsNullOrEmpty(PurchasesTypeValue.Text) && string.IsNullOrEmpty(entSupplier.Text))
                {
                    HUDProvider.HideLoading();
                    await DisplayAlert("Error: ", "The PurchasesType, Supplier Can not be empty", "OK");
                    return;
                }

                // A purchase must have at least one detail line before it can be sent.
                if (viewModel.PurchasesTransactionsDetail.Count <= 0)
                {
                    HUDProvider.HideLoading();

                    await DisplayAlert("Information message: ", "You need to add at least one data line before you save purchase transaction !", "OK");

                    return;
                }

                PurchasesTransactionsListView EditPurchase = this.BindingContext as PurchasesTransactionsListView;

                //The parameters for initializing the purchase transaction header object
                PurchasesTransactionsParameter _PurchasesTransactionsParameter = new PurchasesTransactionsParameter();
                List<PurchasesTransactionsDetailView> purchasesTransactionsDetailList = new List<PurchasesTransactionsDetailView>();


                // The API call carries the app's stored login details and token inside the
                // parameter.
                _PurchasesTransactionsParameter.LoginDetail.CompanyID = App.CompanyID;
                _PurchasesTransactionsParameter.LoginDetail.Email = App.Email;
                _PurchasesTransactionsParameter.LoginDetail.Password = App.Password;
                _PurchasesTransactionsParameter.LoginDetail.WebApiTOKEN = App.WebApiTOKEN;

                //Information Initialize the purchase transaction header object
                ReturnMessage _HeaderReturnMessage = GetPurchasesHeader(_PurchasesTransactionsParameter);
                if (!_HeaderReturnMessage.IsSuccessed)
                {
                    HUDProvider.ShowError(_HeaderReturnMessage.Message, 3000, Acr.UserDialogs.ToastPosition.Bottom);
                    return;
                }

                //purchase transaction detail object list
                for (int i = 0; i < viewModel.PurchasesTransactionsDetail.Count; i++)
                {
                    // Each line is copied into a new object. SortNo keeps the on-screen order, a
                    // null Description becomes "", and Amount is recalculated as Quantity times
                    // UnitPrice, for example 3 × 2.50 = 7.50.
                    PurchasesTransactionsDetailView purchasesTransactionsDetailView = new PurchasesTransactionsDetailView()
                    {
                        Quantity = viewModel.PurchasesTransactionsDetail[i].Quantity,
                        AmountWithoutTax = viewModel.PurchasesTransactionsDetail[i].AmountWithoutTax,
                        InventoryID = viewModel.PurchasesTransactionsDetail[i].InventoryID,
                        InventoryName = viewModel.PurchasesTransactionsDetail[i].InventoryName,
                        AccountID = viewModel.PurchasesTransactionsDetail[i].AccountID,
                        AccountNameWithAccountNo = viewModel.PurchasesTransactionsDetail[i].AccountNameWithAccountNo,
                        TaxCodeID = viewModel.PurchasesTransactionsDetail[i].TaxCodeID,
                        TaxCodeName = viewModel.PurchasesTransactionsDetail[i].TaxCodeName,
                        TaxCodeRate = viewModel.PurchasesTransactionsDetail[i].TaxCodeRate,
                        Description = viewModel.PurchasesTransactionsDetail[i].Description ?? "",
                        UnitPrice = viewModel.PurchasesTransactionsDetail[i].UnitPrice,
                        Discount = viewModel.PurchasesTransactionsDetail[i].Discount,
                        Amount = viewModel.PurchasesTransactionsDetail[i].Quantity * viewModel.PurchasesTransactionsDetail[i].UnitPrice,
                        IsDeleted = false,
                        SortNo = i,
                    };

                    // New purchases get fresh detail IDs and header IDs for every line; edited
                    // purchases keep each line's loaded IDs.
                    switch (operateType)
                    {
                        case OperateType.Add:
                            purchasesTransactionsDetailView.PurchasesTransactionsDetailID = Guid.NewGuid();
                            purchasesTransactionsDetailView.PurchasesTransactionsHeaderID = Guid.NewGuid();
                            break;

                        case OperateType.Edit:
                            purchasesTransactionsDetailView.PurchasesTransactionsDetailID = viewModel.PurchasesTransactionsDetail[i].PurchasesTransactionsDetailID;
                            purchasesTransactionsDetailView.PurchasesTransactionsHeaderID = viewModel.PurchasesTransactionsDetail[i].PurchasesTransactionsHeaderID;
                            break;
                    }

                    purchasesTransactionsDetailList.Add(purchasesTransactionsDetailView);
                }

                _PurchasesTransactionsParameter.PurchasesTransactionsDetail = purchasesTransactionsDetailList;

                //Determine whether there are errors in the transaction data, if there is an error, cannot be saved
                ReturnMessage _ReturnMessage = new ReturnMessage();
                // When the supplier check fails it shows its own warning and nothing is posted.
                if (VerificationPurchase())
                {
                    if (operateType == OperateType.Edit)
                    {
                        // The ID saved by the constructor replaces the ID that GetPurchasesHeader
                        // copied from the loaded header.
                        _PurchasesTransactionsParameter.PurchasesTransactionsHeader.PurchasesTransactionsHeaderID = PurchasesTransactionsHeaderID;

                        _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Purchase", "EditPurchase", _PurchasesTransactionsParameter);
                    }
                    else if (operateType == OperateType.Add)
                    {
                        _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Purchase", "AddPurchase", _PurchasesTransactionsParameter);
                    }
                    // Debug output only; it does not change the request.
                    System.Diagnostics.Debug.WriteLine("============================= PurchasesTransactionsParameter: " + _PurchasesTransactionsParameter?.ToString());
                    HUDProvider.HideLoading();

                    if (_ReturnMessage.IsSuccessed)
                    {
                        // Shows the success toast for 500 ms and waits the same time, then leaves
                        // the page, then notifies the caller.
                        HUDProvider.ShowSuccess("Save Successfully !", 500, Acr.UserDialogs.ToastPosition.Bottom);

                        await Task.Delay(500);

                        await Navigation.PopAsync();

                        _EditPurchaseSaveSuccess();
                    }
                    else
                    {
                        await DisplayAlert("Save Error: ", _ReturnMessage.Message,"ok");

                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception while building or posting, including a parse failure in
                // GetPurchasesHeader, hides the indicator and shows the exception message.
                HUDProvider.HideLoading();

                await DisplayAlert("Save Error: ", ex.Message, "ok");

            }
        }

        public bool VerificationPurchase()
        {

            // Trims the text, so a supplier made only of spaces counts as missing; for example "
            // " becomes "" and fails.
            string PageSupplier = entSupplier.Text == null ? "" : entSupplier.Text.Trim();
            if (PageSupplier == null || PageSupplier == "")
            {
                HUDProvider.ShowWarning("A supplier must be selected!", 2000, Acr.UserDialogs.ToastPosition.Bottom);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves the page without saving anything.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }




        #region --选择交易的方法--
        private async void Supplier_Tapped(object sender, EventArgs e)
        {
            // Opens the supplier list; the callback shows the chosen name, stores its ID and name
            // in the header view, keeps the whole supplier for later, and then calls LoadDueDate.
            SelectSupplierListPage SupplierListPage = new SelectSupplierListPage
            {
                _SeletedSuppliers = new SeletedSuppliers((SupplierView Suppliers) =>
                {
                    entSupplier.Text = Suppliers.SupplierName;
                    viewModel.PurchaseHeaderView.SupplierID = Suppliers.SupplierID;
                    viewModel.PurchaseHeaderView.SupplierName = Suppliers.SupplierName;
                    Supplier = Suppliers;
                    LoadDueDate();

                }),
            };
            await Navigation.PushAsync(SupplierListPage);
        }
        #endregion

        #region --交易明细和图片--
        /**
         * 1、创建或者编辑交易明细
         */
        private async void AddItem_Tapped(object sender, EventArgs e)
        {
            // A supplier must be chosen before lines are added, because the detail page receives
            // Supplier.
            if (!IsSupplierEmpty())
            {
                operateTypeForDetail = OperateType.Add;
                PurchaseDetailDataLinePage _EditPurchaseDetailPage = new PurchaseDetailDataLinePage(operateTypeForDetail, true)
                {
                    Supplier = Supplier,
                    AddPurchasesCallBack = new AddPurchasesTransactionsDetailViewCallBack((PurchasesTransactionsDetailView _SeletedPurchasesTransactionsDetailView, PurchasesTransactionsHeader _SeletedPurchasesTransactionsHeader) =>
                    {

                        // The new line is added to MarvelPurchasesTransactionsDetail, and the
                        // header returned by the detail page replaces the stored one. The totals
                        // are then recalculated.
                        viewModel.MarvelPurchasesTransactionsDetail.Add(_SeletedPurchasesTransactionsDetailView);

                        _PurchasesTransactionsHeader = _SeletedPurchasesTransactionsHeader;

                        PurchaseDetailPageCallBack();
                    })
                };
                await Navigation.PushAsync(_EditPurchaseDetailPage);
            }


        }

        /**
         * 2、添加图片
         */
        private async void AddImage_Tapped(object sender, EventArgs e)
        {
            // The image page gets the current bytes. The callback changes them only when it
            // returns non-null bytes, so a null result keeps the image already attached.
            if (!IsSupplierEmpty())
            {
                AddImagePage addImagePage = new AddImagePage
                {
                    AttachedImageBytes = this.AttachedImageBytes,
                    _SeletedImage = new SeletedImage((byte[] imageBytes) =>
                    {
                        if (imageBytes != null)
                        {
                            viewModel.PurchaseHeaderView.HasLinkedDoc = true;

                            AttachedImageBytes = imageBytes;
                            SetImageInfo(true);
                        }

                    })
                };
                await Navigation.PushAsync(addImagePage);
            }
        }

        /**
         * 3、点击编辑交易明细
         */
        private async void DetailListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Only the first selection is handled until OnAppearing or the exception handler sets
            // the gate again.
            if (IsListViewClick)
            {
                IsListViewClick = false;

                if (!IsSupplierEmpty())
                {
                    try
                    {
                        // Clearing SelectedItem fires this handler again with a null item; this
                        // null check, and the gate, make that second call do nothing.
                        if (e.SelectedItem != null)
                        {
                            var lv = (InfiniteListView)sender;

                            lv.SelectedItem = null; // de-select the row

                            operateTypeForDetail = OperateType.Edit;
                            PurchasesDetail = e.SelectedItem as PurchasesTransactionsDetailView;
                            // The tapped row object itself is passed and bound to the detail page,
                            // so its edits change that same object in the view model.
                            PurchaseDetailDataLinePage _EditPurchaseDetailPage = new PurchaseDetailDataLinePage(PurchasesDetail, operateTypeForDetail, false)
                            {
                                Supplier = Supplier,
                                BindingContext = PurchasesDetail,
                                _PurchasesTransactionsHeader = _PurchasesTransactionsHeader,
                                EditPurchasesCallBack = new EditPurchasesTransactionsDetailViewCallBack((PurchasesTransactionsDetailView _EditPurchasesTransactionsDetailView, PurchasesTransactionsHeader _EditPurchasesTransactionsHeader) =>
                                {

                                    // Setting ItemsSource to null and then back to the collection
                                    // makes the list build its rows again, so edited values
                                    // appear.
                                    detailListView.ItemsSource = null;
                                    detailListView.ItemsSource = viewModel.MarvelPurchasesTransactionsDetail;
                                    _PurchasesTransactionsHeader = _EditPurchasesTransactionsHeader;

                                    PurchaseDetailPageCallBack();
                                })
                            };
                            await Navigation.PushAsync(_EditPurchaseDetailPage);
                        }

                    }
                    catch (Exception ex)
                    {
                        // After a failure the gate is opened again so the user can tap a row
                        // again.
                        System.Diagnostics.Debug.WriteLine("======================================================= DetailsViewSeletedError: " + ex.Message);
                        IsListViewClick = true;
                    }

                }
            }

            ((InfiniteListView)sender).SelectedItem = null;
        }

        /**
         * 4、交易行明细新建/编辑 返回
         */
        private void PurchaseDetailPageCallBack()
        {
            
            // Runs after each detail page returns: it resizes the rows, adds AmountWithoutTax into
            // the subtotal and Amount into the total, and shows both with two decimals.
            SetDetailListViewHeight();


            decimal totalSubPrice = 0;
            decimal totalPrice = 0;


            // Either total above 999999999999 is shown as exactly that value. Example: two lines
            // with pre-tax 100 and 50 and gross 110 and 55 show "150.00" and "165.00".
            long maxValue = 999999999999;
            for (int i = 0; i < viewModel.PurchasesTransactionsDetail.Count; i++)
            {
                var item = viewModel.PurchasesTransactionsDetail[i];

                totalSubPrice = totalSubPrice + item.AmountWithoutTax;
                totalPrice = totalPrice + item.Amount;

            }
            if (totalSubPrice > maxValue)
            {
                totalSubPrice = maxValue;
            }
            if (totalPrice > maxValue)
            {
                totalPrice = maxValue;
            }
            entSubTotal.Text = string.Format("{0:F2}", totalSubPrice);
            entTotal.Text = string.Format("{0:F2}", totalPrice);
        }
        #endregion

        #endregion
    }
}
