/*
 * Shows purchase types as strings in a list under a navigation bar with a Cancel button. Picking a
 * row passes the chosen string to the _SelectedPurchasesType callback, then pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasesTypePage : ContentPage
    {
        public SelectedPurchasesType _SelectedPurchasesType;

        public PurchasesTypePage()
        {
            InitializeComponent();

            Common.NavigationBar navigationBar = new Common.NavigationBar(this,
                Common.NavigationBar.BarBtnEnum.bbBackRight, Common.NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                Title = "Purchase Type",
                TitleColor = Color.White,
                TitleSize = 20
            };
            rootLayout.Children.Insert(0, navigationBar);
            navigationBar.BtnBack.Text = "Cancel";
            navigationBar.BtnBack.TextColor = Color.White;
        }

        async void PurchasesType_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected item is cast to string, so the list's items must be strings or the cast
            // throws.
            var listView = (ListView)sender;
            string selectedStr = (string)listView.SelectedItem;
            // A null or empty selection skips the callback, but the page is still popped.
            if (!string.IsNullOrEmpty(selectedStr))
            {
                _SelectedPurchasesType(selectedStr);
            }
            await Navigation.PopAsync();
        }
    }
}
