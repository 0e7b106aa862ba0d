/*
 * Edits a bound customer, or creates a new one when none is bound, and posts it to the web API.
 * The constructor builds a custom navigation bar whose right button runs Save_Clicked. That
 * handler reads the entry fields into a CustomerParameter that also carries the App login details,
 * and fills defaults for a new customer. It then checks the input with VerificationCustomer and
 * posts to "AddCustomer" or "EditCustomer". On success it closes the page and broadcasts
 * "CustomerRefreshData". Call_Clicked and Phone_TextChanged handle dialing the entered phone
 * number.
 */
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCustomerPage : ContentPage
    {
        public EditCustomerPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because toolBar is an element created by the
            // XAML and is null before then.
            setToolBar();
        }

        private void setToolBar()
        {
            var navigationBar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Edit Customer",
                TitleColor = Color.White,
                TitleSize = 20
            };
            // The back button is relabelled "Cancel"; only the right button gets a handler here.
            navigationBar.BtnBack.Text = "Cancel";
            navigationBar.BtnBack.TextColor = Color.White;

            navigationBar.BtnRight.Text = "Save";
            navigationBar.BtnRight.TextColor = Color.White;
            navigationBar.BtnRight.Click += Save_Clicked;
            // Inserting at index 0 puts the bar ahead of any children toolBar already holds from
            // the XAML.
            toolBar.Children.Insert(0, navigationBar);
        }

        private async void Save_Clicked(Object sender, EventArgs e)
        {
            CustomerName.Unfocus();
            Phone.Unfocus();
            Email.Unfocus();
            DueDate.Unfocus();
            Memos.Unfocus();
            // The loading indicator appears before validation, so a validation failure replaces it
            // with the error HUD from VerificationCustomer.
            HUDProvider.ShowLoading("Saving Customer");
            // A null result, from no binding context or one of another type, is what marks this
            // save as a new customer through the rest of the method.
            CustomerView CustomerO = this.BindingContext as CustomerView;
            CustomerParameter _CustomerParameter = new CustomerParameter();
            _CustomerParameter.LoginDetail.CompanyID = App.CompanyID;
            _CustomerParameter.LoginDetail.Email = App.Email;
            _CustomerParameter.LoginDetail.Password = App.Password;
            _CustomerParameter.LoginDetail.WebApiTOKEN = App.WebApiTOKEN;
            string _CustomerName = CustomerName.Text == null ? "" : CustomerName.Text.Trim();
            string _Phone        = Phone       .Text == null ? "" : Phone       .Text.Trim();
            string _Email        = Email       .Text == null ? "" : Email       .Text.Trim();
            string _Memos        = Memos       .Text == null ? "" : Memos       .Text.Trim();

            // SelectedIndex is -1 when nothing is picked, and that is treated like index 0.
            int _DefaultDueDateOption =  PickerDueDate.SelectedIndex != -1  ? PickerDueDate.SelectedIndex : 0;
            string _DueDate      = DueDate     .Text == null ? "" : DueDate     .Text.Trim();

            // For an edit, the bound CustomerView instance itself is modified, so the page's bound
            // object holds the new values whether or not the server call succeeds.
            _CustomerParameter.Customer = CustomerO == null ? new CustomerView() : CustomerO;
            // The typed day count replaces the stored one only when it parses as an integer: "15"
            // sets 15, while "abc" keeps the existing value. Range checks happen later in
            // VerificationCustomer.
            if (_DueDate != null && _DueDate != "")
            _CustomerParameter.Customer.DefaultDueDate = int.TryParse(_DueDate.Trim(), out int days) ? days : _CustomerParameter.Customer.DefaultDueDate;
            // Only picker indices 1 to 4 are stored; index 0, or no selection, stores null. For
            // example, index 3 stores 3 and index 0 stores null.
            if (_DefaultDueDateOption == 1 || _DefaultDueDateOption == 2 || _DefaultDueDateOption == 3 || _DefaultDueDateOption == 4)
            {
                _CustomerParameter.Customer.DefaultDueDateOption = _DefaultDueDateOption;
            }
            else
            {
                _CustomerParameter.Customer.DefaultDueDateOption = null;
            }

            _CustomerParameter.Customer.Phone = _Phone;
            _CustomerParameter.Customer.CustomerName = _CustomerName;
            _CustomerParameter.Customer.Email = _Email;
            _CustomerParameter.Customer.Memos = _Memos;
            // A new customer gets a fresh Guid, a UTC creation time, empty strings for fields this
            // page does not show, "Australia" as each country, and both address-sharing flags set
            // to true.
            if (CustomerO == null)
            {
                _CustomerParameter.Customer.CustomerID = Guid.NewGuid();
                _CustomerParameter.Customer.BankAccountName = "";
                _CustomerParameter.Customer.BankAccountNumber = "";
                _CustomerParameter.Customer.ABN = "";
                _CustomerParameter.Customer.BSBNumber = "";
                _CustomerParameter.Customer.CreateDate = DateTime.UtcNow;
                _CustomerParameter.Customer.DefaultSalesAccountID = null;
                _CustomerParameter.Customer.DefaultSalesTaxCodeID = null;
                _CustomerParameter.Customer.DefaultSalesDiscount = 0;
                _CustomerParameter.Customer.Fax = "";
                _CustomerParameter.Customer.FirstName = "";
                _CustomerParameter.Customer.IsInactive = false;


                _CustomerParameter.Customer.IsSameAsPostalAddress = true;
                _CustomerParameter.Customer.IsSameAsPhysicalAddress = true;
                _CustomerParameter.Customer.LastName = "";
                _CustomerParameter.Customer.PaymentMemos = "";

                _CustomerParameter.Customer.PhysicalAddress = "";
                _CustomerParameter.Customer.PhysicalAddressLine2 = "";
                _CustomerParameter.Customer.PhysicalCity = "";
                _CustomerParameter.Customer.PhysicalCountry = "Australia";
                _CustomerParameter.Customer.PhysicalPostalCode = "";
                _CustomerParameter.Customer.PhysicalState = "";

                _CustomerParameter.Customer.PostalAddress = "";
                _CustomerParameter.Customer.PostalAddressLine2 = "";
                _CustomerParameter.Customer.PostalCity = "";
                _CustomerParameter.Customer.PostalCountry = "Australia";
                _CustomerParameter.Customer.PostalPostalCode = "";
                _CustomerParameter.Customer.PostalState = "";

                _CustomerParameter.Customer.ShippingAddress = "";
                _CustomerParameter.Customer.ShippingAddressLine2 = "";
                _CustomerParameter.Customer.ShippingCity = "";
                _CustomerParameter.Customer.ShippingCountry = "Australia";
                _CustomerParameter.Customer.ShippingPostalCode = "";
                _CustomerParameter.Customer.ShippingState = "";

                _CustomerParameter.Customer.StatementText = "";
                _CustomerParameter.Customer.Title = "";

            }
            // Validation runs after the customer object has been filled in. When it fails, nothing
            // is posted and VerificationCustomer has already shown its error.
            if (VerificationCustomer())
            {
                ReturnMessage _ReturnMessage = new ReturnMessage();
                if (CustomerO == null)
                {
                    // Both branches post the same parameter shape to the "Sale" controller; only
                    // the action name differs.
                    _ReturnMessage = await new Q6AndroidXamarinClient.Data.ServiceAPI().PostWebApiUrl("Sale", "AddCustomer", _CustomerParameter);
                }
                else
                    _ReturnMessage = await new Q6AndroidXamarinClient.Data.ServiceAPI().PostWebApiUrl("Sale", "EditCustomer", _CustomerParameter);
                if (_ReturnMessage.IsSuccessed)
                {
                    HUDProvider.ShowSuccess("Save Successfully !", 500);
                    // Waiting 500 ms, matching the success HUD duration, lets the message show
                    // before the page is popped.
                    await System.Threading.Tasks.Task.Delay(500);
                    await Navigation.PopAsync();
                    // The message is sent after the pop, with this page as sender and "Customer"
                    // as the argument, for subscribers that reload the customer list.
                    MessagingCenter.Send(this, "CustomerRefreshData", "Customer");
                }
                else
                {
                    HUDProvider.ShowError("Save error: " + _ReturnMessage.Message, 3000);
                }
            }
        }
        /// <summary>
        /// Re-reads the fields on its own and checks them in order: phone, email, name, then due
        /// date and memos. The first failure shows a three-second error and returns false. An empty
        /// phone or email passes, but the trimmed name must not be empty.
        /// </summary>
        public bool VerificationCustomer()
        {
            string _CustomerName = CustomerName.Text == null ? "" : CustomerName.Text.Trim();
            string _Phone = Phone.Text == null ? "" : Phone.Text.Trim();
            string _Email = Email.Text == null ? "" : Email.Text.Trim();
            string _Memos = Memos.Text == null ? "" : Memos.Text.Trim();
            int _DefaultDueDateOption = PickerDueDate.SelectedIndex != -1 ? PickerDueDate.SelectedIndex : 0;
            string _DueDate = DueDate.Text == null ? "" : DueDate.Text.Trim();
            if (!CommonSystem.IsPhone(_Phone) && !CommonSystem.IsMobilePhone(_Phone)
                && _Phone.Length > 0
                )
            {
                HUDProvider.ShowError("Please input correct Phone Number!", 3000);
                return false;
            }
            else if (!CommonSystem.IsEmail(_Email) && _Email.Length > 0)
            {
                HUDProvider.ShowError("Email address must be valid!", 3000);
                return false;
            }
            else if (_CustomerName == null || _CustomerName == "")
            {
                HUDProvider.ShowError("Customer Name can not be empty!", 3000);
                return false;
            }
            else
            {
                // The 1 to 31 day rule applies only to picker options 1 and 4; other options
                // accept any text here.
                if (_DefaultDueDateOption == 1 || _DefaultDueDateOption == 4)
                {
                   // An empty entry passes. "0", "32" or "abc" fail, while "31" passes.
                   if(_DueDate.Length > 0 && (!int.TryParse(_DueDate.Trim(), out int days) || days < 1 || days > 31))
                    {
                        HUDProvider.ShowError("You can only input number between 1 and 31 when you choose  of the following(current) month!", 3000);
                        return false;
                    }
                }
                // The limit counts characters after trimming, so 300 characters plus surrounding
                // spaces still pass.
                if (_Memos.Length > 300)
                {
                    HUDProvider.ShowError("Maximum length you can input here is 300!", 3000);
                    return false;
                }
                else
                    return true;
            }

        }
        async void Call_Clicked(object sender, EventArgs e)
        {
            // This handler checks the untrimmed Text, unlike the save path, so a number with
            // leading spaces can fail here yet pass on save.
            if (string.IsNullOrEmpty(Phone.Text))
            {
                HUDProvider.ShowWarning("The phone number can not be empty", 2000);
                return;
            }
            if (!CommonSystem.IsPhone(Phone.Text) && !CommonSystem.IsMobilePhone(Phone.Text))
            {
                HUDProvider.ShowWarning("The phone number error", 2000);
                return;
            }
            string phoneNumber = Phone.Text.ToString();
            // DisplayAlert resolves to true only when "Yes" is tapped.
            var isShow = await this.DisplayAlert(null, "Would you like to call " + phoneNumber + "?", "Yes", "No");
            System.Diagnostics.Debug.WriteLine("================ isShow: " + isShow.ToString());
            if (isShow)
            {
                var phoneDialer = Plugin.Messaging.CrossMessaging.Current.PhoneDialer;
                // When the device reports it cannot place calls, an error is shown instead of
                // dialing.
                if (phoneDialer.CanMakePhoneCall)
                    phoneDialer.MakePhoneCall(phoneNumber);
                else
                {
                    HUDProvider.ShowError("Please try again later.", 3000);
                }
            }
        }

        /// <summary>
        /// Enables Call only while the phone entry has text. Whitespace alone counts as text, so
        /// the button can be enabled and then still be rejected by Call_Clicked.
        /// </summary>
        private void Phone_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry et = (Entry)sender;
            if (string.IsNullOrEmpty(et.Text))
            {
                Call.IsEnabled = false;
            }
            else
            {
                Call.IsEnabled = true;
            }
        }
    }
}
