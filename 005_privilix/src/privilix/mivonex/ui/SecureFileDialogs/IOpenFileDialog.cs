/*
 * Lets callers configure, show and dispose of an open-file dialog through one shape, whichever
 * implementation they hold; FileNames has only a getter, so the chosen files can be read back but
 * not set.
 */
using System;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    /// <summary>
    /// What SecuredOpenFileDialog and WrappedOpenFileDialog both offer.
    /// </summary>
    public interface IOpenFileDialog : IDisposable
    {
        string Filter { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        bool Multiselect { get; set; }
        string Title { get; set; }
        bool RestoreDirectory { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; set; }
        string[] FileNames { get; }
        bool ShowReadOnly { get; set; }
        DialogResult ShowDialog(IWin32Window owner);
        DialogResult ShowDialog();
    }
}
