/*
 * Builds the purchase edit page in code as a scrolling stack of 44-high framed rows, wiring taps
 * to page handlers and binding the detail list to the binding context's items and load command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.ViewModel;

namespace Q6AndroidXamarinClient.Views
{
    public partial class EditPurchasePage : ContentPage
    {
        private Frame purchasesTypeFrame;
        private Label PurchasesTypeValue;
        private Image purchasesTypeArrowIcon;
        private Frame supplierFrame;
        private Label entSupplier;
        private Image supplierArrowIcon;
        private Label DueDateValue;
        private StackLayout deleteItemLayout;
        private InfiniteListView detailListView;
        private Label entSubTotal;
        private Label entTotal;
        private Label TransactionDateValue;
        private Label entMemoValue;
        private Image imagePlusMinus;
        private Label imageName;
        private StackLayout rootLayout;

        /// <summary>
        /// The keyless frame style applies to every Frame here, giving each a 10,3 margin and no
        /// shadow.
        /// </summary>
        private void InitializeComponent()
        {
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            // Page resources
            var purchaseTipsStyle = new Style(typeof(Label));
            purchaseTipsStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = mediumSize });
            purchaseTipsStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 140d });
            purchaseTipsStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            purchaseTipsStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            purchaseTipsStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 3) });
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });

            var resources = new ResourceDictionary();
            resources.Add("purchaseTipsStyle", purchaseTipsStyle);
            resources.Add(frameStyle);
            Resources = resources;

            Color globalBackgroundColor = (Color)Application.Current.Resources["GlobalBackgroundColor"];
            Color globalColor = (Color)Application.Current.Resources["GlobalColor"];

            var contentLayout = new StackLayout();

            // Purchases type
            purchasesTypeFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var purchasesTypeLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            purchasesTypeLayout.Children.Add(new Label { Text = "PurchasesType", Style = purchaseTipsStyle });
            PurchasesTypeValue = new Label
            {
                FontSize = mediumSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = globalColor
            };
            purchasesTypeLayout.Children.Add(PurchasesTypeValue);
            purchasesTypeArrowIcon = new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End };
            purchasesTypeLayout.Children.Add(purchasesTypeArrowIcon);
            purchasesTypeFrame.Content = purchasesTypeLayout;
            contentLayout.Children.Add(purchasesTypeFrame);

            // Supplier
            supplierFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var supplierLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            supplierLayout.Children.Add(new Label { Text = "Supplier", Style = purchaseTipsStyle });
            entSupplier = new Label
            {
                FontSize = mediumSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                TextColor = globalColor
            };
            supplierLayout.Children.Add(entSupplier);
            supplierArrowIcon = new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End };
            supplierLayout.Children.Add(supplierArrowIcon);
            supplierFrame.Content = supplierLayout;
            contentLayout.Children.Add(supplierFrame);

            // Due date
            var dueDateFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var dueDateTap = new TapGestureRecognizer();
            dueDateTap.Tapped += SelectedDueDate;
            dueDateFrame.GestureRecognizers.Add(dueDateTap);
            var dueDateLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            dueDateLayout.Children.Add(new Label { Text = "Due Date", Style = purchaseTipsStyle });
            DueDateValue = new Label
            {
                FontSize = mediumSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = globalColor
            };
            dueDateLayout.Children.Add(DueDateValue);
            dueDateLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            dueDateFrame.Content = dueDateLayout;
            contentLayout.Children.Add(dueDateFrame);

            // Detail items
            deleteItemLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            detailListView = new InfiniteListView();
            detailListView.SetBinding(ListView.ItemsSourceProperty, "MarvelPurchasesTransactionsDetail");
            detailListView.ItemSelected += DetailListView_ItemSelected;
            detailListView.SetBinding(ListView.RefreshCommandProperty, "LoadItemsCommand");
            detailListView.ItemTemplate = new DataTemplate(new DetailCellTemplate { root = this }.LoadDataTemplate);
            deleteItemLayout.Children.Add(detailListView);
            contentLayout.Children.Add(deleteItemLayout);

            // Add an item
            var addItemFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var addItemTap = new TapGestureRecognizer();
            addItemTap.Tapped += AddItem_Tapped;
            addItemFrame.GestureRecognizers.Add(addItemTap);
            var addItemLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            addItemLayout.Children.Add(new Image { Source = "Plus.png", HorizontalOptions = LayoutOptions.Start, WidthRequest = 30 });
            addItemLayout.Children.Add(new Label
            {
                Text = "Add an Item",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                TextColor = globalColor,
                FontSize = mediumSize
            });
            addItemLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            addItemFrame.Content = addItemLayout;
            contentLayout.Children.Add(addItemFrame);

            // Sub total
            var subTotalFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var subTotalGrid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0) };
            subTotalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            subTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            subTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var subTotalLabel = new Label
            {
                Text = "SubTotal",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = mediumSize,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(subTotalLabel, 0);
            Grid.SetColumn(subTotalLabel, 0);
            subTotalGrid.Children.Add(subTotalLabel);
            entSubTotal = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = globalColor,
                FontSize = smallSize
            };
            Grid.SetRow(entSubTotal, 0);
            Grid.SetColumn(entSubTotal, 1);
            subTotalGrid.Children.Add(entSubTotal);
            subTotalFrame.Content = subTotalGrid;
            contentLayout.Children.Add(subTotalFrame);

            // Total
            var totalFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var totalGrid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0) };
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var totalLabel = new Label
            {
                Text = "Total",
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(totalLabel, 0);
            Grid.SetColumn(totalLabel, 0);
            totalGrid.Children.Add(totalLabel);
            entTotal = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = globalColor,
                FontSize = smallSize
            };
            Grid.SetRow(entTotal, 0);
            Grid.SetColumn(entTotal, 1);
            totalGrid.Children.Add(entTotal);
            totalFrame.Content = totalGrid;
            contentLayout.Children.Add(totalFrame);

            // Transaction date
            var transactionDateFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var transactionDateTap = new TapGestureRecognizer();
            transactionDateTap.Tapped += SelectedTransactionDate;
            transactionDateFrame.GestureRecognizers.Add(transactionDateTap);
            var transactionDateLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            transactionDateLayout.Children.Add(new Label { Text = "Transaction Date", Style = purchaseTipsStyle, WidthRequest = 150 });
            TransactionDateValue = new Label
            {
                FontSize = mediumSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = globalColor
            };
            transactionDateLayout.Children.Add(TransactionDateValue);
            transactionDateLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            transactionDateFrame.Content = transactionDateLayout;
            contentLayout.Children.Add(transactionDateFrame);

            // Memo
            var memoFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var memoTap = new TapGestureRecognizer();
            memoTap.Tapped += SelectedMemo;
            memoFrame.GestureRecognizers.Add(memoTap);
            var memoLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            memoLayout.Children.Add(new Label { Text = "Memo", Style = purchaseTipsStyle });
            entMemoValue = new Label
            {
                FontSize = mediumSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            memoLayout.Children.Add(entMemoValue);
            memoLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            memoFrame.Content = memoLayout;
            contentLayout.Children.Add(memoFrame);

            // Image
            var imageFrame = new Frame { Padding = new Thickness(0), HeightRequest = 44 };
            var addImageTap = new TapGestureRecognizer();
            addImageTap.Tapped += AddImage_Tapped;
            imageFrame.GestureRecognizers.Add(addImageTap);
            var imageLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0) };
            imagePlusMinus = new Image { Source = "Plus.png", HorizontalOptions = LayoutOptions.Start, WidthRequest = 30 };
            var deleteImageTap = new TapGestureRecognizer();
            deleteImageTap.Tapped += DeletedImage_Tapped;
            imagePlusMinus.GestureRecognizers.Add(deleteImageTap);
            imageLayout.Children.Add(imagePlusMinus);
            imageName = new Label
            {
                Text = "Add an Image",
                FontSize = mediumSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = globalColor
            };
            imageLayout.Children.Add(imageName);
            imageLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            imageFrame.Content = imageLayout;
            contentLayout.Children.Add(imageFrame);

            var scrollView = new ScrollView { BackgroundColor = globalBackgroundColor, Content = contentLayout };

            rootLayout = new StackLayout();
            rootLayout.Children.Add(scrollView);

            Content = rootLayout;
        }
    }
}
