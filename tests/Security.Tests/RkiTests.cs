/*
 * Starts rki_server.py with python3 and points the device's RKI at it through MINISMARTII_RKI_URL.
 * The test expects device_startRKI to return the authenticate-with-server failure. The first line
 * the script prints is taken as the URL. The process is killed in finally, whether or not the
 * assertion passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using GardaTia;
using Xunit;

namespace Security.Tests
{
    [Collection("Demo")]
    public class RkiTests
    {
        /// <summary>
        /// The fixture is accepted but not stored; the test calls the static controller directly.
        /// </summary>
        public RkiTests(DemoFixture demo) { }

        [Fact]
        public void KeyInjectionReturnsTheRefusalOfTheKeyService()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories until stubs/rki/rki_server.py exists, so the test finds
            // the script from the build output directory.
            while (!File.Exists(Path.Combine(root, "stubs", "rki", "rki_server.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // The quotes keep a path containing spaces as one argument to python3.
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "rki", "rki_server.py") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process service = Process.Start(start))
            {
                try
                {
                    Environment.SetEnvironmentVariable("MINISMARTII_RKI_URL", service.StandardOutput.ReadLine());
                    Assert.Equal(RETURN_CODE.RETURN_CODE_RKI_FAIL_AUTHENTICATE_RKI_WITH_SERVER, ZALNORIA_MiniSmartII.SharedController.device_startRKI());
                }
                finally
                {
                    service.Kill();
                }
            }
        }
    }
}
