/*
 * A ListView that asks for more data by itself. Each time an item appears, it checks whether that
 * item is the last one in ItemsSource, and if so runs the bindable LoadMoreCommand.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class InfiniteListView : ListView
    {
        /// <summary>
        /// Bindable, so a page can bind it to a view model command such as
        /// CustomerViewModel.LoadMoreCommand.
        /// </summary>
        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(InfiniteListView), null);

        #region Constructor

        public InfiniteListView()
        {
            ItemAppearing += InfiniteListView_ItemAppearing;
        }

        #endregion

        #region Custom Properties

        // Run when the last item of ItemsSource appears (load the next page)
        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        #endregion

        #region Custom Events

        private void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            IList items = ItemsSource as IList;

            // Only IList sources are checked; any other ItemsSource never triggers loading. The
            // comparison is by reference. The command runs again whenever the last item re-enters
            // view, so the command must tolerate repeated calls.
            if (items != null && items.Count > 0 && e.Item == items[items.Count - 1])
            {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                    LoadMoreCommand.Execute(null);
            }
        }

        #endregion
    }
}
