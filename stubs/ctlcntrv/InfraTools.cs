// Stand-in for the Control Center host's tools: its string table, policies, sign-in check, skin
// folder and constants. No policy is set and the sign-in check always refuses. Not the host's own
// code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace ControlCenter
{
    public static class InfraTools
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "SavePageConirm", "The wallet has changed. Save the changes?" },
            { "Caption", "Wallet" },
            { "EWallet", "Wallet" },
            { "EWalletDesc", "Keeps your records in categories." },
            { "EWalletInstr", "Right-click New to add a record or a category. Double-click a record to edit it." },
            { "FilterXML", "XML files (*.xml)|*.xml" },
            { "WalletExportWarning", "The exported file holds your records as plain text. Export them?" },
            { "NewCategory", "New category" },
            { "NewRecord", "New record" },
            { "EWalletDetails", "Record" }
        };

        /// <summary>
        /// A key that is not in the table comes back unchanged.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return _strings.TryGetValue(key, out value) ? value : key;
        }
        public static string GetPolicy(string name, string defaultValue)
        {
            return defaultValue;
        }
        public static int GetUserPolicy(string name)
        {
            return 0;
        }
        /// <summary>
        /// The host's sign-in check is not rebuilt: the stand-in always refuses.
        /// </summary>
        public static bool VerifyUser(string userId)
        {
            return false;
        }
        public static void ShowError(Window owner, Exception e)
        {
            MessageBox.Show(owner, e.Message);
        }
    }

    public static class Skin
    {
        /// <summary>
        /// The folder "skin" beside this assembly.
        /// </summary>
        public static string GetSkinPath()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Skin).Assembly.Location), "skin");
        }
    }

    public static class Constants
    {
        public const string UpgradeWebPage = "UpgradeWebPage";
        public const string UpgradeWebPageDefault = "https://www.example.com/upgrade";
    }

    public static class UnmanagedUtils
    {
        public static int InfraGetLangId()
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }

    public static class FocusHelper
    {
        public static void Focus(UIElement element)
        {
            Keyboard.Focus(element);
        }
    }
}
