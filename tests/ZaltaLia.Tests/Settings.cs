using System;
using Microsoft.Win32;

namespace ZaltaLia.Tests
{
    /// <summary>
    /// Sets the program's settings where RegistryUtils reads them, and removes them all on Dispose.
    /// </summary>
    internal sealed class Settings : IDisposable
    {
        private const string KeyPath = @"SOFTWARE\EldaVex\NorraTor\NorraTorCredProv";

        internal Settings(params string[] namesAndValues)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
        }
    }
}
