// Stand-in for the Q6 web API server (not to be had here): the calls the app makes, with the query keys, bodies and reply keys it uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Q6Api
{
    public sealed partial class ApiServer
    {
        void MapCalls()
        {
            Post("/Q6/InternalUserLogin", p =>
                !Guid.TryParse(p["WebApiTOKEN"]?.ToString(), out var t) || t != Guid.Parse(Data.WebApiTOKEN) ? Fail("Invalid WebApi token")
                : !string.Equals(p["LoginUserName"]?.ToString().Trim(), (string)Data.User["Email"], StringComparison.OrdinalIgnoreCase)
                  || p["Password"]?.ToString() != (string)Data.User["Password"] ? Fail("Incorrect email or password")
                : Ok("Login Success", Data.User.DeepClone()), checkLogin: false);

            Get("/Sale/GetSaleTransactionsList", q => Page(Txns(Data.Sales, q, true).Select(SaleRow), q, "SalesTransactionsHeaderList"));
            Get("/Purchase/GetPurchasesTransactionsList", q => Page(Txns(Data.Purchases, q, false).Select(PurchaseRow), q, "PurchasesTransactionsHeaderList"));
            Get("/Sale/GetSalesTransactionsByID", q => ById(Data.Sales, q, true));
            Get("/Purchase/GetPurchasesTransactionsByID", q => ById(Data.Purchases, q, false));

            Get("/Sale/GetCustomerList", q => Page(Data.Customers.Where(c => Active(c, q["IsLoadInactive"]) && Has(c["CustomerName"], q["Search"]))
                .OrderBy(c => (string)c["CustomerName"], StringComparer.OrdinalIgnoreCase), q, "CustomerList"));
            Get("/Purchase/GetSupplierList", q => Page(Data.Suppliers.Where(c => Active(c, q["IsLoadInactive"]) && Has(c["SupplierName"], q["Search"]))
                .OrderBy(c => (string)c["SupplierName"], StringComparer.OrdinalIgnoreCase), q, "SupplierList"));
            Get("/Item/GetInventoryListView", q => Page(Data.Items.Where(i => Active(i, q["IsIncludeInactive"]) && Has(i["InventoryName"], q["InventoryName"])
                    && (q["Property"] == "Sell" ? (bool)i["IsSell"] : q["Property"] == "Buy" ? (bool)i["IsBuy"] : true))
                .OrderBy(i => (string)i["InventoryName"], StringComparer.OrdinalIgnoreCase), q, "InventoryTreeList"));
            Get("/Account/GetChartOfAccountList", q => Page(Data.Accounts.Where(a => Active(a, q["IsLoadInactive"])
                    && (Has(a["AccountNameWithAccountNo"], q["AccountNameOrAccountNo"]) || Has(a["AccountNumber"], q["AccountNameOrAccountNo"]))
                    && (!Flag(q["IsSale"]) || (bool)a["IsSale"]) && (!Flag(q["IsPurchase"]) || (bool)a["IsPurchase"]))
                .OrderBy(a => (string)a["AccountNameWithAccountNo"], StringComparer.Ordinal), q, "AccountList"));
            Get("/TaxCode/GetTaxCodeList", q => Page(Data.TaxCodes.Where(t => Active(t, q["IsLoadInactive"]) && Has(t["TaxCodeName"], q["TaxCodeName"])
                    && (string.IsNullOrEmpty(q["TaxCodeType"]) || (string)t["TaxCodeType"] == "Both" || (string)t["TaxCodeType"] == q["TaxCodeType"]))
                .OrderBy(t => (int)t["SortNo"]), q, "TaxCodeList"));

            Post("/Sale/AddSale", p => SaveTxn(p, true, true));
            Post("/Sale/EditSale", p => SaveTxn(p, true, false));
            Post("/Purchase/AddPurchase", p => SaveTxn(p, false, true));
            Post("/Purchase/EditPurchase", p => SaveTxn(p, false, false));
            Post("/Sale/AddCustomer", p => SaveContact(p, true, true));
            Post("/Sale/EditCustomer", p => SaveContact(p, true, false));
            Post("/Purchase/AddSupplier", p => SaveContact(p, false, true));
            Post("/Purchase/EditSupplier", p => SaveContact(p, false, false));
        }

        static bool Has(JsonNode field, string search) =>
            string.IsNullOrWhiteSpace(search) || (field?.ToString() ?? "").Contains(search.Trim(), StringComparison.OrdinalIgnoreCase);
        static bool Flag(string s) => bool.TryParse(s, out var b) && b;
        static bool Active(JsonObject o, string loadInactive) => Flag(loadInactive) || !(bool)o["IsInactive"];
        static DateTime? Day(string s) => DateTime.TryParse(s?.Replace(" ", ""), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;
        static DateTime? Day(JsonNode n) => n == null || n.ToString().Length < 10 ? null : Day(n.ToString().Substring(0, 10)); // the date as the app wrote it

        // The party's current name (a rename shows on old transactions too).
        string PartyName(JsonObject h, bool sale) => sale
            ? (string)Data.Find(Data.Customers, "CustomerID", h["CustomerID"])?["CustomerName"] ?? (string)h["CustomerName"]
            : (string)Data.Find(Data.Suppliers, "SupplierID", h["SupplierID"])?["SupplierName"] ?? (string)h["SupplierName"];

        /// <summary>Sales or purchases of the Type asked (AllSales/AllPurchases = all) between StartDate and EndDate, matching SearchText
        /// by reference, customer/supplier, memo or amount; newest first (later saves first within a day).</summary>
        IEnumerable<JsonObject> Txns(List<Txn> list, IQueryCollection q, bool sale)
        {
            string type = q["Type"], search = q["SearchText"], typeKey = sale ? "SalesType" : "PurchasesType";
            DateTime? from = Day((string)q["StartDate"]), to = Day((string)q["EndDate"]);
            return list.Select((t, i) => (h: t.Header, i))
                .Where(x => string.IsNullOrEmpty(type) || type.StartsWith("All") || (string)x.h[typeKey] == type)
                .Where(x => (from == null || Day(x.h["TransactionDate"]) >= from) && (to == null || Day(x.h["TransactionDate"]) <= to))
                .Where(x => Has(x.h["ReferenceNo"], search) || Has(PartyName(x.h, sale), search) || Has(x.h["Memo"], search)
                    || Has(Store.Num(x.h["TotalAmount"]).ToString("0.00", CultureInfo.InvariantCulture), search))
                .OrderByDescending(x => Day(x.h["TransactionDate"])).ThenByDescending(x => x.i).Select(x => x.h);
        }

        static JsonObject Pick(JsonObject h, string keys)
        {
            var o = new JsonObject();
            foreach (var k in keys.Split(' ')) o[k] = h[k]?.DeepClone();
            return o;
        }

        string Overdue(JsonObject h, string status)
        {
            var due = Day(h["DueDate"]);
            return status != "Closed" && due < DateTime.Today ? $"{(DateTime.Today - due.Value).Days} days" : "";
        }

        JsonObject SaleRow(JsonObject h)
        {
            var o = Pick(h, "SalesTransactionsHeaderID CustomerID CustomerEmail ReferenceNo SalesStatus SalesType Memo DueDate TransactionDate TotalAmount ClosedDate HasLinkedDoc AmountDue");
            o["CustomerName"] = PartyName(h, true);
            o["CustomerEmail"] = (string)Data.Find(Data.Customers, "CustomerID", h["CustomerID"])?["Email"] ?? (string)h["CustomerEmail"];
            o["SalesStatusString"] = (string)h["SalesStatus"];
            o["Overdueby"] = Overdue(h, (string)h["SalesStatus"]);
            return o;
        }

        JsonObject PurchaseRow(JsonObject h)
        {
            var o = Pick(h, "PurchasesTransactionsHeaderID SupplierID ReferenceNo PurchasesType PurchasesStatus Memo DueDate TransactionDate TotalAmount AmountDue HasLinkedDoc ClosedDate");
            o["SupplierName"] = PartyName(h, false);
            o["PurchasesStatusString"] = (string)h["PurchasesStatus"];
            o["Overdueby"] = Overdue(h, (string)h["PurchasesStatus"]);
            return o;
        }

        /// <summary>{ XTransactionsHeader: header (LinkDocumentFile = the attached bytes, base64), XTransactionsDetailList: lines with their IDs }.</summary>
        JsonObject ById(List<Txn> list, IQueryCollection q, bool sale)
        {
            string kind = sale ? "SalesTransactions" : "PurchasesTransactions";
            var t = Data.FindTxn(list, kind + "HeaderID", q[kind + "HeaderID"].ToString());
            if (t == null) return Fail(sale ? "Sale not found" : "Purchase not found");
            var h = t.Header.DeepClone().AsObject();
            h[sale ? "CustomerName" : "SupplierName"] = PartyName(t.Header, sale);
            if (sale) h["CustomerEmail"] = (string)Data.Find(Data.Customers, "CustomerID", h["CustomerID"])?["Email"] ?? (string)h["CustomerEmail"];
            return new JsonObject
            {
                [kind + "Header"] = h,
                [kind + "DetailList"] = new JsonArray(t.Lines.OrderBy(l => (int)l["SortNo"]).Select(l => (JsonNode)l.DeepClone()).ToArray()),
            };
        }

        /// <summary>AddSale/EditSale/AddPurchase/EditPurchase: stores the posted header and lines, and the posted UploadedDocuments as the header's document.</summary>
        JsonObject SaveTxn(JsonObject p, bool sale, bool add)
        {
            string kind = sale ? "SalesTransactions" : "PurchasesTransactions", idKey = kind + "HeaderID", what = sale ? "Sale" : "Purchase";
            var list = sale ? Data.Sales : Data.Purchases;
            if (p[kind + "Header"] is not JsonObject posted) return Fail($"The {what.ToLower()} header is missing");
            var h = Store.NewHeader(posted.DeepClone().AsObject(), sale);
            var party = sale ? Data.Find(Data.Customers, "CustomerID", h["CustomerID"]) : Data.Find(Data.Suppliers, "SupplierID", h["SupplierID"]);
            if (party == null) return Fail(sale ? "Customer not found" : "Supplier not found");
            var old = Data.FindTxn(list, idKey, h[idKey]);
            if (!add && old == null) return Fail($"{what} not found");
            if (add && old != null) return Fail($"{what} already exists");
            if (!Guid.TryParse(h[idKey]?.ToString(), out var id) || id == Guid.Empty) h[idKey] = Guid.NewGuid().ToString();

            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (string.IsNullOrWhiteSpace((string)h["ReferenceNo"])) h["ReferenceNo"] = old != null ? (string)old.Header["ReferenceNo"] : Store.NextReference(list);
            if (old != null) h["CreateTime"] = old.Header["CreateTime"]?.DeepClone();
            else if (Day(h["CreateTime"]) == null || Day(h["CreateTime"]).Value.Year < 2) h["CreateTime"] = now;
            h["LastModifiedTime"] = now;
            h[sale ? "CustomerName" : "SupplierName"] = (string)party[sale ? "CustomerName" : "SupplierName"];
            if (sale) h["CustomerEmail"] = (string)party["Email"];
            decimal total = Store.Num(h["TotalAmount"]), tax = total - Store.Num(h["SubTotal"]);
            h["TaxTotal"] = tax; h["Tax"] = tax;
            h["AmountDue"] = (string)h[sale ? "SalesStatus" : "PurchasesStatus"] == "Closed" ? 0 : total;

            var doc = p["UploadedDocuments"] as JsonObject;
            byte[] bytes = null;
            try { if (doc?["File"] != null) bytes = Convert.FromBase64String((string)doc["File"]); } catch (FormatException) { return Fail("The attached document is not base64"); }
            h["HasLinkedDoc"] = bytes != null;
            h["UploadedDocumentsID"] = bytes == null ? null : Guid.TryParse(doc["UploadedDocumentsID"]?.ToString(), out var d) && d != Guid.Empty ? d.ToString() : Guid.NewGuid().ToString();
            h["LinkDocumentFileName"] = bytes == null ? null : (string)doc["FileName"];
            h["LinkDocumentFileSize"] = bytes != null ? bytes.Length : sale ? 0 : (int?)null;
            h["LinkDocumentFile"] = bytes == null ? null : Convert.ToBase64String(bytes);

            var lines = new List<JsonObject>();
            foreach (var n in (p[kind + "Detail"] as JsonArray) ?? new JsonArray())
            {
                if (n is not JsonObject l || l["IsDeleted"] is JsonValue del && del.GetValue<bool>()) continue;
                l = l.DeepClone().AsObject();
                Data.JoinLine(l, kind, h[idKey].ToString());
                lines.Add(l);
            }
            lines = lines.OrderBy(l => (int)l["SortNo"]).ToList();
            if (add) list.Add(new Txn { Header = h, Lines = lines });
            else { old.Header = h; old.Lines = lines; }
            return Ok($"{what} saved", h[idKey].ToString());
        }

        /// <summary>AddCustomer/EditCustomer/AddSupplier/EditSupplier: stores the posted CustomerView/SupplierView whole.</summary>
        JsonObject SaveContact(JsonObject p, bool customer, bool add)
        {
            string who = customer ? "Customer" : "Supplier", idKey = who + "ID";
            var list = customer ? Data.Customers : Data.Suppliers;
            if (p[who] is not JsonObject posted) return Fail($"The {who.ToLower()} is missing");
            var c = posted.DeepClone().AsObject();
            if (string.IsNullOrWhiteSpace(c[who + "Name"]?.ToString())) return Fail($"The {who.ToLower()} name is required");
            var old = Data.Find(list, idKey, c[idKey]);
            if (!add && old == null) return Fail($"{who} not found");
            if (add && old != null) return Fail($"{who} already exists");
            if (!Guid.TryParse(c[idKey]?.ToString(), out var id) || id == Guid.Empty) c[idKey] = Guid.NewGuid().ToString();
            if (old != null) c["CreateDate"] = old["CreateDate"]?.DeepClone();
            else if (Day(c["CreateDate"]) == null || Day(c["CreateDate"]).Value.Year < 2) c["CreateDate"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (customer) Data.JoinCustomer(c); else Data.JoinSupplier(c);
            if (add) list.Add(c); else list[list.IndexOf(old)] = c;
            return Ok($"{who} saved", c[idKey].ToString());
        }
    }
}
