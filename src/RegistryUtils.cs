/*
 * Reads one named value from the NorraTor credential provider key under HKEY_LOCAL_MACHINE,
 * returning an empty string when the key or value is absent.
 */
using log4net;
using Microsoft.Win32;

namespace ZaltaLia
{
    public static class RegistryUtils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RegistryUtils));

        public static string ReadFromRegistry(string key)
        {
            object registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EldaVex\NorraTor\NorraTorCredProv", key, null);

            if (registryValue == null)
            {
                return string.Empty;
            }

            // Non-string values come back as their text form, so a DWORD of 1 becomes "1".
            return registryValue.ToString();
        }
        
    }
}
