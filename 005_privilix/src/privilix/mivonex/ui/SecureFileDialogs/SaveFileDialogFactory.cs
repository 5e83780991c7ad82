/*
 * Picks a save dialog from a feature flag: when the safe-export flag reports on, a dialog that
 * saves under the user's Personal folder; otherwise the wrapped standard dialog.
 */
using privilix.mivonex.common.featureflags;
using System;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    public class SaveFileDialogFactory
    {
        public ISaveFileDialog Make()
        {
            var safeFileExportFlag = new SafeFileExportFeatureFlag();

            if (safeFileExportFlag.IsOn())
            {
                return new SecuredSaveFileDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }

            return new WrappedSaveFileDialog();
        }
    }
}
