using Common;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Installer.Core
{
    class ResourceHelper
    {
        public static void CopyResourceTo(string resourceName, string path)
        {
            using (Stream destination = File.Create(path + resourceName))
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Installer.Resources." + resourceName))
            {
                Console.WriteLine("Copying " + resourceName + " to local folder");
                stream.CopyTo(destination);
            }
        }

        public static void ExtractCopiedResourceTo(string resourceName, string path)
        {            
            if (File.Exists(resourceName))
            {
                ZipFile.ExtractToDirectory(resourceName, path);
                File.Delete(resourceName);
            }
            else
            {
                Console.WriteLine(resourceName + " does not exist.");
                string errorMessage = TranslationHandler.GetStringAndFormat("Install_Error_Message",
                                                                            "0x" + ErrorCodes.ERROR_CANNOT_FIND_FILE.ToString("x2"),
                                                                            Dashboard.Services.Shared.Globals.DashboardDisplayName,
                                                                            Dashboard.Services.Shared.Globals.InstallerDbVersion);
                throw new Exception("custom:" + errorMessage);
            }
        }
    }
}
