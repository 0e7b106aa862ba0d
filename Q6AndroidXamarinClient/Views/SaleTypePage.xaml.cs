/*
 * Lets the user pick a sale type from a list, passes a non-empty choice to the caller through the
 * _SelectedSaleType delegate, which must be set beforehand, and then closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Q6AndroidXamarinClient.ViewModel;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;

namespace Q6AndroidXamarinClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SaleTypePage : ContentPage
	{

		public SelectedSaleType _SelectedSaleType;

		public SaleTypePage ()
		{
			InitializeComponent ();
			NavigationBar NavBar = new NavigationBar(this,NavigationBar.BarBtnEnum.bbBackRight,NavigationBar.BarAlignEnum.baTop);
			NavBar.BarColor = Color.FromHex("#2196F3");
			NavBar.Title="Sale Type";
			NavBar.TitleColor = Color.White;
			NavBar.TitleSize=20;
			// Index 0 places the bar above the XAML content, which needs rootLayout created by
			// InitializeComponent.
			rootLayout.Children.Insert(0,NavBar);
			NavBar.BtnBack.Text = "Cancel";
			NavBar.BtnBack.TextColor = Color.White;

		}

		async void SaleType_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			ListView lv = (ListView)sender;
			if (!string.IsNullOrEmpty(((string)lv.SelectedItem)))
			{ _SelectedSaleType(((string)lv.SelectedItem)); }
			// Pops even when no choice was passed on.
			await Navigation.PopAsync();
		}
	}
}
