// Stand-in for the VistaBridge library's stock icons: the shell's folder icon is a blank 16x16
// placeholder made here. Not the library's own code.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VistaBridge.UI
{
    public static class StockIcons
    {
        private static readonly BitmapSource _folder = MakeBlank();

        public static BitmapSource Folder
        {
            get { return _folder; }
        }
        private static BitmapSource MakeBlank()
        {
            BitmapSource icon = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
            icon.Freeze();
            return icon;
        }
    }
}
