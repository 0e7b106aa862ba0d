/*
 * Drives the sales screens through AppHarness in the same way as the purchase tests. Here the
 * helpers find a tappable row by the label text inside it and confirm pages with the navigation
 * bar's right button. The tests sign in, create or open sales, and check both what the pages show
 * and the sale records in app.Server.Data, which are read and changed under its Gate lock. One
 * test calls ProcessingDate's term methods directly. Another makes a page request unreachable to
 * show that the next scroll asks for that page again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media;
using SkiaSharp;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    /// <summary>
    /// The counts below come from the data each new harness starts with: 25 sales shown 20 per
    /// page, and 19 customers shown 15 per page.
    /// </summary>
    public class SalesTests
    {
        /// <summary>
        /// Returns the signed-in harness for the test to dispose with await using; the tests then
        /// wait for the sale list page.
        /// </summary>
        static AppHarness SignedIn()
        {
            var app = new AppHarness();
            app.SignIn();
            return app;
        }

        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
        /// <summary>
        /// Collects the non-null label texts in tree order, which is how a cell's visible text is
        /// compared.
        /// </summary>
        static IEnumerable<string> Texts(Element e) => All(e).OfType<Label>().Where(l => l.Text != null).Select(l => l.Text);
        static string L(Page page, string name) => Field<Label>(page, name).Text;
        static (string, string) Totals(Page sale) => (L(sale, "entSubTotal"), L(sale, "entTotal"));
        static InfiniteListView List(Page page, string name) => Field<InfiniteListView>(page, name);
        /// <summary>
        /// A grouped source is flattened only when an item is itself an IEnumerable&lt;T&gt;; other
        /// items are kept and then filtered to T.
        /// </summary>
        static List<T> Items<T>(ListView list) => ((IEnumerable)list.ItemsSource).Cast<object>()
            .SelectMany(x => x is IEnumerable<T> g ? g.Cast<object>() : new[] { x }).OfType<T>().ToList();
        static List<SalesTransactionsListView> Rows(Page page) => Items<SalesTransactionsListView>(List(page, "SaleList"));

        static void Tap(Page from, string text)
        {
            // All yields a view before its children, so Last picks the innermost tappable view
            // whose labels include the text.
            var row = All(from).OfType<View>().Last(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Texts(v).Contains(text));
            OnMainThread(() => row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row));
        }
        /// <summary>
        /// Unlike the purchase helper, this does not exclude the starting page from the wait.
        /// </summary>
        static T Open<T>(Page from, string text) where T : Page { Tap(from, text); return WaitForPage<T>(); }
        static void Right(Page page) => OnMainThread(All(page).OfType<NavigationBar>().First().BtnRight.SendTap);
        /// <summary>
        /// Waits until a matching item has loaded, then selects it on the main thread.
        /// </summary>
        static void Pick<T>(ListView list, Func<T, bool> which) where T : class { T item = WaitFor(() => Items<T>(list).FirstOrDefault(which)); OnMainThread(() => list.SelectedItem = item); }
        /// <summary>
        /// The placeholder check shows that typing hid it before the right button confirms the
        /// text.
        /// </summary>
        static void Write<T>(Page from, string row, string text) where T : Page
        {
            var p = Open<T>(from, row);
            Type(Field<Editor>(p, "descEditor"), text);
            Assert.False(Field<Label>(p, "descPlaceholder").IsVisible);
            Right(p);
        }

        /// <summary>
        /// Waits for the first 20 sales to load before the list's right button opens a blank sale.
        /// </summary>
        static EditSalePage NewSale()
        {
            var list = WaitForPage<SaleListPage>();
            WaitUntil(() => Rows(list).Count == 20, "list");
            Right(list);
            return WaitForPage<EditSalePage>();
        }

        /// <summary>
        /// Picking a customer closes the picker; the method waits for the sale page to be current
        /// again.
        /// </summary>
        static void Choose(EditSalePage sale, string customer)
        {
            Pick<CustomerView>(List(Open<SelectCustomerListPage>(sale, "Customer"), "CustomerListView"), c => c.CustomerName == customer);
            WaitForPage<EditSalePage>();
        }

        /// <summary>
        /// The choose action picks an item or account and anything else the line needs; the price
        /// is typed before the quantity when given, and the right button confirms the line.
        /// </summary>
        static void AddLine(EditSalePage sale, Action<SaleDetailDataLinePage> choose, string quantity, string price = null)
        {
            var line = Open<SaleDetailDataLinePage>(sale, "Add an Item");
            choose(line);
            WaitForPage<SaleDetailDataLinePage>();
            if (price != null) Type(Field<Entry>(line, "unitPriceEntry"), price);
            Type(Field<Entry>(line, "quantityEntry"), quantity);
            Right(line);
            WaitForPage<EditSalePage>();
        }

        static void Item(SaleDetailDataLinePage line, string name) =>
            Pick<InventoryView>(List(Open<InventoryListPage>(line, "Inventory"), "inventoryListView"), i => i.InventoryName == name);

        /// <summary>
        /// Sets the date on the page opened from the named row; the caller then reads the sale
        /// page.
        /// </summary>
        static void Date(EditSalePage sale, string row, DateTime date) { var page = Open<DatePage>(sale, row); OnMainThread(() => Field<DatePicker>(page, "datePick").Date = date); }

        [Fact]
        public async Task SaleListShowsRefreshesPagesAndSearches()
        {
            await using var app = SignedIn();
            var page = WaitForPage<SaleListPage>();
            var list = List(page, "SaleList");
            WaitUntil(() => Rows(page).Count == 20, "first page");
            // The first row is the newest sale: renaming the last stored sale's memo below changes
            // Rows[0] after a refresh.
            Assert.Equal(new[] { "Redfern Removals", "06/12/2026", "Job 124 for Redfern Removals", "154.00" }, Texts(list.CreateCellFor(Rows(page)[0])));
            lock (app.Server.Data.Gate) app.Server.Data.Sales.Last().Header["Memo"] = "Renamed job";
            OnMainThread(list.BeginRefresh);
            WaitUntil(() => Rows(page)[0].Memo == "Renamed job", "refresh");
            // CellAppearing on the last row asks for the next page: 20 + 5 gives all 25 sales.
            OnMainThread(() => list.SendCellAppearing(Rows(page).Last()));
            WaitUntil(() => Rows(page).Count == 25, "second page");
            OnMainThread(() => Field<SearchBar>(page, "searchBar").Text = "Acme");
            WaitUntil(() => Rows(page).Count == 2 && Rows(page).All(r => r.CustomerName == "Acme Pty Ltd"), "search");
        }

        [Fact]
        public async Task NewSaleIsBuiltAndSaved()
        {
            await using var app = SignedIn();
            var sale = NewSale();
            Assert.Equal("Invoice", L(sale, "SalesTypeValue"));
            // Selecting Order in the type list returns to the sale, which now shows Order instead
            // of the default Invoice.
            Pick<string>(Field<ListView>(Open<SaleTypePage>(sale, "SalesType"), "SaleType"), t => t == "Order");
            Assert.Equal("Order", L(sale, "SalesTypeValue"));

            var customers = Open<SelectCustomerListPage>(sale, "Customer");
            var list = List(customers, "CustomerListView");
            // The first page holds 15 customers and scrolling brings 19; a lower-case search still
            // finds Acme Pty Ltd.
            WaitUntil(() => Items<CustomerView>(list).Count == 15, "customers");
            OnMainThread(() => list.SendCellAppearing(Items<CustomerView>(list).Last()));
            WaitUntil(() => Items<CustomerView>(list).Count == 19, "more customers");
            OnMainThread(() => Field<SearchBar>(customers, "searchBar").Text = "acme");
            WaitUntil(() => Items<CustomerView>(list).Count == 1, "search customers");
            Pick<CustomerView>(list, c => c.CustomerName == "Acme Pty Ltd");
            WaitForPage<EditSalePage>();
            // Acme's terms are 30 days after the invoice date: today + 30 at first, then 1 Dec
            // 2026 + 30 = 31 Dec 2026; a due date set by hand is kept.
            Assert.Equal(DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), L(sale, "DueDateValue"));
            Date(sale, "Transaction Date", new DateTime(2026, 12, 1));
            Assert.Equal("31/12/2026", L(sale, "DueDateValue"));
            Date(sale, "Due Date", new DateTime(2027, 1, 15));
            Assert.Equal("15/01/2027", L(sale, "DueDateValue"));

            // Worked totals: Installation is 2 × 220 = 440 with tax (400 without), Call-out is 55
            // under EXP with no tax, and Blue Widget is 27.50 with tax (25 without). Subtotal 400
            // + 55 + 25 = 480.00, total 440 + 55 + 27.50 = 522.50.
            AddLine(sale, l => Item(l, "Installation"), "2");
            AddLine(sale, l =>
            {
                Pick<AccountViewList>(List(Open<AccountListPage>(l, "Account"), "accountListView"), a => a.AccountName == "Sales - Services");
                Write<DetailDataLineDescriptionPage>(WaitForPage<SaleDetailDataLinePage>(), "Description", " Call-out ");
                Pick<TaxCodeView>(List(Open<TaxCodePayTaxListPage>(WaitForPage<SaleDetailDataLinePage>(), "Tax"), "PayTaxListView"), t => t.TaxCodeName == "EXP");
            }, "1", "55");
            AddLine(sale, l => Item(l, "Blue Widget"), "1");
            Assert.Equal(("480.00", "522.50"), Totals(sale));
            var lines = List(sale, "SaleDetailListView");
            // Tapping the gesture image in the third line's cell removes Blue Widget, taking 25.00
            // and 27.50 off the totals.
            var minus = All(lines.CreateCellFor(Items<SalesTransactionsDetailView>(lines)[2])).OfType<Image>().First(i => i.GestureRecognizers.Any());
            OnMainThread(() => minus.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(minus));
            Assert.Equal(("455.00", "495.00"), Totals(sale));

            // The memo is shown and stored trimmed.
            Write<MemoPage>(sale, "Memo", "  Fit-out  ");
            Assert.Equal("Fit-out", L(sale, "entMemoValue"));
            // A 1300 × 500 PNG is written to the app's data folder as the photo; the stored image
            // decodes at 650 × 250, half each side.
            CrossMedia.PhotoFile = Path.Combine(Android.App.Application.DataFolder, "photo.png");
            using (var bitmap = new SKBitmap(1300, 500)) File.WriteAllBytes(CrossMedia.PhotoFile, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            var image = Open<AddImagePage>(sale, "Add an Image");
            OnMainThread(Field<Button>(image, "PhotoButton").SendClicked);
            WaitUntil(() => Field<byte[]>(image, "ImageBytes") != null, "photo");
            Right(image);
            WaitUntil(() => L(sale, "imageName") == "Has a linked image!", "image");

            Right(sale);
            // Saving returns to the list, where the new sale shows its trimmed memo and the 495
            // total.
            WaitUntil(() => CurrentPage is SaleListPage sales && Rows(sales).Any(r => r.Memo == "Fit-out" && r.TotalAmount == 495m), "new sale listed");
            lock (app.Server.Data.Gate)
            {
                var saved = app.Server.Data.Sales.Last();
                // The new sale is the last stored one; dates are compared on their yyyy-MM-dd
                // part.
                Assert.Equal("Order 2027-01-15 2026-12-01", $"{saved.Header["SalesType"]} {saved.Header["DueDate"].ToString()[..10]} {saved.Header["TransactionDate"].ToString()[..10]}");
                // Description and InventoryName are joined, so the item line shows its name and
                // the account line its trimmed description; Blue Widget is gone.
                Assert.Equal(new[] { "Installation:440", "Call-out:55" }, saved.Lines.Select(l => $"{l["Description"]}{l["InventoryName"]}:{(decimal)l["Amount"]:0.##}"));
                using var stored = SKBitmap.Decode(Convert.FromBase64String((string)saved.Header["LinkDocumentFile"]));
                Assert.Equal((650, 250), (stored.Width, stored.Height));
            }
        }

        [Fact]
        public async Task SaleIsOpenedEditedAndSaved()
        {
            await using var app = SignedIn();
            var page = WaitForPage<SaleListPage>();
            WaitUntil(() => Rows(page).Count == 20, "list");
            var photo = new byte[] { 1, 2, 3 };
            // The last stored sale is the first row, so giving it an uploaded-document ID and
            // image data makes it load with a linked image.
            lock (app.Server.Data.Gate)
                (app.Server.Data.Sales.Last().Header["UploadedDocumentsID"], app.Server.Data.Sales.Last().Header["LinkDocumentFile"]) = (Guid.NewGuid().ToString(), Convert.ToBase64String(photo));
            OnMainThread(() => List(page, "SaleList").SelectedItem = Rows(page)[0]);
            var sale = WaitForPage<EditSalePage>();
            WaitUntil(() => L(sale, "entCustomer") == "Redfern Removals", "sale loaded");
            Assert.Equal(new[] { "Order", "13/12/2026", "06/12/2026", "149.00", "154.00", "Job 124 for Redfern Removals", "Has a linked image!" },
                new[] { "SalesTypeValue", "DueDateValue", "TransactionDateValue", "entSubTotal", "entTotal", "entMemoValue", "imageName" }.Select(n => L(sale, n)));
            var lines = List(sale, "SaleDetailListView");
            // Picking Consulting Hour on the call-out line shows its 165.0000 price, but leaving
            // with the back button drops that change; the line is then reopened and only its
            // quantity is edited.
            OnMainThread(() => lines.SelectedItem = Items<SalesTransactionsDetailView>(lines).Single(l => l.Description == "Call-out fee"));
            Item(WaitForPage<SaleDetailDataLinePage>(), "Consulting Hour");
            Assert.Equal("165.0000", Field<Entry>(WaitForPage<SaleDetailDataLinePage>(), "unitPriceEntry").Text);
            OnMainThread(All(CurrentPage).OfType<NavigationBar>().First().BtnBack.SendTap);
            WaitForPage<EditSalePage>();
            OnMainThread(() => lines.SelectedItem = Items<SalesTransactionsDetailView>(lines).Single(l => l.Description == "Call-out fee"));
            var line = WaitForPage<SaleDetailDataLinePage>();
            Type(Field<Entry>(line, "quantityEntry"), "2");
            Right(line);
            WaitForPage<EditSalePage>();
            // Call-out at quantity 2 adds 50.00 to the subtotal and 55.00 to the total (149/154
            // becomes 199/209).
            Assert.Equal(("199.00", "209.00"), Totals(sale));
            Write<MemoPage>(sale, "Memo", "Moved job");
            Right(WaitForPage<EditSalePage>());
            WaitUntil(() => CurrentPage is SaleListPage sales && Rows(sales)[0] is { Memo: "Moved job", TotalAmount: 209m }, "edited sale listed");
            lock (app.Server.Data.Gate)
            {
                var saved = app.Server.Data.Sales.Last();
                // The saved lines' quantities are 1 and 2 in order, and the image data is kept.
                Assert.Equal(new[] { 1m, 2m }, saved.Lines.Select(l => (decimal)l["Quantity"]));
                Assert.Equal(photo, Convert.FromBase64String((string)saved.Header["LinkDocumentFile"]));
                // The second-to-last stored sale is made tax-exclusive before Jetty Joinery's sale
                // is opened.
                app.Server.Data.Sales[^2].Header["TaxInclusive"] = false;
            }
            OnMainThread(() => List(page, "SaleList").SelectedItem = Rows(page).Single(r => r.CustomerName == "Jetty Joinery"));
            sale = WaitForPage<EditSalePage>();
            WaitUntil(() => L(sale, "entCustomer") == "Jetty Joinery", "tax-exclusive sale loaded");
            lines = List(sale, "SaleDetailListView");
            OnMainThread(() => lines.SelectedItem = Items<SalesTransactionsDetailView>(lines).Single());
            Item(WaitForPage<SaleDetailDataLinePage>(), "Blue Widget");
            // On this tax-exclusive sale Blue Widget's price shows 25.0000, the figure without
            // tax; in NewSaleIsBuiltAndSaved the same item added 27.50 to the total.
            Assert.Equal("25.0000", Field<Entry>(WaitForPage<SaleDetailDataLinePage>(), "unitPriceEntry").Text);
        }

        [Fact]
        public async Task SaveRefusesASaleWithoutLinesOrCustomer()
        {
            await using var app = SignedIn();
            var sale = NewSale();
            Right(sale);
            WaitForLine("alert: Information message:  | You need to add at least one data line");
            // Adding a line before a customer is chosen is refused with a toast.
            Tap(sale, "Add an Item");
            WaitForLine("toast: The Customer must be selected");
            Choose(sale, "Acme Pty Ltd");
            // Cleared so the next wait needs a new alert rather than the one raised above.
            StandIn.Clear();
            Right(sale);
            WaitForLine("You need to add at least one data line");
            AddLine(sale, l => Item(l, "Installation"), "1");
            // A due date a day before today's transaction date is refused, and the stored count
            // stays at 25.
            Date(sale, "Due Date", DateTime.Today.AddDays(-1));
            Right(WaitForPage<EditSalePage>());
            WaitForLine("toast: Due date can not be earlier");
            lock (app.Server.Data.Gate) Assert.Equal(25, app.Server.Data.Sales.Count);
        }

        [Fact]
        public void DueDatesFollowTheCustomersTerms()
        {
            // Each term method keeps only the date part: inputs at 9 a.m. give results at
            // midnight.
            DateTime d(int y, int m, int day) => new DateTime(y, m, day);
            // The 31st of the month after January 2027 is clamped to 28 February.
            Assert.Equal(d(2027, 2, 28), ProcessingDate.OfTheFollowingMonth(31, d(2027, 1, 15).AddHours(9)));
            // 1 Dec + 30 days = 31 Dec.
            Assert.Equal(d(2026, 12, 31), ProcessingDate.DaysAfterTheInvoiceDate(30, d(2026, 12, 1).AddHours(9)));
            // The end of December plus 7 days is 7 January.
            Assert.Equal(d(2027, 1, 7), ProcessingDate.DaysAfterTheEndOfTheInvoiceMonth(7, d(2026, 12, 10)));
            // The 31st is clamped to 28 February, while the 20th falls inside the month.
            Assert.Equal(d(2026, 2, 28), ProcessingDate.OfTheCurrentMonth(31, d(2026, 2, 3)));
            Assert.Equal(d(2026, 2, 20), ProcessingDate.OfTheCurrentMonth(20, d(2026, 2, 3)));
        }

        // A page of items or tax codes that fails to load is asked for again on the next scroll.
        [Fact]
        public async Task AFailedPageOfItemsOrTaxCodesIsLoadedOnTheNextScroll()
        {
            await using var app = SignedIn();
            lock (app.Server.Data.Gate)
                for (int i = 0; i < 12; i++)
                {
                    // The 12 extra items and tax codes get new IDs and names, so both lists need a
                    // second page.
                    var item = app.Server.Data.Items[0].DeepClone().AsObject();
                    (item["InventoryID"], item["InventoryName"]) = (Guid.NewGuid().ToString(), "Zeta Item " + i);
                    app.Server.Data.Items.Add(item);
                    var tax = app.Server.Data.TaxCodes[0].DeepClone().AsObject();
                    (tax["TaxCodeID"], tax["TaxCodeName"], tax["SortNo"]) = (Guid.NewGuid().ToString(), "Z" + i, 10 + i);
                    app.Server.Data.TaxCodes.Add(tax);
                }
            var sale = NewSale();
            Choose(sale, "Acme Pty Ltd");
            var line = Open<SaleDetailDataLinePage>(sale, "Add an Item");
            // Waits for the first page of 15, makes the first scroll's request unreachable, then
            // scrolls again and expects the list to reach count.
            void Scroll<T>(ListView list, int count)
            {
                WaitUntil(() => Items<T>(list).Count == 15, typeof(T).Name);
                Unreachable(() => OnMainThread(() => list.SendCellAppearing(Items<T>(list).Last())));
                OnMainThread(() => list.SendCellAppearing(Items<T>(list).Last()));
                WaitUntil(() => Items<T>(list).Count == count, typeof(T).Name + " second page");
            }
            Scroll<InventoryView>(List(Open<InventoryListPage>(line, "Inventory"), "inventoryListView"), 17);
            // Pops the inventory list to return to the line page.
            OnMainThread(() => CurrentPage.Navigation.PopAsync());
            Scroll<TaxCodeView>(List(Open<TaxCodePayTaxListPage>(WaitForPage<SaleDetailDataLinePage>(), "Tax"), "PayTaxListView"), 16);
        }

        [Fact]
        public async Task LineAmountFollowsQuantityAndPriceAndDoneRefusesBadLines()
        {
            await using var app = SignedIn();
            var sale = NewSale();
            Choose(sale, "Glebe Gym");
            var line = Open<SaleDetailDataLinePage>(sale, "Add an Item");
            Entry price = Field<Entry>(line, "unitPriceEntry"), quantity = Field<Entry>(line, "quantityEntry");
            // Prices take up to four decimals and quantities up to six, and a negative quantity is
            // allowed; setting Text with one digit too many is refused and the old text stays.
            Type(price, "12.3456");
            OnMainThread(() => price.Text = "12.34567");
            OnMainThread(() => quantity.Text = "-2.123456");
            OnMainThread(() => quantity.Text = "-2.1234567");
            Assert.Equal(("12.3456", "-2.123456"), (price.Text, quantity.Text));
            Type(quantity, "-2");
            // -2 × 12.3456 = -24.6912, shown as -24.69.
            Assert.Equal("-24.69", L(line, "amountValue"));
            Right(line);
            // A line with no item or account is refused first; after quantity 0 it is refused as a
            // zero amount.
            WaitForLine("Inventory Name or Account can not be empty");
            Type(quantity, "0");
            Right(line);
            WaitForLine("The Amount can not be zero");
            // Choosing the export sales account sets the line's tax code to EXP.
            Pick<AccountViewList>(List(Open<AccountListPage>(line, "Account"), "accountListView"), a => a.AccountName == "Sales - Export");
            Assert.Equal("EXP", L(WaitForPage<SaleDetailDataLinePage>(), "taxValue"));
            // Blue Widget at quantity 3 gives 3 × 25 = 75.00 before tax and 3 × 27.50 = 82.50
            // after, as in NewSaleIsBuiltAndSaved.
            Item(line, "Blue Widget");
            Type(quantity, "3");
            Right(WaitForPage<SaleDetailDataLinePage>());
            WaitForPage<EditSalePage>();
            Assert.Equal(("75.00", "82.50"), Totals(sale));
        }
    }
}
