/*
 * Supplies version data through IVersionProvider: the ApplicationVersion held by the
 * FunctionalityManagementCore singleton, and the version text taken from the resource assembly's
 * full name. VersionNumber and AssemblyRevisionNumber both read that same text.
 */
using System.Windows;
using VD.Core.Broadcasts;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using PelsaRex.UI.Helpers;

namespace PelsaRex.Instrumentation
{
    public class VersionProvider : IVersionProvider
    {
        public ApplicationVersion Version => FunctionalityManagementCore.Instance.Version;
        public string VersionNumber => AssemblyVersionNumber;

        public static int AssemblyRevisionNumber
        {
            get
            {
                string assemblyVersionNumber = AssemblyVersionNumber;
                int result;
                if (!string.IsNullOrEmpty(assemblyVersionNumber))
                {
                    int num = assemblyVersionNumber.LastIndexOf('.');
                    if (num >= 0 && assemblyVersionNumber.Length > num + 1)
                    {
                        string s = assemblyVersionNumber.Substring(num + 1);
                        int num2;
                        if (!string.IsNullOrEmpty(s) && int.TryParse(s, out num2))
                        {
                            result = num2;
                        }
                        else
                        {
                            result = -1;
                        }
                    }
                    else
                    {
                        result = -1;
                    }
                }
                else
                {
                    result = -1;
                }
                return result;
            }
        }

        public static string AssemblyVersionNumber =>
            StringHelper.JustAfter(Application.ResourceAssembly.FullName, "Version=", ",");
    }
}
