/*
 * Reports this library's version by reading the assembly that defines Scanner: its numeric
 * assembly version, plus its informational version when that attribute is present.
 */
using System.Linq;
using System.Reflection;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// utility class related to the version of the JCamNet api library
    /// </summary>
	public static class JcamNetVersion
    {
        public static string ApiVersion()
        {
            var assembly = typeof(Scanner).Assembly;
            var infoVersionAttribute = (AssemblyInformationalVersionAttribute) assembly
                .GetCustomAttributes(
                    typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault();
            var jcamNetAssemblyVersion = assembly.GetName().Version;
            if (infoVersionAttribute != null)
            {
                return jcamNetAssemblyVersion +
                           "-" +
                           infoVersionAttribute.InformationalVersion;
            }
            // Without the attribute, only the numeric version is returned.
            return jcamNetAssemblyVersion.ToString();
        }
    }
}
