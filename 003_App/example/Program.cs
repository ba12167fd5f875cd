using System;
using System.ComponentModel;

namespace AppExample
{
    // Asks the licence provider for a run-time licence, with the key given on the command line (or none).
    public static class Program
    {
        public static int Main(string[] args)
        {
            string key = args.Length > 0 ? args[0] : null;
            try
            {
                License license = TelsaNexLicenseProvider.GetLicense(false, typeof(Program), null, false, key);
                Console.WriteLine("licence: " + license.GetType().Name + ", key: " + (license.LicenseKey ?? "(none)"));
                return 0;
            }
            catch (TypeInitializationException e)
            {
                Console.WriteLine("refused: " + e.TypeName + " (" + e.InnerException.GetType().Name + ")");
                return 1;
            }
        }
    }
}
