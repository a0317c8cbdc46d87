using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ControlCenter;

namespace EWalletAsm
{
    /// <summary>
    /// Edits one record: its name, its icon and its fields. EWallet.EditItem sets ParentData,
    /// WalletItems, NewItem and Icons, then makes this page current.
    /// </summary>
    public partial class EWalletDetails : UserControl, IPage
    {
        private Stuff _parentData;
        private ObservableCollection<EStuff> _walletItems;
        private bool _newItem;
        private List<BitmapSource> _icons;

        #region Constructor
        public EWalletDetails()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public Stuff ParentData
        {
            get { return _parentData; }
            set { _parentData = value; }
        }
        /// <summary>
        /// A copy of the record's fields, which OK makes the record's Data.
        /// </summary>
        public ObservableCollection<EStuff> WalletItems
        {
            get { return _walletItems; }
            set { _walletItems = value; }
        }
        /// <summary>
        /// True for a record that EWallet.NewItem has just added, which Cancel takes out again.
        /// </summary>
        public bool NewItem
        {
            get { return _newItem; }
            set { _newItem = value; }
        }
        public List<BitmapSource> Icons
        {
            get { return _icons; }
            set { _icons = value; }
        }
        #endregion

        #region IPage
        public string GetId()
        {
            return "EWalletDetails";
        }
        public string GetName()
        {
            return InfraTools.GetString("EWalletDetails");
        }
        public void Initialize(DataSource ds)
        {
            DataContext = ds;
        }
        public void OnActivated(IPage lastPage)
        {
            _NameBox.Text = _parentData.Name;
            _IconList.ItemsSource = _icons;
            _IconList.SelectedItem = _parentData.Icon;
            _ItemsGrid.ItemsSource = _walletItems;
        }
        public bool WillActivate()
        {
            return true;
        }
        public bool IsChangePossible(ref object page)
        {
            return true;
        }
        public PagePresenter GetPresenter()
        {
            PagePresenter pp = new PagePresenter();
            pp.ChildPage = this;
            return pp;
        }
        #endregion

        #region Events
        /// <summary>
        /// Writes the page into the record and goes back to the wallet, which is then dirty. Data
        /// becomes WalletItems itself, so a new record's category template stays as it is. The icon
        /// stays as it was when none is picked.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            _ItemsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            _parentData.Name = _NameBox.Text;
            if (_IconList.SelectedItem != null)
                _parentData.Icon = (BitmapSource)_IconList.SelectedItem;
            _parentData.Data = _walletItems;

            DataSource ds = (DataSource)DataContext;
            EWallet wallet = (EWallet)ds.GetPage("EWallet");
            wallet.IsDirty = true;
            ds.CurrentPage = wallet;
        }
        /// <summary>
        /// An existing record stays as it was; a new one is taken out of its category again.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (_newItem)
                _parentData.Parent.MoreStuff.Remove(_parentData);

            DataSource ds = (DataSource)DataContext;
            ds.CurrentPage = ds.GetPage("EWallet");
        }
        #endregion
    }
}
