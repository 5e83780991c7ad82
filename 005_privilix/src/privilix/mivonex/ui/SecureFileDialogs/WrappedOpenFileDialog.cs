/*
 * Adapts the standard Windows Forms OpenFileDialog to IOpenFileDialog by forwarding each property,
 * ShowDialog and Dispose to one private instance, adding no rules of its own.
 */
using System;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    public class WrappedOpenFileDialog : IOpenFileDialog
    {
        /// <summary>
        /// Created in the constructor and owned by this wrapper; Dispose releases it.
        /// </summary>
        private readonly OpenFileDialog _OpenFileDialog;

        public WrappedOpenFileDialog()
        {
            _OpenFileDialog = new OpenFileDialog();
        }

        #region Properties

        public bool CheckFileExists
        {
            get
            {
                return _OpenFileDialog.CheckFileExists;
            }
            set
            {
                _OpenFileDialog.CheckFileExists = value;
            }
        }

        public bool CheckPathExists
        {
            get
            {
                return _OpenFileDialog.CheckPathExists;
            }
            set
            {
                _OpenFileDialog.CheckPathExists = value;
            }
        }

        public bool Multiselect
        {
            get
            {
                return _OpenFileDialog.Multiselect;
            }
            set
            {
                _OpenFileDialog.Multiselect = value;
            }
        }

        public string Title
        {
            get
            {
                return _OpenFileDialog.Title;
            }
            set
            {
                _OpenFileDialog.Title = value;
            }
        }
        /// <summary>
        /// Uses the standard dialog's own filter syntax and validation, unchanged.
        /// </summary>
        public string Filter
        {
            get
            {
                return _OpenFileDialog.Filter;
            }
            set
            {
                _OpenFileDialog.Filter = value;
            }
        }

        /// <summary>
        /// Forwarded as is, so it keeps the standard dialog's one-based numbering.
        /// </summary>
        public int FilterIndex
        {
            get
            {
                return _OpenFileDialog.FilterIndex;
            }
            set
            {
                _OpenFileDialog.FilterIndex = value;
            }
        }

        public string InitialDirectory
        {
            get
            {
                return _OpenFileDialog.InitialDirectory;
            }
            set
            {
                _OpenFileDialog.InitialDirectory = value;
            }
        }

        public bool ShowReadOnly
        {
            get
            {
                return _OpenFileDialog.ShowReadOnly;
            }
            set
            {
                _OpenFileDialog.ShowReadOnly = value;
            }
        }

        /// <summary>
        /// After ShowDialog this holds the chosen path; setting it beforehand pre-fills the
        /// dialog's name box.
        /// </summary>
        public string FileName
        {
            get
            {
                return _OpenFileDialog.FileName;
            }
            set
            {
                _OpenFileDialog.FileName = value;
            }
        }

        /// <summary>
        /// Read-only, mirroring the standard dialog's list of all selected paths when Multiselect
        /// is on.
        /// </summary>
        public string[] FileNames => _OpenFileDialog.FileNames;

        public bool RestoreDirectory
        {
            get
            {
                return _OpenFileDialog.RestoreDirectory;
            }
            set
            {
                _OpenFileDialog.RestoreDirectory = value;
            }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns the standard dialog's result unchanged; callers read FileName or FileNames when
        /// it is OK.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            return _OpenFileDialog.ShowDialog(owner);
        }
        public DialogResult ShowDialog()
        {
            return _OpenFileDialog.ShowDialog();
        }
        #endregion Public Methods

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The flag is set on the first call, and any later call skips disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _OpenFileDialog.Dispose();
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
