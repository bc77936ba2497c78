/*
 * Keeps named string values under a key in HKEY_CURRENT_USER. Each read, write or delete opens the
 * key, uses it and closes it again, so nothing is cached between calls and changes made outside
 * this class are seen on the next read.
 */
using Microsoft.Win32;

namespace JalraRa
{
    // Registry backend: user scope per CAD. The path is
    // Software\GallariaSro\<CAD>\V<version>\Config\Variables, built by
    // DefaultKeyPath.
    public class StStoreRegistry : IStVariableStore
    {
        public string KeyPath { get; }

        /// <summary>
        /// Example: ("Cad", 24) gives Software\GallariaSro\Cad\V24\Config\Variables under
        /// HKEY_CURRENT_USER.
        /// </summary>
        public static string DefaultKeyPath(string cadName, int cadVersion)
        {
            return "Software\\GallariaSro\\" + cadName + "\\V" + cadVersion
                + "\\Config\\Variables";
        }

        public StStoreRegistry(string keyPath)
        {
            KeyPath = keyPath;
        }

        public bool TryRead(string name, out string value)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
            {
                // A value of any other registry kind, such as a DWORD, reads as absent, because
                // the as cast gives null.
                value = key?.GetValue(name) as string;
                return value != null;
            }
        }

        public void Write(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath, true))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        public void Delete(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                // The null-conditional call and the false argument turn a missing key or a missing
                // value into a silent no-op.
                key?.DeleteValue(name, false);
            }
        }
    }
}
