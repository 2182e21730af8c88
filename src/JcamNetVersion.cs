using System;
using System.Linq;
using System.Reflection;

namespace CyreTo.JCamNet
{
    public static class JcamNetVersion
    {
        public static string ApiVersion()
        {
            Assembly assembly = typeof(Scanner).Assembly;

            var attribute = (AssemblyInformationalVersionAttribute)
                assembly.GetCustomAttributes(
                typeof(AssemblyInformationalVersionAttribute), false)
                .FirstOrDefault();

            var version = assembly.GetName().Version;

            if (attribute != null)
            {
                return version.ToString() + "-" + attribute.InformationalVersion;
            }
            else
            {
                return version.ToString();
            }
        }
    }
}
