// Stand-in for the Q6 web API server (not to be had here): its data, kept in memory, seeded from seed.json, with the joins the server does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Q6Api
{
    /// <summary>A sale or purchase: its header (with any attached document) and its lines, as the app reads them.</summary>
    public sealed class Txn
    {
        public JsonObject Header;
        public List<JsonObject> Lines = new List<JsonObject>();
    }

    /// <summary>Records are kept as the JSON objects the app sends and reads (PascalCase keys). Lock <see cref="Gate"/> to read while the server runs.</summary>
    public sealed class Store
    {
        public readonly object Gate = new object();
        public string WebApiTOKEN;
        public JsonObject User;                      // a LoginCompanyView; its Email and Password are the login
        public List<JsonObject> TaxCodes, Accounts, Items, Customers, Suppliers;
        public List<Txn> Sales, Purchases;

        static JsonObject Defaults(string strings, string nulls = "", string zeros = "", string falses = "", string dates = "")
        {
            var o = new JsonObject();
            foreach (var k in strings.Split(' ', StringSplitOptions.RemoveEmptyEntries)) o[k] = "";
            foreach (var k in nulls.Split(' ', StringSplitOptions.RemoveEmptyEntries)) o[k] = null;
            foreach (var k in zeros.Split(' ', StringSplitOptions.RemoveEmptyEntries)) o[k] = 0;
            foreach (var k in falses.Split(' ', StringSplitOptions.RemoveEmptyEntries)) o[k] = false;
            foreach (var k in dates.Split(' ', StringSplitOptions.RemoveEmptyEntries)) o[k] = "0001-01-01T00:00:00";
            return o;
        }
        static string Places(string prefix) => string.Join(" ", from p in new[] { "Physical", "Postal", "Shipping" }
            from f in new[] { "Address", "AddressLine2", "City", "Country", "PostalCode", "State" } select prefix + p + f);
        const string ContactStrings = "Phone Email Memos ABN BankAccountName BankAccountNumber BSBNumber Fax FirstName LastName PaymentMemos Title StatementText ";

        // Every key of each type the app reads, with the value it gets when neither seed nor post gives one.
        static readonly JsonObject UserDefaults = Defaults("CompanyID Email Password FirstName LastName", "CultureInfo CurrencyCode CurrencyName EncryptionPwd IsInactive IsTrial LastMonthOfFinancialYear LastMonthOfPayrollYear LastSignIP LoginFirstName LoginLastName RealCompanyName SmtpServerEmail TrialPeriod " + Places(""), "", "IsMulticurrencyEnabled", "CreateDate EndFinancialYear EndPayrollYear StartFinancialYear StartPayrollYear");
        static readonly JsonObject TaxCodeDefaults = Defaults("TaxCodeName TaxCodeType TaxDescription BASItemCode Purpose LinkedAccountNameWithAccountNo", "", "TaxRate SortNo", "IsBuiltIn IsCollectTax IsDeleted IsInactive LinkedWithAccounts");
        static readonly JsonObject AccountDefaults = Defaults("AccountName AccountType AccountNumberPrifix AccountNameWithAccountNo", "TaxCodeID TaxCodeName TaxCodePurpose Description BSBNumber BankAccountNumber BankAccountName CompanyTradingName BankCode DirectEntryUserID OpeningBalanceType OpeningBalanceDate", "AccountNumber TaxRate CurrentBalance OpeningBalance SortNo", "IsIncludeOpeningBalance IsPurchase IsSale IsBuy IsSell IsInventory IsBank IsDeposit IsBuiltIn IsInactive IsAccountLinked IsCreditCard");
        static readonly JsonObject ItemDefaults = Defaults("InventoryName Inventorytype", "SupplierPartNumber CategoryName AssetAccountNameWithAccountNo PurchaseDescription PurchasePrice PurchaseAccountNameWithAccountNo PurchaseTaxCodeName MinQuantityForRestockingAlert SaleDescription SellingPrice SaleTaxCodeName SaleAccountNameWithAccountNo SupplierName QuantityOnHand CurrentValue AverageCost Committed OnOrder Available AssetAccountID PurchaseAccountID SaleAccountID PurchaseTaxCodeID PurchaseTaxCodeRate PurchaseTaxCodePurpose SaleTaxCodeID SaleTaxCodeRate SaleTaxCodePurpose", "", "IsBuy IsSell IsInventory IsInactive IsPurchasePriceTaxInclusive IsSalePriceTaxInclusive");
        static readonly JsonObject CustomerDefaults = Defaults("CustomerName " + ContactStrings + Places(""), "DefaultDueDate DefaultDueDateOption DefaultSalesTaxCodeID DefaultSalesTaxCodeName DefaultSalesAccountID", "DefaultSalesTaxCodeRate DefaultSalesDiscount", "IsInactive IsSameAsPostalAddress IsSameAsPhysicalAddress", "CreateDate");
        static readonly JsonObject SupplierDefaults = Defaults("SupplierName Mobile " + ContactStrings + Places(""), "DefaultDueDate DefaultDueDateOption DefaultPurchasesTaxCodeID DefaultPurchasesTaxCodeName DefaultPurchasesAccountID DefaultPurchasesAccountNameWithAccountNo", "DefaultPurchasesTaxCodeRate", "IsInactive IsSameAsPostalAddress IsSameAsPhysicalAddress", "CreateDate");
        static readonly JsonObject SaleDefaults = Defaults("ReferenceNo SalesStatus SalesType Memo ShipToAddress CustomerPurchaseNo", "DueDate ClosedDate CustomerName CustomerEmail UploadedDocumentsID LinkDocumentFileName LinkDocumentFile HomeCurrencyCode ExchangeRate ForeignCurrencyCode ForeignCurrencyName", "SubTotal TaxTotal Tax TotalAmount AmountDue LinkDocumentFileSize", "TaxInclusive HasLinkedDoc IsShowOnPDF", "TransactionDate CreateTime LastModifiedTime");
        static readonly JsonObject PurchaseDefaults = Defaults("ReferenceNo PurchasesStatus PurchasesType Memo ShipToAddress SupplierInv", "DueDate ClosedDate SupplierName UploadedDocumentsID LinkDocumentFileName LinkDocumentFileSize LinkDocumentFile", "SubTotal TaxTotal Tax TotalAmount AmountDue", "TaxInclusive HasLinkedDoc IsShowOnPDF", "TransactionDate CreateTime LastModifiedTime");
        static readonly JsonObject LineDefaults = Defaults("Description", "InventoryID InventoryName AccountID AccountNameWithAccountNo TaxCodeID TaxCodeName TaxCodeRate Discount", "Quantity UnitPrice Amount AmountWithoutTax SortNo", "IsDeleted");

        public static Store Load(string path = null)
        {
            var seed = JsonNode.Parse(File.ReadAllText(path ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            List<JsonObject> list(string key) => seed[key].AsArray().Select(n => n.DeepClone().AsObject()).ToList();
            var s = new Store { WebApiTOKEN = (string)seed["WebApiTOKEN"], User = Fill(seed["User"].DeepClone().AsObject(), UserDefaults) };
            s.TaxCodes = list("TaxCodes"); s.Accounts = list("Accounts"); s.Items = list("Items");
            s.Customers = list("Customers"); s.Suppliers = list("Suppliers");
            foreach (var t in s.TaxCodes) { Fill(t, TaxCodeDefaults); t["Purpose"] = (string)t["TaxCodeType"]; t["IsCollectTax"] = (string)t["TaxCodeType"] != "PayTax"; }
            foreach (var a in s.Accounts)
            {
                Fill(a, AccountDefaults);
                a["AccountNameWithAccountNo"] = $"{a["AccountNumberPrifix"]}{a["AccountNumber"]} {a["AccountName"]}";
                var t = s.Find(s.TaxCodes, "TaxCodeID", a["TaxCodeID"]);
                if (t != null) { a["TaxCodeName"] = (string)t["TaxCodeName"]; a["TaxRate"] = Num(t["TaxRate"]); a["TaxCodePurpose"] = (bool)a["IsPurchase"] ? "PayTax" : "CollectTax"; }
            }
            foreach (var i in s.Items)
            {
                Fill(i, ItemDefaults);
                foreach (var side in new[] { "Asset", "Sale", "Purchase" }) i[side + "AccountNameWithAccountNo"] = (string)s.Find(s.Accounts, "AccountID", i[side + "AccountID"])?["AccountNameWithAccountNo"];
                foreach (var side in new[] { "Sale", "Purchase" })
                {
                    var t = s.Find(s.TaxCodes, "TaxCodeID", i[side + "TaxCodeID"]);
                    if (t != null) { i[side + "TaxCodeName"] = (string)t["TaxCodeName"]; i[side + "TaxCodeRate"] = Num(t["TaxRate"]); i[side + "TaxCodePurpose"] = (string)t["Purpose"]; }
                }
            }
            foreach (var c in s.Customers) s.JoinCustomer(c);
            foreach (var c in s.Suppliers) s.JoinSupplier(c);
            s.Sales = seed["Sales"].AsArray().Select(n => s.SeedTxn(n.AsObject(), "SalesTransactions", SaleDefaults, "Sale")).ToList();
            s.Purchases = seed["Purchases"].AsArray().Select(n => s.SeedTxn(n.AsObject(), "PurchasesTransactions", PurchaseDefaults, "Purchase")).ToList();
            return s;
        }

        // A seeded sale/purchase gives its lines by item or account; the server fills in names, rates and amounts (prices include tax) and the totals.
        Txn SeedTxn(JsonObject seed, string kind, JsonObject defaults, string side)
        {
            var h = Fill(seed.DeepClone().AsObject(), defaults);
            var lines = h["Lines"].AsArray().Select(n => n.DeepClone().AsObject()).ToList();
            h.Remove("Lines");
            h["TaxInclusive"] = true; h["CreateTime"] = (string)h["TransactionDate"]; h["LastModifiedTime"] = (string)h["TransactionDate"];
            if (h["UploadedDocumentsID"] != null) { h["HasLinkedDoc"] = true; h["LinkDocumentFileSize"] = Convert.FromBase64String((string)h["LinkDocumentFile"]).Length; }
            decimal sub = 0, total = 0;
            for (int k = 0; k < lines.Count; k++)
            {
                var l = lines[k];
                var item = Find(Items, "InventoryID", l["InventoryID"]);
                if (item != null)
                {
                    l["AccountID"] ??= (bool)item["IsInventory"] ? item["AssetAccountID"]?.DeepClone() : item[side + "AccountID"]?.DeepClone();
                    l["TaxCodeID"] ??= item[side + "TaxCodeID"]?.DeepClone();
                }
                l[kind + "DetailID"] = Guid.NewGuid().ToString(); l["SortNo"] = k;
                JoinLine(l, kind, (string)h[kind + "HeaderID"]);
                decimal amount = Math.Round(Num(l["Quantity"]) * Num(l["UnitPrice"]), 2), rate = Num(l["TaxCodeRate"]);
                l["Amount"] = amount; l["AmountWithoutTax"] = Math.Round(amount / (1 + rate / 100), 2);
                sub += Num(l["AmountWithoutTax"]); total += amount;
            }
            h["SubTotal"] = sub; h["TotalAmount"] = total; h["TaxTotal"] = total - sub; h["Tax"] = total - sub;
            h["AmountDue"] = (string)h[side == "Sale" ? "SalesStatus" : "PurchasesStatus"] == "Closed" ? 0 : total;
            return new Txn { Header = h, Lines = lines };
        }

        public JsonObject Find(List<JsonObject> list, string idKey, JsonNode id) =>
            id == null || !Guid.TryParse(id.ToString(), out var g) ? null
            : list.FirstOrDefault(o => Guid.TryParse(o[idKey]?.ToString(), out var x) && x == g);

        public Txn FindTxn(List<Txn> list, string idKey, JsonNode id)
        {
            var h = Find(list.Select(t => t.Header).ToList(), idKey, id);
            return h == null ? null : list.First(t => t.Header == h);
        }

        internal static JsonObject Fill(JsonObject o, JsonObject defaults)
        {
            foreach (var kv in defaults) if (!o.ContainsKey(kv.Key)) o[kv.Key] = kv.Value?.DeepClone();
            return o;
        }

        internal static decimal Num(JsonNode n) => n == null ? 0 : decimal.Parse(n.ToString(), System.Globalization.CultureInfo.InvariantCulture);

        internal void JoinCustomer(JsonObject c)
        {
            Fill(c, CustomerDefaults);
            var t = Find(TaxCodes, "TaxCodeID", c["DefaultSalesTaxCodeID"]);
            if (t != null) { c["DefaultSalesTaxCodeName"] = (string)t["TaxCodeName"]; c["DefaultSalesTaxCodeRate"] = Num(t["TaxRate"]); }
            else if (c["DefaultSalesTaxCodeID"] == null) { c["DefaultSalesTaxCodeName"] = null; c["DefaultSalesTaxCodeRate"] = 0; }
        }

        internal void JoinSupplier(JsonObject c)
        {
            Fill(c, SupplierDefaults);
            var t = Find(TaxCodes, "TaxCodeID", c["DefaultPurchasesTaxCodeID"]);
            if (t != null) { c["DefaultPurchasesTaxCodeName"] = (string)t["TaxCodeName"]; c["DefaultPurchasesTaxCodeRate"] = Num(t["TaxRate"]); }
            else if (c["DefaultPurchasesTaxCodeID"] == null) { c["DefaultPurchasesTaxCodeName"] = null; c["DefaultPurchasesTaxCodeRate"] = 0; }
            if (c["DefaultPurchasesTaxCodeRate"] == null) c["DefaultPurchasesTaxCodeRate"] = 0;
            var a = Find(Accounts, "AccountID", c["DefaultPurchasesAccountID"]);
            if (a != null) c["DefaultPurchasesAccountNameWithAccountNo"] = (string)a["AccountNameWithAccountNo"];
        }

        /// <summary>Gives a line the header's ID, an ID of its own if it has none, and the names and rate of its item, account and tax code when missing.</summary>
        internal void JoinLine(JsonObject l, string kind, string headerId)
        {
            Fill(l, LineDefaults);
            if (!Guid.TryParse(l[kind + "DetailID"]?.ToString(), out var id) || id == Guid.Empty) l[kind + "DetailID"] = Guid.NewGuid().ToString();
            l[kind + "HeaderID"] = headerId;
            var item = Find(Items, "InventoryID", l["InventoryID"]);
            if (item != null && string.IsNullOrEmpty((string)l["InventoryName"])) l["InventoryName"] = (string)item["InventoryName"];
            var acc = Find(Accounts, "AccountID", l["AccountID"]);
            if (acc != null && string.IsNullOrEmpty((string)l["AccountNameWithAccountNo"])) l["AccountNameWithAccountNo"] = (string)acc["AccountNameWithAccountNo"];
            var t = Find(TaxCodes, "TaxCodeID", l["TaxCodeID"]);
            if (t != null) { if (string.IsNullOrEmpty((string)l["TaxCodeName"])) l["TaxCodeName"] = (string)t["TaxCodeName"]; l["TaxCodeRate"] ??= Num(t["TaxRate"]); }
        }

        internal static JsonObject NewHeader(JsonObject posted, bool sale) => Fill(posted, sale ? SaleDefaults : PurchaseDefaults);

        /// <summary>The next free reference number of a list (8 digits), for a post that names none.</summary>
        internal static string NextReference(List<Txn> list) =>
            (list.Select(t => long.TryParse((string)t.Header["ReferenceNo"], out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString("00000000");
    }
}
