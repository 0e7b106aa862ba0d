/*
 * Builds in code the list cell for each purchase detail row on EditPurchasePage: a ViewCell
 * holding a fixed-height frame with a minus icon, the account label and an arrow. Both the context
 * "Delete" menu item and a tap on the minus icon go to handlers on the owning page held in root,
 * so root must be set before LoadDataTemplate runs. The label color is looked up in the page's
 * resources first, then in the application's.
 */
namespace Q6AndroidXamarinClient.Views
{
    using Xamarin.Forms;

    public partial class EditPurchasePage
    {
        private sealed class DetailCellTemplate
        {
            internal EditPurchasePage root;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var deleteMenuItem = new MenuItem
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                // Binding "." makes the row's own item the CommandParameter, so the page's click
                // handler can tell which detail was chosen.
                deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                deleteMenuItem.Clicked += root.DeletedMenuItem_Clicked;
                cell.ContextActions.Add(deleteMenuItem);

                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(10, 0),
                    HeightRequest = 44
                };
                // The frame and its children inherit the row item as BindingContext, which the
                // label's path binding below resolves against.
                frame.SetBinding(BindableObject.BindingContextProperty, new Binding("."));

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5, 0)
                };

                var minusImage = new Image
                {
                    Source = ImageSource.FromFile("Minus.png"),
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 30
                };
                // Gives the tapped image the row item as its BindingContext, so the tap handler
                // can reach the detail through its sender.
                minusImage.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += root.DeletedPurchasesDetail;
                minusImage.GestureRecognizers.Add(tapGesture);
                layout.Children.Add(minusImage);

                var accountLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                accountLabel.SetBinding(Label.TextProperty, new Binding("AccountNameWithAccountNo"));
                accountLabel.TextColor = (Color)FindResource("GlobalColor");
                accountLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                accountLabel.LineBreakMode = LineBreakMode.CharacterWrap;
                layout.Children.Add(accountLabel);

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrow.png"),
                    HorizontalOptions = LayoutOptions.End
                };
                layout.Children.Add(arrowImage);

                frame.Content = layout;
                cell.View = frame;
                return cell;
            }

            private object FindResource(string key)
            {
                object value;
                // A page-level entry wins over an application-level one with the same key; the
                // application dictionary is consulted only when the page has no such key or no
                // resources.
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
