// Stand-in for the maker's privilix.mivonex.common feature flag that SaveFileDialogFactory reads:
// IsOn is the program's appSettings key "SafeFileExport" ("true" = on; missing = off).
using System.Configuration;

namespace privilix.mivonex.common.featureflags
{
	public class SafeFileExportFeatureFlag
	{
		public bool IsOn()
		{
			bool.TryParse(ConfigurationManager.AppSettings["SafeFileExport"], out bool on);
			return on;
		}
	}
}
