/*
 * Launches the MapPointWebServiceSDK.msi file by name, then exits without waiting for it.
 */
using System.Diagnostics;

namespace ElevatedLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            Process.Start("MapPointWebServiceSDK.msi");
        }
    }
}
