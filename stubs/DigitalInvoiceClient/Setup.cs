// Stand-in for the digital-invoice client's installer (the first file of the package DigitalInvoiceClient.zip that the
// gateway stand-in serves): "installs" the client by writing %APPDATA%/DigitalInvoiceClient/installed with its arguments.
using System;
using System.IO;

namespace DigitalInvoiceClientSetup
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DigitalInvoiceClient");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "installed"), string.Join(" ", args));
        }
    }
}
