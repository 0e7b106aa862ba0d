/*
 * A tappable view that shows an optional icon and an optional centred text label inside an
 * AbsoluteLayout. A tap raises Click through OnClick, and a press scales the whole view to 0.9 and
 * back to 1.0, each over 100 ms. Setting Text or IconSource replaces that child with a new one
 * built from the cached colour and font size, and LayoutChildren places the children by which of
 * them exist. On Android, BackgroundColor and Opacity are also passed on to the Content.
 */
using System;
using ScnViewGestures.Plugin.Forms;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class CustomItem : ViewGestures
    {
        /// <summary>
        /// Cached so that a label created later by the Text setter starts with this colour, even if
        /// TextColor was set before Text.
        /// </summary>
        Color textColor;
        Label TextLabel;
        Image Icon;

        /// <summary>
        /// Set as Content in the constructor; the Text and IconSource setters add and remove their
        /// children here.
        /// </summary>
        AbsoluteLayout contentLayout = new AbsoluteLayout();

        Button button = new Button();

        /// <summary>
        /// Default size for labels created before FontSize is ever set.
        /// </summary>
        double fontSize = 15.0;

        #region Constructor 

        public CustomItem()
        {
            // Goes through the hiding BackgroundColor setter below; Content is still null here, so
            // on Android only the base colour is set.
            BackgroundColor = Color.Transparent;

            // Routed through the virtual OnClick, so a subclass override also sees taps.
            Tap += (s, e) =>
            {
                OnClick();
            };

            // Press and release drive the scale animation in the handlers below.
            TouchBegan += BoxGesture_PressBegan;

            TouchEnded += BoxGesture_PressEnded;

            base.Content = contentLayout;
        }

        #endregion

        #region Event Handlers

        public event EventHandler Click;

        #endregion

        #region Custom Properties

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                // TextLabel is null until Text has been set; the cached value is then used when
                // the label is created.
                if (textColor != value)
                {
                    textColor = value;
                    if (TextLabel != null)
                        TextLabel.TextColor = textColor;
                }
            }
        }

        public double FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    if (TextLabel != null)
                        TextLabel.FontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Declared with new, so this setter runs only when the property is reached through a
        /// CustomItem reference, not through a base View reference.
        /// </summary>
        public new Color BackgroundColor
        {
            get { return base.BackgroundColor; }
            set
            {
                base.BackgroundColor = value;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        if (Content != null)
                            Content.BackgroundColor = value;
                        break;
                }
            }
        }

        /// <summary>
        /// On Android the value goes to Content only and base.Opacity is left unchanged, so the
        /// getter returns the base value rather than the one just set there.
        /// </summary>
        public new double Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        if (Content != null)
                            Content.Opacity = value;
                        break;
                    default:
                        base.Opacity = value;
                        break;
                }
            }
        }

        #endregion

        #region Custom Events

        /// <summary>
        /// Both handlers are async void and start a 100 ms cubic-out scale: 0.9 on press, back to
        /// 1.0 on release.
        /// </summary>
        private async void BoxGesture_PressBegan(object sender, EventArgs e)
        {
            await this.ScaleTo(0.9, 100, Easing.CubicOut);
        }

        private async void BoxGesture_PressEnded(object sender, EventArgs e)
        {
            await this.ScaleTo(1.0, 100, Easing.CubicOut);
        }

        #endregion

        public string Text
        {
            get { return TextLabel.Text; }
            set
            {
                // The old label is dropped and a new one is built from textColor and fontSize, so
                // changing the text replaces the view instead of editing it.
                contentLayout.Children.Remove(TextLabel);
                TextLabel = new Label
                {
                    Text = value,
                    TextColor = textColor,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                // Runs after TextLabel points at the new label, so the next layout pass sees the
                // current icon and text combination.
                UpdateChildrenLayout();

                contentLayout.Children.Add(TextLabel);
            }
        }

        public ImageSource IconSource
        {
            get { return Icon.Source; }
            set
            {
                contentLayout.Children.Remove(Icon);
                Icon = new Image
                {
                    Source = value
                };

                UpdateChildrenLayout();

                contentLayout.Children.Add(Icon);
            }
        }

        #region Event Methods

        /// <summary>
        /// Does nothing when Click has no subscribers.
        /// </summary>
        public virtual void OnClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Bounds are set after base.LayoutChildren, so Icon.X and Icon.Width come from the
        /// previous pass; once the icon sits at x 10 with width 20, the label goes at 10 + 20 + 10
        /// = 40.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // With only one child, that child is centred at proportional position 0.5, 0.5 at its
            // natural size.
            if (Icon != null && TextLabel == null)
            {
                AbsoluteLayout.SetLayoutFlags(Icon, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(Icon, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }

            if (TextLabel != null && Icon == null)
            {
                AbsoluteLayout.SetLayoutFlags(TextLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(TextLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }

            // With both children, the icon is a 20 by 20 box at absolute x 10, and only Y is
            // proportional, so both are centred vertically.
            if (Icon != null && TextLabel != null)
            {
                AbsoluteLayout.SetLayoutFlags(Icon, AbsoluteLayoutFlags.YProportional);
                AbsoluteLayout.SetLayoutBounds(Icon, new Rectangle(10, 0.5, 20, 20));

                AbsoluteLayout.SetLayoutFlags(TextLabel, AbsoluteLayoutFlags.YProportional);
                AbsoluteLayout.SetLayoutBounds(TextLabel, new Rectangle(Icon.X + Icon.Width + 10, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }
        }
    }
}
