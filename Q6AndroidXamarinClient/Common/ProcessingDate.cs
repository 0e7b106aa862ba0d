using System;

namespace Q6AndroidXamarinClient.Common
{
    // The due-date terms of a customer or supplier; the values match the
    // index of the due-date Picker (DefaultDueDateOption).
    public enum DueDateOption
    {
        OfTheFollowingMonth = 1,
        DaysAfterTheInvoiceDate = 2,
        DaysAfterTheEndOfTheInvoiceMonth = 3,
        OfTheCurrentMonth = 4
    }

    public static class ProcessingDate
    {
        /// <summary>
        /// The values equal those of DueDateOption (1-4), so casting between the two keeps the
        /// meaning.
        /// </summary>
        public enum DueDateType
        {
            ThefollowingMonthlyDays = 1,
            DaysAfterTheInvoiceDate = 2,
            DaysAfterTheEndOfTheInvoiceMonth = 3,
            MonthlyDaysOfTheCurrentMonth = 4
        }

        #region Due Date

        // Day N of the month after the given date
        public static DateTime OfTheFollowingMonth(int day, DateTime date)
        {
            // AddMonths clamps, and only the year and month are used. Day 31 from mid-January of a
            // non-leap year gives February 28.
            DateTime nextMonth = date.AddMonths(1);
            return DayOfMonth(nextMonth.Year, nextMonth.Month, day);
        }

        // N days after the invoice date
        public static DateTime DaysAfterTheInvoiceDate(int days, DateTime invoiceDate)
        {
            // Date drops the time of day. A negative count moves the date earlier.
            return invoiceDate.Date.AddDays(days);
        }

        // N days after the last day of the invoice month
        public static DateTime DaysAfterTheEndOfTheInvoiceMonth(int days, DateTime invoiceDate)
        {
            // For example, an invoice in April with 10 days gives May 10.
            DateTime endOfMonth = DayOfMonth(invoiceDate.Year, invoiceDate.Month, DateTime.DaysInMonth(invoiceDate.Year, invoiceDate.Month));
            return endOfMonth.AddDays(days);
        }

        // Day N of the invoice month
        public static DateTime OfTheCurrentMonth(int day, DateTime invoiceDate)
        {
            return DayOfMonth(invoiceDate.Year, invoiceDate.Month, day);
        }

        // A day beyond the month's length (or below 1) is kept within the month
        private static DateTime DayOfMonth(int year, int month, int day)
        {
            int lastDay = DateTime.DaysInMonth(year, month);
            // Day 31 in April gives the 30th, and day 0 gives the 1st. The result is always at
            // midnight.
            return new DateTime(year, month, Math.Min(Math.Max(day, 1), lastDay));
        }

        #endregion
    }
}
