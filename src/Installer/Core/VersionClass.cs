/*
 * Wraps a dotted version string and compares versions numerically, part by part.
 */
using System;
using System.Windows;

namespace Installer.Core
{
    public class VersionClass
    {
        string version;
        public VersionClass(string version)
        {
            SetVersion(version);
        }
        public void SetVersion(string version)
        {
            this.version = version;
        }
        public bool IsEmpty()
        {
            return (version == null || version.Equals(""));
        }
        public string Version()
        {
            return version;
        }
        /// <summary>
        /// Returns -1, 0 or 1. Example: "7.1.2" against "7.1.10" compares 2 with 10 and returns -1,
        /// where a string comparison would rank it higher; with equal shared parts the longer
        /// version wins, so "7.1" against "7.1.0" gives -1.
        /// </summary>
        public int Compare(VersionClass v)
        {
            if (version == v.version)
            {
                return 0;
            }

            string[] vals1 = version.Split('.');
            string[] vals2 = v.version.Split('.');
            for (int i = 0; i < vals1.Length && i < vals2.Length; i++)
            {
                int val1 = 0;
                // Non-numeric or overflowing parts, such as "b" or "99999999999", count as 0, so
                // "1.b" equals "1.0".
                try
                {
                    val1 = Int32.Parse(vals1[i]);
                }
                catch { }
                int val2 = 0;
                try
                {
                    val2 = Int32.Parse(vals2[i]);
                }
                catch { }
                if (val1 < val2)
                {
                    return -1;
                }
                if (val1 > val2)
                {
                    return 1;
                }
            }

            if (vals1.Length < vals2.Length)
            {
                return -1;
            }
            return vals1.Length > vals2.Length ? 1 : 0;
        }
    }
}
