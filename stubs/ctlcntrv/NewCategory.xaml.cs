// Stand-in for the Control Center host's category dialog. Not the host's own code.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
    /// <summary>
    /// OK closes with DialogResult true, the typed name in CategoryName and the picked icon in
    /// CategoryIcon; Cancel closes with false.
    /// </summary>
    public partial class NewCategory : Window
    {
        private string _categoryName;
        private BitmapSource _categoryIcon;
        private ObservableCollection<BitmapSource> _allIcons;
        private bool _isEdit;

        #region Constructor
        public NewCategory()
        {
            InitializeComponent();
        }
        #endregion

        public string CategoryName { get { return _categoryName; } set { _categoryName = value; } }
        public BitmapSource CategoryIcon { get { return _categoryIcon; } set { _categoryIcon = value; } }
        public ObservableCollection<BitmapSource> AllIcons { get { return _allIcons; } set { _allIcons = value; } }
        /// <summary>
        /// Gives the dialog the rename title instead of the new-category one.
        /// </summary>
        public bool IsEdit { get { return _isEdit; } set { _isEdit = value; } }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = _isEdit ? "Rename category" : "New category";
            _NameBox.Text = _categoryName;
            _IconList.ItemsSource = _allIcons;
            _IconList.SelectedItem = _categoryIcon;
        }
        /// <summary>
        /// The icon stays as it was when none is picked.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            _categoryName = _NameBox.Text;
            if (_IconList.SelectedItem != null)
                _categoryIcon = (BitmapSource)_IconList.SelectedItem;
            DialogResult = true;
        }
    }
}
