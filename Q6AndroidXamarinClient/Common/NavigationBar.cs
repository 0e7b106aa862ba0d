/*
 * A 50-unit-high bar built on a three-column Grid: an optional back button on the left, a centred,
 * tail-truncated title in the middle and an optional right button. The BarBtnEnum passed to the
 * constructor decides which buttons are placed. Both button objects exist either way, so callers
 * can use them without null checks. The back button pops the page given to the constructor. The
 * right button gets no handler here, so the owning page attaches one to BtnRight.Click.
 */
using System;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class NavigationBar : ContentView
    {
        #region Enums

        public enum BarBtnEnum
        {
            bbBack,
            bbRight,
            bbBackRight
        }

        public enum BarAlignEnum
        {
            baTop
        }

        #endregion

        /// <summary>
        /// Held only for the back button's PopAsync call.
        /// </summary>
        Page page;

        Grid barLayout = new Grid();

        Label titleLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.TailTruncation,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center
        };

        #region Constructor

        public NavigationBar(Page page, BarBtnEnum barBtn, BarAlignEnum barAlign)
        {
            this.page = page;

            HeightRequest = 50;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // baTop is the only alignment value, so the bar always sits at the start of its
            // parent.
            if (barAlign == BarAlignEnum.baTop)
                VerticalOptions = LayoutOptions.Start;

            BtnBack = new CustomItem();
            BtnRight = new CustomItem();

            // Equal 80-unit side columns keep the title centred on the bar whether or not a button
            // fills either side.
            barLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            barLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            barLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            barLayout.Children.Add(titleLabel);
            Grid.SetColumn(titleLabel, 1);

            if (barBtn == BarBtnEnum.bbBack || barBtn == BarBtnEnum.bbBackRight)
            {
                // Every page labels it "Cancel" and leaves it to the bar to go back
                BtnBack.Click += BtnBack_Click;
                barLayout.Children.Add(BtnBack);
                Grid.SetColumn(BtnBack, 0);
            }

            if (barBtn == BarBtnEnum.bbRight || barBtn == BarBtnEnum.bbBackRight)
            {
                barLayout.Children.Add(BtnRight);
                Grid.SetColumn(BtnRight, 2);
            }

            Content = barLayout;
        }

        #endregion

        #region Custom Properties

        public CustomItem BtnBack { get; private set; }

        public CustomItem BtnRight { get; private set; }

        public Color BarColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public Color TitleColor
        {
            get { return titleLabel.TextColor; }
            set { titleLabel.TextColor = value; }
        }

        public double TitleSize
        {
            get { return titleLabel.FontSize; }
            set { titleLabel.FontSize = value; }
        }

        #endregion

        #region Custom Events

        /// <summary>
        /// async void because it handles an event; an exception from PopAsync is not caught here.
        /// </summary>
        private async void BtnBack_Click(object sender, EventArgs e)
        {
            await page.Navigation.PopAsync();
        }

        #endregion
    }
}
