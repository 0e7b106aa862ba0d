using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    // The contacts tab (customers and suppliers): list, search, page, add, edit, validate, call.
    public class ContactsTests
    {
        /// <summary>
        /// Signs in with the default pass code, then selects Children[2] on the main thread as a
        /// tab tap would; the wait returns once the innermost current page is a ContactPage.
        /// </summary>
        static ContactPage OpenContacts(AppHarness app)
        {
            var main = app.SignIn();
            OnMainThread(() => main.CurrentPage = main.Children[2]);
            return WaitForPage<ContactPage>();
        }

        /// <summary>
        /// Both lists live on the one page as separate fields, and the flag picks which field to
        /// read.
        /// </summary>
        static InfiniteListView List(ContactPage page, bool customers) => Field<InfiniteListView>(page, customers ? "customerList" : "supplierList");

        static List<object> Items(InfiniteListView list) => ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().ToList();
        /// <summary>
        /// Builds the cell the list's template would make for the item and takes the first child
        /// label inside the Frame's StackLayout. A changed cell layout makes one of these casts
        /// throw, which WaitUntil swallows until its deadline and then reports as a timeout.
        /// </summary>
        static string Shown(InfiniteListView list, object item) => ((Label)((StackLayout)((Frame)((ViewCell)list.CreateCellFor(item)).View).Content).Children[0]).Text;
        // The names the list's cells show.
        static List<string> Names(InfiniteListView list) => Items(list).Select(i => Shown(list, i)).ToList();

        /// <summary>
        /// The names are rebuilt on every poll, so a list whose items are replaced or extended is
        /// seen as it changes.
        /// </summary>
        static void WaitForNames(InfiniteListView list, System.Func<List<string>, bool> ok) => WaitUntil(() => ok(Names(list)), "list names");

        /// <summary>
        /// Takes the first NavigationBar among the direct children of the named layout field. Its
        /// BtnRight opens a new contact from the list and saves from the edit page.
        /// </summary>
        static NavigationBar Bar(Page page, string container) => Field<Layout<View>>(page, container).Children.OfType<NavigationBar>().First();

        // Contacts tab, on the customers or (Supplier button) the suppliers, once the list has loaded.
        static (ContactPage, InfiniteListView) OpenList(AppHarness app, bool customer)
        {
            var page = OpenContacts(app);
            // The click comes before the wait, so the wait below is for the supplier list's first
            // load, not the customers'.
            if (!customer) OnMainThread(Field<Button>(page, "supplierButton").SendClicked);
            var list = List(page, customer);
            WaitForNames(list, n => n.Count > 0);
            return (page, list);
        }

        /// <summary>
        /// Customers and suppliers are edited on different page types; the wait fails with a
        /// timeout if the other one shows.
        /// </summary>
        static Page EditPage(bool customer) => customer ? WaitForPage<EditCustomerPage>() : WaitForPage<EditSupplierPage>();

        static Page TapContact(InfiniteListView list, bool customer, string name)
        {
            // Waits for the name first, because the list may still be loading. If two items show
            // the same name, the first one is tapped.
            WaitForNames(list, n => n.Contains(name));
            OnMainThread(() => list.SendItemTapped(Items(list).First(i => Shown(list, i) == name)));
            return EditPage(customer);
        }

        static void Tap(CustomItem item) => OnMainThread(item.SendTap);

        /// <summary>
        /// Unlike AppHarness.Type, this only sets Text, without the focus and unfocus steps, so
        /// nothing the app ties to focus changes runs.
        /// </summary>
        static void Type(Page page, string name, string text) => OnMainThread(() => Field<Entry>(page, name).Text = text);

        /// <summary>
        /// The picker index is set last, after all the text fields, each on its own main-thread
        /// call.
        /// </summary>
        static void Fill(Page page, string nameField, string name, string phone, string email, string days, int option, string memo)
        {
            Type(page, nameField, name); Type(page, "Phone", phone); Type(page, "Email", email); Type(page, "DueDate", days); Type(page, "Memos", memo);
            OnMainThread(() => Field<Picker>(page, "PickerDueDate").SelectedIndex = option);
        }

        /// <summary>
        /// Finds the record by its CustomerName or SupplierName. It gives null when no record has
        /// that name, so the callers' indexing then throws.
        /// </summary>
        static JsonObject Stored(AppHarness app, bool customer, string name)
        {
            lock (app.Server.Data.Gate)
                return (customer ? app.Server.Data.Customers : app.Server.Data.Suppliers).FirstOrDefault(c => (string)c[customer ? "CustomerName" : "SupplierName"] == name);
        }

        [Fact]
        public async System.Threading.Tasks.Task ListsSearchesAndPagesCustomersAndSuppliers()
        {
            await using var app = new AppHarness();
            // The assertions below expect 17 suppliers after two pages: 15 on the first page and 2
            // on the next, the last being Zeta Supplier 11. So the seeded suppliers plus these
            // twelve clones must total 17.
            lock (app.Server.Data.Gate)
                for (int i = 0; i < 12; i++)
                {
                    // DeepClone gives each copy its own nodes, so setting its new ID and name
                    // leaves the first supplier untouched; a fresh Guid keeps the IDs distinct.
                    var s = app.Server.Data.Suppliers[0].DeepClone().AsObject();
                    s["SupplierID"] = System.Guid.NewGuid().ToString(); s["SupplierName"] = "Zeta Supplier " + i.ToString("00");
                    app.Server.Data.Suppliers.Add(s);
                }
            var page = OpenContacts(app);
            var customers = List(page, true);
            var suppliers = List(page, false);
            WaitForNames(customers, n => n.Count == 15 && n[0] == "Acme Pty Ltd");
            // Unreachable restores the URL only after WaitUntil finds the main thread idle, so the
            // failed request has been handled before the retry on the next line.
            Unreachable(() => OnMainThread(() => customers.SendCellAppearing(Items(customers).Last()))); // the next page fails to load once: the scroll after asks for it again
            OnMainThread(() => customers.SendCellAppearing(Items(customers).Last()));
            // 19 names is the first page of 15 plus 4 more from the second request.
            WaitForNames(customers, n => n.Count == 19 && n[18] == "Tamarama Tiles");
            var search = Field<SearchBar>(page, "searchBar");
            // The query is lower case yet must match Bondi Bakery, so the test depends on search
            // ignoring case.
            OnMainThread(() => search.Text = "bondi");
            WaitForNames(customers, n => n.SequenceEqual(new[] { "Bondi Bakery" }));

            var supplierButton = Field<Button>(page, "supplierButton");
            // The button's text and background colors must differ both before and after the
            // switch.
            Assert.NotEqual(supplierButton.BackgroundColor, supplierButton.TextColor);
            OnMainThread(supplierButton.SendClicked);
            // Checked at once, without a wait, so the click itself must swap which list is
            // visible.
            Assert.True(suppliers.IsVisible && !customers.IsVisible);
            Assert.NotEqual(supplierButton.BackgroundColor, supplierButton.TextColor);
            WaitForNames(suppliers, n => n.Count == 15 && n[0] == "Bank of Harbour");
            OnMainThread(() => suppliers.SendCellAppearing(Items(suppliers).Last()));
            WaitForNames(suppliers, n => n.Count == 17 && n[16] == "Zeta Supplier 11");
            // A query holding '&' and a space must still find exactly one supplier.
            OnMainThread(() => search.Text = "& Co");
            WaitForNames(suppliers, n => n.SequenceEqual(new[] { "Paper & Co" }));

            OnMainThread(Field<Button>(page, "customerButton").SendClicked);
            Assert.True(customers.IsVisible && !suppliers.IsVisible);
            // The search bar's text was last set to '& Co', yet the test expects the full first
            // page of customers here.
            WaitForNames(customers, n => n.Count == 15 && n[0] == "Acme Pty Ltd");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async System.Threading.Tasks.Task AddsACustomerOrSupplier(bool customer)
        {
            await using var app = new AppHarness();
            var (page, list) = OpenList(app, customer);
            Tap(Bar(page, "rootGrid").BtnRight);
            Page edit = EditPage(customer);
            // The edit page is opened from the list's add button, so every field starts as the
            // page sets it for a new contact.
            Fill(edit, customer ? "CustomerName" : "SupplierName", "Aardvark Audio", "+61 2 9555 0101", "hello@aardvark.com.au", "15", 2, "New account");
            Tap(Bar(edit, "toolBar").BtnRight);
            WaitForPage<ContactPage>();
            // The new name must show first in the list; the tuple below then checks that the due
            // days text became the number 15 and the picker index 2 was stored as the option.
            WaitForNames(list, n => n[0] == "Aardvark Audio");
            var stored = Stored(app, customer, "Aardvark Audio");
            Assert.Equal(("+61 2 9555 0101", "hello@aardvark.com.au", 15, 2, "New account"),
                ((string)stored["Phone"], (string)stored["Email"], (int)stored["DefaultDueDate"], (int)stored["DefaultDueDateOption"], (string)stored["Memos"]));
        }

        [Theory]
        [InlineData(true, "Acme Pty Ltd", "accounts@acme.com.au", "30", 2)]
        [InlineData(false, "Widget Wholesale", "sales@widget.com.au", "30", 3)]
        public async System.Threading.Tasks.Task EditsACustomerOrSupplier(bool customer, string name, string email, string days, int option)
        {
            await using var app = new AppHarness();
            var (_, list) = OpenList(app, customer);
            Page edit = TapContact(list, customer, name);
            string nameField = customer ? "CustomerName" : "SupplierName";
            // The edit page must load the stored values, with the due days as text and the option
            // as the picker index (2 for the customer row, 3 for the supplier row).
            Assert.Equal((name, email, days, option), (Field<Entry>(edit, nameField).Text, Field<Entry>(edit, "Email").Text, Field<Entry>(edit, "DueDate").Text, Field<Picker>(edit, "PickerDueDate").SelectedIndex));
            Type(edit, nameField, name + " Renamed");
            Tap(Bar(edit, "toolBar").BtnRight);
            WaitForPage<ContactPage>();
            // Requires both the new name to appear and the old one to disappear, so a save that
            // adds a record instead of renaming one fails here.
            WaitForNames(list, n => n.Contains(name + " Renamed") && !n.Contains(name));
            var stored = Stored(app, customer, name + " Renamed");
            // Only the name was changed, so email and phone must reach the server as they were
            // shown.
            Assert.Equal((email, Field<Entry>(edit, "Phone").Text), ((string)stored["Email"], (string)stored["Phone"]));
        }

        // The code's checks refuse each bad field with its message and post nothing.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async System.Threading.Tasks.Task SaveRefusesBadFields(bool customer)
        {
            await using var app = new AppHarness();
            var (page, _) = OpenList(app, customer);
            Tap(Bar(page, "rootGrid").BtnRight);
            Page edit = EditPage(customer);
            // The range message, double space included, must match the toast text exactly.
            string who = customer ? "Customer" : "Supplier", range = "You can only input number between 1 and 31 when you choose  of the following(current) month!";
            // Each case breaks one field and keeps the others valid. The last case also pairs 40
            // days with option 2, yet it expects only the memo-length message.
            var cases = new (string phone, string email, string name, string days, int option, string memo, string message)[]
            {
                ("12ab", "a@b.com", "Bad Co", "5", 1, "", "Please input correct Phone Number!"),
                ("+61 2 9100 1000", "a@b", "Bad Co", "5", 1, "", "Email address must be valid!"),
                ("", "", "  ", "5", 1, "", who + " Name can not be empty!"),
                ("", "", "Bad Co", "32", 1, "", range),
                ("", "", "Bad Co", "0", 4, "", range),
                ("", "", "Bad Co", "1.5", 1, "", range),
                ("", "", "Bad Co", "40", 2, new string('m', 301), "Maximum length you can input here is 300!"),
            };
            int count;
            // The count is taken before any attempt, so any record a refused save posted would
            // show as a larger count at the end.
            lock (app.Server.Data.Gate) count = (customer ? app.Server.Data.Customers : app.Server.Data.Suppliers).Count;
            foreach (var c in cases)
            {
                // Three cases share the range message, so the log is cleared before each attempt;
                // otherwise an earlier toast would satisfy the wait.
                StandIn.Clear();
                // who plus Name yields the CustomerName or SupplierName field.
                Fill(edit, who + "Name", c.name, c.phone, c.email, c.days, c.option, c.memo);
                Tap(Bar(edit, "toolBar").BtnRight);
                WaitForLine("toast: " + c.message);
            }
            // After all seven refusals the edit page must still be the one shown.
            Assert.Same(edit, CurrentPage);
            lock (app.Server.Data.Gate) Assert.Equal(count, (customer ? app.Server.Data.Customers : app.Server.Data.Suppliers).Count);
        }

        [Theory]
        [InlineData(true, "Acme Pty Ltd")]
        [InlineData(false, "Widget Wholesale")]
        public async System.Threading.Tasks.Task CallDialsAfterConfirmation(bool customer, string name)
        {
            await using var app = new AppHarness();
            var (_, list) = OpenList(app, customer);
            Page edit = TapContact(list, customer, name);
            string phone = Field<Entry>(edit, "Phone").Text;
            // The first prompt is declined; it must still show its alert line but dial nothing.
            StandIn.AlertAnswer = false;
            OnMainThread(Field<Button>(edit, "Call").SendClicked);
            WaitForLine("alert:  | Would you like to call " + phone + "?");
            StandIn.AlertAnswer = true;
            OnMainThread(Field<Button>(edit, "Call").SendClicked);
            WaitForLine("dial: " + phone);
            // Exactly one dial line proves the declined prompt did not dial as well.
            Assert.Single(StandIn.Lines, l => l.StartsWith("dial:"));
        }
    }
}
