/*
 * Shows the entries of a Freedb2 query result collection in a list box in a dialog owned by the
 * main window, so the user can pick one. Apply starts disabled and is enabled once the selection
 * changes. Apply or a double-click on a selected item sets the dialog result to true, while Cancel
 * and Close set it to false.
 */
namespace FreeTunes4
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using Freedb2;
    
    
    /// <summary>
    /// wndSelectCD
    /// </summary>
    public partial class wndSelectCD : System.Windows.Window {
        MainWindow parent;
        
        public wndSelectCD(QueryResultCollection qrc) {
            this.InitializeComponent();
            Ralbevel.ApplicationUtils.AppHelper appHelper = Ralbevel.ApplicationUtils.AppHelper.Instance;
            this.txtHeaderProduct.Text = appHelper.ProductTitle;

            // The as-cast yields null if the main window is of another type, and the dialog then
            // gets no owner.
            this.parent = Application.Current.MainWindow as MainWindow;
            this.Owner = this.parent;
            
            IQueryResultEnumerator i;
            // The enumerator is walked by hand, and the finally block disposes it only if it
            // implements IDisposable, as foreach would.
            i = qrc.GetEnumerator();
            try {
                while (i.MoveNext()) {
                    QueryResult result;
                    result = i.Current;
                    this.listboxCDEntries.Items.Add(result);
                }
            }
            finally
            {
                IDisposable disposable = i as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
            this.BtnApply.IsEnabled = false;
        }
        
        private void gridHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // DragMove needs the left button to be down, which this handler's event ensures.
            this.DragMove();
        }
        
        private void btnMinimize_Click(object sender, RoutedEventArgs e) {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes a window opened with ShowDialog, so ShowDialog returns
            // false.
            this.DialogResult = new bool?(false);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = new bool?(false);
        }
        
        /// <summary>
        /// A double-click on an item accepts the selection, the same as Apply; with nothing
        /// selected it does nothing, as Apply is then disabled.
        /// </summary>
        private void listboxCDEntries_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.listboxCDEntries.SelectedItem != null)
                this.BtnApply_Click(null, null);
        }
        
        private void listboxCDEntries_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.BtnApply.IsEnabled = true;
        }
        
        private void BtnApply_Click(object sender, RoutedEventArgs e) {
            // ShowDialog then returns true with the chosen entry still selected in the list box.
            this.DialogResult = new bool?(true);
        }
    }
}
