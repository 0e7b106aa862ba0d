/*
 * Edits one line of a sales transaction: an inventory item or an account, a tax code, a
 * description, a quantity and a unit price, from which it derives the line amount and the amount
 * without tax. Picker pages for inventory, account, tax code and description are pushed with
 * callback delegates that write into the page's Temp fields and labels. Quantity and unit price
 * come from the entry texts and are re-parsed by CalculationAmount whenever a choice or an entry
 * changes. Nothing reaches the line object until Done, which re-runs the calculation, validates,
 * copies every Temp field into _SalesTransactionDetailView, calls the add or edit delegate for the
 * operation type, and pops the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Common;
using Acr.UserDialogs;
using Plugin.Hud;
using ScnViewGestures;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleDetailDataLinePage : ContentPage
    {
        /// <summary>
        /// Line being edited; in edit mode the constructor puts the caller's object here, and Done
        /// writes the staged values into it before handing it to the add or edit delegate.
        /// </summary>
        public SalesTransactionsDetailView _SalesTransactionDetailView = new SalesTransactionsDetailView();

        /// <summary>
        /// Header whose TaxInclusive flag decides how an item's selling price is converted when an
        /// inventory item is chosen; it is also passed to the add and edit delegates.
        /// </summary>
        public SalesTransactionsHeader _SalesTransactionsHeader = new SalesTransactionsHeader();

        //page Value 
        decimal TempAmount = 0;
        /// <summary>
        /// Staging values for the line, read from or written back to _SalesTransactionDetailView
        /// only in SetStatus and DoneItemClicked.
        /// </summary>
        decimal TempQuantity = 0;
        decimal TempUnitPrice = 0;
        //Tax exclusive amount,if tax is null,it =TempAmount
        decimal TempAmountWithoutTax = 0;

        /// <summary>
        /// An inventory ID here marks the line as an item line, which locks the account picker in
        /// both SetStatus and AccountTapped.
        /// </summary>
        Guid? TempInventoryID;
        string TempInventoryName;
        Guid? TempAccountID;
        string TempAccountNameWithAccountNo;
        Guid? TempTaxCodeID;
        string TempTaxCodeName;
        /// <summary>
        /// Tax rate as a percentage, e.g. 10 for 10%, as used by the divisions in
        /// CalculateTaxAmount and the inventory price conversion.
        /// </summary>
        decimal TempTaxCodeRate = 0;
        string TempDescription;

        /// <summary>
        /// True leaves the Temp fields and entries empty in SetStatus instead of loading them from
        /// the passed-in line.
        /// </summary>
        bool IsAdd = false;
        /// <summary>
        /// Passed to InventoryListPage, and IsPurchase and IsSale to AccountListPage, to choose
        /// what those lists offer.
        /// </summary>
        string SaleProperty = "Sell";
        bool IsPurchase = false;
        bool IsSale = true;

        InventoryView SelectedInventoryView;

        AccountViewList SelectedAccountViewList;

        TaxCodeView SelectedTaxCodeView;

        /// <summary>
        /// Picks the title and which delegate Done calls; the parameterless constructor leaves it
        /// at the enum's default value.
        /// </summary>
        OperateType operateTypeDetail;

        /// <summary>
        /// Callbacks the caller must assign before Done is tapped: Done invokes the one matching
        /// operateTypeDetail without a null check.
        /// </summary>
        public AddItemSalesTransaction addItemSalesTransaction;

        public EditItemSalesTransaction editItemSalesTransaction;

        public SelectedSalesTransaction selectedSalesTransaction;

        /// <summary>
        /// Must be set by the caller before an inventory or account is picked, because
        /// SetDefaultTax reads it without a null check.
        /// </summary>
        public CustomerView Customer;

        /// <summary>
        /// Upper bound of twelve nines, used to clamp computed amounts and to replace entries whose
        /// integer part is longer than twelve digits.
        /// </summary>
        long maxValue = 999999999999;

        public SaleDetailDataLinePage()
        {
            InitializeComponent();
            // Builds the bar and then loads the page state; with this constructor the line is a
            // fresh object and the operation type is the default.
            SetToolBar();
        }
        public SaleDetailDataLinePage(OperateType operateTypeValue,bool isAdd)
        {
            InitializeComponent();
            // IsAdd, the operation type and the line must be assigned before SetToolBar, because
            // it calls SetStatus, which reads them.
            IsAdd = isAdd;
            operateTypeDetail = operateTypeValue;
            SetToolBar();
        }

        public SaleDetailDataLinePage(SalesTransactionsDetailView salesTransactionsDetailView,OperateType operateTypeValue, bool isAdd)
        {
            InitializeComponent();

            IsAdd = isAdd;
            _SalesTransactionDetailView = salesTransactionsDetailView;
            operateTypeDetail = operateTypeValue;
            SetToolBar();
        }
        /// <summary>
        ///   设置工具栏
        /// </summary>
        private void SetToolBar()
        {
            // Custom bar whose back button becomes Cancel and whose right button becomes Done; it
            // is inserted first in the toolBar layout.
            NavigationBar titleBar = new NavigationBar(this,NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                TitleColor = Color.White,
                TitleSize =20,
            };
            // Only Add and Edit get a title; any other operation type leaves the bar untitled.
            if (operateTypeDetail == OperateType.Add)
            {
                titleBar.Title = "Add Item";
            }
            else if (operateTypeDetail == OperateType.Edit)
            {
                titleBar.Title = "Edit Item";
            }
            titleBar.BtnBack.BackgroundColor= Color.Transparent;
            titleBar.BtnBack.Text = "Cancel";
            titleBar.BtnBack.TextColor = Color.White;

            titleBar.BtnRight.BackgroundColor = Color.Transparent;
            titleBar.BtnRight.Text = "Done";
            titleBar.BtnRight.TextColor = Color.White;
            // Done is the only path that commits the staged values; Cancel leaves
            // _SalesTransactionDetailView untouched.
            titleBar.BtnRight.Click += DoneItemClicked;

            toolBar.Children.Insert(0,titleBar);

            // SetStatus runs only from here, so the page state is loaded once while the bar is
            // built.
            SetStatus();
        }
        /// <summary>
        ///     Page Status
        /// </summary>
        private void SetStatus()
        {
            if (IsAdd)
            {
            }
            else
            {
                // With no line to edit the Temp fields stay at their defaults and the entries stay
                // empty.
                if (_SalesTransactionDetailView == null)
                {
                    return;
                }
                TempAmount = _SalesTransactionDetailView.Amount;
                TempQuantity = _SalesTransactionDetailView.Quantity;
                TempUnitPrice = _SalesTransactionDetailView.UnitPrice;
                TempAmountWithoutTax= _SalesTransactionDetailView.AmountWithoutTax;

                TempInventoryID= _SalesTransactionDetailView.InventoryID;
                TempInventoryName = _SalesTransactionDetailView.InventoryName;
                TempTaxCodeID = _SalesTransactionDetailView.TaxCodeID;
                TempTaxCodeName= _SalesTransactionDetailView.TaxCodeName;
                // The stored rate is converted to decimal so the percentage arithmetic in
                // CalculateTaxAmount works on decimals.
                TempTaxCodeRate = Convert.ToDecimal(_SalesTransactionDetailView.TaxCodeRate);
                TempDescription = _SalesTransactionDetailView.Description;
                TempAccountID = _SalesTransactionDetailView.AccountID;
                TempAccountNameWithAccountNo = _SalesTransactionDetailView.AccountNameWithAccountNo;

                // An existing item line keeps its account: the account label is grayed and the tap
                // gesture removed, so AccountTapped can no longer open the account list from the
                // frame.
                if (_SalesTransactionDetailView.InventoryID!=null)
                {
                    AccountValue.TextColor = Color.Gray;
                    accountArrowIcon.Source = "arrow_gray.png";
                    accountFrame.GestureRecognizers.Remove(accountFrameTap);
                }
                // A line with both quantity and unit price at zero leaves both entries blank
                // rather than showing 0.
                if (_SalesTransactionDetailView.Quantity == 0 && _SalesTransactionDetailView.UnitPrice == 0)
                {
                    return;
                }
                quantityEntry.Text = _SalesTransactionDetailView.Quantity.ToString();
                unitPriceEntry.Text = _SalesTransactionDetailView.UnitPrice.ToString();
            }
        }
        /// <summary>
        ///  Done Item Button Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DoneItemClicked(object sender, EventArgs e)
        {
            // Recomputes from the current entry texts, so the Temp amount, quantity and price
            // match what is shown even if no entry lost focus.
            CalculationAmount();
            // A zero amount is rejected, which also covers empty or unparsable quantity or price
            // since those parse to 0.
            if (TempAmount==0)
            {
                HUDProvider.ShowError("The Amount can not be zero !", 3000, Acr.UserDialogs.ToastPosition.Top);
                return;
            }
            // At least one of the inventory or account labels must have text; checking the labels
            // rather than the IDs means what is displayed decides.
            if (string.IsNullOrEmpty(inventoryValue.Text)&& string.IsNullOrEmpty(AccountValue.Text))
            {
                HUDProvider.ShowError("Inventory Name or Account can not be empty !", 3000, Acr.UserDialogs.ToastPosition.Top);
                return;
            }
            _SalesTransactionDetailView.Amount = TempAmount;
            _SalesTransactionDetailView.Quantity = TempQuantity;
            _SalesTransactionDetailView.UnitPrice = TempUnitPrice;
            _SalesTransactionDetailView.AmountWithoutTax = TempAmountWithoutTax;

            _SalesTransactionDetailView.InventoryID = TempInventoryID;
            _SalesTransactionDetailView.InventoryName = TempInventoryName;
            _SalesTransactionDetailView.TaxCodeID = TempTaxCodeID;
            _SalesTransactionDetailView.TaxCodeName = TempTaxCodeName;
            _SalesTransactionDetailView.TaxCodeRate = TempTaxCodeRate;
            _SalesTransactionDetailView.Description = TempDescription;
            _SalesTransactionDetailView.AccountID = TempAccountID;
            _SalesTransactionDetailView.AccountNameWithAccountNo = TempAccountNameWithAccountNo;

            // Exactly one delegate runs, chosen by the operation type; for any other type the line
            // is updated but no delegate is called before the page pops.
            if (operateTypeDetail == OperateType.Add)
            {
                addItemSalesTransaction(_SalesTransactionDetailView,_SalesTransactionsHeader);
            }
            else if (operateTypeDetail == OperateType.Edit)
            {
                editItemSalesTransaction(_SalesTransactionDetailView, _SalesTransactionsHeader);
            }
            await Navigation.PopAsync();
        }
        /// <summary>
        ///   Inventory Tapped Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void InventoryTapped(object sender, EventArgs args)
        {
            // The callback runs when an item is picked in the list and replaces the item, account,
            // tax code and unit price together.
            InventoryListPage inventoryListPage = new InventoryListPage(SaleProperty)
            {
                _SeletedInventoryView = new SeletedInventoryView(delegate (InventoryView _SelectedInventoryView) {
                    TempInventoryID = _SelectedInventoryView.InventoryID;
                    TempInventoryName = _SelectedInventoryView.InventoryName;
                    SelectedInventoryView = _SelectedInventoryView;
                    inventoryValue.Text = _SelectedInventoryView.InventoryName;
                    // Choosing an item grays the account label; AccountTapped then refuses the
                    // account list in Add mode because an inventory ID is set.
                    if (SelectedInventoryView != null&& TempInventoryID!=null)
                    {
                        AccountValue.TextColor = Color.Gray;
                        accountArrowIcon.Source = "arrow_gray.png";
                    }
                    // A sold non-stock item posts to its sale account, a sold stock item to its
                    // asset account; if neither case matches, the account from any earlier choice
                    // stays.
                    if (SelectedInventoryView.IsSell==true&& SelectedInventoryView.IsInventory == false)
                    {
                        TempAccountID = SelectedInventoryView.SaleAccountID;
                        TempAccountNameWithAccountNo = SelectedInventoryView.SaleAccountNameWithAccountNo;
                    }
                    if (SelectedInventoryView.IsSell == true && SelectedInventoryView.IsInventory == true)
                    {
                        TempAccountID = SelectedInventoryView.AssetAccountID;
                        TempAccountNameWithAccountNo = SelectedInventoryView.AssetAccountNameWithAccountNo;
                    }
                    AccountValue.Text = TempAccountNameWithAccountNo;

                    // The item's sale tax code is applied first, then SetDefaultTax replaces it
                    // with the customer's default tax code when the customer has one.
                    if (SelectedInventoryView.SaleTaxCodeID != null)
                    {
                        TempTaxCodeID = SelectedInventoryView.SaleTaxCodeID;
                        TempTaxCodeRate = Convert.ToDecimal(SelectedInventoryView.SaleTaxCodeRate);
                        TempTaxCodeName = SelectedInventoryView.SaleTaxCodeName;
                    }
                    taxValue.Text = TempTaxCodeName;
                    SetDefaultTax();

                    //调整价格
                    if (_SalesTransactionsHeader.TaxInclusive == true)
                    {
                        // Tax-inclusive header with a tax-inclusive price: the selling price is
                        // used as is, shown with four decimals.
                        if (SelectedInventoryView.IsSalePriceTaxInclusive == true)
                        {
                            unitPriceEntry.Text = string.Format("{0:F4}", SelectedInventoryView.SellingPrice);
                            TempUnitPrice = Convert.ToDecimal(SelectedInventoryView.SellingPrice);
                        }
                        else
                        {
                            if (SelectedInventoryView.SellingPrice != null)
                            {
                                decimal tempPrice = Convert.ToDecimal(SelectedInventoryView.SellingPrice);
                                decimal taxRate = Convert.ToDecimal(SelectedInventoryView.SaleTaxCodeRate);
                                // Exclusive price on a tax-inclusive header gets the item's sale
                                // tax added, e.g. 100 at 10% gives 100 + 100 * 10 / 100 =
                                // 110.0000. The item's own rate is used, not any customer default
                                // set above.
                                tempPrice = tempPrice + tempPrice * taxRate / 100;
                                unitPriceEntry.Text = string.Format("{0:F4}", tempPrice);
                                TempUnitPrice = tempPrice;
                            }
                        }
                    }
                    else
                    {
                        if (SelectedInventoryView.IsSalePriceTaxInclusive == true)
                        {
                            decimal tempPrice = Convert.ToDecimal(SelectedInventoryView.SellingPrice);
                            decimal taxRate = Convert.ToDecimal(SelectedInventoryView.SaleTaxCodeRate);
                            // Inclusive price on a tax-exclusive header has the tax removed, e.g.
                            // 110 at 10% gives 110 / (1 + 0.10) = 100.0000.
                            tempPrice = tempPrice / (1 + taxRate / 100);
                            decimal tempPriceNoTax = tempPrice;
                            unitPriceEntry.Text = string.Format("{0:F4}", tempPriceNoTax);
                            TempUnitPrice = tempPriceNoTax;
                        }
                        else
                        {
                            unitPriceEntry.Text = string.Format("{0:F4}", SelectedInventoryView.SellingPrice);
                            TempUnitPrice = Convert.ToDecimal(SelectedInventoryView.SellingPrice);
                        }
                    }
                    // The amount is recomputed only once a quantity has been typed, so picking an
                    // item first leaves the amount until a quantity is entered.
                    if (!string.IsNullOrEmpty(quantityEntry.Text))
                    {
                        CalculationAmount();
                    }
                })
            };
            await Navigation.PushAsync(inventoryListPage);
        }
        /// <summary>
        ///  Account Tapped Event (Inventory and Account,only one value)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AccountTapped(object sender, EventArgs args)
        {
            // Account and inventory are exclusive for new lines: in Add mode the list opens only
            // when no item is chosen, while Edit mode always opens it when the frame still has its
            // tap gesture.
            if (operateTypeDetail == OperateType.Add)
            {
                if (SelectedInventoryView == null && TempInventoryID==null)
                {
                    GoToAccountPage();
                }
            }
            else if (operateTypeDetail == OperateType.Edit)
            {
                GoToAccountPage();
            }
        }
        /// <summary>
        ///  Go to Account Page
        /// </summary>
        private async void GoToAccountPage()
        {
            AccountListPage accountListPage = new AccountListPage(IsPurchase, IsSale)
            {
                _SeletedAccountView = new SeletedAccount(delegate (AccountViewList _SeletedAccountView) {
                    TempAccountID = _SeletedAccountView.AccountID;
                    TempAccountNameWithAccountNo = _SeletedAccountView.AccountNameWithAccountNo;
                    SelectedAccountViewList = _SeletedAccountView;

                    AccountValue.Text = _SeletedAccountView.AccountNameWithAccountNo;
                    // An account's tax code is applied only if it is a collected tax, the kind the
                    // sales tax list also offers; the amount is recomputed only when a quantity is
                    // present.
                    if (SelectedAccountViewList.TaxCodeID!=null)
                    {
                        if (SelectedAccountViewList.TaxCodePurpose == "CollectTax")
                        {
                            TempTaxCodeID = SelectedAccountViewList.TaxCodeID;
                            TempTaxCodeRate = SelectedAccountViewList.TaxRate;
                            TempTaxCodeName = SelectedAccountViewList.TaxCodeName;

                            taxValue.Text = TempTaxCodeName;

                            if (!string.IsNullOrEmpty(quantityEntry.Text))
                            {
                                CalculationAmount();
                            }
                        }
                    }
                    // Runs whether or not the account had a tax code, so a customer default tax
                    // code always wins after an account is picked.
                    SetDefaultTax();
                })
            };
            await Navigation.PushAsync(accountListPage);
        }
        /// <summary>
        ///  Description Tapped Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void DescriptionTapped(object sender, EventArgs args)
        {
            DetailDataLineDescriptionPage detailDataLineDescriptionPage = new DetailDataLineDescriptionPage
            {
                DescriptionStr = TempDescription,
                Description = new DetailDescription(delegate (string Description) {
                    TempDescription = Description;
                    descValue.Text = Description;

                })
            };
            await Navigation.PushAsync(detailDataLineDescriptionPage);
        }
        /// <summary>
        ///  Tax Tapped Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void TaxTapped(object sender, EventArgs args)
        {
            // Offers only collected-tax codes; a code picked here is not passed through
            // SetDefaultTax, so it stays even when the customer has a default.
            TaxCodePayTaxListPage taxCodePayTaxListPage = new TaxCodePayTaxListPage("CollectTax")
            {
                _SeletedTaxCode = new SeletedTaxCode(delegate (TaxCodeView SelectedTaxCodeView) {
                    TempTaxCodeID = SelectedTaxCodeView.TaxCodeID;
                    TempTaxCodeName = SelectedTaxCodeView.TaxCodeName;
                    TempTaxCodeRate = SelectedTaxCodeView.TaxRate;
                    this.SelectedTaxCodeView = SelectedTaxCodeView;
                    taxValue.Text = SelectedTaxCodeView.TaxCodeName;
                    if (!string.IsNullOrEmpty(quantityEntry.Text))
                    {
                        CalculationAmount();
                    }
                })
            };
            await Navigation.PushAsync(taxCodePayTaxListPage);
        }
        /// <summary>
        ///   Customer setted default tax code
        /// </summary>
        private void SetDefaultTax()
        {
            // Applies the customer's default tax code when one is set and recomputes only if both
            // entries have text; with no default, the current tax code is kept.
            if (Customer.DefaultSalesTaxCodeID!=null)
            {
                TempTaxCodeID = Customer.DefaultSalesTaxCodeID;
                TempTaxCodeName = Customer.DefaultSalesTaxCodeName;
                TempTaxCodeRate = Convert.ToDecimal(Customer.DefaultSalesTaxCodeRate);
                taxValue.Text = Customer.DefaultSalesTaxCodeName;
                if (!string.IsNullOrEmpty(quantityEntry.Text) && !string.IsNullOrEmpty(unitPriceEntry.Text))
                {
                    CalculationAmount();
                }
            }
        }
        /// <summary>
        ///    Unit Price Entry changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnitPriceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Limits the unit price to four decimals by restoring the previous text; e.g. 12.34567
            // splits into 12 and 34567, five digits, and is reverted. A leading dot fails
            // LastIndexOf > 0 and is not checked.
            if (e.NewTextValue.Length > 0 && e.NewTextValue.LastIndexOf('.') > 0)
            {
                string[] s = e.NewTextValue.Split('.');
                if (s[1].Length > 4)
                {
                    unitPriceEntry.Text = e.OldTextValue;
                }
            }
        }
        /// <summary>
        ///   Quantity Entry changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuantityEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same check as the unit price but allows six decimal places for quantity.
            if (e.NewTextValue.Length > 0 && e.NewTextValue.LastIndexOf('.') > 0)
            {
                string[] s = e.NewTextValue.Split('.');
                if (s[1].Length > 6)
                {
                    quantityEntry.Text = e.OldTextValue;
                }
            }
        }
        /// <summary>
        ///  计算含税与不含税
        /// </summary>
        private void CalculationAmount()
        {
            decimal Quantity = 0;
            decimal UnitPrice = 0;
            // Empty or unparsable texts count as 0, so the amount becomes 0 and Done rejects it.
            if (!string.IsNullOrEmpty(quantityEntry.Text))
            {
                // A leading minus is stripped before parsing and the result negated, so quantity
                // may be negative, e.g. -2 with price 5 gives an amount of -10.00.
                if (quantityEntry.Text.StartsWith("-"))
                {
                    try
                    {
                        Quantity = -decimal.Parse(quantityEntry.Text.Substring(1));
                    }
                    catch
                    {
                        Quantity = 0;
                    }
                }
                else
                {
                    try
                    {
                        Quantity = decimal.Parse(quantityEntry.Text);
                    }
                    catch
                    {
                        Quantity = 0;
                    }
                }
            }
            if (!string.IsNullOrEmpty(unitPriceEntry.Text))
            {
                try
                {
                    UnitPrice = decimal.Parse(unitPriceEntry.Text);
                }
                catch
                {
                    UnitPrice = 0;
                }
            }

            // The product is clamped to plus or minus maxValue before display, then shown with two
            // decimals, e.g. 3 times 2.5 shows 7.50.
            decimal Amount = Quantity * UnitPrice;
            if (Amount > maxValue)
            {
                Amount = maxValue;
            }
            if (Amount < -maxValue)
            {
                Amount = -maxValue;
            }
            amountValue.Text = string.Format("{0:F2}", Amount);

            TempAmount = Amount;
            TempQuantity = Quantity;
            TempUnitPrice = UnitPrice;
            // The tax split always follows the amount, so every path that changes the amount also
            // refreshes AmountWithoutTax.
            CalculateTaxAmount();
        }
        /// <summary>
        ///   计算不含税金额
        /// </summary>
        private void CalculateTaxAmount()
        {
            // The amount is treated as tax-inclusive: 100 * amount / (100 + rate), e.g. 110 at 10%
            // gives 100. Without a tax code the two amounts are equal, and only the upper bound is
            // clamped.
            if (TempTaxCodeID != null)
            {
                decimal TempAmountWithoutTax100 = 100 * TempAmount / (100 + TempTaxCodeRate);
                if (TempAmountWithoutTax100 > maxValue)
                {
                    TempAmountWithoutTax100 = maxValue;
                }
                TempAmountWithoutTax = TempAmountWithoutTax100;
            }
            else
            {
                TempAmountWithoutTax = TempAmount;
            }
        }

        private void UnitPriceEntry_Unfocused(object sender, FocusEventArgs e)
        {
            decimal unitPriceValue = 0;
            if (!string.IsNullOrEmpty(unitPriceEntry.Text))
            {
                // An integer part over twelve characters is replaced by maxValue; a leading minus
                // counts as one of those characters.
                if (unitPriceEntry.Text.Split('.')[0].Length > 12)
                {
                    unitPriceEntry.Text = maxValue.ToString();
                }
                try
                {
                    unitPriceValue = Convert.ToDecimal(unitPriceEntry.Text);
                }
                catch
                {
                }
                // A negative price only raises a warning; the value stays and still feeds the
                // amount.
                if (unitPriceValue<0)
                {
                    HUDProvider.ShowWarning("Information: You can not input negative decimal number here !", 2000, Acr.UserDialogs.ToastPosition.Top);
                }
            }
            CalculationAmount();
        }

        private void QuantityEntry_Unfocused(object sender, FocusEventArgs e)
        {
            decimal QuantityValue = 0;
            if (!string.IsNullOrEmpty(quantityEntry.Text))
            {
                if (quantityEntry.Text.Split('.')[0].Length > 12)
                {
                    quantityEntry.Text = maxValue.ToString();
                }
                try
                {
                    QuantityValue = Convert.ToDecimal(quantityEntry.Text);
                }
                catch
                {
                }
                // A zero or unparsable quantity only warns; Done later rejects the zero amount.
                if (QuantityValue == 0)
                {
                    HUDProvider.ShowWarning("Information: The Quantity can not input zero !", 2000, Acr.UserDialogs.ToastPosition.Top);
                }
            }
            // Both unfocus handlers end by recomputing, so the amount label reflects the entries
            // after each edit.
            CalculationAmount();
        }
    }
}
