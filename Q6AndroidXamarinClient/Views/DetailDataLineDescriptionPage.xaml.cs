/*
 * Lets the user edit a free-text description under a blue navigation bar with Cancel and Done
 * buttons. A caller can preload text through the write-only DescriptionStr setter. The caller
 * receives the result through the Description callback when Done is pressed. The placeholder label
 * is hidden while the editor has focus or holds text. On iOS the editor's bounds shrink while
 * focused and are restored on unfocus.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailDataLineDescriptionPage : ContentPage
    {
        public DetailDescription Description;
        public string DescriptionStr
        {
            set
            {
                // Null or empty values leave the editor unchanged and the placeholder visible.
                if (!string.IsNullOrEmpty(value))
                {
                    descEditor.Text = value;
                    descPlaceholder.IsVisible = false;
                }
            }
        }

        public DetailDataLineDescriptionPage()
        {
            InitializeComponent();

            SetNavigationBar();
        }

        void SetNavigationBar()
        {
            Common.NavigationBar navigationBar = new Common.NavigationBar(this,
                Common.NavigationBar.BarBtnEnum.bbBackRight, Common.NavigationBar.BarAlignEnum.baTop)
            {
                BarColor = Color.FromHex("#2196F3"),
                TitleColor = Color.White,
                TitleSize = 20,
                Title = "Description"
            };
            // Inserting at index 0 puts the bar before the page's other layout children.
            rootLayout.Children.Insert(0, navigationBar);
            navigationBar.BtnBack.Text = "Cancel";
            navigationBar.BtnBack.TextColor = Color.White;
            navigationBar.BtnRight.Text = "Done";
            navigationBar.BtnRight.TextColor = Color.White;
            // Only Done gets a handler here, so the Description callback runs only from
            // DoneItemClicked.
            navigationBar.BtnRight.Click += DoneItemClicked;
        }

        string ExecuteReturnDescription()
        {
            return descEditor.Text;
        }

        void DescEditor_Focused(object sender, FocusEventArgs args)
        {
            descPlaceholder.IsVisible = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Bounds go from (0,0,1,1) to (0,0,1,.5) while editing and are set back in
                // DescEditor_Unfocused.
                AbsoluteLayout.SetLayoutBounds(descEditor, new Rectangle(0, 0, 1, .5));
            }
        }

        void DescEditor_Unfocused(object sender, FocusEventArgs args)
        {
            // The placeholder returns only for null or empty text, so whitespace-only text keeps
            // it hidden.
            descPlaceholder.IsVisible = string.IsNullOrEmpty(descEditor.Text);
            if (Device.RuntimePlatform == Device.iOS)
            {
                AbsoluteLayout.SetLayoutBounds(descEditor, new Rectangle(0, 0, 1, 1));
            }
        }

        async void DoneItemClicked(object sender, EventArgs args)
        {
            // Null text becomes "", and "  abc  " becomes "abc"; the callback runs before
            // PopAsync.
            var description = descEditor.Text == null ? "" : descEditor.Text.Trim();
            Description(description);
            await Navigation.PopAsync();
        }
    }
}
