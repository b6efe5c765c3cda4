/*
 * Stand-in for the Windows API Code Pack's common file dialogs, which the package registry here
 * does not serve. It holds only what the launcher's design selection window calls and shows
 * WPF's own open-file dialog with the same filters.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; }

        public string ExtensionList { get; }
    }

    public class CommonOpenFileDialog : System.IDisposable
    {
        public bool EnsureFileExists { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            // "*.veg, *.tda" becomes "C-Soft Designer Files|*.veg;*.tda".
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = EnsureFileExists,
                Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.ExtensionList.Replace(", ", ";")))
            };
            if (dialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>WPF's dialog holds nothing once shown.</summary>
        public void Dispose()
        {
        }
    }
}
