/*
 * Adapts the standard Windows Forms SaveFileDialog to ISaveFileDialog by forwarding properties,
 * the FileOk event, ShowDialog, OpenFile and Dispose to one private instance.
 * SaveFileDialogFactory returns it when the safe-export flag is off.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    public class WrappedSaveFileDialog : ISaveFileDialog
    {
        /// <summary>
        /// Owned by this wrapper and released in Dispose.
        /// </summary>
        private readonly SaveFileDialog _SaveFileDialog;

        public WrappedSaveFileDialog()
        {
            _SaveFileDialog = new SaveFileDialog();
        }

        #region Properties

        public string Filter
        {
            get
            {
                return _SaveFileDialog.Filter;
            }
            set
            {
                _SaveFileDialog.Filter = value;
            }
        }

        public int FilterIndex
        {
            get
            {
                return _SaveFileDialog.FilterIndex;
            }
            set
            {
                _SaveFileDialog.FilterIndex = value;
            }
        }

        public string InitialDirectory
        {
            get
            {
                return _SaveFileDialog.InitialDirectory;
            }
            set
            {
                _SaveFileDialog.InitialDirectory = value;
            }
        }


        public string FileName
        {
            get
            {
                return _SaveFileDialog.FileName;
            }
            set
            {
                _SaveFileDialog.FileName = value;
            }
        }

        /// <summary>
        /// Forwarded, so the standard dialog decides whether DefaultExt is added to a name typed
        /// without an extension.
        /// </summary>
        public bool AddExtension
        {
            get
            {
                return _SaveFileDialog.AddExtension;
            }
            set
            {
                _SaveFileDialog.AddExtension = value;
            }
        }

        public string DefaultExt
        {
            get
            {
                return _SaveFileDialog.DefaultExt;
            }
            set
            {
                _SaveFileDialog.DefaultExt = value;
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Handlers subscribe directly to the standard dialog's FileOk and receive its
        /// CancelEventArgs, so setting Cancel keeps that dialog open.
        /// </summary>
        public event CancelEventHandler FileOk
        {
            add
            {
                _SaveFileDialog.FileOk += value;
            }
            remove
            {
                _SaveFileDialog.FileOk -= value;
            }
        }
        #endregion Events

        #region Public Methods

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return _SaveFileDialog.ShowDialog(owner);
        }
        public DialogResult ShowDialog()
        {
            return _SaveFileDialog.ShowDialog();
        }

        /// <summary>
        /// The standard dialog opens the file named by FileName itself.
        /// </summary>
        public Stream OpenFile()
        {
            return _SaveFileDialog.OpenFile();
        }
        #endregion Public Methods

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Disposes the inner dialog once; repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _SaveFileDialog.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
