using Q6AndroidXamarinClient.Views;
using Xamarin.Forms;
using Xunit;
using static Q6AndroidXamarinClient.Tests.AppHarness;

namespace Q6AndroidXamarinClient.Tests
{
    public class SmokeTests
    {
        [Fact]
        public async System.Threading.Tasks.Task SignInReachesSales()
        {
            await using var app = new AppHarness();
            app.SignIn();
            WaitForPage<SaleListPage>();
        }
    }
}
