/*
 * Decides once per process which metric families (service calls, meter collection, machines in
 * field) are licensed. It reads vendor connector credentials from the company database, asks the
 * vendor web service for its vendor list, and checks date windows in the matching vendor's
 * settings XML. Initialize must run first. It stores its results in static flags, and the static
 * properties report false until it has created the instance. Before reading the credentials,
 * GetDealerConnectionSettings installs the stored procedures it needs from embedded SQL resources
 * through ExecuteResourceScript when they are absent.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using DG.Environment;

using DG.DB;
using da_DataProcessAPP.DGI.VC;

namespace da_DataProcessAPP
{
	/// <summary>
	/// The private constructor and static state make this a single shared instance; the instance
	/// holds no data and only marks that Initialize has run.
	/// </summary>
	internal class DigitalAnalyticsLicense
	{
		static DigitalAnalyticsLicense _instance;
		static bool		_ServiceCallMetricsEnabled = false;
		static bool		_MeterCollectionMetricsEnabled = false;
		static bool		_MachinesInFieldMetricsEnabled = false;


		public static void Initialize ()
		{
            // Later calls return at once, even if an earlier call returned early or threw, because
            // _instance is assigned before any remote or parsing work.
            if (_instance == null)
            {
                _instance = new DigitalAnalyticsLicense();
                
                // Flags start false so that every early return below leaves all metrics disabled.
                _ServiceCallMetricsEnabled = false;
                _MeterCollectionMetricsEnabled = false;
                _MachinesInFieldMetricsEnabled = false;
                
                string authToken = null;
                string authPassword = null;
                string authURL = null;

				GetDealerConnectionSettings (out authToken, out authPassword, out authURL);

                // All three settings must be non-null and non-empty; otherwise no service call is
                // made and every metric stays disabled.
                if (authToken != null && authToken.Length > 0 && authPassword != null && authPassword.Length > 0 && authURL != null && authURL.Length > 0)
                {
                    VendorConnector vendorConnector = new VendorConnector();
                    VendorInfo[] vendorListVendorInfo = null;

                    vendorConnector.Url = authURL;

                    try
                    {
                        // Any failure of the web service call is swallowed and leaves all metrics
                        // disabled.
                        vendorListVendorInfo = vendorConnector.getVendorInfoByFunction(authToken, authPassword, "");
                    }
                    catch
                    {
                        return;
                    }

                    if (vendorListVendorInfo == null) return;	// no license; enabled defaults set to false above

                    // Only entries with the expected vendor name are used; if several match, later
                    // ones overwrite the flags set by earlier ones.
                    foreach (VendorInfo vendorInfo in vendorListVendorInfo)
                    {
                        if (vendorInfo.VendorName == "DG Analytics")
                        {

                            if (vendorInfo.DealerSettings != null && vendorInfo.DealerSettings.Length > 0)
                            {
                                XmlDocument dealerSettingsXmlDocument = new XmlDocument();
                                XmlNode     dealerSettingsXmlVendor;
                                // Time of day is dropped so comparisons work on whole days: an end
                                // date that parses to midnight of the current day equals today and
                                // still passes.
                                DateTime    today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                                dealerSettingsXmlDocument.XmlResolver = null;
                                dealerSettingsXmlDocument.LoadXml(vendorInfo.DealerSettings);

                                try
                                {
                                    // If the document has no root element named vendor, the node
                                    // is null and the first date read in the next block fails.
                                    dealerSettingsXmlVendor = dealerSettingsXmlDocument.SelectSingleNode("vendor");
                                }
                                catch
                                {
                                    throw new System.ApplicationException("Digital Analytics License: malformed settings!");
                                }

                                try
                                {
                                    // Both ends of the window are inclusive, and DateTime.Parse
                                    // uses the current culture. A missing element or unparseable
                                    // date throws, is reported as a license error for this metric,
                                    // and leaves the later metrics unevaluated.
                                    DateTime startDate = DateTime.Parse (dealerSettingsXmlVendor["ServiceCallFromDate"].InnerText);
                                    DateTime endDate = DateTime.Parse (dealerSettingsXmlVendor["ServiceCallToDate"].InnerText);
                                    _ServiceCallMetricsEnabled = (startDate <= today && today <= endDate);
                                }
                                catch
                                {
                                    throw new System.ApplicationException("Digital Analytics License: Service Call Metrics date check failed!");
                                }

                                try
                                {
                                    DateTime startDate = DateTime.Parse(dealerSettingsXmlVendor["MeterCollectionFromDate"].InnerText);
                                    DateTime endDate = DateTime.Parse(dealerSettingsXmlVendor["MeterCollectionToDate"].InnerText);
                                    _MeterCollectionMetricsEnabled = (startDate <= today && today <= endDate);
                                }
                                catch
                                {
                                    throw new System.ApplicationException("Digital Analytics License: Meter Collection Metrics date check failed!");
                                }

                                try
                                {
                                    DateTime startDate = DateTime.Parse(dealerSettingsXmlVendor["MachinesInFieldFromDate"].InnerText);
                                    DateTime endDate = DateTime.Parse(dealerSettingsXmlVendor["MachinesInFieldToDate"].InnerText);
                                    _MachinesInFieldMetricsEnabled = (startDate <= today && today <= endDate);
                                }
                                catch
                                {
                                    throw new System.ApplicationException("Digital Analytics License: Machines In Field Metrics date check failed!");
                                }
                            }
                        }
                    }
                }
            }
		}

		DigitalAnalyticsLicense ()
		{
		}

		public static bool ServiceCallMetricsEnabled { get { return (_instance != null && _ServiceCallMetricsEnabled); } }
		public static bool MeterCollectionMetricsEnabled { get { return (_instance != null && _MeterCollectionMetricsEnabled); } }
		public static bool MIFMetricsEnabled { get { return (_instance != null && _MachinesInFieldMetricsEnabled); } }


		static private void GetDealerConnectionSettings(out string authToken, out string authPassword, out string authURL)
		{
			authToken = null;
			authPassword = null;
			authURL = null;

            // The procedure lookup and call below run against the company database selected here.
            DG.DB.Connection.ChangeDatabase(Common.CompanyDatabase, true);

            // Only the Get procedure's presence is checked; when it is missing, both the Get and
            // Set procedures are created from embedded scripts.
            if (DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE SPECIFIC_NAME='Co_GetVendorConnectorAuth'") == 0)
            {
                ExecuteResourceScript("Co_GetVendorConnectorAuth.sql", "Co_GetVendorConnectorAuth.sql", "CREATE");
                ExecuteResourceScript("Co_SetVendorConnectorAuth.sql", "Co_SetVendorConnectorAuth.sql", "CREATE");
            }

			Results rs;

			// Column order from the procedure is 0 for the URL, 1 for the token and 2 for the
			// password. If execution fails, the out values stay null, which makes Initialize skip
			// the license check.
			if (DG.DB.Connection.ExecuteSQLStringWithRs (new SQLString ("EXEC Co_GetVendorConnectorAuth"), out rs))
			{
				authToken		= rs.FieldValueString(1);
				authPassword	= rs.FieldValueString(2);
				authURL			= rs.FieldValueString(0);
			}
		}

        static private void ExecuteResourceScript(string resourceScriptName, string resourceScriptTitle, string resourceAction)
        {
            // Embedded resource names are the default namespace plus the file name, and a missing
            // resource throws; resourceScriptTitle and resourceAction are used only to build error
            // messages.
            Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("da_DataProcessAPP." + resourceScriptName);

            if (resourceStream == null) throw new System.ApplicationException("Could not load " + resourceScriptTitle + " " + resourceAction + " resource!");
            
            string resourceScriptContent = null;
            string resourceExecutionError = null;

            resourceScriptContent = new System.IO.StreamReader(resourceStream).ReadToEnd();

            if (resourceScriptContent != null)
            {
                // A script failure throws with the database's error text appended, which aborts
                // Initialize.
                if (!DG.DB.Connection.RunScriptFromString (resourceScriptContent, out resourceExecutionError))
                {
                    throw new System.ApplicationException("Failed to " + resourceAction + " " + resourceScriptTitle + "!" + System.Environment.NewLine + resourceExecutionError);
                }
            }
        }

    }
}
