/*
 * Edits a supplier bound to the page, or creates one when nothing usable is bound, and submits it
 * to the web API. The constructor loads the XAML and then builds a custom top bar whose right
 * button runs Save_Clicked. Save copies the trimmed entry values onto the bound SupplierView, or
 * onto a fresh one with defaults. It then runs VerificationSupplier and posts to AddSupplier or
 * EditSupplier. On success it pops the page and broadcasts "SupplierRefreshData" so listeners can
 * reload. The phone region dials the entered number, and the Call button is enabled only while the
 * Phone entry has text.
 */
using Acr.UserDialogs;
using System;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using System.Net.Http;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Data;
using Q6AndroidXamarinClient.Models;
using Plugin.Messaging;


namespace Q6AndroidXamarinClient.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSupplierPage : ContentPage
    {
        public EditSupplierPage()
		{
			InitializeComponent();
			// This must run after InitializeComponent, because it inserts into the XAML-defined
			// toolBar layout, which does not exist before then.
			setToolBar();
        }

        private void setToolBar()
        {
            NavigationBar toolbar = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBackRight, NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Edit Supplier",
                TitleColor = Color.White,
                TitleSize = 20,
            };
            toolbar.BtnBack.Text = "Cancel";
            toolbar.BtnBack.TextColor = Color.White;
            toolbar.BtnRight.Text = "Save";
            toolbar.BtnRight.TextColor = Color.White;
            // In this file only the right-hand button gets a handler; the back button only has its
            // text and colour set.
            toolbar.BtnRight.Click += Save_Clicked;
            // Inserting at index 0 places the bar ahead of any children the toolBar layout already
            // declares.
            this.toolBar.Children.Insert(0, toolbar);
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            this.SupplierName.Unfocus();//check if the soft keyboard has been hidden.
            this.Phone.Unfocus();
            this.Email.Unfocus();
            this.DueDate.Unfocus();
            this.Memos.Unfocus();

            HUDProvider.ShowLoading("Saving Supplier");

            // The "as" cast yields null when the BindingContext is missing or is not a
            // SupplierView, and every later branch treats null as "create new".
            SupplierView OldSupplier = this.BindingContext as SupplierView;

            //Initial a SupplierParameter to setting the parameter and submit to Web API to add a supplier
            SupplierParameter _SupplierParameter = new SupplierParameter();

            // The credentials and token come from static App values and travel inside every add or
            // edit request.
            _SupplierParameter.LoginDetail.CompanyID = App.CompanyID;
            _SupplierParameter.LoginDetail.Email = App.Email;
            _SupplierParameter.LoginDetail.Password = App.Password;
            _SupplierParameter.LoginDetail.WebApiTOKEN = App.WebApiTOKEN;

            // A null entry text becomes "", so later length and equality checks never see null.
            string _SupplierName = SupplierName.Text != null ? SupplierName.Text.Trim() : "";
            string _Phone = Phone.Text != null ? Phone.Text.Trim() : "";
            string _Email = Email.Text != null ? Email.Text.Trim() : "";
            string _Memos = Memos.Text != null ? Memos.Text.Trim() : "";
            // A SelectedIndex of -1, meaning nothing is picked, is folded into 0, which the check
            // below turns into a null option.
            int _DefaultDueDateOption = PickerDueDate.SelectedIndex != -1 ? PickerDueDate.SelectedIndex : 0;
            string _DueDate = DueDate.Text != null ? DueDate.Text.Trim() : "";

            // An existing supplier is changed in place before validation and before the server
            // call, so the edits stay on that object even if either one fails.
            _SupplierParameter.Supplier = OldSupplier == null ? new SupplierView() : OldSupplier;

            if (_DueDate != null && _DueDate.Trim() != "")
            {
                // A non-numeric entry keeps the previous value: "15" sets 15, while "abc" leaves
                // DefaultDueDate unchanged. An empty entry also skips the assignment.
                _SupplierParameter.Supplier.DefaultDueDate = int.TryParse(_DueDate.Trim(), out int days) ? days : _SupplierParameter.Supplier.DefaultDueDate;
            }
            
            // Only picker indexes 1 to 4 are stored. For example, index 3 stores 3, while index 0
            // stores null.
            if (_DefaultDueDateOption == 1 || _DefaultDueDateOption == 2 || _DefaultDueDateOption == 3 || _DefaultDueDateOption == 4)
                _SupplierParameter.Supplier.DefaultDueDateOption = _DefaultDueDateOption;
            else
                _SupplierParameter.Supplier.DefaultDueDateOption = null;

            _SupplierParameter.Supplier.Phone = _Phone;
            _SupplierParameter.Supplier.SupplierName = _SupplierName;
            _SupplierParameter.Supplier.Email = _Email;
            _SupplierParameter.Supplier.Memos = _Memos;

            if (OldSupplier == null)
            {
                // A new supplier gets its ID from the client. Every field not on this page is
                // filled explicitly: empty strings, null account and tax codes, the countries, and
                // a UTC create date.
                _SupplierParameter.Supplier.SupplierID = Guid.NewGuid();
                _SupplierParameter.Supplier.ABN = "";
                _SupplierParameter.Supplier.BankAccountName = "";
                _SupplierParameter.Supplier.BankAccountNumber = "";
                _SupplierParameter.Supplier.BSBNumber = "";
                _SupplierParameter.Supplier.CreateDate = DateTime.UtcNow;
                _SupplierParameter.Supplier.DefaultPurchasesAccountID = null;
                _SupplierParameter.Supplier.DefaultPurchasesTaxCodeID = null;
                _SupplierParameter.Supplier.DefaultPurchasesAccountNameWithAccountNo = null;
                _SupplierParameter.Supplier.Fax = "";
                _SupplierParameter.Supplier.Mobile = "";
                _SupplierParameter.Supplier.FirstName = "";
                _SupplierParameter.Supplier.IsInactive = false;
                _SupplierParameter.Supplier.IsSameAsPostalAddress = true;
                _SupplierParameter.Supplier.IsSameAsPhysicalAddress = true;
                _SupplierParameter.Supplier.LastName = "";
                _SupplierParameter.Supplier.PaymentMemos = "";
                _SupplierParameter.Supplier.PhysicalAddress = "";
                _SupplierParameter.Supplier.PhysicalAddressLine2 = "";
                _SupplierParameter.Supplier.PhysicalCity = "";
                _SupplierParameter.Supplier.PhysicalCountry = "Australia";
                _SupplierParameter.Supplier.PhysicalState = "";
                _SupplierParameter.Supplier.PostalAddress = "";
                _SupplierParameter.Supplier.PostalAddressLine2 = "";
                _SupplierParameter.Supplier.PostalCity = "";
                _SupplierParameter.Supplier.PostalState = "";
                _SupplierParameter.Supplier.PostalPostalCode = "";
                _SupplierParameter.Supplier.PostalCountry = "Australia";
                _SupplierParameter.Supplier.ShippingAddress = "";
                _SupplierParameter.Supplier.ShippingAddressLine2 = "";
                _SupplierParameter.Supplier.ShippingCity = "";
                _SupplierParameter.Supplier.ShippingState = "";
                _SupplierParameter.Supplier.ShippingPostalCode = "";
                _SupplierParameter.Supplier.ShippingCountry = "Australia";
                _SupplierParameter.Supplier.Title = "";
                _SupplierParameter.Supplier.StatementText = "";
                _SupplierParameter.Supplier.PhysicalPostalCode = "";

            }

            // Validation reads the controls again rather than the values already copied into
            // _SupplierParameter. If it fails, no request is sent.
            if (VerificationSupplier())
            {
                ReturnMessage _ReturnMessage = new ReturnMessage();

                // The same payload goes to the "Purchase" controller; only the action name differs
                // between a new and an existing supplier.
                if (OldSupplier == null)
                    _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Purchase", "AddSupplier", _SupplierParameter);
                else
                    _ReturnMessage = await new ServiceAPI().PostWebApiUrl("Purchase", "EditSupplier", _SupplierParameter);


                if (_ReturnMessage.IsSuccessed)
                {
                    // The 500 ms success HUD and the 500 ms delay below match, so the page closes
                    // as the message ends.
                    HUDProvider.ShowSuccess("Save Successfully !", 500);

                    //end loading
                    await Task.Delay(500);
                    // The refresh message is sent after the pop completes, with this page as
                    // sender and "Supplier" as the argument.
                    await this.Navigation.PopAsync();

                    //发消息给主页面刷行界面
                    MessagingCenter.Send(this, "SupplierRefreshData", "Supplier");
                }
                else
                {
                    // On failure the page stays open with the entered values, and the server's
                    // message is shown.
                    HUDProvider.ShowError("Save error: " + _ReturnMessage.Message);
                }
           
                
            }
            

        }

        /// <summary>
        /// Checks run in a fixed order, and each failure shows one error and returns false. An
        /// empty phone or email is allowed, but a non-empty one must match the CommonSystem
        /// patterns. The name is required. The memo check sits outside the else-if chain, so it
        /// runs whenever the earlier checks pass.
        /// </summary>
        public bool VerificationSupplier()
        {

            string _SupplierName = SupplierName.Text != null ? SupplierName.Text.Trim() : "";
            string _Phone = Phone.Text != null ? Phone.Text.Trim() : "";
            string _Email = Email.Text != null ? Email.Text.Trim() : "";
            string _Memos = Memos.Text != null ? Memos.Text.Trim() : "";
            int _DefaultDueDateOption = PickerDueDate.SelectedIndex != -1 ? PickerDueDate.SelectedIndex : 0;
            string _DueDate = DueDate.Text != null ? DueDate.Text.Trim() : "";

            if (_Phone != null && _Phone.Length > 0 && !CommonSystem.IsPhone(_Phone) && !CommonSystem.IsMobilePhone(_Phone))
            {
                HUDProvider.ShowError("Please input correct Phone Number!");
                return false;
            }
            else if (_Email != null && _Email.Length > 0 && !CommonSystem.IsEmail(_Email))
            {
                HUDProvider.ShowError("Email address must be valid!");
                return false;
            }
            else if (_SupplierName == null || _SupplierName == "")
            {
                HUDProvider.ShowError("Supplier Name can not be empty!");
                return false;
            }
            else if (_DefaultDueDateOption == 1 || _DefaultDueDateOption == 4)
            {
                // This only applies to picker options 1 and 4, and an empty entry passes. For
                // example, "31" passes, while "0", "32" and "x" fail.
                if (_DueDate.Length > 0 && (!int.TryParse(_DueDate, out int days) || days < 1 || days > 31))
                {
                    HUDProvider.ShowError("You can only input number between 1 and 31 when you choose  of the following(current) month!");
                    return false;
                }
            }

            // The 300-character limit is measured on the trimmed memo.
            if (_Memos != null && _Memos.Length > 300)
            {
                HUDProvider.ShowError("Maximum length you can input here is 300!");
                return false;
            }

            return true;
        }

        #region Phone Call

        /// <summary>
        /// This calls ToString on Phone.Text directly, depending on Phone_TextChanged to keep the
        /// Call button disabled while the text is empty. Unlike Save, it uses the untrimmed text.
        /// </summary>
        public async void PhoneCall_Clicked(object sender, EventArgs e)
        {
            string phoneNumber = Phone.Text.ToString();
            // This uses the same two format checks as VerificationSupplier, so a number accepted
            // on save is also dialable here.
            if (!CommonSystem.IsPhone(this.Phone.Text) && !CommonSystem.IsMobilePhone(this.Phone.Text))
            {
                HUDProvider.ShowWarning("The phone number error", 2000);
                return;
            }
            // The call is placed only after the user answers "Yes"; "No" simply returns.
            bool isShow = await DisplayAlert(null, "Would you like to call " + phoneNumber + "?", "Yes", "No");


            if (isShow)
            {

                var phoneDialer = CrossMessaging.Current.PhoneDialer;

                // When the platform dialer reports it cannot call, the user gets an error and no
                // dial attempt is made.
                if (phoneDialer.CanMakePhoneCall)
                {
                    phoneDialer.MakePhoneCall(phoneNumber);
                }
                else
                {
                    HUDProvider.ShowError("Please try again later.");
                }
            }
        }

        /// <summary>
        /// This keeps the Call button's enabled state in step with whether the Phone entry has any
        /// text, where whitespace alone counts as text.
        /// </summary>
        void Phone_TextChanged(Object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (!string.IsNullOrEmpty(entry.Text))
            {
                Call.IsEnabled = true;
            }
            else
            {
                Call.IsEnabled = false;
            }

        }

        #endregion
    }
}
