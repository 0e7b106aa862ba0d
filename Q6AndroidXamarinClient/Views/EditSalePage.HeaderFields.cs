/*
 * Handles the header fields of the sale edit page. Tapping a field pushes a picker page (image,
 * sale type, date or memo) and passes it a callback. When a value is chosen, the callback writes
 * it to the on-screen label and to viewModel._SaleHeader. All handlers except the sale type one
 * first call IsCustomerEmpty and do nothing when it returns true. Choosing a transaction date runs
 * LoadDueDate, which recomputes the due date from the customer's defaults and can overwrite a due
 * date picked earlier.
 */
using Plugin.Messaging;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    public partial class EditSalePage : ContentPage
    {
        private async void AddImage_Tapped(object sender, EventArgs e)
        {
            if (!IsCustomerEmpty())
            {
                // The picker gets the current bytes so it can start from the existing image. Its
                // callback ignores null, so a null result keeps the previous image and flag.
                AddImagePage addImagePage = new AddImagePage
                {
                    AttachedImageBytes = this.AttachedImageBytes,
                    _SeletedImage = (imageBytes) =>
                    {
                        if (imageBytes != null)
                        {
                            viewModel._SaleHeader.HasLinkedDoc = true;
                            AttachedImageBytes = imageBytes;
                            SetImageInfo(true);
                        }
                    }
                };
                await Navigation.PushAsync(addImagePage);
            }
        }

        /// <summary>
        /// 设置图片信息
        /// </summary>
        /// <param name="isHasImage">是否有图片</param>
        private void SetImageInfo(bool isHasImage)
        {

            // The Minus icon marks an attached image. DeletedImage_Tapped relies on the false
            // branch to restore the Plus icon.
            if (isHasImage)
            {
                addImagePlus.Source = "Minus.png";
                imageName.Text = "Has a linked image!";
            }
            else
            {
                addImagePlus.Source = "Plus.png";
                imageName.Text = "Add an Image";
            }
        }

        private async void SelectedSaleType(object sender, EventArgs e)
        {
            SaleTypePage saleTypePage = new SaleTypePage();
            // The callback updates both the label and the header, so they stay in step.
            saleTypePage._SelectedSaleType = (string selectedType) =>
            {
                SalesTypeValue.Text = selectedType;
                viewModel._SaleHeader.SalesType = selectedType;
            };
            await Navigation.PushAsync(saleTypePage);
        }

        private async void SelectedDueDate(object sender, EventArgs e)
        {
            if (!IsCustomerEmpty())
            {
                DatePage datePage = new DatePage("Due Date");
                // The picker opens on the header's current due date instead of a blank value.
                datePage.SelectedDate = viewModel._SaleHeader.DueDate;
                datePage._DateSelected = (dueDate) =>
                {
                    // The pattern gives a two-digit day, a two-digit month and a four-digit year,
                    // separated by slashes.
                    DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.DueDate = dueDate;
                };
                await Navigation.PushAsync(datePage);
            }
        }

        /// <summary>
        /// 选择交易日期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SelectedTransactionDate(object sender, EventArgs e)
        {
            if (!IsCustomerEmpty())
            {
                DatePage datePage = new DatePage("Transaction Date");
                // The transaction date is preselected the same way as the due date.
                datePage.SelectedDate = viewModel._SaleHeader.TransactionDate;
                datePage._DateSelected = (transactionDate) =>
                {
                    TransactionDateValue.Text = transactionDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.TransactionDate = transactionDate;
                    // This call must follow the assignment above, because LoadDueDate reads
                    // TransactionDate to work out the new due date.
                    LoadDueDate();
                };
                await Navigation.PushAsync(datePage);
            }
        }


        private async void SelectedMemo(object sender, EventArgs e)
        {
            if (!IsCustomerEmpty())
            {
                MemoPage memoPage = new MemoPage();
                // The memo page is seeded with the existing memo so the user edits it rather than
                // retyping it.
                memoPage.MemoText = viewModel._SaleHeader.Memo;
                memoPage._MemoValue = (memoValue) =>
                {
                    entMemoValue.Text = memoValue;
                    viewModel._SaleHeader.Memo = memoValue;
                };
                await Navigation.PushAsync(memoPage);
            }
        }

        private void DeletedSalesDetail(object sender, EventArgs e)
        {
            // The tapped delete image is bound to its row's SalesTransactionsDetailView, so that
            // object is what gets removed from the collection.
            var item = sender as Image;
            viewModel.SalesTransactionsDetail.Remove(item.BindingContext as SalesTransactionsDetailView);
            // This refresh runs before the count check, so the page is updated even when no rows
            // remain.
            SalesDetailPageCallBack();
            // With no rows left, the delete area collapses to zero height. Otherwise the list
            // height is recalculated for the remaining rows.
            if (viewModel.SalesTransactionsDetail.Count == 0)
            {
                deleteItemLayout.HeightRequest = 0;
            }
            else
            {
                SetDetailListViewHeight();
            }
        }

        private void DeletedImage_Tapped(object sender, EventArgs e)
        {
            // Only the bytes and the icon are reset here. The header fields stay as they are.
            AttachedImageBytes = null;
            SetImageInfo(false);
        }

        /// <summary>
        /// 加载DuteDate
        /// </summary>
        private void LoadDueDate()
        {
            // Both customer values are nullable and both are needed. If either is null, the due
            // date is left unchanged.
            if (Customer.DefaultDueDateOption != null && Customer.DefaultDueDate != null)
            {
                // The option is compared against the integer value of each DueDateType member.
                // Each match calls a ProcessingDate helper with the customer's day count and the
                // transaction date, then writes the result to the label and the header. An option
                // matching none of the four branches leaves the due date unchanged.
                if (Customer.DefaultDueDateOption == (int)Common.ProcessingDate.DueDateType.ThefollowingMonthlyDays)
                {
                    // The int cast cannot throw here, because the null check above already ran.
                    DateTime dueDate = Common.ProcessingDate.OfTheFollowingMonth((int)Customer.DefaultDueDate, viewModel._SaleHeader.TransactionDate);
                    DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.DueDate = dueDate;


                }
                else if (Customer.DefaultDueDateOption == (int)Common.ProcessingDate.DueDateType.DaysAfterTheInvoiceDate)
                {
                    DateTime dueDate = Common.ProcessingDate.DaysAfterTheInvoiceDate((int)Customer.DefaultDueDate, viewModel._SaleHeader.TransactionDate);
                    DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.DueDate = dueDate;
                }
                else if (Customer.DefaultDueDateOption == (int)Common.ProcessingDate.DueDateType.DaysAfterTheEndOfTheInvoiceMonth)
                {
                    DateTime dueDate = Common.ProcessingDate.DaysAfterTheEndOfTheInvoiceMonth((int)Customer.DefaultDueDate, viewModel._SaleHeader.TransactionDate);
                    DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.DueDate = dueDate;
                }
                else if (Customer.DefaultDueDateOption == (int)Common.ProcessingDate.DueDateType.MonthlyDaysOfTheCurrentMonth)
                {
                    DateTime dueDate = Common.ProcessingDate.OfTheCurrentMonth((int)Customer.DefaultDueDate, viewModel._SaleHeader.TransactionDate);
                    DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    viewModel._SaleHeader.DueDate = dueDate;
                }
            }

        }

    }
}
