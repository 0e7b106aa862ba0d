/*
 * Provides a memo editing page. The constructor builds a top navigation bar with Cancel and Done
 * buttons. The editor's focus events toggle a placeholder and, on iOS, resize the editor. Done
 * trims the text, hands it to the _MemoValue callback, then pops the page, so callers assign
 * _MemoValue to receive the result.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Q6AndroidXamarinClient.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemoPage : ContentPage
    {
        /// <summary>
        /// Callback invoked with the trimmed memo text when Done is clicked.
        /// </summary>
        public MemoValue _MemoValue;

        public string MemoText
        {
            set
            {
                // Null or empty values leave the editor untouched, so the placeholder stays
                // visible.
                if (!string.IsNullOrEmpty(value))
                {
                    descEditor.Text = value;
                    descPlaceholder.IsVisible = false;
                }
            }
        }

        public MemoPage()
        {
            InitializeComponent();

            SetNavigationBar();
        }

        void SetNavigationBar()
        {
            NavigationBar navBar = new NavigationBar(
                this,
                NavigationBar.BarBtnEnum.bbBackRight,
                NavigationBar.BarAlignEnum.baTop);
            navBar.BarColor = Color.FromHex("#2196F3");
            navBar.Title = "Memo";
            navBar.TitleColor = Color.White;
            navBar.TitleSize = 20;
            // Inserted at index 0 so the bar comes before rootLayout's other children.
            rootLayout.Children.Insert(0, navBar);

            navBar.BtnBack.Text = "Cancel";
            navBar.BtnBack.TextColor = Color.White;
            navBar.BtnRight.Text = "Done";
            navBar.BtnRight.TextColor = Color.White;
            navBar.BtnRight.Click += DoneItemClicked;
        }
        void DescEditor_Focused(object sender, FocusEventArgs args)
        {
            descPlaceholder.IsVisible = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // While focused on iOS, the editor's height bounds drop to 0.5; losing focus
                // restores them to 1.
                AbsoluteLayout.SetLayoutBounds(descEditor, new Rectangle(0, 0, 1, 0.5));
            }
        }

        void DescEditor_Unfocused(object sender, FocusEventArgs args)
        {
            // Whitespace-only text counts as content here, so the placeholder stays hidden.
            descPlaceholder.IsVisible = string.IsNullOrEmpty(descEditor.Text);

            if (Device.RuntimePlatform == Device.iOS)
            {
                AbsoluteLayout.SetLayoutBounds(descEditor, new Rectangle(0, 0, 1, 1));
            }
        }

        async void DoneItemClicked(object sender, EventArgs args)
        {
            // Null text becomes an empty string, and "  hi " becomes "hi".
            var memoValue = descEditor.Text == null ? "" : descEditor.Text.Trim();

            _MemoValue(memoValue);

            // The page is popped only after the callback has received the value.
            await Navigation.PopAsync();
        }
    }
}
