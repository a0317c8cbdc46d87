/*
 * Implements a wallet page that shows categories of records in a tree and stores them as XML on
 * the identified user. MakeStuff builds the top-level containers from the user's stored XML, or
 * from the sample CategoryData resource when nothing is stored, and registers each category in
 * _categories, which also feeds the new-item menu and the icon choices. Editing sends a copy of a
 * record's values to the EWalletDetails page; on return OnActivated keeps the current collection
 * instead of rebuilding it. Collection changes and most commands set IsDirty, and Apply writes the
 * tree back through PrepareData in the same shape AddXML reads.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Xml;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using VistaBridge.UI;
using ControlCenter;
using System.Windows.Automation.Text;

namespace EWalletAsm
{
    public partial class EWallet : UserControl, IPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Id of the pseudo-category that stands for creating a new category. AddCategoryMenuItem
        /// puts its menu entry last, behind a separator. NewItem opens the new-category dialog,
        /// instead of adding a record, when it receives a category with this Id.
        /// </summary>
        private static Guid NewCategoryGUID = new Guid("BC2754CE-F70C-46d5-A7FE-3BEC5030C749");

        /// <summary>
        /// One registered category: its display name, its icon, the Id used to match it across the
        /// stored and sample XML, and an optional template of value entries that NewItem gives to
        /// each new record of the category.
        /// </summary>
        public class Category
        {
            public string Name;
            public BitmapSource Icon;
            public Guid Id;
            /// <summary>
            /// Filled only when the category node has a Default attribute; otherwise it stays null
            /// and new records start with an empty value list.
            /// </summary>
            public ObservableCollection<EStuff> Data; 
        }
        /// <summary>
        /// Every category known to the page, rebuilt by MakeStuff. AddCategory merges nodes into it
        /// by Id, and its icons are the choices offered by the category dialogs and the details
        /// page.
        /// </summary>
        private List<Category> _categories;

        /// <summary>
        /// Routed commands handled by this control; the constructor binds each one to its Executed
        /// handler and, except NewItemCmd, to a CanExecute handler.
        /// </summary>
        public static readonly ICommand NewItemCmd = new RoutedCommand("NewItem", typeof(EWallet));
        public static readonly ICommand DeleteCmd = new RoutedCommand("DeleteItem", typeof(EWallet));
        public static readonly ICommand EditCmd = new RoutedCommand("Edit", typeof(EWallet));
        public static readonly ICommand ImportCmd = new RoutedCommand("Import", typeof(EWallet));
        public static readonly ICommand ExportCmd = new RoutedCommand("Export", typeof(EWallet));
        public static readonly ICommand MoveUpCmd = new RoutedCommand("MoveUp", typeof(EWallet));
        public static readonly ICommand MoveDownCmd = new RoutedCommand("MoveDown", typeof(EWallet));
        public static readonly ICommand RenameCmd = new RoutedCommand("Rename", typeof(EWallet));

        /// <summary>
        /// Tracks unsaved changes. IsChangePossible asks to save when it is set, and OnApply clears
        /// it only when Apply succeeds.
        /// </summary>
        private bool _isDirty;
        public bool IsDirty
        {
            get { return _isDirty; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            set 
            {
                _isDirty = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
            }
        }
        #region Constructor
        /// <summary>
        /// _stuff starts as an empty collection, so the first assignment to Stuff has nothing to
        /// detach. InitializeComponent has to run before bralazoLink is used, because the named
        /// element is assigned there.
        /// </summary>
        public EWallet()
        {
            _translated = false;
            _categories = new List<Category>();
            _stuff= new System.Collections.ObjectModel.ObservableCollection<Stuff>();
            InitializeComponent();

            // NewItemCmd is bound without a CanExecute handler and so is always enabled. The other
            // handlers decide from the tree's selection or contents, and CanImport always allows.
            this.CommandBindings.Add(new CommandBinding(NewItemCmd, NewItem));
            this.CommandBindings.Add(new CommandBinding(DeleteCmd, Delete, CanDelete));
            this.CommandBindings.Add(new CommandBinding(EditCmd, Edit, CanEdit));
            this.CommandBindings.Add(new CommandBinding(ImportCmd, Import, CanImport));
            this.CommandBindings.Add(new CommandBinding(ExportCmd, Export, CanExport));
            this.CommandBindings.Add(new CommandBinding(MoveUpCmd, MoveUp, CanMoveUp));
            this.CommandBindings.Add(new CommandBinding(MoveDownCmd, MoveDown, CanMoveDown));
            this.CommandBindings.Add(new CommandBinding(RenameCmd, RenameCat, CanRenameCat));

            this.bralazoLink.Click += (e, f) => { OnBralazoLink(); };
        }
        #endregion


        /// <summary>
        /// Opens the upgrade page in the default browser. The URL comes from the UpgradeWebPage
        /// policy, with its default as fallback. The language is appended as a lang query parameter
        /// in specific-culture form, so a neutral culture such as "de" is sent as "de-DE".
        /// </summary>
        private void OnBralazoLink()
		{
            CultureInfo ci = new CultureInfo(UnmanagedUtils.InfraGetLangId());
            string url = InfraTools.GetPolicy(Constants.UpgradeWebPage, Constants.UpgradeWebPageDefault);
            Process.Start(url + String.Format("?lang={0}", CultureInfo.CreateSpecificCulture(ci.Name).Name));
        }
        public void LinkFired(byte number)
        { }

		#region IPage Testing
		/// <summary>
		/// Called before navigating away; returning false keeps the user on this page. Moving to
		/// EWalletDetails is allowed without a prompt, because that page edits a record of this
		/// same unsaved collection and OnActivated keeps the collection on return. Otherwise, with
		/// unsaved changes, Yes saves and allows only if Apply succeeds, No allows and drops the
		/// changes, and Cancel or any other result stays.
		/// </summary>
		public bool IsChangePossible(ref object page)
		{
			if (_isDirty)
			{
                if (page is EWalletDetails)
                    return true;
				switch (MessageBox.Show(Application.Current.MainWindow, 
                    InfraTools.GetString("SavePageConirm"), 
                        InfraTools.GetString("Caption"), MessageBoxButton.YesNoCancel))
				{
					case MessageBoxResult.No:
						return true;
					case MessageBoxResult.Yes:
						return Apply();
					case MessageBoxResult.Cancel:
						return false;
					default:
						return false;
				}               
			}
			return true;
		}

        public string GetName()
        {
            return InfraTools.GetString("EWallet");
        }
        public string GetDescription()
        {
            return InfraTools.GetString("EWalletDesc");
        }
        /// <summary>
        /// Returns ten null entries; LinkFired ignores any link number.
        /// </summary>
        public Array GetLinks()
        {
            return new string[10];
        }
        /// <summary>
        /// Loads the page icon from the current skin folder; RelativeOrAbsolute lets the skin path
        /// be in either form.
        /// </summary>
        public BitmapSource GetIcon()
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(Skin.GetSkinPath() + "/caewolet.png", System.UriKind.RelativeOrAbsolute);
            bi.EndInit();
            return bi;
        }
        public PagePresenter GetPresenter()
        {
            PagePresenter pp = new PagePresenter();
            pp.ChildPage = this;   
            return pp;
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Stores the shared DataSource as DataContext. OnActivated, MakeStuff, EditItem and Apply
        /// all cast it back, so this must be called before the page is activated.
        /// </summary>
        public void Initialize(DataSource ds)
        {
            DataContext = ds;            
        }
        #endregion Initialisation


		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for bindings; IsDirty, Stuff and Categories notify through it.
		/// </summary>
		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
        #endregion

        #region Size
        /// <summary>
        /// Measures with unlimited space, so DesiredSize reports the content's natural height
        /// rather than one limited by the current layout.
        /// </summary>
        public virtual double GetMaxHeight()
        {
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return DesiredSize.Height;
        }
        public virtual double GetMaxWidth()
        {
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return DesiredSize.Width;
        }
        #endregion

        #region Virtual 
        public virtual string GetId()
        {
            return "EWallet";
        }
        /// <summary>
        /// Runs each time the page is shown. It refreshes the instructions and navigation links. It
        /// then either rebuilds the tree from stored data or, when coming back from EWalletDetails,
        /// restores the collection being edited so unsaved edits survive the round trip.
        /// </summary>
        public virtual void OnActivated(IPage lastPage)
        {
            DataSource ds = (DataSource)DataContext;
            ds.Instructions = InfraTools.GetString("EWalletInstr");
            // Saved before Stuff is set to null, because that assignment also replaces _stuff.
            ObservableCollection<Stuff> lastCollection = _stuff;
            try
            {
                // Links is one string of entries in the form /name|pageId/, separated by carriage
                // returns. The Applications entry is included only when that page will activate.
                // Any failure here leaves the previous Links in place.
                ds.Links = "/" + ds.GetPage("StartPage").GetName() + "|StartPage/\r\r/" +
                                ds.GetPage("Identity").GetName() + "|Identity/\r/" +
                                (ds.GetPage("Applications").WillActivate() ? ds.GetPage("Applications").GetName() + "|Applications/\r/" : "") +
                                ds.GetPage("Settings").GetName() + "|Settings/\r/" +
                                ds.GetPage("Help").GetName() + "|Help/";
            }
            catch (Exception)
            { }
            // Clearing first detaches the change handlers from the old collections, so both the
            // rebuild and the reassignment of the same collection start from a fresh subscription.
            Stuff = null;
              
            if (!(lastPage is EWalletDetails))
            {
                Stuff = MakeStuff();
                // Freshly loaded data matches what is stored, so it is not dirty. On return from
                // the details page IsDirty is left as it was.
                IsDirty = false;
            }
            else
            {
                Stuff = lastCollection;
            }
            // Forces the item containers to be generated now. Without this, ContainerFromItem
            // would return null and no category would be expanded.
            _TreeView.UpdateLayout();
            //expand all
            foreach (object o in _TreeView.Items)
            {
                if (_TreeView.ItemContainerGenerator.ContainerFromItem(o) != null)
                {
                    TreeViewItem tv = _TreeView.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                    if (tv != null)
                    {
                        tv.IsExpanded = true;
                    }
                }
            }
            // Raises a change notification for IsFullVersion, so bindings read it again on each
            // activation.
            OnPropertyChanged(new PropertyChangedEventArgs("IsFullVersion"));
            
        }
        public virtual bool WillActivate()
        {
            return true;
        }
        /// <summary>
        /// Opens the record whose Id matches the GUID string param. It searches the children of
        /// every top-level entry and skips the user re-verification that Edit performs. Only the
        /// first match is opened. An unmatched Id does nothing, and a string that is not a GUID
        /// makes the Guid constructor throw.
        /// </summary>
        public virtual void CustomAction(string param)
        {
            Guid g = new Guid(param);
            foreach (Stuff s in _stuff)
            {
                foreach (Stuff st in s.MoreStuff)
                {
                    if (st.Id == g)
                    {
                        EditItem(st, false, false);
                        return;
                    }
                }
            }
        }
        public virtual bool IsAvailable()
        { return true; }
       


        #endregion Virtual
       
        /// <summary>
        /// Top-level entries of the tree: one container per visible category, each holding its
        /// records in MoreStuff.
        /// </summary>
        private ObservableCollection<Stuff> _stuff;
        /// <summary>
        /// The setter moves the CollectionChanged handler from the old top-level collection and its
        /// containers' MoreStuff to the new ones, so additions, removals and moves at either level
        /// mark the page dirty. Only containers present at the time of assignment are subscribed.
        /// </summary>
        public ObservableCollection<Stuff> Stuff
        {
            get { return _stuff; }
            set
            {
                if (_stuff != null)
                {
                    _stuff.CollectionChanged -= CollectionChanged;
                    foreach (Stuff st in _stuff)
                    {
                        if(st.IsContainer && st.MoreStuff != null)
                            st.MoreStuff.CollectionChanged -= CollectionChanged;
                    }
                }

                _stuff = value;

                if (value != null)
                {
                    _stuff.CollectionChanged += (CollectionChanged);
                    foreach (Stuff st in _stuff)
                    {
                        if (st.IsContainer && st.MoreStuff != null)
                            st.MoreStuff.CollectionChanged += CollectionChanged;
                    }
                }

                // Notifies even when the same collection is assigned again; RenameCat relies on
                // this after a null assignment to make the tree regenerate.
                OnPropertyChanged(new PropertyChangedEventArgs("Stuff"));
            }
        }
        /// <summary>
        /// Shared handler for every subscribed collection; any change, including a Move, sets
        /// IsDirty.
        /// </summary>
        public void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
        /// <summary>
        /// Appends the categories and records of a wallet document to stuff. The root element must
        /// be named wallet, compared case-insensitively, or nothing is added. Element names below
        /// the root are not checked, only their depth: root children are categories, their children
        /// are records, and the records' children are value entries. Every category node is
        /// registered through AddCategory, but one marked Hidden="true" gets no container and
        /// appears only in the new-item menu.
        /// </summary>
        private void AddXML(
            ObservableCollection<Stuff> stuff, 
            XmlDocument doc)
        {
            if (string.Compare(doc.DocumentElement.Name, "wallet", true) != 0)
                return;
            foreach (XmlNode nodeCategory in doc.DocumentElement.ChildNodes)
            {
                // AddCategory returns the already registered Category when the Id matches, so a
                // category that appears in both the stored and the sample XML shares one object.
                Category cat = AddCategory(nodeCategory);          
                if(!(nodeCategory.Attributes.GetNamedItem("Hidden") != null && nodeCategory.Attributes["Hidden"].Value == "true"))
                {
                    // The container name comes from the registered category, which may carry a
                    // localized or earlier-registered name rather than this node's Name attribute.
                    Stuff sStuff = new Stuff(cat.Name);
                    sStuff.IsContainer = true;
                    sStuff.Icon = cat.Icon;
                    sStuff.Data = cat;
                    stuff.Add(sStuff);
                    foreach (XmlNode item in nodeCategory.ChildNodes)
                    {
                        // A record's Icon attribute is a file name in the skin folder, as
                        // PrepareData writes it; without one the record takes the category icon.
                        Stuff newStuff = new Stuff(item.Attributes["Name"].Value);

                        BitmapSource bitmapSource;
                        if (item.Attributes.GetNamedItem("Icon") != null)
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.UriSource = new Uri(Skin.GetSkinPath() + "/" + item.Attributes["Icon"].Value, System.UriKind.RelativeOrAbsolute);
                            bi.EndInit();
                            bitmapSource = bi;
                        }
                        else
                            bitmapSource = cat.Icon;

                        newStuff.Icon = bitmapSource;

                        ObservableCollection<EStuff> e_stuff = new ObservableCollection<EStuff>();
                        foreach (XmlNode item_val in item.ChildNodes)
                        {
                            // Value entries keep their stored GUID. An entry without a GUID
                            // attribute gets a new Id, which PrepareData writes out on the next
                            // save.
                            Guid ItemId = (item_val.Attributes["GUID"] != null) ? new Guid(item_val.Attributes["GUID"].Value) : Guid.NewGuid();
                            e_stuff.Add(new EStuff(item_val.Attributes["Name"].Value, item_val.InnerText, ItemId));
                        }
                        newStuff.Data = e_stuff;
                        // Records likewise keep their stored GUID or get a new one; CustomAction
                        // finds records by this Id.
                        if (item.Attributes.GetNamedItem("GUID") != null)
                        {
                            newStuff.Id = new Guid(item.Attributes["GUID"].Value);
                        }
                        else
                        {
                            newStuff.Id = Guid.NewGuid();
                        }
                        // PrepareDaDData turns the record's value list into text for the
                        // clipboard.
                        newStuff.ClipboardData = PrepareDaDData;
                        sStuff.MoreStuff.Add(newStuff);
                    }
                }
            }
        }
        /// <summary>
        /// Builds or finds the Category for a category node. A Name starting with '#' is a resource
        /// key and is replaced by its localized string. The Id comes from the GUID attribute or is
        /// new. An already registered category with the same Id is returned instead of adding a
        /// duplicate, and it keeps its first name and icon. A Default attribute makes the first
        /// child's children the category's value template, replacing any template the registered
        /// category already had.
        /// </summary>
        private Category AddCategory(XmlNode nodeItem)
        {

            Category newCat = new Category();
            newCat.Name = nodeItem.Attributes["Name"].Value;
            if (!string.IsNullOrEmpty(newCat.Name) && newCat.Name[0] == '#')
                newCat.Name = global::ControlCenter.InfraTools.GetString(newCat.Name);

            if (nodeItem.Attributes.GetNamedItem("GUID") != null)
            {
                newCat.Id = new Guid(nodeItem.Attributes["GUID"].Value);
            }
            else
            {
                newCat.Id = Guid.NewGuid();
            }
            Category cat = null;
            foreach (Category c in _categories)
            {
                if (c.Id == newCat.Id)
                {
                    cat = c;
                    break;
                }
            }
            // Only the presence of the Default attribute matters, not its value.
            if (nodeItem.Attributes.GetNamedItem("Default") != null && nodeItem.FirstChild != null)
            {
                Category c = cat != null ? cat : newCat;
                c.Data = new ObservableCollection<EStuff>();
                foreach (XmlNode nodeItemInCat in nodeItem.FirstChild.ChildNodes)
                {
                    Guid valId = (nodeItemInCat.Attributes["GUID"] != null)
                                    ? new Guid(nodeItemInCat.Attributes["GUID"].Value)
                                    : Guid.NewGuid();
                    c.Data.Add(new EStuff(nodeItemInCat.Attributes["Name"].Value, 
                                    nodeItemInCat.InnerText, valId));
                }
            }
            // Existing categories return here, before any icon is loaded or anything is added to
            // _categories.
            if (cat != null)
                return cat;

            BitmapSource bitmapSource;
            // Without an Icon attribute the category uses the stock folder icon.
            if (nodeItem.Attributes.GetNamedItem("Icon") != null)
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(Skin.GetSkinPath() + "/" + nodeItem.Attributes["Icon"].Value, System.UriKind.RelativeOrAbsolute);
                bi.EndInit();
                bitmapSource = bi;
            }
            else
                bitmapSource = VistaBridge.UI.StockIcons.Folder;
            newCat.Icon = bitmapSource;
            _categories.Add(newCat);
            return newCat;
        }
       
        /// <summary>
        /// Adds a menu entry that runs NewItemCmd with the category as its parameter. Regular
        /// categories are inserted at the top, so they appear in reverse order of registration. The
        /// new-category entry is appended after a separator, and since later inserts go to index 0,
        /// the separator and that entry stay last wherever they were registered. Registering A,
        /// then the new-category entry, then B gives B, A, separator, new-category entry.
        /// </summary>
        private void AddCategoryMenuItem(ContextMenu menu, Category cat)
        {
            MenuItem miRoot = new MenuItem();

            miRoot.Header = cat.Name;

            // Only the width is set, so the image's height follows its aspect ratio.
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();//context image should be same size
            img.Width = 16;
        
            img.Source = cat.Icon;
            miRoot.Icon = img;
            miRoot.Command = NewItemCmd;
            miRoot.CommandParameter = cat; 

            if (cat.Id == NewCategoryGUID)
            {
                menu.Items.Add(new Separator());
                menu.Items.Add(miRoot);
            }
            else
                menu.Items.Insert(0, miRoot);
        }
        /// <summary>
        /// Rebuilds _categories, the top-level collection and the new-item menu from scratch. When
        /// the user has no stored wallet, the sample document is localized once, its categories are
        /// registered and its records are loaded. Otherwise the stored XML is loaded first and the
        /// sample categories are registered afterwards. This way stored categories keep their
        /// stored names and icons, while sample-only categories still reach the menu.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Stuff> MakeStuff()
        {
              DataSource ds = (DataSource)DataContext;
            ObservableCollection<Stuff> stuff = new ObservableCollection<Stuff>();
            _categories.Clear();
            
            ContextMenu newItemContextmenu = new ContextMenu();

            // CategoryData is looked up in the resources; the code below expects it to exist and
            // its Document to be loaded.
            System.Windows.Data.XmlDataProvider xdp = (System.Windows.Data.XmlDataProvider)TryFindResource("CategoryData");
            string wlt = ds.IdentifiedUser.EWallet;
            if (string.IsNullOrEmpty(wlt))
            {
                
                foreach (XmlNode category in xdp.Document.DocumentElement.ChildNodes)
                {
                    try
                    {
                        // TranslateSampleXml edits the shared resource document in place.
                        // _translated keeps it from being translated again on later activations,
                        // when the names would already be localized text rather than keys.
                        if (!_translated)
                        {
                            TranslateSampleXml(category);
                        }
                        AddCategory(category);
                    }
                    catch (Exception)
                    {
                        // A category that fails to translate or register is skipped without
                        // stopping the others.
                        continue;
                    }
                }
                _translated = true;
                AddXML(stuff,xdp.Document);
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                // With a null resolver the parser does not fetch external entities or DTDs
                // referenced by the stored XML.
                doc.XmlResolver = null;
                doc.InnerXml = wlt;
                AddXML(stuff, doc);
                foreach (XmlNode category in xdp.Document.DocumentElement.ChildNodes)
                {
                    try
                    {
                        AddCategory(category);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            // root menu

            foreach (Category xmlCat in _categories)
            {
                AddCategoryMenuItem(newItemContextmenu, xmlCat);
                
            }
            
            // Detaches the previous menu's items from their commands before the new menu replaces
            // it.
            ReleaseContextMenu();
            Categories = newItemContextmenu;
            return stuff;
        }
        /// <summary>
        /// Walks a menu tree depth first and clears each MenuItem's Command, so discarded items no
        /// longer hold on to the routed command.
        /// </summary>
        private void ReleaseMenuItemCollection(ItemCollection col)
        {
            foreach (object t in col)
            {
                MenuItem item = t as MenuItem;
                if (item != null)
                {
                    item.Command = null;
                    if (item.Items != null)
                        ReleaseMenuItemCollection(item.Items);
                }
            }
        }
        
        /// <summary>
        /// Categories is cleared before the walk, so the bound menu is already detached when its
        /// items are released.
        /// </summary>
        private void ReleaseContextMenu()
        {
            ContextMenu tvMenu = Categories;
            if (tvMenu != null)
            {
                Categories = null;
                ReleaseMenuItemCollection(tvMenu.Items);
            }
        }
        /// <summary>
        /// Localizes the sample document in place, recursing through all descendants. A Name
        /// starting with '#' is used unchanged as the resource key; any other name has its spaces
        /// removed to form the key, so "Web Login" becomes "WebLogin". The Name attribute becomes
        /// the localized string. Each element named item also gets its text from the key with 'V'
        /// appended, here "WebLoginV".
        /// </summary>
        private void TranslateSampleXml(XmlNode node)
        {
            string nm = node.Attributes["Name"].Value; 
            if(nm[0] != '#')
              nm = nm.Replace(" ","");
            node.Attributes["Name"].InnerText = global::ControlCenter.InfraTools.GetString(nm);
            if (node.Name == "item")
                node.InnerText = global::ControlCenter.InfraTools.GetString(nm + 'V');
            else
            {
                foreach (XmlNode nd in node.ChildNodes)
                {
                    TranslateSampleXml(nd);
                }
            }
        }
        /// <summary>
        /// Menu built by MakeStuff; Delete and RenameCat update its entries directly.
        /// </summary>
        private ContextMenu _context;
        public ContextMenu Categories
        {
            get { return _context; }
            set 
            { 
                _context = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Categories"));
            }
        }
       
        /// <summary>
        /// Allows editing only when a record, not a container, is selected. A selected object that
        /// is not a Stuff makes the cast throw, which is caught and leaves the command disabled.
        /// </summary>
        public void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                Stuff st = (Stuff)this._TreeView.SelectedItem;
                if(st !=null && !st.IsContainer)
                    e.CanExecute = true;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Opens the selected record on the details page, with user re-verification when policy
        /// requires it.
        /// </summary>
        public virtual void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            Stuff st = (Stuff)this._TreeView.SelectedItem;
            EditItem(st,false);

        }

        /// <summary>
        /// A record is removed from its container's MoreStuff. A container, which CanDelete permits
        /// only when empty, is removed from the top level together with its menu entry, matched by
        /// category Id. That category then cannot be picked from the menu until MakeStuff rebuilds
        /// it.
        /// </summary>
        public virtual void Delete(object sender, ExecutedRoutedEventArgs e)
        {

            Stuff st = (Stuff)this._TreeView.SelectedItem;
            if (st == null) return;
            if (st.Parent != null)
            {
                st.Parent.MoreStuff.Remove(st);
            }
            else
            {
                // If the container is not in the top-level collection, nothing else changes and
                // the page is not marked dirty.
                if (!Stuff.Remove(st))
                    return;
                foreach (MenuItem mi in Categories.Items.OfType<MenuItem>())
                {
                    if ((mi.CommandParameter as Category).Id == (st.Data as Category).Id)
                    {
                        Categories.Items.Remove(mi);
                        break;
                    }
                }
            }
            IsDirty = true;

        }
        /// <summary>
        /// Records can always be deleted, containers only when they hold no records, so deleting a
        /// container does not take records with it.
        /// </summary>
        public void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            try
            {
                Stuff st = (Stuff)this._TreeView.SelectedItem;
                if (st != null)
                {
                    if(!st.IsContainer || (st.IsContainer && st.MoreStuff.Count == 0))
                        e.CanExecute = true;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Lets the user pick an XML file, starting with wallet.xml in the Documents folder, and
        /// appends its content to the current tree through AddXML. New categories are registered in
        /// _categories, but their menu entries appear only after MakeStuff runs again.
        /// </summary>
        public virtual void Import(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fDlg = new System.Windows.Forms.OpenFileDialog();
            fDlg.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal)+"\\wallet.xml";
            fDlg.CheckFileExists = true;
            fDlg.Filter = InfraTools.GetString("FilterXML");
            fDlg.DefaultExt = ".xml";
            fDlg.ValidateNames = true;

            if (fDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (FileStream fs = fDlg.OpenFile() as FileStream)
                {
                    XmlDocument doc = new XmlDocument();
                    // External references in the imported file are not resolved.
                    doc.XmlResolver = null;
                    doc.Load(fs);
                    AddXML(Stuff, doc);
                    IsDirty = true;
                }
            }
        }
        public void CanImport(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = true; }

        /// <summary>
        /// After the user confirms the warning, serializes the whole tree with PrepareData and
        /// writes it to the chosen file; FileMode.Create overwrites an existing file.
        /// </summary>
        public virtual void Export(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("WalletExportWarning"),
                InfraTools.GetString("Caption"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                XmlDocument doc = PrepareData();

                System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal)+"\\wallet.xml";
                dlg.DefaultExt = ".xml";
                dlg.Filter = InfraTools.GetString("FilterXML");
                dlg.ValidateNames = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (FileStream fs = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write))
                    {
                        doc.Save(fs);
                        fs.Flush();
                    }
                }
            }
        }
        /// <summary>
        /// Export needs at least one top-level entry in the tree.
        /// </summary>
        public void CanExport(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._TreeView.Items.Count > 0)
                e.CanExecute = true;
        }
        /// <summary>
        /// Selects the item's container by invoking TreeViewItem's non-public Select(bool) through
        /// reflection. If the container is not generated, or the method cannot be found or called,
        /// the exception is swallowed and nothing is selected.
        /// </summary>
        private static void SetSelectedItem(ref EnhancedTree control, object item)
        {
            try
            {
                DependencyObject container = control.ItemContainerGenerator.ContainerFromItem(item);

                System.Reflection.MethodInfo selectMethod = typeof(TreeViewItem).GetMethod("Select",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                selectMethod.Invoke(container, new object[] { true });
            }
            catch
            {
                return;
            }
        }
        
        /// <summary>
        /// Adds a new record and opens it for editing. With a Category parameter, as from the menu,
        /// the new-category entry first asks for a name and icon and creates a container, while any
        /// other category gets its existing container or a newly created one. Without a parameter
        /// the selection decides, and a selected record stands for its parent container, so this
        /// path needs a selection.
        /// </summary>
        public virtual void NewItem(object sender, ExecutedRoutedEventArgs e)
        {
            Stuff st = (Stuff)this._TreeView.SelectedItem;
            Category cat;
            if (e.Parameter != null)
            {
                cat = e.Parameter as Category;
                if (NewCategoryGUID == cat.Id)
                {
                    ControlCenter.NewCategory newCategory = new ControlCenter.NewCategory();
                    newCategory.Owner = Application.Current.MainWindow;
                    newCategory.CategoryName = InfraTools.GetString("NewCategory");
                    ObservableCollection<BitmapSource> icons = new ObservableCollection<BitmapSource>();
                    foreach (Category xmlCat in _categories)
                    {
                        icons.Add(xmlCat.Icon);
                    }
                    newCategory.AllIcons = icons;
                    // The dialog starts with the first registered category's icon, so at least one
                    // category must be registered.
                    newCategory.CategoryIcon = icons[0];
                    newCategory.ShowDialog();
                    // The new Category is added to the menu but not to _categories, so it is not
                    // offered as an icon or merged by Id until the wallet is loaded again.
                    if (newCategory.DialogResult.HasValue && newCategory.DialogResult == true)
                    {
                        cat = new Category();
                        cat.Name = newCategory.CategoryName;
                        cat.Id= Guid.NewGuid();
                        cat.Icon = newCategory.CategoryIcon;
                        AddCategoryMenuItem(Categories,cat);
                        
                        st = new Stuff(cat.Name);
                        st.IsContainer = true;
                        st.Icon = cat.Icon;
                        st.Data = cat;
                        st.ClipboardData = PrepareDaDData;
                        Stuff.Add(st);
                    }
                    else
                        return;
                }
                else
                {
                    // Looks for the top-level container whose category Id matches; when one is
                    // found it becomes the target.
                    bool add = false;
                    foreach (Stuff sstuff in Stuff)
                    {
                        if ((sstuff.Data as Category).Id == cat.Id)
                        {
                            st = sstuff;
                            add = true;
                            break;
                        }
                    }
                    // No container for this category exists yet but something is selected, so a
                    // new container is appended for the category.
                    if (!add && st != null)
                    {
                        Stuff newStuff = new Stuff(cat.Name);
                        newStuff.IsContainer = true;
                        newStuff.Icon = cat.Icon;
                        newStuff.Data = cat;
                        newStuff.Id = Guid.NewGuid();
                        Stuff.Add(newStuff);
                        st = newStuff;
                    }
                    // Covers the remaining case, such as nothing selected, by creating a container
                    // from the registered category with the same Id. If none is registered, st
                    // stays null.
                    if (st == null || (st != null && !st.IsContainer))
                    {
                        foreach (Category xmlCat in _categories)
                        {
                            if (xmlCat.Id == cat.Id)
                            {
                                Stuff newStuff = new Stuff(xmlCat.Name);
                                newStuff.IsContainer = true;
                                newStuff.Icon = xmlCat.Icon;
                                newStuff.Data = xmlCat;
                                newStuff.Id = Guid.NewGuid();
                                Stuff.Add(newStuff);
                                st = newStuff;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // A selected record is replaced by its parent container.
                if (!st.IsContainer)
                    st = st.Parent;
                cat = st.Data as Category;
            }

            {
                Stuff newItem = new Stuff(ControlCenter.InfraTools.GetString("NewRecord"));
                newItem.Icon = cat.Icon;
                ObservableCollection<EStuff> item_data = new ObservableCollection<EStuff>();
                // The record takes the category's template collection itself as its Data; EditItem
                // gives the details page a copy of it.
                if (cat.Data != null)
                {
                    item_data = cat.Data;
                }
                newItem.Data = item_data;
                newItem.Id = Guid.NewGuid();
                newItem.ClipboardData = PrepareDaDData;
                st.MoreStuff.Add(newItem);

                // New records go to the details page without re-verifying the user.
                this.EditItem(newItem,true);
            }
        }
        public Stuff Selected { set { _selectedItem = value; } }
        private Stuff _selectedItem;

        /// <summary>
        /// Double-clicking a record opens it the same way as Edit; containers are ignored.
        /// </summary>
        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EnhancedTree tv = (EnhancedTree)sender;
            Stuff st = (Stuff)tv.SelectedItem;
            if (st != null && !st.IsContainer)
                EditItem(st, false);
        }
        /// <summary>
        /// Copies each entry with its Name, Value and ItemGuid into a new collection, so changes
        /// made on the details page do not touch the record's own list.
        /// </summary>
        private ObservableCollection<EStuff> CopyCollection(ObservableCollection<EStuff> stuff)
        {
            ObservableCollection<EStuff> ret = new ObservableCollection<EStuff>();
            foreach(EStuff st in stuff)
            {
                ret.Add(new EStuff(st.Name, st.Value, st.ItemGuid));
            }
            return ret;
        }
        private void EditItem(Stuff stuff, bool bNewItem)
        {
            EditItem(stuff, bNewItem,true);
        }
        /// <summary>
        /// Hands stuff to the EWalletDetails page and navigates there by setting CurrentPage. For
        /// an existing record, when bVerify is true and the VerifyUserAlways policy is 1, the user
        /// must pass VerifyUser or nothing happens. New records and calls from CustomAction skip
        /// this check.
        /// </summary>
        private void EditItem(Stuff stuff, bool bNewItem, bool bVerify)
        {
            DataSource ds = (DataSource)DataContext;
            if (! bNewItem)
            {
                if (bVerify && InfraTools.GetUserPolicy("VerifyUserAlways") == 1 &&
                    !InfraTools.VerifyUser(ds.CurrentUserId)) //relogin with password
                    return;
            }
              //store original values for cancel
            EWalletDetails page = ds.GetPage("EWalletDetails") as EWalletDetails;
            page.ParentData = stuff;
            page.WalletItems = CopyCollection(stuff.Data as ObservableCollection<EStuff>);
            page.NewItem = bNewItem;

            // Icons of all registered categories are offered on the details page, in registration
            // order.
            List<BitmapSource> icons = new List<BitmapSource>();
            foreach (Category xmlCat in _categories)
            {
                icons.Add(xmlCat.Icon);
            }
            page.Icons = icons;
            ds.CurrentPage = page;
        }
        /// <summary>
        /// Returns the DataContext of the topmost element hit at location within parent when it is
        /// a T. Returns default(T) when the hit is not a FrameworkElement or its context has
        /// another type.
        /// </summary>
        private T GetItemAtLocation<T>(UIElement parent, Point location)
        {
            //retrieve the element at location
            T ret;
            ret = default(T);
            HitTestResult hitResult = VisualTreeHelper.HitTest(parent, location);
            if (hitResult.VisualHit is FrameworkElement)
            {
                object hitObject = (hitResult.VisualHit as FrameworkElement).DataContext;
                if (hitObject is T)
                {
                    ret = (T)hitObject;
                }
            }
            return ret;
        }
        /// <summary>
        /// Right-clicking selects the tree item under the pointer and opens the container or record
        /// context menu from resources, placed on the tree. A click outside any TreeViewItem, or on
        /// one whose header is not a Stuff, does nothing.
        /// </summary>
        private void OnRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            // Climbs the visual tree from the clicked element, usually a part of the item's
            // template, to the TreeViewItem that contains it.
            while (obj != null && !(obj is TreeViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
                return;
            TreeViewItem tvi = (TreeViewItem)obj;
            if (tvi != null && ((tvi.Header as Stuff) != null))
            {
                // Selecting first makes the menu's commands act on the clicked item, since their
                // handlers read the tree's SelectedItem.
                tvi.IsSelected = true;
                if (TryFindResource(((tvi.Header as Stuff).IsContainer) ? "ContainerContext" : "ItemContext") is ContextMenu)
                {
                    (TryFindResource(((tvi.Header as Stuff).IsContainer) ? "ContainerContext" : "ItemContext") as ContextMenu).PlacementTarget = sender as UIElement;
                    (TryFindResource(((tvi.Header as Stuff).IsContainer) ? "ContainerContext" : "ItemContext") as ContextMenu).IsOpen = true;
                }
            }
        }
      
        /// <summary>
        /// Serializes the top-level containers into a document of nested wallet, category, record
        /// and item elements, the layout AddXML reads back. Top-level entries that are not
        /// containers are skipped. Category Default templates are not written, so after a reload
        /// they come back only through the sample data registered in MakeStuff.
        /// </summary>
        private XmlDocument PrepareData()
        {
            XmlDocument doc = new XmlDocument();

            XmlNode root = doc.AppendChild(doc.CreateElement("wallet"));

            foreach (Stuff st in Stuff)
            {

                if (st.IsContainer)
                {
                    XmlNode category_node = root.AppendChild(doc.CreateElement("category"));
                    XmlAttribute attr = doc.CreateAttribute("Name");
                    attr.Value = st.Name;
                    category_node.Attributes.Append(attr);
                    // Only a BitmapImage has a source URI. Just its file name is stored, and
                    // AddXML later resolves it against the current skin folder. Icons of other
                    // types are left out, and on reload the category falls back to its registered
                    // icon or the folder icon.
                    if (st.Icon is BitmapImage)
                    {
                        attr = doc.CreateAttribute("Icon");
                        attr.Value = System.IO.Path.GetFileName((st.Icon as BitmapImage).UriSource.LocalPath);
                        category_node.Attributes.Append(attr);
                    }
                    attr = doc.CreateAttribute("GUID");
                    attr.Value = (st.Data as Category).Id.ToString();
                    category_node.Attributes.Append(attr);
                    foreach (Stuff itm in st.MoreStuff)
                    {
                        XmlNode item_node = category_node.AppendChild(doc.CreateElement("record"));
                        attr = doc.CreateAttribute("Name");
                        attr.Value = itm.Name;
                        item_node.Attributes.Append(attr);
                        attr = doc.CreateAttribute("GUID");
                        attr.Value = itm.Id.ToString();
                        item_node.Attributes.Append(attr);
                        if (itm.Icon is BitmapImage)
                        {
                            attr = doc.CreateAttribute("Icon");
                            attr.Value = System.IO.Path.GetFileName((itm.Icon as BitmapImage).UriSource.LocalPath);
                            item_node.Attributes.Append(attr);
                        }
                        // Each record's Data is cast to ObservableCollection<EStuff>, the type
                        // AddXML and NewItem assign.
                        foreach (EStuff value in (ObservableCollection<EStuff>)itm.Data)
                        {
                            XmlNode value_node = item_node.AppendChild(doc.CreateElement("item"));
                            attr = doc.CreateAttribute("Name");
                            attr.Value = value.Name;
                            value_node.Attributes.Append(attr);
                            attr = doc.CreateAttribute("GUID");
                            attr.Value = value.ItemGuid.ToString();
                            value_node.Attributes.Append(attr);
                            value_node.InnerText = value.Value;
                        }
                    }

                }
            }
            return doc;
        }

        /// <summary>
        /// Saves the serialized tree as the user's EWallet string, then runs the AutoExportUser
        /// command when it can execute. Any exception is shown to the user and reported as false,
        /// which leaves the page dirty in OnApply.
        /// </summary>
        public bool Apply()
        {
            try
            {
                DataSource ds = (DataSource)DataContext;
                ds.IdentifiedUser.EWallet = PrepareData().InnerXml;
                if (ControlCenter.MainWindow.AutoExportUser.CanExecute(null))
                {
                    ControlCenter.MainWindow.AutoExportUser.Execute(null);
                }
            }
            catch (Exception except)
            {
                InfraTools.ShowError(Application.Current.MainWindow, except);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set once the shared sample document has been localized; see MakeStuff.
        /// </summary>
        private bool _translated = false;

        /// <summary>
        /// IsDirty becomes false only when the save succeeded.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            IsDirty = !Apply();
            ControlCenter.FocusHelper.Focus(NewButton);
        }
        /// <summary>
        /// Formats a record's values as one "Name: Value" line per entry, each ending in CRLF. For
        /// the single entry PIN with value 1234 it returns "PIN: 1234\r\n". Any other data type
        /// yields an empty string.
        /// </summary>
        string PrepareDaDData(object data)
        {
            string txt = "";
            if (data is ObservableCollection<EStuff>)
            {
                foreach (EStuff item in data as ObservableCollection<EStuff>)
                {
                    txt += String.Format("{0}: {1}\r\n", item.Name, item.Value);
                }
            }
            return txt;
        }
        /// <summary>
        /// Moves keyboard focus to FocusHelperButton whenever the page's visibility changes.
        /// </summary>
        private void OnVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            ControlCenter.FocusHelper.Focus(FocusHelperButton);
        }
       
        /// <summary>
        /// Moves sourceStuff one place among its neighbours: a positive offset moves it toward the
        /// previous entry, a negative one toward the next. MoveUp passes 1 and MoveDown passes -1.
        /// </summary>
        private void Move(Stuff sourceStuff, int offset)
        {
            if (sourceStuff == null)
                return;
            // A single pass over the tree collects the entry before the source in otherStuff and
            // the entry after it in lastStuff.
            bool bSelectedFound = false;
            bool done = false;
            Stuff otherStuff = null;
            Stuff lastStuff = null;
            ObservableCollection<Stuff> parentStuff = null;

            // Containers move only among the top-level entries. With [A, B, C] and source B, a
            // negative offset finds C and Move(1, 2) gives [A, C, B]; a positive offset finds A
            // and Move(1, 0) gives [B, A, C]. At either end the neighbour is null and nothing
            // moves.
            if (sourceStuff.IsContainer)
            {
                foreach (Stuff st in _TreeView.Items)
                {
                    if (bSelectedFound && !done)
                    {
                        lastStuff = st;
                        done = true;
                        break;
                    }
                    if (st == sourceStuff)
                    {
                        bSelectedFound = true;
                    }
                    if (!bSelectedFound)
                        otherStuff = st;
                }
                parentStuff = _stuff;
                if (offset < 0)
                {
                    if (lastStuff != null && parentStuff != null 
                        && parentStuff.IndexOf(lastStuff) != -1 
                        && parentStuff.IndexOf(sourceStuff) != -1)
                    {
                        parentStuff.Move(parentStuff.IndexOf(sourceStuff), parentStuff.IndexOf(lastStuff));
                    }
                }
                else
                {
                    if (otherStuff != null && parentStuff != null 
                        && parentStuff.IndexOf(otherStuff) != -1 
                        && parentStuff.IndexOf(sourceStuff) != -1)
                    {
                        parentStuff.Move(parentStuff.IndexOf(sourceStuff), parentStuff.IndexOf(otherStuff));
                    }
                 
                }
                return;
            }
            // Records are found by walking every container's children in order. Because otherStuff
            // is set to the container itself after its children, the entry before a first child is
            // the previous container. The entry after a last child is the next top-level
            // container.
            foreach (Stuff item in _TreeView.Items)
            {
                if (bSelectedFound && !done)
                {
                    lastStuff = item;
                    done = true;
                    break;
                }
                if (item.IsContainer)
                {
                    foreach (Stuff childstuff in item.MoreStuff)
                    {
                        if (childstuff == sourceStuff)
                        {
                            // Remembers the collection that holds the record; a record found in no
                            // container leaves it null, and nothing moves.
                            parentStuff = item.MoreStuff;
                            bSelectedFound = true;
                        }
                        else
                        {
                            if (!bSelectedFound)
                                otherStuff = childstuff;
                            if (bSelectedFound && !done)
                            {
                                lastStuff = childstuff;
                                done = true;
                            }
                        }
                    }
                }
                if (!bSelectedFound)
                    otherStuff = item;
            }

            if (offset < 0)
            {
                if (lastStuff != null && parentStuff != null)
                {
                    // Past the end of its container the record moves to the front of the next
                    // container. For X[x1, x2] and Y[y1], moving x2 down gives X[x1] and Y[x2,
                    // y1].
                    if (lastStuff.IsContainer)
                    {
                        parentStuff.Remove(sourceStuff);
                        lastStuff.MoreStuff.Insert(0, sourceStuff);
                        // Reselects the moved record in its new container so repeated moves
                        // continue with it. This works only when that container's items are
                        // generated, for example when it is expanded.
                        TreeViewItem containerItem = _TreeView.ItemContainerGenerator.ContainerFromItem(lastStuff) as TreeViewItem;
                        if (containerItem != null)
                        {
                            TreeViewItem moveItem = containerItem.ItemContainerGenerator.ContainerFromItem(sourceStuff) as TreeViewItem;
                            if (moveItem != null)
                            {
                                moveItem.IsSelected = true;
                                return;
                            }
                        }
                       
                    }
                    else if (parentStuff != null && lastStuff != null 
                        && parentStuff.IndexOf(lastStuff) != -1 
                        && parentStuff.IndexOf(sourceStuff) != -1)
                    {
                        // Within the same container the record changes places with its next
                        // sibling.
                        parentStuff.Move(parentStuff.IndexOf(sourceStuff), parentStuff.IndexOf(lastStuff));
                    }
                }
            }
            else
            {
                if (otherStuff != null && parentStuff != null)
                {
                    // Before the start of its container the record goes to the end of the previous
                    // container. For X[x1] and Y[y1, y2], moving y1 up gives X[x1, y1] and Y[y2].
                    if (otherStuff.IsContainer)
                    {
                        parentStuff.Remove(sourceStuff);
                        otherStuff.MoreStuff.Insert(otherStuff.MoreStuff.Count, sourceStuff);
                        TreeViewItem containerItem = _TreeView.ItemContainerGenerator.ContainerFromItem(otherStuff) as TreeViewItem;
                        if (containerItem != null)
                        {
                            TreeViewItem moveItem = containerItem.ItemContainerGenerator.ContainerFromItem(sourceStuff) as TreeViewItem;
                            if (moveItem != null)
                            {
                                moveItem.IsSelected = true;
                                return;
                            }
                        }
                    }
                    else if (otherStuff != null && parentStuff.IndexOf(otherStuff) != -1 
                        && parentStuff.IndexOf(sourceStuff) != -1)
                    {
                        parentStuff.Move(parentStuff.IndexOf(sourceStuff), parentStuff.IndexOf(otherStuff));
                    }
                    
                }   
            }
        }
      

        public virtual void MoveUp(object sender, ExecutedRoutedEventArgs e)
        {
            Stuff st = (Stuff)this._TreeView.SelectedItem;
            Move(st, 1);
            IsDirty = true;
        }
        /// <summary>
        /// Only a selection is required; Move itself leaves an entry at the edge in place.
        /// </summary>
        public void CanMoveUp(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._TreeView.SelectedItem != null)
                e.CanExecute = true;
        }
        public virtual void MoveDown(object sender, ExecutedRoutedEventArgs e)
        {
            Stuff st = (Stuff)this._TreeView.SelectedItem;
            Move(st, -1);
            IsDirty = true;
        }
        public void CanMoveDown(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._TreeView.SelectedItem != null)
                e.CanExecute = true;
        }

        /// <summary>
        /// Edits the selected container's name and icon in the category dialog. On OK the new name
        /// is written to the container, to its Category, to the matching menu entry, and to the
        /// registered category with the same Id, which may be a separate object from the
        /// container's. The icon is changed on the container only.
        /// </summary>
        public virtual void RenameCat(object sender, ExecutedRoutedEventArgs e)
        {
            Stuff st = (Stuff)this._TreeView.SelectedItem;

            ControlCenter.NewCategory newCategory = new ControlCenter.NewCategory();
            newCategory.Owner = Application.Current.MainWindow;
            newCategory.CategoryName = st.Name;
            newCategory.CategoryIcon = st.Icon;

            ObservableCollection<BitmapSource> icons = new ObservableCollection<BitmapSource>();
            foreach (Category xmlCat in _categories)
            {
                icons.Add(xmlCat.Icon);
            }
            newCategory.AllIcons = icons;
            newCategory.IsEdit = true;
            newCategory.ShowDialog();
            if (newCategory.DialogResult.HasValue && newCategory.DialogResult == true)
            {
                st.Name = newCategory.CategoryName;
                st.Icon = newCategory.CategoryIcon;
                (st.Data as Category).Name = newCategory.CategoryName;
                foreach (MenuItem mi in Categories.Items.OfType<MenuItem>())
                {
                    if ((mi.CommandParameter as Category).Id == (st.Data as Category).Id)
                    {
                        mi.Header = newCategory.CategoryName;
                        break;
                    }
                }
                foreach (Category xmlCat in _categories)
                {
                    if (xmlCat.Id == (st.Data as Category).Id)
                    {
                        xmlCat.Name = newCategory.CategoryName;
                        break;
                    }
                }
                // Assigning null and then the same collection makes the bound tree regenerate its
                // items so the new name shows; the setter also detaches and reattaches the change
                // handlers.
                ObservableCollection<Stuff> lastCollection = _stuff;
                Stuff = null;
                Stuff= lastCollection;
                
                IsDirty = true;
                // Newly generated containers start collapsed, so layout is updated and each
                // top-level item is expanded again, as in OnActivated.
                _TreeView.UpdateLayout();
                //expand all
                foreach (object o in _TreeView.Items)
                {
                    if (_TreeView.ItemContainerGenerator.ContainerFromItem(o) != null)
                    {
                        TreeViewItem tv = _TreeView.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                        if (tv != null)
                        {
                            tv.IsExpanded = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Enabled only when the selected tree item is a container. A selection that is not a Stuff
        /// throws inside the try and keeps the command disabled.
        /// </summary>
        public void CanRenameCat(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (this._TreeView.SelectedItem != null && (this._TreeView.SelectedItem as Stuff).IsContainer)
                    e.CanExecute = true;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Any drop on the element marks the page dirty; this handler does not change the data
        /// itself.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            IsDirty = true;
        }
    }
}
