// Stand-in for the maker's DG.Utils.AsMgr: the assembly resolver that loads a missing assembly
// from the program's folder.
using System;
using System.IO;
using System.Reflection;

namespace DG.Utils
{
    public class AsMgr
    {
        private string _assemblyInformation;

        public void Hook(AppDomain domain)
        {
            // Safe to call twice: the handler is removed before it is added.
            domain.AssemblyResolve -= Resolve;
            domain.AssemblyResolve += Resolve;
        }

        public void Init(string assemblyInformation)
        {
            _assemblyInformation = assemblyInformation;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string sFolder = AppDomain.CurrentDomain.BaseDirectory;
            string sName = new AssemblyName(args.Name).Name;
            foreach (string sExt in new string[] { ".dll", ".exe" })
            {
                string sPath = Path.Combine(sFolder, sName + sExt);
                if (File.Exists(sPath))
                    return Assembly.LoadFrom(sPath);
            }
            return null;
        }
    }
}
