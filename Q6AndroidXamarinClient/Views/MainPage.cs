using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Views
{
    // The shell after login: one tab (with its own navigation stack) per list page
    public class MainPage : TabbedPage
    {
        /// <summary>
        /// Tabs appear in insertion order. Each NavigationPage gives the pages inside it a stack
        /// for their PushAsync calls.
        /// </summary>
        public MainPage()
        {
            Children.Add(new NavigationPage(new SaleListPage()) { Title = "Sales" });
            Children.Add(new NavigationPage(new PurchaseListPage()) { Title = "Purchases" });
            Children.Add(new NavigationPage(new ContactPage()) { Title = "Contacts" });
        }
    }
}
