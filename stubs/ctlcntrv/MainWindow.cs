// Stand-in for the Control Center host's main window: it shows the current page's presenter, which
// DataSource.CurrentPage puts in it. Not the host's own code.
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ControlCenter
{
    public class MainWindow : Window
    {
        /// <summary>
        /// The host's user export. The stand-in binds no handler to it, so it never can execute.
        /// </summary>
        public static readonly ICommand AutoExportUser = new RoutedCommand("AutoExportUser", typeof(MainWindow));

        private DataSource _dataSource;

        #region Constructor
        public MainWindow(DataSource ds)
        {
            _dataSource = ds;
            Title = InfraTools.GetString("Caption");
            Width = 640;
            Height = 480;
        }
        #endregion

        /// <summary>
        /// The window stays open when the current page refuses to be left.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            object page = null;
            if (_dataSource.CurrentPage != null && !_dataSource.CurrentPage.IsChangePossible(ref page))
                e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
