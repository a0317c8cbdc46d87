// Stand-in for the Control Center host's DataSource: the pages, the current page, and the one
// user whose wallet is kept in a file. Not the host's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ControlCenter
{
    public class DataSource
    {
        private Dictionary<string, IPage> _pages = new Dictionary<string, IPage>();
        private Dictionary<IPage, PagePresenter> _presenters = new Dictionary<IPage, PagePresenter>();
        private IPage _currentPage;
        private User _identifiedUser = new User();
        private string _instructions;
        private string _links;

        public void AddPage(IPage page)
        {
            page.Initialize(this);
            _pages[page.GetId()] = page;
        }
        /// <summary>
        /// An id that was never added throws KeyNotFoundException.
        /// </summary>
        public IPage GetPage(string id)
        {
            return _pages[id];
        }
        /// <summary>
        /// Nothing changes when the current page refuses. Else the main window shows the new page's
        /// presenter, asked for once a page, and only then is the new page activated.
        /// </summary>
        public IPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                object page = value;
                if (_currentPage != null && !_currentPage.IsChangePossible(ref page))
                    return;
                IPage lastPage = _currentPage;
                _currentPage = value;
                if (!_presenters.ContainsKey(value))
                    _presenters[value] = value.GetPresenter();
                Application.Current.MainWindow.Content = _presenters[value];
                value.OnActivated(lastPage);
            }
        }
        public string Instructions { get { return _instructions; } set { _instructions = value; } }
        public string Links { get { return _links; } set { _links = value; } }
        public User IdentifiedUser { get { return _identifiedUser; } }
        public string CurrentUserId { get { return Environment.UserName; } }
    }

    /// <summary>
    /// The stand-in's one user. EWallet is the stored wallet, null while nothing is stored, kept in
    /// one file in the user's application-data folder.
    /// </summary>
    public class User
    {
        private static readonly string _walletFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ctlcntrv", "EWallet.xml");

        public string EWallet
        {
            get { return File.Exists(_walletFile) ? File.ReadAllText(_walletFile) : null; }
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_walletFile));
                File.WriteAllText(_walletFile, value);
            }
        }
    }
}
