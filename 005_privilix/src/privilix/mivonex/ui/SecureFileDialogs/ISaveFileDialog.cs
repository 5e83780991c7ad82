using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    /// <summary>
    /// What SecuredSaveFileDialog and WrappedSaveFileDialog both offer; SaveFileDialogFactory
    /// returns one or the other.
    /// </summary>
    public interface ISaveFileDialog : IDisposable
    {
        string Filter { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; set; }
        bool AddExtension { get; set; }
        string DefaultExt { get; set; }
        event CancelEventHandler FileOk;
        DialogResult ShowDialog(IWin32Window owner);
        DialogResult ShowDialog();
        Stream OpenFile();
    }
}
