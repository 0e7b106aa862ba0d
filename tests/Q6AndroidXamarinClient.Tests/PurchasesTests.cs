/*
 * Drives the purchase screens end to end through AppHarness. Each test signs in, moves between
 * pages by tapping the frames, bar buttons and list rows a user would, and then checks both the
 * labels on screen and the purchase records in app.Server.Data. The helpers at the top walk the
 * logical element tree (All) to find views. Open taps and waits for a new page of the wanted type,
 * and Back waits until the page being left is gone. Every read or write of server data here is
 * done inside a lock on app.Server.Data.Gate, and UI actions go through OnMainThread. The early
 * tests cover the list, a new purchase, an edit and refused saves, and the last two pin down the
 * due-date and line rules those rest on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Plugin.Media;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    /// <summary>
    /// Each test creates its own AppHarness with await using and disposes it at the end; the counts
    /// asserted below (9 stored purchases, 20 rows per list page) come from the data that harness
    /// starts with.
    /// </summary>
    public class PurchasesTests
    {
        // ---- small helpers: what a person sees and taps ----
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
        /// <summary>
        /// Taps the right-hand button of the first NavigationBar in the page's tree: on the
        /// purchase list it opens a new purchase, and on the edit and entry pages it confirms or
        /// saves.
        /// </summary>
        static void Done(Page page) => OnMainThread(All(page).OfType<NavigationBar>().First().BtnRight.SendTap);
        /// <summary>
        /// Fires the view's first TapGestureRecognizer as a touch would; First throws if the view
        /// has none.
        /// </summary>
        static void Tap(View view) => OnMainThread(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        /// <summary>
        /// All lists a node before its children, so Last picks the innermost Frame whose labels
        /// include the text rather than an outer frame that also contains it.
        /// </summary>
        static void TapRow(Page page, string label) =>
            Tap(All(page).OfType<Frame>().Last(f => All(f).OfType<Label>().Any(l => l.Text == label)));
        static string Text(Page page, string name) => Field<Label>(page, name).Text;
        /// <summary>
        /// The wait only ends on a T that is not the starting page, so a tap that leaves the same
        /// page in place does not count as having opened one.
        /// </summary>
        static T Open<T>(Page from, Action tap) where T : Page { OnMainThread(tap); return WaitFor(() => CurrentPage is T p && p != from ? p : null); }
        /// <summary>
        /// Ends once CurrentPage is no longer the page being left and is a T; passing null, as
        /// after a picker closes by itself, accepts whatever T is current.
        /// </summary>
        static T Back<T>(Page leaving) where T : Page => WaitFor(() => CurrentPage != leaving ? CurrentPage as T : null);
        /// <summary>
        /// Flattens grouped sources: an item that is itself enumerable (but not a string, which is
        /// enumerable as chars) contributes its members; a null ItemsSource gives an empty list.
        /// </summary>
        static IList<T> Items<T>(ListView list) => (list.ItemsSource?.Cast<object>() ?? new object[0])
            .SelectMany(x => x is System.Collections.IEnumerable g && x is not string ? g.Cast<object>() : new[] { x }).OfType<T>().ToList();
        static IList<PurchasesTransactionsListView> Rows(Page page) => Items<PurchasesTransactionsListView>(List(page));

        // Scrolls to the end of the list (the last row appears) until it holds the count wanted.
        static void ScrollUntil(Page page, int count) => WaitUntil(() =>
        {
            // Only while the list is short does it raise CellAppearing for the last row, as
            // scrolling to the end would, so the page asks for more; the count must then match
            // exactly, so loading too many rows never satisfies the wait.
            if (Rows(page).Count < count) List(page).SendCellAppearing(Rows(page).Last());
            return Rows(page).Count == count;
        }, count + " rows");

        // Picks from a list page once it has loaded: the first row matching.
        static void Pick<T>(Page page, string list, Func<T, bool> match) where T : class
        {
            // Waits until the loaded items include a match, then sets SelectedItem on the main
            // thread, which is how the selection reaches the page.
            T item = WaitFor(() => Items<T>(Field<ListView>(page, list)).FirstOrDefault(match));
            OnMainThread(() => Field<ListView>(page, list).SelectedItem = item);
        }

        /// <summary>
        /// Signs in, switches the main page to its second child and waits for the purchase list to
        /// show at least one row before returning it.
        /// </summary>
        static PurchaseListPage OpenPurchases(AppHarness app)
        {
            var main = app.SignIn();
            OnMainThread(() => main.CurrentPage = main.Children[1]);
            var page = WaitForPage<PurchaseListPage>();
            WaitUntil(() => Rows(page).Count > 0, "purchase list");
            return page;
        }

        static ListView List(Page page) => Field<ListView>(page, "PurchaseList");

        /// <summary>
        /// The header returned is the stored object itself, so a caller may change it under the
        /// same lock (TappedPurchaseLoadsAndSavesItsEdits does); lines is a new list of the stored
        /// line objects, and both are null when nothing matches.
        /// </summary>
        static JsonObject Stored(AppHarness app, Func<JsonObject, bool> match, out List<JsonObject> lines)
        {
            lock (app.Server.Data.Gate)
            {
                var t = app.Server.Data.Purchases.FirstOrDefault(x => match(x.Header));
                lines = t?.Lines.ToList();
                return t?.Header;
            }
        }

        // A line added on PurchaseDetailDataLinePage: an item or an account, a description, quantity and price typed, a PayTax code.
        static void AddLine(EditPurchasePage edit, string item, string account, string quantity, string price, string description = null, string tax = null)
        {
            // Each step opens a page from the line page and then returns to it; a null item means
            // the line is coded to an account instead.
            var line = Open<PurchaseDetailDataLinePage>(edit, () => TapRow(edit, "Add an Item"));
            if (item != null)
                Pick<InventoryView>(Open<InventoryListPage>(line, () => TapRow(line, "Inventory")), "inventoryListView", i => i.InventoryName == item);
            else
                Pick<AccountViewList>(Open<AccountListPage>(line, () => TapRow(line, "Account")), "accountListView", a => a.AccountNameWithAccountNo == account);
            // The picker page leaves once something is selected, so null is passed and any current
            // line page is accepted.
            Back<PurchaseDetailDataLinePage>(null);
            if (description != null)
            {
                var desc = Open<DetailDataLineDescriptionPage>(line, () => TapRow(line, "Description"));
                OnMainThread(() => Field<Editor>(desc, "descEditor").Text = description);
                Done(desc);
                Back<PurchaseDetailDataLinePage>(desc);
            }
            // Quantity is always typed; a null price leaves the price the chosen item supplies.
            Type(line, "quantityEntry", quantity);
            if (price != null) Type(line, "unitPriceEntry", price);
            // A tax code is picked only when given; otherwise the line keeps the code the page
            // chose for it.
            if (tax != null)
            {
                Pick<TaxCodeView>(Open<TaxCodePayTaxListPage>(line, () => TapRow(line, "Tax")), "PayTaxListView", t => t.TaxCodeName == tax);
                Back<PurchaseDetailDataLinePage>(null);
            }
            // Done confirms the line; the method returns once the edit page is current again.
            Done(line);
            Back<EditPurchasePage>(line);
        }

        /// <summary>
        /// The class name is needed because this method's name hides the imported AppHarness.Type.
        /// </summary>
        static void Type(Page page, string entry, string text) => AppHarness.Type(Field<Entry>(page, entry), text);

        // ---- the jobs ----

        [Fact]
        public async Task ListShowsServerPurchasesRefreshesPagesAndSearches()
        {
            await using var app = new AppHarness();
            lock (app.Server.Data.Gate) // enough purchases for a second page of 20
                for (int i = 0; i < 15; i++)
                {
                    // Each copy of the sixth stored purchase gets a new header ID and no lines;
                    // with the 9 seeded purchases this makes 24, so page one shows 20 and the
                    // scroll below brings 4 more.
                    var h = app.Server.Data.Purchases[5].Header.DeepClone().AsObject();
                    h["PurchasesTransactionsHeaderID"] = Guid.NewGuid().ToString();
                    app.Server.Data.Purchases.Add(new Q6Api.Txn { Header = h });
                }
            var page = OpenPurchases(app);
            var list = List(page);
            WaitUntil(() => Rows(page).Count == 20, "first page");
            // The row is found by ReferenceNo, then a new cell is built for it so its labels can
            // be read in order: supplier, date, memo and total.
            var paper = Rows(page).First(r => r.ReferenceNo == "00000007");
            var shown = All(list.CreateCellFor(paper)).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Equal(new[] { "Paper & Co", "06/11/2026", "Purchase:Paper & Co", "46.75" }, shown);

            // Pull to refresh (the page loads twice: its Refreshing handler and its RefreshCommand), then scroll to page 2.
            lock (app.Server.Data.Gate) app.Server.Data.Purchases[8].Header["Memo"] = "Renamed on server";
            // Counting Reset notifications on the bound collection shows each reload; waiting for
            // two of them, the renamed memo and IsRefreshing back to false makes sure both loads
            // have finished before scrolling.
            int reloads = 0;
            ((INotifyCollectionChanged)list.ItemsSource).CollectionChanged += (s, e) =>
            { if (e.Action == NotifyCollectionChangedAction.Reset) reloads++; };
            OnMainThread(list.BeginRefresh);
            WaitUntil(() => reloads >= 2 && Rows(page).Count == 20 && !list.IsRefreshing
                && Rows(page).Single(r => r.ReferenceNo == "00000009").Memo == "Renamed on server", "refresh");
            // 24 is the whole store after the copies: 20 from the first page plus 4 from the
            // second.
            ScrollUntil(page, 24);

            // Setting the search text reloads the list; the wait expects exactly two rows, all for
            // Paper & Co.
            OnMainThread(() => Field<SearchBar>(page, "searchBar").Text = "Paper");
            WaitUntil(() => Rows(page).Count == 2 && Rows(page).All(r => r.SupplierName == "Paper & Co"), "search");
        }

        [Fact]
        public async Task NewPurchaseIsBuiltOnItsPagesAndSaved()
        {
            await using var app = new AppHarness();
            var list = OpenPurchases(app);
            // The list's right-hand button opens a blank purchase, which starts as a Bill.
            var edit = Open<EditPurchasePage>(list, () => Done(list));
            Assert.Equal("Bill", Text(edit, "PurchasesTypeValue"));

            var type = Open<PurchasesTypePage>(edit, () => Tap(Field<Frame>(edit, "purchasesTypeFrame")));
            OnMainThread(() => Field<ListView>(type, "PurchasesType").SelectedItem = "Order");
            Back<EditPurchasePage>(type);
            Assert.Equal("Order", Text(edit, "PurchasesTypeValue"));

            var suppliers = Open<SelectSupplierListPage>(edit, () => Tap(Field<Frame>(edit, "supplierFrame")));
            Pick<SupplierView>(suppliers, "SupplierListView", s => s.SupplierName == "Paper & Co");
            Back<EditPurchasePage>(suppliers);
            Assert.Equal("Paper & Co", Text(edit, "entSupplier"));
            // The due date is 14 days after the transaction date for this supplier.
            Assert.Equal(DateTime.Today.AddDays(14).ToString("dd/MM/yyyy"), Text(edit, "DueDateValue")); // 14 days after

            // Changing the transaction date recomputes the due date from it (1 Dec gives 15 Dec,
            // the same 14 days), while a due date set by hand afterwards is kept as chosen.
            var date = Open<DatePage>(edit, () => TapRow(edit, "Transaction Date"));
            OnMainThread(() => Field<DatePicker>(date, "datePick").Date = new DateTime(2026, 12, 1));
            Back<EditPurchasePage>(date);
            Assert.Equal("01/12/2026", Text(edit, "TransactionDateValue"));
            Assert.Equal("15/12/2026", Text(edit, "DueDateValue"));
            date = Open<DatePage>(edit, () => TapRow(edit, "Due Date"));
            OnMainThread(() => Field<DatePicker>(date, "datePick").Date = new DateTime(2027, 1, 20));
            Back<EditPurchasePage>(date);
            Assert.Equal("20/01/2027", Text(edit, "DueDateValue"));

            // Worked totals: paper is 2 × 8.50 = 17.00 without tax and 18.70 with it; the CAP
            // line's 11 includes tax (10.00 without); rent's 110 includes tax (100.00 without).
            // Subtotal 17 + 10 + 100 = 127.00, total 18.70 + 11 + 110 = 139.70.
            AddLine(edit, "Printer Paper", null, "2", null, "Paper A4");      // 8.50 + GST = 9.35 each
            AddLine(edit, null, "6-1000 Office Supplies", "1", "11", null, "CAP");
            AddLine(edit, null, "6-2000 Rent", "1", "110");
            Assert.Equal(("127.00", "139.70"), (Text(edit, "entSubTotal"), Text(edit, "entTotal")));
            var detail = Field<ListView>(edit, "detailListView");
            // Rent is the last line; tapping the image that has a gesture in its newly built cell
            // removes it, taking 100.00 off the subtotal and 110.00 off the total.
            var rent = Items<PurchasesTransactionsDetailView>(detail).Last();
            Tap(All(detail.CreateCellFor(rent)).OfType<Image>().First(i => i.GestureRecognizers.Any()));
            Assert.Equal(("27.00", "29.70"), (Text(edit, "entSubTotal"), Text(edit, "entTotal")));

            var memo = Open<MemoPage>(edit, () => TapRow(edit, "Memo"));
            // The memo is typed with surrounding spaces; the saved row and stored header are found
            // by the trimmed text.
            OnMainThread(() => Field<Editor>(memo, "descEditor").Text = "  Stationery order ");
            Done(memo);
            Back<EditPurchasePage>(memo);

            // A 40 × 30 PNG is written to the temp folder and set as CrossMedia.PhotoFile before
            // the photo button is pressed; the bytes the page then holds must reach the server
            // unchanged.
            string photo = Path.Combine(Path.GetTempPath(), "purchase-photo.png");
            using (var bmp = new SkiaSharp.SKBitmap(40, 30))
            using (var data = bmp.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(photo, data.ToArray());
            CrossMedia.PhotoFile = photo;
            var image = Open<AddImagePage>(edit, () => TapRow(edit, "Add an Image"));
            OnMainThread(Field<Button>(image, "PhotoButton").SendClicked);
            var picked = WaitFor(() => Field<byte[]>(image, "ImageBytes"));
            Done(image);
            Back<EditPurchasePage>(image);
            Assert.Equal("Has a linked image!", Text(edit, "imageName"));

            // Saving returns to the list; the new row is found by its trimmed memo and the 29.70
            // total left after rent was removed.
            Done(edit);
            Back<PurchaseListPage>(edit);
            WaitUntil(() => Rows(list).Any(r => r.Memo == "Stationery order" && r.TotalAmount == 29.70m), "saved row");
            // Dates are compared on their first 10 characters, the yyyy-MM-dd part.
            var h = Stored(app, x => (string)x["Memo"] == "Stationery order", out var lines);
            Assert.Equal(("Order", "f651c193-6312-51e2-a14e-2a60053fbf46", "2027-01-20", "2026-12-01"),
                ((string)h["PurchasesType"], (string)h["SupplierID"], ((string)h["DueDate"])[..10], ((string)h["TransactionDate"])[..10]));
            Assert.Equal(picked, Convert.FromBase64String((string)h["LinkDocumentFile"]));
            // Only two lines are stored because rent was removed: the paper line's Amount is the
            // tax-inclusive 18.70 under GST, and the CAP line's amount without tax is the 10
            // worked out above.
            Assert.Equal((2, "Printer Paper", "Paper A4", 18.70m, "GST"),
                (lines.Count, (string)lines[0]["InventoryName"], (string)lines[0]["Description"], (decimal)lines[0]["Amount"], (string)lines[0]["TaxCodeName"]));
            Assert.Equal(("6-1000 Office Supplies", "CAP", 10m), ((string)lines[1]["AccountNameWithAccountNo"], (string)lines[1]["TaxCodeName"], (decimal)lines[1]["AmountWithoutTax"]));
        }

        [Fact]
        public async Task TappedPurchaseLoadsAndSavesItsEdits()
        {
            await using var app = new AppHarness();
            byte[] photo = { 1, 2, 3, 4, 5 };
            // Stored returns the live header, so setting an uploaded-document ID and image data
            // here makes the quote load with a linked image.
            var quote = Stored(app, x => (string)x["ReferenceNo"] == "00000005", out _);
            lock (app.Server.Data.Gate)
            {
                quote["UploadedDocumentsID"] = Guid.NewGuid().ToString();
                quote["LinkDocumentFile"] = Convert.ToBase64String(photo);
            }
            var list = OpenPurchases(app);
            // The wait needs the supplier and both detail lines, since they arrive after the edit
            // page appears.
            var row = WaitFor(() => Rows(list).FirstOrDefault(r => r.ReferenceNo == "00000005"));
            OnMainThread(() => List(list).SendItemTapped(row));
            var edit = WaitForPage<EditPurchasePage>();
            var detail = Field<ListView>(edit, "detailListView");
            WaitUntil(() => Text(edit, "entSupplier") == "Widget Wholesale" && Items<PurchasesTransactionsDetailView>(detail).Count == 2, "purchase loaded");
            Assert.Equal(new[] { "Quote", "14/11/2026", "15/10/2026", "312.50", "342.50", "Purchase:Widget Wholesale", "Has a linked image!" },
                new[] { "PurchasesTypeValue", "DueDateValue", "TransactionDateValue", "entSubTotal", "entTotal", "entMemoValue", "imageName" }.Select(n => Text(edit, n)));

            var widgets = Items<PurchasesTransactionsDetailView>(detail)[0];
            // Selecting a detail line opens it for editing; its quantity is shown with six
            // decimals.
            var line = Open<PurchaseDetailDataLinePage>(edit, () => detail.SelectedItem = widgets);
            Assert.Equal("20.000000", Field<Entry>(line, "quantityEntry").Text);
            Type(line, "quantityEntry", "10");
            Done(line);
            Back<EditPurchasePage>(line);
            // Halving the first line from 20 to 10 takes 150.00 off the subtotal and 165.00 off
            // the total, so that line costs 15.00 each before tax and 16.50 after.
            WaitUntil(() => (Text(edit, "entSubTotal"), Text(edit, "entTotal")) == ("162.50", "177.50"), "totals");
            var memo = Open<MemoPage>(edit, () => TapRow(edit, "Memo"));
            OnMainThread(() => Field<Editor>(memo, "descEditor").Text = "Edited memo");
            Done(memo);
            Back<EditPurchasePage>(memo);

            Done(edit);
            Back<PurchaseListPage>(edit);
            WaitUntil(() => Rows(list).Any(r => r.ReferenceNo == "00000005" && r.Memo == "Edited memo" && r.TotalAmount == 177.50m), "edited row");
            // The save keeps the supplier and image the quote already had, stores the new quantity
            // on the first line and leaves two lines.
            var h = Stored(app, x => (string)x["ReferenceNo"] == "00000005", out var lines);
            Assert.Equal(("10335f7d-73f6-5df9-947b-ba2ad02ddd66", "Widget Wholesale"), ((string)h["SupplierID"], (string)h["SupplierName"]));
            Assert.Equal((10m, 2), ((decimal)lines[0]["Quantity"], lines.Count));
            Assert.Equal(photo, Convert.FromBase64String((string)h["LinkDocumentFile"]));
        }

        /// <summary>
        /// Unless supplier is null it is picked at once, so the returned page already shows the due
        /// date that supplier's terms give.
        /// </summary>
        static EditPurchasePage NewPurchase(AppHarness app, string supplier)
        {
            var list = OpenPurchases(app);
            var edit = Open<EditPurchasePage>(list, () => Done(list));
            if (supplier == null) return edit;
            var suppliers = Open<SelectSupplierListPage>(edit, () => Tap(Field<Frame>(edit, "supplierFrame")));
            Pick<SupplierView>(suppliers, "SupplierListView", s => s.SupplierName == supplier);
            return Back<EditPurchasePage>(suppliers);
        }

        /// <summary>
        /// The refused-save tests expect this to stay at the 9 purchases the store starts with.
        /// </summary>
        static int PurchaseCount(AppHarness app) { lock (app.Server.Data.Gate) return app.Server.Data.Purchases.Count; }

        [Fact]
        public async Task SavingWithoutLineOrSupplierWarnsAndPostsNothing()
        {
            await using var app = new AppHarness();
            var edit = NewPurchase(app, null);
            Done(edit);
            // An empty purchase is refused with an alert, and the page stays.
            WaitForLine("alert: Information message:  | You need to add at least one data line before you save purchase transaction !");
            TapRow(edit, "Add an Item");                        // no supplier: no line page either
            WaitForLine("toast: The Supplier must be selected");
            // The edit page is still current, so no line page opened.
            Assert.Same(edit, CurrentPage);

            var suppliers = Open<SelectSupplierListPage>(edit, () => Tap(Field<Frame>(edit, "supplierFrame")));
            Pick<SupplierView>(suppliers, "SupplierListView", s => s.SupplierName == "Paper & Co");
            Back<EditPurchasePage>(suppliers);
            // Clearing StandIn before Done is tapped again means the wait below can only be met by
            // a new alert, not the one already raised.
            StandIn.Clear();
            Done(edit);
            WaitForLine("alert: Information message:  | You need to add at least one data line");
            Assert.Same(edit, CurrentPage);
            Assert.Equal(9, PurchaseCount(app));
        }

        // ---- the rules those jobs rest on ----

        // The due date follows the supplier's terms (EditPurchasePage.LoadDueDate), and Save refuses a due date before the transaction date.
        [Theory]
        [InlineData("Widget Wholesale", "end+30")]     // 30 days after the end of the invoice month
        [InlineData("City Property Group", "next+1")] // the 1st of the following month
        [InlineData("Bank of Harbour", "today")]      // no terms: stays on today
        public async Task DueDateFollowsSupplierTermsAndMayNotPrecedeTheTransaction(string supplier, string rule)
        {
            // The new purchase starts with today as its transaction date, so the first check
            // compares the due date the terms give from today.
            await using var app = new AppHarness();
            var edit = NewPurchase(app, supplier);
            var today = DateTime.Today;
            // Rebuilds the expected date from today: the month's last day plus 30, the 1st of next
            // month, or today unchanged.
            var due = rule == "end+30" ? new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month)).AddDays(30)
                : rule == "next+1" ? new DateTime(today.Year, today.Month, 1).AddMonths(1) : today;
            Assert.Equal(due.ToString("dd/MM/yyyy"), Text(edit, "DueDateValue"));

            // A line is added first, so the save below is refused for the date alone and not for
            // lacking a line.
            AddLine(edit, "Printer Paper", null, "1", null);
            var date = Open<DatePage>(edit, () => TapRow(edit, "Due Date"));
            // A due date a day before today's transaction date is refused with a toast, and
            // nothing is stored.
            OnMainThread(() => Field<DatePicker>(date, "datePick").Date = today.AddDays(-1));
            Back<EditPurchasePage>(date);
            Done(edit);
            WaitForLine("toast: Due date can not be earlier than transaction date!");
            Assert.Equal(9, PurchaseCount(app));

            date = Open<DatePage>(edit, () => TapRow(edit, "Transaction Date")); // the terms count from the transaction date
            OnMainThread(() => Field<DatePicker>(date, "datePick").Date = new DateTime(2026, 3, 15));
            Back<EditPurchasePage>(date);
            // From 15 March 2026, end+30 gives 31 March + 30 = 30 April and next+1 gives 1 April;
            // with no terms the date set by hand above (yesterday) is left as it was.
            Assert.Equal(rule == "end+30" ? "30/04/2026" : rule == "next+1" ? "01/04/2026" : today.AddDays(-1).ToString("dd/MM/yyyy"), Text(edit, "DueDateValue"));
        }

        // A purchase line: a Buy item's price is given tax-inclusive, the supplier's tax code replaces the item's,
        // an item locks the account, a zero amount is refused; "Delete" removes a line and the totals follow.
        [Fact]
        public async Task PurchaseLineRules()
        {
            await using var app = new AppHarness();
            var edit = NewPurchase(app, "Bank of Harbour");      // default tax FRE (0%)
            var line = Open<PurchaseDetailDataLinePage>(edit, () => TapRow(edit, "Add an Item"));
            Pick<InventoryView>(Open<InventoryListPage>(line, () => TapRow(line, "Inventory")), "inventoryListView", i => i.InventoryName == "Toner Cartridge");
            Back<PurchaseDetailDataLinePage>(null);
            // The toner's 71.5 becomes the line price, the supplier's FRE replaces the item's own
            // code, and the account comes from the item.
            Assert.Equal((71.5m, "FRE", "6-1000 Office Supplies"),
                (decimal.Parse(Field<Entry>(line, "unitPriceEntry").Text), Text(line, "taxValue"), Text(line, "accountValue")));
            TapRow(line, "Account");                             // an item's account is not changed by hand
            Assert.Same(line, CurrentPage);
            // With quantity still empty the amount is zero, so Done is refused and the line page
            // stays.
            Done(line);
            WaitForLine("toast: The Amount can not be zero !");
            Assert.Same(line, CurrentPage);
            Type(line, "quantityEntry", "2");
            // 2 × 71.50 = 143.00.
            Assert.Equal("143.00", Text(line, "amountValue"));
            Done(line);
            Back<EditPurchasePage>(line);
            AddLine(edit, "Office Rent", null, "1", null);       // its price already includes tax
            // Both totals match because FRE adds no tax: 143.00 + 2200.00 = 2343.00, with the rent
            // price taken as it stands.
            Assert.Equal(("2343.00", "2343.00"), (Text(edit, "entSubTotal"), Text(edit, "entTotal")));

            var detail = Field<ListView>(edit, "detailListView");
            var rent = Items<PurchasesTransactionsDetailView>(detail).Last();
            // The Delete context action on a new cell for the rent line removes it, leaving only
            // the toner's 143.00.
            OnMainThread(detail.CreateCellFor(rent).ContextActions.First(m => m.Text == "Delete").Activate);
            Assert.Equal(("143.00", "143.00"), (Text(edit, "entSubTotal"), Text(edit, "entTotal")));
        }
    }
}
