// Stand-ins for the Control Center host's page presenter and tree control. Not the host's own
// code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlCenter
{
    /// <summary>
    /// Shows its ChildPage.
    /// </summary>
    public class PagePresenter : ContentControl
    {
        private IPage _childPage;

        public IPage ChildPage
        {
            get { return _childPage; }
            set
            {
                _childPage = value;
                Content = value;
            }
        }
    }

    /// <summary>
    /// A TreeView that drags a node out as the text that its ClipboardData makes of its Data.
    /// </summary>
    public class EnhancedTree : TreeView
    {
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            Stuff st = element != null ? element.DataContext as Stuff : null;
            if (e.LeftButton == MouseButtonState.Pressed && st != null && st.ClipboardData != null)
                DragDrop.DoDragDrop(this, st.ClipboardData(st.Data), DragDropEffects.Copy);
        }
    }
}
