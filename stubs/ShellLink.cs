// Stand-in for the Windows shell's ShellLink object and its IShellLink interface, with the members
// that Install calls. IPersistFile.Save writes the shortcut as a small text file at the path given.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Installer.Core
{
    public interface IShellLink
    {
        void SetPath(string file);
        void SetWorkingDirectory(string dir);
        void SetIconLocation(string iconPath, int iconIndex);
    }

    public class ShellLink : IShellLink, IPersistFile
    {
        private string _path;
        private string _workingDirectory;
        private string _iconLocation;

        public void SetPath(string file) => _path = file;

        public void SetWorkingDirectory(string dir) => _workingDirectory = dir;

        public void SetIconLocation(string iconPath, int iconIndex) => _iconLocation = iconPath + "," + iconIndex;

        public void Save(string pszFileName, bool fRemember)
        {
            File.WriteAllText(pszFileName, "Target=" + _path + "\nWorkingDirectory=" + _workingDirectory + "\nIcon=" + _iconLocation + "\n");
        }

        public void GetClassID(out Guid pClassID) => throw new NotSupportedException();
        public int IsDirty() => throw new NotSupportedException();
        public void Load(string pszFileName, int dwMode) => throw new NotSupportedException();
        public void SaveCompleted(string pszFileName) => throw new NotSupportedException();
        public void GetCurFile(out string ppszFileName) => throw new NotSupportedException();
    }
}
