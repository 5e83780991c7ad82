/*
 * Checks each embedded SQL script of two assemblies: it must load under its resource name, and
 * every placeholder-shaped token in it must be one that the test case allows.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace da.Tests
{
    // The embedded scripts of 001 and 004: found under the names the code loads, holding only the
    // placeholders the loading code replaces.
    public class SqlScriptTests
    {
        /// <summary>
        /// Each case gives the part, the resource file name and its allowed placeholders separated
        /// by a bar. An empty list splits into a single empty string that no token equals, so that
        /// script must contain no placeholders.
        /// </summary>
        [Theory]
        [InlineData("001", "UpdateLiveAnalyticsSchema.sql", "[<Current Version>]|'[<INSTALL>]';|[<eautomate>]|[AnalyticsDBName]")]
        [InlineData("001", "InstallAnalyticsEViews.sql", "[<Current Version>]|'[<INSTALL>]';|[<eautomate>]|[AnalyticsDBName]")]
        [InlineData("001", "UpdateAnalyticsSchema.sql", "[<Current Version>]|'[<INSTALL>]';|[<eautomate>]|[AnalyticsDBName]")]
        [InlineData("001", "Co_GetVendorConnectorAuth.sql", "")]
        [InlineData("001", "Co_SetVendorConnectorAuth.sql", "")]
        [InlineData("004", "InstallAnalyticsSchema.sql", "[FiscalPeriodCount]")]
        [InlineData("004", "RemoveLiveAnalyticsSchema.sql", "")]
        [InlineData("004", "InstallLiveAnalyticsSchema.sql", "[AnalyticsDBName]|[CompanyDBName]")]
        [InlineData("004", "InstallAnalyticsEViews.sql", "[AnalyticsDBName]|[CompanyDBName]")]
        [InlineData("004", "Co_GetVendorConnectorAuth.sql", "[AnalyticsDBName]|[CompanyDBName]")]
        [InlineData("004", "Co_SetVendorConnectorAuth.sql", "[AnalyticsDBName]|[CompanyDBName]")]
        [InlineData("004", "InstallLiveAnalyticsReportsNet.sql", "")]
        public void ScriptIsEmbeddedUnderTheLoadedNameWithOnlyReplacedPlaceholders(string part, string name, string replaced)
        {
            // Any part other than 001 goes to the configuration assembly, with that assembly's
            // namespace as the resource prefix.
            Assembly assembly = part == "001" ? typeof(da_DataProcessAPP.Startup).Assembly : typeof(da_ConfigureAPP.Startup).Assembly;
            string prefix = part == "001" ? "da_DataProcessAPP." : "da_ConfigureAPP.";

            Stream stream = assembly.GetManifestResourceStream(prefix + name);
            // GetManifestResourceStream returns null when no resource has exactly that name.
            Assert.NotNull(stream);
            string script = new StreamReader(stream).ReadToEnd();

            // The quoted form with its semicolon is tried first, so '[<INSTALL>]'; counts as one
            // token and not also as a bare [<INSTALL>]. The last form catches names such as
            // [AnalyticsDBName] and [FiscalPeriodCount].
            string[] tokens = Regex.Matches(script, @"'\[<[^\]]*>\]';|\[<[^\]]*>\]|\[\w+(DBName|PeriodCount)\]").Cast<Match>().Select(m => m.Value).ToArray();
            Assert.All(tokens, token => Assert.Contains(token, replaced.Split('|')));
        }
    }
}
