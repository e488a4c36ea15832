/*
 * Moves embedded resources onto disk and unpacks zip archives. CopyResourceTo writes a manifest
 * resource into a folder, ExtractCopiedResourceTo unpacks that copy and deletes it, and
 * ExtractOverwriting does the unpacking for both this class and the install's downloaded archive,
 * replacing existing files and refusing entries that would land outside the target folder.
 */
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
            // The file name is appended to path by plain concatenation, so path must end with a
            // directory separator; the resource is looked up under the "Installer.Resources."
            // prefix.
            using (Stream destination = File.Create(path + resourceName))
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Installer.Resources." + resourceName))
            {
                Console.WriteLine("Copying " + resourceName + " to local folder");
                stream.CopyTo(destination);
            }
        }

        public static void ExtractCopiedResourceTo(string resourceName, string path)
        {            
            // resourceName is a bare file name, so it resolves against the current directory,
            // which must be the folder CopyResourceTo wrote into; a missing file throws the
            // translated error with code 30 ("0x1e").
            if (File.Exists(resourceName))
            {
                ExtractOverwriting(resourceName, path);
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

        // Like ZipFile.ExtractToDirectory, but replaces the files that an earlier install left there
        public static void ExtractOverwriting(string zipPath, string path)
        {
            // Exactly one trailing separator makes the prefix test below reject sibling folders:
            // with root "C:\D\", a target "C:\D2\x" does not match.
            string root = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // GetFullPath collapses ".." segments, so entry "..\x.txt" under root "C:\D\"
                    // becomes "C:\x.txt", fails the check and aborts with an IOException; entries
                    // extracted before it stay on disk.
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Zip entry " + entry.FullName + " lies outside " + path);
                    }
                    // Creating the parent even for directory entries reproduces empty folders from
                    // the archive.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Directory entries such as "sub/" have an empty Name and no data to write.
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }
    }
}
