/*
 * Holds the edit page for one purchase line (an item or account, a tax code, a quantity, a unit
 * price and a description) and works out its amount and its amount before tax. Picker pages are
 * pushed with delegates that write the chosen values back into the Temp fields and the labels.
 * Each such change recomputes the figures through CalculationAmount, which then calls
 * CalculateTaxAmount. Done copies the Temp fields into _PurchasesTransactionsDetailView and hands
 * it to the add or edit callback. Until then, the detail view passed in is not touched, so Cancel
 * leaves it as it was.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Common;
using Acr.UserDialogs;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseDetailDataLinePage : ContentPage
    {

        /// <summary>
        /// Working copies of the line's values; they are written into
        /// _PurchasesTransactionsDetailView only when Done passes validation.
        /// </summary>
        private Guid? TempInventoryID;
        private string TempInventoryName;
        private Guid? TempAccountID;
        private string TempAccountNameWithAccountNo;
        private Guid? TempTaxCodeID;
        private string TempTaxCodeName;
        private decimal TempTaxCodeRate;
        private string TempDescription;
        private decimal TempAmount = 0m;
        private decimal TempQuantity = 0m;
        private decimal TempUnitPrice = 0m;
        private decimal TempAmountWithoutTax = 0m;
        /// <summary>
        /// Last item returned by the inventory picker; in Add mode a non-null value stops the
        /// account picker from opening.
        /// </summary>
        private InventoryView SeletedInventoryView;
        /// <summary>
        /// Supplies the default purchase tax code in SetDefaultTax, which overrides tax codes taken
        /// from an item or account; if null, no default is applied.
        /// </summary>
        public SupplierView Supplier;

        /// <summary>
        /// Picks the navigation bar title and which callback Done invokes; the view-taking
        /// constructor sets it before SetNavigationBar reads it.
        /// </summary>
        private OperateType operateType;

        /// <summary>
        /// The callback matching operateType must be assigned before Done is pressed, since
        /// DoneItemClicked invokes it directly.
        /// </summary>
        public AddPurchasesTransactionsDetailViewCallBack AddPurchasesCallBack;
        public EditPurchasesTransactionsDetailViewCallBack EditPurchasesCallBack;

        /// <summary>
        /// When true, SetControlValue loads nothing, so the page starts blank.
        /// </summary>
        private bool IsAdd = false;

        /// <summary>
        /// Passed to the inventory list and account list pages to ask for items and accounts on the
        /// buying side.
        /// </summary>
        private string PurchaseProperty = "Buy";
        private bool IsPurchase = true;
        private bool IsSale = false;

        /// <summary>
        /// Bounds for amounts (plus or minus 999999999999) and the text written into an entry whose
        /// whole-number part is longer than 12 digits.
        /// </summary>
        private long maxValue = 999999999999;
        public PurchaseDetailDataLinePage()
        {
            InitializeComponent();
            SetNavigationBar();
        }


        /// <summary>
        /// Builds the bar with Cancel and Done and puts it first in rootLayout, then fills the
        /// controls from the detail view.
        /// </summary>
        private void SetNavigationBar()
        {
            var navbar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop);
            navbar.BarColor = Color.FromHex("#2196F3");
            navbar.TitleColor = Color.White;
            navbar.TitleSize = 20;
            // No title is set for any other operateType value.
            if (operateType == OperateType.Add)
            {
                navbar.Title = "Add Item";
            }
            else if (operateType == OperateType.Edit)
            {
                navbar.Title = "Edit Item";
            }
            this.rootLayout.Children.Insert(0, navbar);
            navbar.BtnBack.Text = "Cancel";
            navbar.BtnBack.TextColor = Color.White;
            navbar.BtnRight.Text = "Done";
            navbar.BtnRight.TextColor = Color.White;
            // Done runs validation and the callback; the Cancel button keeps the bar's own back
            // behaviour.
            navbar.BtnRight.Click += DoneItemClicked;

            //initial
            SetControlValue();
        }


        /// <summary>
        /// Its TaxInclusive flag decides how an item's purchase price is converted in
        /// InventoryTapped; callers may assign a different header to this public field.
        /// </summary>
        public PurchasesTransactionsHeader _PurchasesTransactionsHeader = new PurchasesTransactionsHeader();
        public PurchasesTransactionsDetailView _PurchasesTransactionsDetailView = new PurchasesTransactionsDetailView();

        //add detail data
        public PurchaseDetailDataLinePage(PurchasesTransactionsDetailView purchasesTransactionsDetailView, OperateType operateTypeValue, bool isAdd)
        {
            // Field initializers run before this body, so the passed view replaces the default
            // empty instance, and Done writes into the caller's object.
            InitializeComponent();
            IsAdd = isAdd;
            _PurchasesTransactionsDetailView = purchasesTransactionsDetailView;
            operateType = operateTypeValue;
            SetNavigationBar();
        }

        //add detail data
        public PurchaseDetailDataLinePage(OperateType operateTypeValue, bool isAdd)
        {
            // Keeps the default empty detail view, so Done fills in a new object.
            InitializeComponent();
            IsAdd = isAdd;
            operateType = operateTypeValue;
            SetNavigationBar();
        }

        //set control 
        private void SetControlValue()
        {
            // Add mode keeps the defaults, so all entries stay empty.
            if (IsAdd)
            {
            }
            else
            {
                // Stops early on a null view; Done would still read the Temp defaults.
                if (_PurchasesTransactionsDetailView == null) return;

                // Copies every stored value, so Done writes the same data back unless the user
                // changes it.
                TempAmount = _PurchasesTransactionsDetailView.Amount;
                TempQuantity = _PurchasesTransactionsDetailView.Quantity;
                TempUnitPrice = _PurchasesTransactionsDetailView.UnitPrice;
                TempAmountWithoutTax = _PurchasesTransactionsDetailView.AmountWithoutTax;
                TempInventoryID = _PurchasesTransactionsDetailView.InventoryID;
                TempInventoryName = _PurchasesTransactionsDetailView.InventoryName;
                TempTaxCodeID = _PurchasesTransactionsDetailView.TaxCodeID;
                TempTaxCodeName = _PurchasesTransactionsDetailView.TaxCodeName;
                TempTaxCodeRate = _PurchasesTransactionsDetailView.TaxCodeRate.GetValueOrDefault();
                TempDescription = _PurchasesTransactionsDetailView.Description;
                TempAccountID = _PurchasesTransactionsDetailView.AccountID;
                TempAccountNameWithAccountNo = _PurchasesTransactionsDetailView.AccountNameWithAccountNo;

                // A line tied to an item gets its account from that item, so the account row is
                // greyed out and its tap recognizer removed.
                if (_PurchasesTransactionsDetailView.InventoryID != null)
                {
                    accountValue.TextColor = Color.Gray;
                    accountArrowIcon.Source = "arrow_gray.png";
                    accountFrame.GestureRecognizers.Remove(accountFrameTap);
                }
                // Leaves both entries empty instead of showing 0.000000 and 0.0000.
                if ((_PurchasesTransactionsDetailView.Quantity == 0m) && (_PurchasesTransactionsDetailView.UnitPrice == 0m))
                    return;

                // Six decimals for quantity and four for unit price, the same limits the
                // TextChanged handlers enforce.
                quantityEntry.Text = String.Format("{0:F6}", _PurchasesTransactionsDetailView.Quantity);
                unitPriceEntry.Text = String.Format("{0:F4}", _PurchasesTransactionsDetailView.UnitPrice);
            }
        }

        /// <summary>
        /// Leaves the page without touching the detail view.
        /// </summary>
        async void CancelItemClicked(object sender, EventArgs args)
        {
            //Back
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Recomputes from the current entry text first, because an entry may still hold focus and
        /// not yet have triggered recalculation.
        /// </summary>
        async void DoneItemClicked(object sender, EventArgs args)
        {
            CalculationAmount();
            // Example: quantity 3 with an empty unit price gives amount 0, so the line is
            // rejected.
            if (TempAmount == 0m)
            {
                HUDProvider.ShowError("The Amount can not be zero !", 3000, ToastPosition.Bottom);
                return;
            }
            // Either an item or an account label is enough.
            if (string.IsNullOrEmpty(inventoryValue.Text) && string.IsNullOrEmpty(accountValue.Text))
            {
                HUDProvider.ShowError("Inventory Name or Account can not be empty !", 3000, ToastPosition.Bottom);
                return;
            }

            _PurchasesTransactionsDetailView.Amount = TempAmount;
            _PurchasesTransactionsDetailView.Quantity = TempQuantity;
            _PurchasesTransactionsDetailView.UnitPrice = TempUnitPrice;
            _PurchasesTransactionsDetailView.AmountWithoutTax = TempAmountWithoutTax;
            _PurchasesTransactionsDetailView.InventoryID = TempInventoryID;
            _PurchasesTransactionsDetailView.InventoryName = TempInventoryName;
            _PurchasesTransactionsDetailView.TaxCodeID = TempTaxCodeID;
            _PurchasesTransactionsDetailView.TaxCodeName = TempTaxCodeName;
            _PurchasesTransactionsDetailView.TaxCodeRate = TempTaxCodeRate;
            _PurchasesTransactionsDetailView.Description = TempDescription;
            _PurchasesTransactionsDetailView.AccountID = TempAccountID;
            _PurchasesTransactionsDetailView.AccountNameWithAccountNo = TempAccountNameWithAccountNo;

            //send command
            if (operateType == OperateType.Add)
            {
                // The same header and detail objects are passed for both operations.
                AddPurchasesCallBack(_PurchasesTransactionsDetailView, _PurchasesTransactionsHeader);
            }
            else if (operateType == OperateType.Edit)
            {
                EditPurchasesCallBack(_PurchasesTransactionsDetailView, _PurchasesTransactionsHeader);
            }

            //pop back
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the buying-side item list; the delegate below runs when an item is chosen and
        /// rebuilds account, tax and price from it.
        /// </summary>
        async void InventoryTapped(object sender, EventArgs args)
        {
            var inventoryListPage = new InventoryListPage(PurchaseProperty);

            inventoryListPage._SeletedInventoryView = new SeletedInventoryView(_SeletedInventoryView =>
                {
                    SeletedInventoryView = _SeletedInventoryView;
                    TempInventoryID = SeletedInventoryView.InventoryID;
                    TempInventoryName = SeletedInventoryView.InventoryName;
                    inventoryValue.Text = SeletedInventoryView.InventoryName;

                    // Greys the account label only; AccountTapped in Add mode checks
                    // SeletedInventoryView and TempInventoryID to block changes.
                    if (SeletedInventoryView != null && TempInventoryID != null)
                    {
                        accountValue.TextColor = Color.Gray;
                        accountArrowIcon.Source = "arrow_gray.png";
                    }

                    // Non-stock bought items post to their purchase account and stock items to
                    // their asset account; items that are not bought keep the previous account.
                    if (SeletedInventoryView.IsBuy && !SeletedInventoryView.IsInventory)
                    {
                        TempAccountID = SeletedInventoryView.PurchaseAccountID;
                        TempAccountNameWithAccountNo = _SeletedInventoryView.PurchaseAccountNameWithAccountNo;
                    }
                    if (SeletedInventoryView.IsBuy && SeletedInventoryView.IsInventory)
                    {
                        TempAccountID = SeletedInventoryView.AssetAccountID;
                        TempAccountNameWithAccountNo = SeletedInventoryView.AssetAccountNameWithAccountNo;
                    }

                    accountValue.Text = TempAccountNameWithAccountNo;

                    // The item's tax code is applied first; SetDefaultTax then replaces it
                    // whenever Supplier has a default purchase tax code.
                    if (SeletedInventoryView.PurchaseTaxCodeID != null)
                    {
                        TempTaxCodeID = SeletedInventoryView.PurchaseTaxCodeID;
                        TempTaxCodeRate = Convert.ToDecimal(_SeletedInventoryView.PurchaseTaxCodeRate);
                        TempTaxCodeName = SeletedInventoryView.PurchaseTaxCodeName;
                    }
                    taxValue.Text = TempTaxCodeName;
                    SetDefaultTax();
                    // Converts the item's price so it is on the same tax basis as the transaction
                    // header.
                    if (_PurchasesTransactionsHeader.TaxInclusive)
                    {
                        if (SeletedInventoryView.IsPurchasePriceTaxInclusive)
                        {
                            unitPriceEntry.Text = SeletedInventoryView.PurchasePrice.ToString();
                            TempUnitPrice = Convert.ToDecimal(SeletedInventoryView.PurchasePrice);
                        }
                        else
                        {
                            // Adds tax to an exclusive price, e.g. price 100 at rate 10 gives 100
                            // + 100*10/100 = 110.
                            if (SeletedInventoryView.PurchasePrice != null)
                            {
                                var UnitPrice = (decimal)SeletedInventoryView.PurchasePrice;
                                var TaxRate = (decimal)SeletedInventoryView.PurchaseTaxCodeRate;
                                UnitPrice = UnitPrice + (UnitPrice * TaxRate / 100);
                                unitPriceEntry.Text = UnitPrice.ToString();
                                TempUnitPrice = UnitPrice;
                            }
                        }
                    }
                    else
                    {
                        if (SeletedInventoryView.IsPurchasePriceTaxInclusive)
                        {
                            if (SeletedInventoryView.PurchasePrice != null)
                            {
                                var UnitPrice = (decimal)SeletedInventoryView.PurchasePrice;
                                var TaxRate = (decimal)SeletedInventoryView.PurchaseTaxCodeRate;
                                // Removes tax from an inclusive price, e.g. 110 at rate 10 gives
                                // 110 / (1 + 10/100) = 110 / 1.1 = 100.
                                UnitPrice = UnitPrice / (1 + TaxRate / 100);

                                var UnitPriceNotTax = UnitPrice;
                                unitPriceEntry.Text = UnitPriceNotTax.ToString();
                                TempUnitPrice = UnitPriceNotTax;
                            }
                        }
                        else
                        {
                            if (_SeletedInventoryView.PurchasePrice != null)
                            {
                                unitPriceEntry.Text = _SeletedInventoryView.PurchasePrice.ToString();
                                TempUnitPrice = Convert.ToDecimal(SeletedInventoryView.PurchasePrice);
                            }
                        }
                    }

                    //calculation
                    if (!string.IsNullOrEmpty(quantityEntry.Text))
                    {
                        // Recomputes only once a quantity has been entered; otherwise Done does
                        // it.
                        CalculationAmount();
                    }



                });
            // The delegate runs later, when the list page reports a selection.
            await Navigation.PushAsync(inventoryListPage);
        }

        /// <summary>
        /// In Edit mode the account can always be chosen here; when the line was loaded with an
        /// item, SetControlValue has already removed this tap.
        /// </summary>
        void AccountTapped(object sender, EventArgs args)
        {
            if (operateType == OperateType.Edit)
            {
                GoToAccountPage();
            }
            else if (operateType == OperateType.Add)
            {
                // Adding with an item chosen blocks the account picker because the item set the
                // account.
                if (SeletedInventoryView == null && TempInventoryID == null)
                {
                    GoToAccountPage();
                }
            }

        }

        /// <summary>
        /// Pushes the buying-side account list; the delegate sets the account and may take the
        /// account's tax code.
        /// </summary>
        async private void GoToAccountPage()
        {
            var accountListPage = new AccountListPage(IsPurchase, IsSale);

            accountListPage._SeletedAccountView = new SeletedAccount(SeletedAccountView =>
                {
                    TempAccountID = SeletedAccountView.AccountID;
                    TempAccountNameWithAccountNo = SeletedAccountView.AccountNameWithAccountNo;
                    accountValue.Text = TempAccountNameWithAccountNo;
                    // Only a tax code whose purpose is "PayTax" is taken from the account; other
                    // codes leave the current tax code as it is.
                    if (SeletedAccountView.TaxCodeID != null)
                    {
                        if (SeletedAccountView.TaxCodePurpose == "PayTax")
                        {
                            TempTaxCodeID = SeletedAccountView.TaxCodeID;
                            TempTaxCodeRate = SeletedAccountView.TaxRate;
                            TempTaxCodeName = SeletedAccountView.TaxCodeName;
                            taxValue.Text = TempTaxCodeName;
                            //calculation
                            if (!string.IsNullOrEmpty(quantityEntry.Text))
                            {
                                CalculationAmount();
                            }

                        }

                    }
                    // Runs even when no tax code came from the account, so a supplier default is
                    // reapplied after each account choice.
                    SetDefaultTax();
                });
            await Navigation.PushAsync(accountListPage);

        }

        /// <summary>
        /// Opens the description editor seeded with the current text; the delegate writes the
        /// edited text back.
        /// </summary>
        async void DescriptionTapped(object sender, EventArgs args)
        {
            var detailDataLineDescriptionPage = new DetailDataLineDescriptionPage();
            detailDataLineDescriptionPage.DescriptionStr = TempDescription;
            detailDataLineDescriptionPage.Description = new DetailDescription(Description =>
                {
                    descValue.Text = Description;
                    TempDescription = Description;
                });


            await Navigation.PushAsync(detailDataLineDescriptionPage);
        }

        /// <summary>
        /// Lists tax codes with purpose "PayTax"; the one chosen replaces any item, account or
        /// supplier tax code until another picker sets it again.
        /// </summary>
        async void TaxTapped(object sender, EventArgs args)
        {
            var taxCodePayTaxListPage = new TaxCodePayTaxListPage("PayTax");
            taxCodePayTaxListPage._SeletedTaxCode = new SeletedTaxCode(SelectedTaxCodeView =>
                {
                    TempTaxCodeID = SelectedTaxCodeView.TaxCodeID;
                    TempTaxCodeName = SelectedTaxCodeView.TaxCodeName;
                    TempTaxCodeRate = SelectedTaxCodeView.TaxRate;
                    taxValue.Text = SelectedTaxCodeView.TaxCodeName;

                    //calculation
                    if (!string.IsNullOrEmpty(quantityEntry.Text))
                    {
                        CalculationAmount();
                    }

                });
            await Navigation.PushAsync(taxCodePayTaxListPage);
        }

        /// <summary>
        /// Replaces the current tax code with the supplier's default purchase tax code when one
        /// exists; without a supplier or default it changes nothing.
        /// </summary>
        private void SetDefaultTax()
        {
            if (Supplier != null)
            {
                if (Supplier.DefaultPurchasesTaxCodeID != null)
                {
                    TempTaxCodeID = Supplier.DefaultPurchasesTaxCodeID;
                    TempTaxCodeName = Supplier.DefaultPurchasesTaxCodeName;
                    TempTaxCodeRate = Supplier.DefaultPurchasesTaxCodeRate;
                    taxValue.Text = Supplier.DefaultPurchasesTaxCodeName;

                    //calculation
                    if (!string.IsNullOrEmpty(quantityEntry.Text) && !string.IsNullOrEmpty(unitPriceEntry.Text))
                    {
                        // Needs both entries here, unlike the other pickers, which check only the
                        // quantity.
                        CalculationAmount();
                    }

                }
            }
        }


        /// <summary>
        /// Limits the unit price to four decimals by putting the old text back, e.g. "1.23456"
        /// returns to "1.2345".
        /// </summary>
        void UnitPriceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 0)
            {
                // A dot at position 0 (".12345") is not checked, since LastIndexOf must be greater
                // than 0.
                if (e.NewTextValue.LastIndexOf('.') > 0)
                {
                    string[] UnitPriceNumbers = e.NewTextValue.Split('.');
                    if (UnitPriceNumbers[1].Length > 4)
                    {
                        unitPriceEntry.Text = e.OldTextValue;
                    }
                }
            }

        }

        /// <summary>
        /// Limits the quantity to six decimals in the same way, e.g. "2.1234567" returns to
        /// "2.123456".
        /// </summary>
        void QuantityEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 0)
            {
                if (e.NewTextValue.LastIndexOf('.') > 0)
                {
                    string[] QuantityNumbers = e.NewTextValue.Split('.');
                    if (QuantityNumbers[1].Length > 6)
                    {
                        quantityEntry.Text = e.OldTextValue;
                    }
                }
            }
        }

        /// <summary>
        /// Parses both entries, multiplies them, bounds the result by maxValue, shows it with two
        /// decimals and stores quantity, unit price and amount, then derives the amount without
        /// tax.
        /// </summary>
        private void CalculationAmount()
        {
            var quantity = 0m;
            var unitPrice = 0m;
            var amount = 0m;

            if (!string.IsNullOrEmpty(quantityEntry.Text))
            {
                // A leading minus is removed before parsing and the result negated, e.g. "-2.5"
                // gives -2.5.
                if (quantityEntry.Text.StartsWith("-"))
                {
                    try
                    {
                        quantity = -decimal.Parse(quantityEntry.Text.Substring(1));
                    }
                    catch
                    {
                        // Text that cannot be parsed counts as 0, which makes the amount 0 and
                        // makes Done reject the line.
                        quantity = 0;
                    }
                }
                else
                {
                    try
                    {
                        quantity = decimal.Parse(quantityEntry.Text);
                    }
                    catch
                    {
                        quantity = 0;
                    }
                }
            }

            if (!string.IsNullOrEmpty(unitPriceEntry.Text))
            {
                try
                {
                    unitPrice = decimal.Parse(unitPriceEntry.Text);
                }
                catch
                {
                    unitPrice = 0;
                }
            }

            // Example: quantity -2.5 times unit price 4 gives -10, shown as "-10.00".
            amount = quantity * unitPrice;
            // Keeps the amount within plus or minus 999999999999.
            if (amount > maxValue)
            {
                amount = maxValue;
            }
            if (amount < -maxValue)
            {
                amount = -maxValue;
            }

            amountValue.Text = String.Format("{0:F2}", amount);
            TempAmount = amount;
            TempQuantity = quantity;
            TempUnitPrice = unitPrice;

            // Must run after TempAmount is set, because the tax split reads it.
            CalculateTaxAmount();

        }

        /// <summary>
        /// Treats TempAmount as tax-inclusive and takes the tax back out at TempTaxCodeRate, or
        /// uses the amount unchanged when there is no tax code.
        /// </summary>
        private void CalculateTaxAmount()
        {
            if (TempTaxCodeID != null)
            {
                // Example: amount 110 at rate 10 gives 100*110/110 = 100.
                var AmountWithoutTax = 100m * TempAmount / (100 + TempTaxCodeRate);
                if (AmountWithoutTax > maxValue)
                {
                    AmountWithoutTax = maxValue;
                }
                TempAmountWithoutTax = AmountWithoutTax;
            }
            else
            {
                // Without a tax code the whole amount counts as before tax.
                TempAmountWithoutTax = TempAmount;
            }

        }

        /// <summary>
        /// When the quantity entry loses focus, caps a too-long whole-number part, warns about a
        /// zero quantity and recalculates.
        /// </summary>
        void QuantityEntry_Unfocused(object sender, FocusEventArgs e)
        {
            decimal quantity = 0;
            if (!string.IsNullOrEmpty(quantityEntry.Text))
            {
                // More than 12 digits before the dot puts the text "999999999999" in the entry,
                // dropping any decimals.
                if (quantityEntry.Text.Split('.')[0].Length > 12)
                {
                    quantityEntry.Text = maxValue.ToString();
                }
                try
                {
                    quantity = Convert.ToDecimal(quantityEntry.Text);
                }
                catch { }

                // Only warns; the zero quantity stays and Done later rejects the zero amount.
                if (quantity == 0m)
                {
                    HUDProvider.ShowWarning("Information: The Quantity can not input zero !", 2000, ToastPosition.Bottom);
                }
            }
            // Runs whether or not the entry is empty, so clearing it sets the amount to 0.00.
            CalculationAmount();
        }

        /// <summary>
        /// When the unit price entry loses focus, applies the same 12-digit cap, warns about a
        /// negative price and recalculates.
        /// </summary>
        void UnitPriceEntry_Unfocused(object sender, FocusEventArgs e)
        {
            decimal unitPrice = 0;
            if (!string.IsNullOrEmpty(unitPriceEntry.Text))
            {
                if (unitPriceEntry.Text.Split('.')[0].Length > 12)
                {
                    unitPriceEntry.Text = maxValue.ToString();
                }
                try
                {
                    unitPrice = Convert.ToDecimal(unitPriceEntry.Text);
                }
                catch { }

                // Only warns; the negative price stays in the calculation.
                if (unitPrice < 0m)
                {
                    HUDProvider.ShowWarning("Information: You can not input negative decimal number here !", 2000, ToastPosition.Bottom);
                }
            }

            // Clearing the price also sets the amount to 0.00.
            CalculationAmount();
        }

    }

}
