using System.Collections.Generic;
using System.Linq;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    public class SalesTests
    {
        static IEnumerable<string> Texts(Element e) =>
            (e is Label l && l.Text != null ? new[] { l.Text } : new string[0]).Concat(e.LogicalChildren.SelectMany(Texts));

        static List<SalesTransactionsListView> Rows(InfiniteListView list) => ((IEnumerable<SalesTransactionsListView>)list.ItemsSource).ToList();

        [Fact]
        public async System.Threading.Tasks.Task SaleListShowsRefreshesPagesAndSearches()
        {
            await using var app = new AppHarness();
            app.SignIn();
            var page = WaitForPage<SaleListPage>();
            var list = Field<InfiniteListView>(page, "SaleList");
            WaitUntil(() => Rows(list).Count == 20 && !list.IsRefreshing, "first page");
            var top = Rows(list)[0];
            Assert.Equal(new[] { "Redfern Removals", "06/12/2026", "Job 124 for Redfern Removals", top.TotalAmount.ToString("F2") },
                Texts(((ViewCell)list.CreateCellFor(top)).View));

            lock (app.Server.Data.Gate) app.Server.Data.Sales.Last().Header["Memo"] = "Renamed job";
            list.BeginRefresh();
            WaitUntil(() => Rows(list)[0].Memo == "Renamed job" && !list.IsRefreshing, "refresh");

            list.SendCellAppearing(Rows(list).Last());
            WaitUntil(() => Rows(list).Count == 25, "second page");

            Field<SearchBar>(page, "searchBar").Text = "Acme";
            WaitUntil(() => Rows(list).Count == 2 && Rows(list).All(r => r.CustomerName == "Acme Pty Ltd"), "search");
        }
    }
}
