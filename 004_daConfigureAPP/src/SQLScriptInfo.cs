/*
 * Plain data holder for one schema script. It carries the script's name, path, file name and text,
 * the component it belongs to, and an integer Ordinal.
 */
using System.Windows.Forms;
using DG.Utils;
using DG.Utils.UI;
using DG.Utils.Net;
using DG.EA.BL;
using DG.DB;

namespace da_ConfigureAPP
{
    /// <summary>
    /// Represents information about a schema script
    /// </summary>
    public class SQLScriptInfo
    {
        public string ScriptName = string.Empty;
        public string ScriptPath = string.Empty;
        public string Script = string.Empty;
        public string ScriptFileName = string.Empty;
        public string Component;
        public int Ordinal;
    }
}
