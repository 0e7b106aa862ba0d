/*
 * Shows a date picker under a top navigation bar whose back button reads Cancel. When the user
 * picks a date, the page passes it to the _DateSelected callback and pops itself off the
 * navigation stack. Setting SelectedDate moves the picker in code and sets NotBack, so the event
 * that change raises is skipped instead of closing the page.
 */
using System;
using Q6AndroidXamarinClient.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePage : ContentPage
    {
        public DateSelected _DateSelected;
        private string DateTitle { get; set; }

        /// <summary>
        /// Set while the date is assigned in code, and cleared by the first DateSelected event it
        /// suppresses.
        /// </summary>
        bool NotBack = false;
        public DateTime? SelectedDate
        {
            set
            {
                if (value.HasValue)
                {
                    DateTime temp = (DateTime)value;
                    NotBack = true;
                    datePick.Date = temp;
                    // Compares dates only: for a preset of today, the flag is cleared, so the next
                    // selection event closes the page.
                    if (temp.ToString("dd/MM/yyyy") == DateTime.Today.ToString("dd/MM/yyyy"))
                    {
                        NotBack = false;
                    }
                }
            }
        }
        public DatePage()
        {
            InitializeComponent();
            SetNavigationBar();
        }

        /// <summary>
        /// The title is stored before SetNavigationBar runs, because that method copies DateTitle
        /// into the bar.
        /// </summary>
        public DatePage(string title):base()
        {
            InitializeComponent();
            DateTitle = title;
            SetNavigationBar();
        }

        private void SetNavigationBar()
        {
            NavigationBar navigation = new NavigationBar(this, NavigationBar.BarBtnEnum.bbBack, NavigationBar.BarAlignEnum.baTop);
            navigation.BarColor = Color.FromHex("#2196F3");
            navigation.Title = DateTitle;
            navigation.TitleColor = Color.White;
            navigation.TitleSize = 20;

            // Index 0 places the bar above the picker in the root layout.
            rootLayout.Children.Insert(0, navigation);
            navigation.BtnBack.Text = "Cancel";
            navigation.BtnBack.TextColor = Color.White;
        }
        private async void DatePick_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (NotBack)
            {
                NotBack = false;
                return;
            }
            DatePicker dateTime = (DatePicker)sender;
            // _DateSelected must be assigned before the user picks a date, and it runs before the
            // page pops.
            _DateSelected.Invoke(dateTime.Date);
            await Navigation.PopAsync();
        }
    }
}
