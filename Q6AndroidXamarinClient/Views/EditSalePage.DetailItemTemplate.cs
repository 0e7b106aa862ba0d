/*
 * Builds the row template for a list of sale detail items, making a new cell each time the
 * template's factory runs. Each row shows the item's account text between a minus image and an
 * arrow. Tapping the minus image raises DeletedSalesDetail, and the cell's context action raises
 * DeletedMenuItem_Clicked. Both controls bind to "." so their handlers can tell which item was
 * acted on.
 */
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Forms;
using System.Net.Http.Headers;
using Q6AndroidXamarinClient.Common;
using Newtonsoft.Json;
using Plugin.Hud;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Messaging;

namespace Q6AndroidXamarinClient.Views
{
    public partial class EditSalePage : ContentPage
    {
        private DataTemplate CreateSaleDetailItemTemplate()
        {
            // The factory runs each time a cell is created, so each cell gets its own controls,
            // bindings and handler subscriptions.
            return new DataTemplate(() =>
            {
                var deleteMenuItem = new MenuItem
                {
                    Text = "Deleted",
                    IsDestructive = true
                };
                // Binding to "." makes the command parameter the row's item itself, which the
                // Clicked handler can read from the MenuItem sender.
                deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                deleteMenuItem.Clicked += DeletedMenuItem_Clicked;

                var minusImage = new Image
                {
                    Source = ImageSource.FromFile("Minus.png"),
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 30d
                };
                // The image's binding context is the row item, so the Tapped handler can reach it
                // through the sender's BindingContext.
                minusImage.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                var minusTap = new TapGestureRecognizer();
                minusTap.Tapped += DeletedSalesDetail;
                minusImage.GestureRecognizers.Add(minusTap);

                var accountLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                accountLabel.SetBinding(Label.TextProperty, new Binding("AccountNameWithAccountNo"));
                // A dynamic resource lets the text colour follow later changes to the GlobalColor
                // resource.
                accountLabel.SetDynamicResource(Label.TextColorProperty, "GlobalColor");

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrow.png"),
                    HorizontalOptions = LayoutOptions.End
                };

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5d, 0d)
                };
                rowLayout.Children.Add(minusImage);
                rowLayout.Children.Add(accountLabel);
                rowLayout.Children.Add(arrowImage);

                var rowFrame = new Frame
                {
                    Padding = new Thickness(0d),
                    Margin = new Thickness(10d, 0d),
                    HeightRequest = 44d,
                    Content = rowLayout
                };
                rowFrame.SetBinding(BindableObject.BindingContextProperty, new Binding("."));

                var cell = new ViewCell
                {
                    View = rowFrame
                };
                cell.ContextActions.Add(deleteMenuItem);
                return cell;
            });
        }
    }
}
