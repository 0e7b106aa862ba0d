namespace Q6AndroidXamarinClient.Views
{
    using System.Collections.Generic;
    using Q6AndroidXamarinClient.Common;
    using Xamarin.Forms;

    public partial class EditSalePage : ContentPage
    {
        private StackLayout toolBar;
        private Frame SalesTypeFrame;
        private StackLayout SalesType;
        private Label SalesTypeValue;
        private Image salesTypeArrow;
        private Frame CustomerTap;
        private Label entCustomer;
        private Image customerArrowIcon;
        private StackLayout DueDate;
        private Label DueDateValue;
        private StackLayout deleteItemLayout;
        /// <summary>
        /// ItemsSource binds to MarvelSalesTransactionsDetail and refresh to LoadItemsCommand on
        /// the BindingContext.
        /// </summary>
        private InfiniteListView SaleDetailListView;
        private Label entSubTotal;
        private Label entTotal;
        private StackLayout TransactionDate;
        private Label TransactionDateValue;
        private StackLayout Memo;
        private Label entMemoValue;
        /// <summary>
        /// Carries its own tap recognizer for DeletedImage_Tapped, separate from the surrounding
        /// frame's AddImage_Tapped.
        /// </summary>
        private Image addImagePlus;
        private Label imageName;

        /// <summary>
        /// Builds the whole page in code, assigning the styles to Resources before any
        /// FindGlobalColor call so that lookup can run; each row is a 44-high Frame stacked in a
        /// ScrollView inside toolBar.
        /// </summary>
        private void InitializeComponent()
        {
            double mediumFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            double smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var saleTipsStyle = new Style(typeof(Label));
            saleTipsStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = mediumFontSize });
            saleTipsStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 140d });
            saleTipsStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            saleTipsStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            saleTipsStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10d, 3d) });
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });

            var resourceDictionary = new ResourceDictionary();
            resourceDictionary.Add("saleTipsStyle", saleTipsStyle);
            resourceDictionary.Add(frameStyle);
            Resources = resourceDictionary;

            toolBar = new StackLayout { StyleId = "toolBar" };
            var scrollView = new ScrollView();
            scrollView.BackgroundColor = FindGlobalColor("GlobalBackgroundColor");
            var contentLayout = new StackLayout();

            // Sales type
            SalesTypeFrame = new Frame { StyleId = "SalesTypeFrame", Padding = new Thickness(0d), HeightRequest = 44d };
            SalesType = new StackLayout { StyleId = "SalesType", Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            SalesType.Children.Add(new Label { Text = "SalesType", Style = saleTipsStyle });
            SalesTypeValue = new Label
            {
                StyleId = "SalesTypeValue",
                FontSize = mediumFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = FindGlobalColor("GlobalColor")
            };
            SalesType.Children.Add(SalesTypeValue);
            salesTypeArrow = new Image { StyleId = "salesTypeArrow", Source = "arrow.png", HorizontalOptions = LayoutOptions.End };
            SalesType.Children.Add(salesTypeArrow);
            SalesTypeFrame.Content = SalesType;
            contentLayout.Children.Add(SalesTypeFrame);

            // Customer
            CustomerTap = new Frame { StyleId = "CustomerTap", Padding = new Thickness(0d), HeightRequest = 44d };
            var customerTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            customerTapGesture.Tapped += Customer_Tapped;
            CustomerTap.GestureRecognizers.Add(customerTapGesture);
            var customerLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            customerLayout.Children.Add(new Label { Text = "Customer", Style = saleTipsStyle });
            entCustomer = new Label
            {
                StyleId = "entCustomer",
                FontSize = mediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = FindGlobalColor("GlobalColor")
            };
            customerLayout.Children.Add(entCustomer);
            customerArrowIcon = new Image { StyleId = "customerArrowIcon", Source = "arrow.png", HorizontalOptions = LayoutOptions.End };
            customerLayout.Children.Add(customerArrowIcon);
            CustomerTap.Content = customerLayout;
            contentLayout.Children.Add(CustomerTap);

            // Due date
            var dueDateFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var dueDateTapGesture = new TapGestureRecognizer();
            dueDateTapGesture.Tapped += SelectedDueDate;
            dueDateFrame.GestureRecognizers.Add(dueDateTapGesture);
            DueDate = new StackLayout { StyleId = "DueDate", Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            DueDate.Children.Add(new Label { Text = "Due Date", Style = saleTipsStyle });
            DueDateValue = new Label
            {
                StyleId = "DueDateValue",
                FontSize = mediumFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = FindGlobalColor("GlobalColor")
            };
            DueDate.Children.Add(DueDateValue);
            DueDate.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            dueDateFrame.Content = DueDate;
            contentLayout.Children.Add(dueDateFrame);

            // Sale details
            deleteItemLayout = new StackLayout { StyleId = "deleteItemLayout", Orientation = StackOrientation.Horizontal };
            SaleDetailListView = new InfiniteListView { StyleId = "SaleDetailListView" };
            SaleDetailListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("MarvelSalesTransactionsDetail"));
            SaleDetailListView.SetBinding(ListView.RefreshCommandProperty, new Binding("LoadItemsCommand"));
            SaleDetailListView.ItemSelected += SaleDetailListView_ItemSelected;
            SaleDetailListView.ItemTemplate = CreateSaleDetailItemTemplate();
            deleteItemLayout.Children.Add(SaleDetailListView);
            contentLayout.Children.Add(deleteItemLayout);

            // Add an item
            var addItemFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var addItemTapGesture = new TapGestureRecognizer();
            addItemTapGesture.Tapped += AddItem_Tapped;
            addItemFrame.GestureRecognizers.Add(addItemTapGesture);
            var addItemLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            addItemLayout.Children.Add(new Image { Source = "Plus.png", HorizontalOptions = LayoutOptions.Start, WidthRequest = 30d });
            addItemLayout.Children.Add(new Label
            {
                Text = "Add an Item",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = FindGlobalColor("GlobalColor"),
                FontSize = mediumFontSize
            });
            addItemLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            addItemFrame.Content = addItemLayout;
            contentLayout.Children.Add(addItemFrame);

            // Subtotal
            var subTotalFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var subTotalGrid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5d, 0d) };
            subTotalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44d) });
            subTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160d) });
            subTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var subTotalLabel = new Label
            {
                Text = "SubTotal",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = mediumFontSize,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(subTotalLabel, 0);
            Grid.SetColumn(subTotalLabel, 0);
            subTotalGrid.Children.Add(subTotalLabel);
            entSubTotal = new Label
            {
                StyleId = "entSubTotal",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = FindGlobalColor("GlobalColor"),
                FontSize = smallFontSize
            };
            Grid.SetRow(entSubTotal, 0);
            Grid.SetColumn(entSubTotal, 1);
            subTotalGrid.Children.Add(entSubTotal);
            subTotalFrame.Content = subTotalGrid;
            contentLayout.Children.Add(subTotalFrame);

            // Total
            var totalFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var totalGrid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5d, 0d) };
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44d) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160d) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var totalLabel = new Label
            {
                Text = "Total",
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumFontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(totalLabel, 0);
            Grid.SetColumn(totalLabel, 0);
            totalGrid.Children.Add(totalLabel);
            entTotal = new Label
            {
                StyleId = "entTotal",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = FindGlobalColor("GlobalColor"),
                FontSize = smallFontSize
            };
            Grid.SetRow(entTotal, 0);
            Grid.SetColumn(entTotal, 1);
            totalGrid.Children.Add(entTotal);
            totalFrame.Content = totalGrid;
            contentLayout.Children.Add(totalFrame);

            // Transaction date
            var transactionDateFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var transactionDateTapGesture = new TapGestureRecognizer();
            transactionDateTapGesture.Tapped += SelectedTransactionDate;
            transactionDateFrame.GestureRecognizers.Add(transactionDateTapGesture);
            TransactionDate = new StackLayout { StyleId = "TransactionDate", Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            TransactionDate.Children.Add(new Label { Text = "Transaction Date", Style = saleTipsStyle, WidthRequest = 150d });
            TransactionDateValue = new Label
            {
                StyleId = "TransactionDateValue",
                FontSize = mediumFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = FindGlobalColor("GlobalColor")
            };
            TransactionDate.Children.Add(TransactionDateValue);
            TransactionDate.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            transactionDateFrame.Content = TransactionDate;
            contentLayout.Children.Add(transactionDateFrame);

            // Memo
            var memoFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var memoTapGesture = new TapGestureRecognizer();
            memoTapGesture.Tapped += SelectedMemo;
            memoFrame.GestureRecognizers.Add(memoTapGesture);
            Memo = new StackLayout { StyleId = "Memo", Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            Memo.Children.Add(new Label { Text = "Memo", Style = saleTipsStyle });
            entMemoValue = new Label
            {
                StyleId = "entMemoValue",
                FontSize = mediumFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Memo.Children.Add(entMemoValue);
            Memo.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            memoFrame.Content = Memo;
            contentLayout.Children.Add(memoFrame);

            // Add an image
            var addImageFrame = new Frame { Padding = new Thickness(0d), HeightRequest = 44d };
            var addImageTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addImageTapGesture.Tapped += AddImage_Tapped;
            addImageFrame.GestureRecognizers.Add(addImageTapGesture);
            var addImageLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5d, 0d) };
            addImagePlus = new Image { StyleId = "addImagePlus", Source = "Plus.png", HorizontalOptions = LayoutOptions.Start, WidthRequest = 30d };
            var deleteImageTapGesture = new TapGestureRecognizer();
            deleteImageTapGesture.Tapped += DeletedImage_Tapped;
            addImagePlus.GestureRecognizers.Add(deleteImageTapGesture);
            addImageLayout.Children.Add(addImagePlus);
            imageName = new Label
            {
                StyleId = "imageName",
                Text = "Add an Image",
                FontSize = mediumFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = FindGlobalColor("GlobalColor")
            };
            addImageLayout.Children.Add(imageName);
            addImageLayout.Children.Add(new Image { Source = "arrow.png", HorizontalOptions = LayoutOptions.End });
            addImageFrame.Content = addImageLayout;
            contentLayout.Children.Add(addImageFrame);

            scrollView.Content = contentLayout;
            toolBar.Children.Add(scrollView);
            Content = toolBar;
        }

        /// <summary>
        /// Checks page Resources first, then application Resources; a found value that is not a
        /// Color fails the cast.
        /// </summary>
        private Color FindGlobalColor(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (Color)value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (Color)value;
            }
            // Neither dictionary holds the key, so callers such as InitializeComponent fail here.
            throw new KeyNotFoundException(string.Format("StaticResource not found for key {0}", key));
        }
    }
}
