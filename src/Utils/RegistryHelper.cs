/*
 * Wraps one open registry key at a time so callers can open or create a key, read, write or delete
 * values on it, and then close it. OpenKey or CreateKey set CurrentKey, which GetValue, SetValue
 * and DeleteValue act on, and Close releases it. Hives are named by string, and exceptions are
 * logged through FileOperations.Log and reported as false or null instead of being thrown.
 */
using System;
using Microsoft.Win32;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Properties;

namespace QuadaRo.Update.Utils
{
    public class RegistryHelper
    {
        /// <summary>
        /// Null until a successful open or create and again after Close; each new open replaces it.
        /// </summary>
        private RegistryKey CurrentKey { get; set; }

        public RegistryHelper()
        {
            CurrentKey = null;
        }

        /// <summary>
        /// Only HKEY_CURRENT_USER is accepted, and other hive names return false without logging;
        /// CreateSubKey opens an existing key or creates it, with write access.
        /// </summary>
        public bool CreateKey(string registryKey, string key)
        {
            var ret = true;
            try
            {
                if (registryKey == "HKEY_CURRENT_USER")
                {
                    CurrentKey = Registry.CurrentUser.CreateSubKey(key);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// A missing HKEY_LOCAL_MACHINE key fails, while a missing HKEY_CURRENT_USER key is
        /// created, which leaves a key opened for writing even when writeToKey is false.
        /// </summary>
        public bool OpenKey(string registryKey, string key, bool writeToKey)
        {
            var ret = true;
            try
            {
                switch (registryKey)
                {
                    case "HKEY_LOCAL_MACHINE":
                        CurrentKey = Registry.LocalMachine.OpenSubKey(key, writeToKey);
                        if (CurrentKey == null)
                        {
                            ret = false;
                        }
                        break;
                    case "HKEY_CURRENT_USER":
                        CurrentKey = Registry.CurrentUser.OpenSubKey(key, writeToKey);
                        if (CurrentKey == null)
                        {
                            ret = CreateKey(registryKey, key);
                        }
                        break;
                    default:
                        ret = false;
                        break;
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns false when no key is open, so a second Close in a row returns false.
        /// </summary>
        public bool Close()
        {
            var ret = true;
            if (CurrentKey != null)
            {
                CurrentKey.Close();
                CurrentKey = null;
            }
            else
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Returns null both when the value is missing and when no key is open, since the resulting
        /// NullReferenceException is caught and logged.
        /// </summary>
        public object GetValue(string name)
        {
            try
            {
                return CurrentKey.GetValue(name);
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            return null;
        }
        public bool SetValue(string name, object value)
        {
            var ret = true;
            // Checked before the try, so calling without an open key returns false and writes no
            // log entry.
            if (CurrentKey == null)
            {
                return false;
            }
            try
            {
                CurrentKey.SetValue(name, value);
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                ret = false;
            }
            return ret;
        }
        public bool DeleteValue(string key)
        {
            var ret = true;
            try
            {
                // Passing false means a missing value is not an error and still returns true; only
                // a missing key or an access failure returns false.
                CurrentKey.DeleteValue(key, false);
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                ret = false;
            }
            return ret;
        }
    }
}
