/*
 * Handles the header controls and row deletion on the purchase edit page. Each picker pushes a
 * child page with a callback that writes the chosen value to the on-screen label and to the view
 * model's PurchaseHeaderView, so the display and the stored header stay in step. The due date,
 * transaction date and memo pickers open only when IsSupplierEmpty returns false. Picking a
 * transaction date also recomputes the due date from the supplier's default terms. Deleting a row
 * removes it from PurchasesTransactionsDetail, runs PurchaseDetailPageCallBack, and then either
 * collapses or resizes the detail list area.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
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
    public partial class EditPurchasePage : ContentPage
    {
        private void DeletedMenuItem_Clicked(object sender, EventArgs e)
        {
            // The context menu item must carry the row as its CommandParameter; the explicit cast
            // throws InvalidCastException if it holds anything other than a
            // PurchasesTransactionsDetailView.
            MenuItem m = (MenuItem)sender;
            this.viewModel.PurchasesTransactionsDetail.Remove((PurchasesTransactionsDetailView)m.CommandParameter);
            this.PurchaseDetailPageCallBack();

            // With no rows left, a height of 0 collapses the list area; otherwise the height is
            // recomputed for the rows that remain.
            if (this.viewModel.PurchasesTransactionsDetail.Count == 0)
            {
                this.deleteItemLayout.HeightRequest = 0;

            }
            else
            {
                this.SetDetailListViewHeight();
            }
        }

  

        private async void SelectedPurchasesType_Click(object sender, EventArgs e)
        {

            PurchasesTypePage purchasesTypePage = new PurchasesTypePage
            {
                _SelectedPurchasesType = (selectedType) =>
               {
                   this.PurchasesTypeValue.Text = selectedType;
                   this.viewModel.PurchaseHeaderView.PurchasesType = selectedType;
               }
            };
            await this.Navigation.PushAsync(purchasesTypePage);
        }

        private async void SelectedDueDate(object sender, EventArgs e)
        {
            if (!IsSupplierEmpty())
            {
                DatePage datePage = new DatePage("Due Date")
                {
                    SelectedDate = this.viewModel.PurchaseHeaderView.DueDate,
                    _DateSelected = (dueDate) =>
                    {
                        // The format puts the day before the month: day 5 of month 3 shows as
                        // 05/03 followed by the four-digit year.
                        this.DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                        this.viewModel.PurchaseHeaderView.DueDate = dueDate;
                    }
                };
                await this.Navigation.PushAsync(datePage);
            }

        }

        private async void SelectedTransactionDate(object sender, EventArgs e)
        {
            if (!IsSupplierEmpty())
            {
                DatePage datePage = new DatePage("Transaction Date")
                {
                    SelectedDate = this.viewModel.PurchaseHeaderView.TransactionDate,
                    _DateSelected = (transactionDate) =>
                    {
                        this.TransactionDateValue.Text = transactionDate.ToString("dd/MM/yyyy");
                        this.viewModel.PurchaseHeaderView.TransactionDate = transactionDate;
                        // This runs after TransactionDate is stored because LoadDueDate reads it.
                        // When the supplier has terms, any due date picked earlier is overwritten.
                        LoadDueDate();
                    }
                };

                await this.Navigation.PushAsync(datePage);
            }

        }
        /// <summary>
        /// Derives the due date from the supplier's DefaultDueDateOption and DefaultDueDate,
        /// passing the DefaultDueDate number and the transaction date to the ProcessingDate helper
        /// matching the option. If either supplier value is null, or the option matches none of the
        /// four DueDateOption cases, both the due date and its label stay unchanged.
        /// </summary>
        void LoadDueDate()
        {
            if(this.Supplier.DefaultDueDateOption != null && this.Supplier.DefaultDueDate != null)
            {
                if(this.Supplier.DefaultDueDateOption == (int)DueDateOption.OfTheFollowingMonth)
                {
                    DateTime  dueDate = ProcessingDate.OfTheFollowingMonth((int)this.Supplier.DefaultDueDate, this.viewModel.PurchaseHeaderView.TransactionDate);
                    this.DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    this.viewModel.PurchaseHeaderView.DueDate = dueDate;
                } else if (this.Supplier.DefaultDueDateOption == (int)DueDateOption.DaysAfterTheInvoiceDate)
                {
                    DateTime dueDate = ProcessingDate.DaysAfterTheInvoiceDate((int)this.Supplier.DefaultDueDate, this.viewModel.PurchaseHeaderView.TransactionDate);
                    this.DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    this.viewModel.PurchaseHeaderView.DueDate = dueDate;
                }
                else if (this.Supplier.DefaultDueDateOption == (int)DueDateOption.DaysAfterTheEndOfTheInvoiceMonth)
                {
                    DateTime dueDate = ProcessingDate.DaysAfterTheEndOfTheInvoiceMonth((int)this.Supplier.DefaultDueDate, this.viewModel.PurchaseHeaderView.TransactionDate);
                    this.DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    this.viewModel.PurchaseHeaderView.DueDate = dueDate;
                }
                else if (this.Supplier.DefaultDueDateOption == (int)DueDateOption.OfTheCurrentMonth)
                {
                    DateTime dueDate = ProcessingDate.OfTheCurrentMonth((int)this.Supplier.DefaultDueDate,this.viewModel.PurchaseHeaderView.TransactionDate);
                    this.DueDateValue.Text = dueDate.ToString("dd/MM/yyyy");
                    this.viewModel.PurchaseHeaderView.DueDate = dueDate;
                }
                
            }

        }
      

        private async void SelectedMemo(object sender, EventArgs e)
        {
            if (!IsSupplierEmpty())
            {
                MemoPage memoPage = new MemoPage
                {
                    MemoText = this.viewModel.PurchaseHeaderView.Memo,
                    _MemoValue = (memoValue) =>
                    {
                        this.entMemoValue.Text = memoValue;
                        this.viewModel.PurchaseHeaderView.Memo = memoValue;
                    }
                };
                await this.Navigation.PushAsync(memoPage);
            }


        }
    
        private void DeletedPurchasesDetail(object sender, EventArgs e)
        {
            // Same removal as the context menu path, but the row is taken from the tapped image's
            // BindingContext.
            Image m = (sender as Image);
            this.viewModel.PurchasesTransactionsDetail.Remove(m.BindingContext as PurchasesTransactionsDetailView);
            this.PurchaseDetailPageCallBack();
            // Collapse the area when empty, otherwise resize it to fit the rows that remain.
            if (this.viewModel.PurchasesTransactionsDetail.Count == 0)
            {
                this.deleteItemLayout.HeightRequest = 0;

            }
            else
            {
                this.SetDetailListViewHeight();
            }
        }
       

        private void DeletedImage_Tapped(object sender, EventArgs e)
        {
            // Drops the attached image bytes before SetImageInfo(false) is called, so the
            // attachment is gone by the time the image info is refreshed.
            AttachedImageBytes = null;
            SetImageInfo(false);
        }
    }
}
