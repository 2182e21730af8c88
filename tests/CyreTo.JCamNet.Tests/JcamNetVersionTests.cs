/*
 * Checks that the API version text reported at run time begins with the version of the assembly
 * that defines Scanner.
 */
using CyreTo.JCamNet;
using Xunit;

namespace CyreTo.JCamNet.Tests
{
    public class JcamNetVersionTests
    {
        [Fact]
        public void ApiVersionStartsWithTheLibraryAssemblyVersion()
        {
            string version = typeof(Scanner).Assembly.GetName().Version.ToString();

            Assert.StartsWith(version, JcamNetVersion.ApiVersion());
        }
    }
}
