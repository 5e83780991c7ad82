/*
 * Provides a save dialog that writes only inside one folder fixed at construction: the user types
 * a name and picks an extension but cannot browse folders. FileName joins that folder with the
 * typed text and the extension chosen by GetFileNameWithExtension. EnsureInsideSaveToDirectory
 * then rejects any result that resolves elsewhere. Setting Filter or DefaultExt rebuilds the
 * extension combo through SetExtensionOptions, and DefaultExt selects the matching entry.
 * PathAtMaxLength and GetMaxFileNameFieldTextLength measure the folder plus the name against a
 * 150-character cap.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using privilix.mivonex.ui.SecureFileDialogs;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    public class SecuredSaveFileDialog : ISaveFileDialog
    {
        /// <summary>
        /// Cap on folder length plus file name length, used by the two length helpers below.
        /// </summary>
        private readonly int _MaxPathLength = 150;
        private readonly frmSecureSaveFileDialog _SaveFileDialog;
        private string _Filter;
        private int _filterIndex;
        private string _DefaultExtension;
        /// <summary>
        /// The constructor replaces this with its argument; every saved path is built under it.
        /// </summary>
        internal readonly string _SaveToDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public SecuredSaveFileDialog(string saveToDirectory)
        {
            if (!Directory.Exists(saveToDirectory))
            {
                throw new ArgumentException(saveToDirectory + "Does not exist");
            }

            _SaveToDirectory = saveToDirectory;

            // Set before the form is created, so extension appending is on by default.
            AddExtension = true;
            _SaveFileDialog = new frmSecureSaveFileDialog(this);
            // The form shows the target folder in a message built from a resource string.
            _SaveFileDialog.lblSaveToMessage.Text = DG.Resources.Strings.MessageStringGet(_SaveFileDialog.MeName, "YourFileWillBeSavedToPath", _SaveToDirectory);

            SetExtensionOptions();
        }

        #region Properties

        public string Filter
        {
            get
            {
                if (_Filter != null)
                {
                    return _Filter;
                }
                return "";
            }
            set
            {
                // A changed value must split on '|' into an even count of description/pattern
                // pieces, or ArgumentException is thrown; null or empty is stored as null.
                if (value != _Filter)
                {
                    if ((value != null) && (value.Length > 0))
                    {
                        string[] formats = value.Split('|');
                        if ((formats == null) || ((formats.Length % 2) != 0))
                        {
                            throw new ArgumentException("Invalid Filter");
                        }
                    }
                    else
                    {
                        value = null;
                    }

                    _Filter = value;
                    SetExtensionOptions();
                }
            }
        }

        public int FilterIndex
        {
            get => _filterIndex;
            set => _filterIndex = value;
        }

        private void SetExtensionOptions()
        {
            _SaveFileDialog.cbExtensions.Items.Clear();

            // A blank filter leaves the combo empty, and GetFileNameWithExtension then appends
            // nothing.
            if (!string.IsNullOrWhiteSpace(_Filter))
            {
                var formats = _Filter.Split('|');

                // Leading '*' characters are removed from each pattern, so "*.csv" becomes ".csv",
                // which is the text later appended to the name.
                for (int index = 0; index < (formats.Length) - 1; index += 2)
                {
                    var item = new System.Web.UI.WebControls.ListItem
                    {
                        Text = formats[index],
                        Value = formats[index + 1].TrimStart('*')
                    };

                    _SaveFileDialog.cbExtensions.Items.Add(item);

                    // Compares against DefaultExt without its dot, so DefaultExt "csv" selects the
                    // ".csv" entry; with Filter "Text|*.txt|CSV|*.csv" this gives FilterIndex 2.
                    if (item.Value.TrimStart('.') == DefaultExt)
                    {
                        _SaveFileDialog.cbExtensions.SelectedItem = item;
                    }
                }

                if (_SaveFileDialog.cbExtensions.Items.Count < 1)
                {
                    var all = new System.Web.UI.WebControls.ListItem
                    {
                        Text = "All files (*.*)",
                        Value = ".*"
                    };
                    _SaveFileDialog.cbExtensions.Items.Add(all);
                }

                // Without a match, the first entry is chosen.
                if (_SaveFileDialog.cbExtensions.SelectedItem == null)
                {
                    _SaveFileDialog.cbExtensions.SelectedItem = _SaveFileDialog.cbExtensions.Items[0];
                }

                FilterIndex = _SaveFileDialog.cbExtensions.SelectedIndex + 1;
            }
        }

        public string InitialDirectory { get; set; }
        /// <summary>
        /// Always returns a full path. For folder C:\Docs, typed name "report" and entry ".txt",
        /// the getter returns C:\Docs\report.txt, while a typed "..\report" resolves outside the
        /// folder and throws.
        /// </summary>
        public string FileName
        {
            get
            {
                string combined = Path.Combine(_SaveToDirectory, GetFileNameWithExtension());
                EnsureInsideSaveToDirectory(combined);
                return combined;
            }
            // Writes into the form's name box, so this text is what the getter later combines.
            set => _SaveFileDialog.FileName.Text = value;
        }

        /// <summary>
        /// Normalises both paths with GetFullPath, strips trailing separators and compares them
        /// without regard to case. Adding a separator to the base keeps a sibling folder such as
        /// C:\Docs2 from passing as inside C:\Docs.
        /// </summary>
        private void EnsureInsideSaveToDirectory(string path)
        {
            string baseDir = Path.GetFullPath(_SaveToDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (!string.Equals(fullPath, baseDir, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File name must refer to a location inside " + _SaveToDirectory);
            }
        }

        internal string GetFileNameWithExtension()
        {
            string retVal = _SaveFileDialog.FileName.Text;

            if (AddExtension)
            {
                if (_SaveFileDialog.cbExtensions.SelectedItem != null)
                {
                    bool appendExtension = true;

                    string extToAppend = ((System.Web.UI.WebControls.ListItem)_SaveFileDialog.cbExtensions.SelectedItem).Value;

                    // The catch-all ".*" entry means: use DefaultExt if one is set, otherwise
                    // append nothing.
                    if (extToAppend == ".*")
                    {
                        if (!string.IsNullOrWhiteSpace(DefaultExt))
                        {
                            extToAppend = $".{DefaultExt}";
                        }
                        else
                        {
                            appendExtension = false;
                        }
                    }

                    if (appendExtension)
                    {
                        // Appends only when the name does not already end with the extension:
                        // "data" becomes "data.csv", while "data.csv" is left as it is.
                        if (!retVal.EndsWith(extToAppend))
                        {
                            retVal += extToAppend;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Example: a 40-character folder and a 110-character name with its extension add up to
        /// 150, so this returns true.
        /// </summary>
        internal bool PathAtMaxLength()
        {
            return (_SaveToDirectory.Length + GetFileNameWithExtension().Length) >= _MaxPathLength;
        }

        internal int GetMaxFileNameFieldTextLength()
        {
            // Room left for the typed text is 150 minus the folder length minus the characters the
            // extension adds: a 30-character folder with ".txt" appended gives 150 - 30 - 4 = 116.
            return _MaxPathLength - _SaveToDirectory.Length - (GetFileNameWithExtension().Length - _SaveFileDialog.FileName.Text.Length);
        }

        public bool AddExtension { get; set; }

        public string DefaultExt
        {
            get
            {
                if (_DefaultExtension != null)
                {
                    return _DefaultExtension;
                }
                return string.Empty;
            }
            set
            {
                // One leading dot is removed, so ".csv" and "csv" are stored the same; empty
                // becomes null, which the getter returns as an empty string.
                if (value != null)
                {
                    if (value.StartsWith(".", StringComparison.Ordinal))
                    {
                        value = value.Substring(1);
                    }
                    else if (value.Length == 0)
                    {
                        value = null;
                    }
                }

                _DefaultExtension = value;
                // Rebuilding the combo reselects the entry that matches the new default.
                SetExtensionOptions();
            }
        }

        #endregion Properties

        #region Events
        /// <summary>
        /// Handlers attach directly to the form's own FileOk event.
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

        public Stream OpenFile()
        {
            // Reading FileName also runs the inside-folder check, which throws for a name that
            // resolves outside the folder.
            if (String.IsNullOrEmpty(FileName))
            {
                throw new ArgumentNullException("FileName");
            }

            Stream stream = null;
            // The parent folder is created outside the try, so a failure here propagates instead
            // of returning null.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            try
            {
                // FileMode.Create truncates an existing file; any failure to open returns null, so
                // callers must check the result.
                stream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite);
            }
            catch
            {
                // Ignore Exception, just return null
            }

            return stream;
        }
        #endregion Public Methods

        #region IDisposable Support

        // To detect redundant calls
        private bool _DisposedValue = false;

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the form only on the first explicit call.
            if (!_DisposedValue)
            {
                if (disposing)
                {
                    _SaveFileDialog.Dispose();
                }
            }
            _DisposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
