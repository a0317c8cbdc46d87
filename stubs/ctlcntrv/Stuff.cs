// Stand-in for the Control Center host's tree node: a node of a page's tree with its children in
// MoreStuff. Not the host's own code.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
    public class Stuff
    {
        private string _name;
        private BitmapSource _icon;
        private Guid _id;
        private bool _isContainer;
        private object _data;
        private ObservableCollection<Stuff> _moreStuff = new ObservableCollection<Stuff>();
        private Stuff _parent;
        private Func<object, string> _clipboardData;

        #region Constructor
        public Stuff(string name)
        {
            _name = name;
            _moreStuff.CollectionChanged += OnMoreStuffChanged;
        }
        #endregion

        public string Name { get { return _name; } set { _name = value; } }
        public BitmapSource Icon { get { return _icon; } set { _icon = value; } }
        public Guid Id { get { return _id; } set { _id = value; } }
        public bool IsContainer { get { return _isContainer; } set { _isContainer = value; } }
        public object Data { get { return _data; } set { _data = value; } }
        public ObservableCollection<Stuff> MoreStuff { get { return _moreStuff; } }
        /// <summary>
        /// The node whose MoreStuff holds this one; null at the top level.
        /// </summary>
        public Stuff Parent { get { return _parent; } }
        /// <summary>
        /// Turns Data into the text that a drag out of the tree carries.
        /// </summary>
        public Func<object, string> ClipboardData { get { return _clipboardData; } set { _clipboardData = value; } }

        /// <summary>
        /// Keeps Parent right on every add, insert, remove, replace and move in MoreStuff.
        /// </summary>
        private void OnMoreStuffChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Stuff st in e.OldItems)
                    st._parent = null;
            }
            if (e.NewItems != null)
            {
                foreach (Stuff st in e.NewItems)
                    st._parent = this;
            }
        }
    }
}
