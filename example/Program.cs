// The README's example: finds every scanner, connects to each one and prints one profile.
using System;
using CyreTo.JCamNet;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("API version {0}", JcamNetVersion.ApiVersion());
            // Each discovery answer carries the address that Connect uses, and the using block
            // closes one connection before the next scanner is opened.
            foreach (DiscoveryResponse found in ScannerConfig.FindAllScanners())
            {
                using (Scanner scanner = Scanner.Connect(found.IPAddress))
                {
                    Console.WriteLine("Scanner {0} at {1}:", scanner.SerialNumber, found.IPAddress);
                    foreach (ProfileDataPoint point in scanner.GetProfile())
                    {
                        // Coordinates print with three decimals, one profile point per line.
                        Console.WriteLine("  {0:F3} {1:F3}", point.X, point.Y);
                    }
                }
            }
        }
    }
}
