/*
 * Builds a License for a type, either from a key string passed in or from two values kept under a
 * registry key in HKEY_CURRENT_USER, and can show message boxes about the outcome. GetLicense
 * picks the path. Every registry helper goes through OpenLicenseKey, which creates a missing key
 * and seeds its trial value, so later reads find a trial entry. CreateTrialLicense and SaveLicense
 * each write one value and delete the other. The static predicates accept any object and only
 * consult D; anything else answers false.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using TelsaNex.UI;
using System.Windows.Forms;
using Microsoft.Win32;


namespace A
{
    internal sealed class LicenseHelper
    {
        /// <summary>
        /// Dispatches on useRegistry. With false, source is the key string itself; with true,
        /// source is a subkey path under HKEY_CURRENT_USER. The embedded path never returns null
        /// because it falls back to NullLicense. The registry path returns null when the key holds
        /// neither value.
        /// </summary>
        [DebuggerHidden]
        internal static License GetLicense(bool useRegistry, Type type, object instance, bool showMessages, string source, int productCode)
        {
            License license = null;
            if (!useRegistry)
            {
                license = ValidateEmbeddedLicense(type, instance, showMessages, source, productCode);
            }
            else
            {
                license = ValidateRegistryLicense(type, instance, showMessages, source, productCode);
            }
            return license;
        }
        /// <summary>
        /// The four predicates share one pattern: a null or non-D argument gives false. A
        /// NullLicense or a null registry result therefore reads as false for trial, secondary
        /// trial, expired and valid alike.
        /// </summary>
        [DebuggerHidden]
        internal static bool IsSecondaryTrial(object license)
        {
            D data = license as D;
            if (data != null)
            {
                return data.C();
            }
            return false;
        }
        [DebuggerHidden]
        internal static bool IsTrial(object license)
        {
            D data = license as D;
            if (data != null)
            {
                return data.A();
            }
            return false;
        }
        [DebuggerHidden]
        internal static bool IsExpired(object license)
        {
            D data = license as D;
            if (data != null)
            {
                return data.bl();
            }
            return false;
        }
        [DebuggerHidden]
        internal static bool IsValidFor(object license, Type type)
        {
            D data = license as D;
            if (data != null)
            {
                return data.A(type);
            }
            return false;
        }
        /// <summary>
        /// Changes nothing in the registry except that OpenLicenseKey may create the key. The
        /// license value is read in preference to the trial value. A trial value still equal to
        /// L.A(320), the seed written when the key is created, is skipped, so a freshly created key
        /// yields false. The method returns true only when A(type) holds and bl() does not. The
        /// finally block disposes the D on every path, including the early return.
        /// </summary>
        [DebuggerHidden]
        internal static bool IsRegistryLicenseValid(Type type, string keyPath, int productCode)
        {
            using (RegistryKey key = OpenLicenseKey(keyPath))
            {
                D data = null;
                try
                {
                    if (key != null)
                    {
                        if (key.GetValue(LicenseValueName) != null)
                        {
                            data = new D((string)key.GetValue(LicenseValueName), productCode);
                        }
                        else if (key.GetValue(TrialValueName) != null)
                        {
                           string trialValue = (string)key.GetValue(TrialValueName);
                            if (trialValue!=L.A(320))
                            {
                                data = new D((string)key.GetValue(TrialValueName), productCode);
                            }
                        }
                        if (data != null)
                        {
                            if (data.A(type))
                            {
                                if (!data.bl())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (data != null)
                    {
                        data.Dispose();
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Three outcomes end in a NullLicense whose LicenseKey is null: a null licenseKey, a D
        /// failing A(type), or one where bl() is true. Callers therefore always get a non-null
        /// License. The D itself is returned only when it passes both tests.
        /// </summary>
        [DebuggerHidden]
        private static License ValidateEmbeddedLicense(Type type, object instance, bool showMessages, string licenseKey, int productCode)
        {
            if (licenseKey != null)
            {
                //  The license exists
                D data = new D(licenseKey, productCode);
                if (data.A(type))
                {
                    if (!data.bl())
                    {
                        if (data.A())
                        {
                            if (showMessages)
                            {
                                // The reminder boxes appear only on some days. This one shows when
                                // the day of month is even (on the 14th, 14 % 2 == 0). The one
                                // below shows when the day is a multiple of 3 (the 9th or the
                                // 12th). Neither dialog result is used.
                                DateTime now = DateTime.Now;
                                if (now.Day % 2 == 0)
                                {
                                    DialogResult result = MessageBox.Show(string.Format(L.A(335), type.Name), L.A(462));
                                }
                            }
                        }
                        else if (data.C())
                        {
                            if (showMessages)
                            {
                                if (DateTime.Now.Day % 3 == 0)
                                {
                                    DialogResult result = MessageBox.Show(string.Format(L.A(479), type.Name), L.A(462));
                                }
                            }
                        }
                        return data;
                    }
                    else
                    {
                        //  License is valid but usage has been exceeded.
                        if (showMessages)
                        {
                            DialogResult result = MessageBox.Show(string.Format(L.A(604), type.Name));
                        }
                    }
                }
                else
                {
                    //  License is invalid.
                    if (showMessages)
                    {
                        DialogResult result = MessageBox.Show(string.Format(L.A(814), type.Name));
                    }
                }
            }
            else
            {
                //  Trial version. No license is embedded.
                if (showMessages)
                {
                    DialogResult result = MessageBox.Show(string.Format(L.A(992), type.Name));
                }
            }
            return new NullLicense();
        }
        /// <summary>
        /// Unlike the embedded path, this returns the D even when A(type) fails or bl() is true.
        /// Those cases only produce message boxes, so callers must test the result with the
        /// predicates above. The returned D is not disposed here, so the caller owns it.
        /// </summary>
        [DebuggerHidden]
        private static License ValidateRegistryLicense(Type type, object instance, bool showMessages, string keyPath, int productCode)
        {
            using (RegistryKey key = OpenLicenseKey(keyPath))
            {
                D data = null;
                if (key != null)
                {
                    if (key.GetValue(LicenseValueName) != null)
                    {
                        data = new D((string)key.GetValue(LicenseValueName), productCode);
                    }
                    else if (key.GetValue(TrialValueName) != null)
                    {
                        string trialValue = (string)key.GetValue(TrialValueName);
                        if (trialValue == L.A(320))
                        {
                            data = new D(type, productCode);
                            // Replaces the seed with a generated key. IsRegistryLicenseValid skips
                            // the seed, so it only sees a trial key after this write.
                            key.SetValue(TrialValueName, data.LicenseKey);
                        }
                        // Reads the trial value back, so a key written just now and one stored
                        // earlier both go through the same string constructor.
                        data = new D((string)key.GetValue(TrialValueName), productCode);
                    }
                    if (data != null)
                    {
                        // With showMessages false, a D failing A(type) falls through to the next
                        // test. That branch only shows a message, so nothing visible happens. The
                        // data is returned whichever branch runs.
                        if (!data.A(type) && showMessages != false)
                        {
                            //  License is invalid
                            DialogResult result = MessageBox.Show(string.Format(L.A(814), type.Name));

                        }
                        else if (data.C() || data.A())
                        {
                            if (data.bl())
                            {
                                if (showMessages)
                                {
                                    //  License is OK but time or usage exceeded
                                    DialogResult result = MessageBox.Show(string.Format(L.A(604), type.Name));
                                }
                            }
                        }
                    }
                    else
                    {
                        //  License doesn't exist
                        if (showMessages)
                        {
                            DialogResult result = MessageBox.Show(string.Format(L.A(1176), type.Name));
                        }
                    }
                }
                else if (showMessages)
                {
                    // Reached only when OpenLicenseKey gave back null; data stays null and null is
                    // returned.
                    DialogResult result = MessageBox.Show(string.Format(L.A(1358), type.Name));
                }
                return data;
            }
        }
        /// <summary>
        /// Builds a new D from the type and stores its LicenseKey as the trial value after deleting
        /// any license value. The false argument keeps DeleteValue from throwing when the value is
        /// absent. Flush commits the change before returning. The D is returned even if no key
        /// opened, in which case nothing is stored.
        /// </summary>
        [DebuggerHidden]
        internal static License CreateTrialLicense(Type type, string keyPath, int productCode)
        {
            D data = new D(type, productCode);
            using (RegistryKey key = OpenLicenseKey(keyPath))
            {
                if (key != null)
                {
                    key.DeleteValue(LicenseValueName, false);
                    key.SetValue(TrialValueName, data.LicenseKey);
                    key.Flush();
                }
            }
            return data;
        }
        /// <summary>
        /// Mirror of CreateTrialLicense: it removes the trial value and stores the license key. It
        /// returns false only when no key could be opened.
        /// </summary>
        [DebuggerHidden]
        private static bool SaveLicense(D license, string keyPath)
        {
            using (RegistryKey key = OpenLicenseKey(keyPath))
            {
                if (key != null)
                {
                    key.DeleteValue(TrialValueName, false);
                    key.SetValue(LicenseValueName, license.LicenseKey);
                    key.Flush();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Opens the path writable under HKEY_CURRENT_USER. If the key does not exist, it is
        /// created and seeded with L.A(320) as the trial value, which ValidateRegistryLicense later
        /// replaces. Every caller in this class disposes the returned key through a using block.
        /// </summary>
        [DebuggerHidden]
        internal static RegistryKey OpenLicenseKey(string keyPath)
        {
            RegistryKey key = null;
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true);
            if (key == null)
            {
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
                key.SetValue(TrialValueName, L.A(320));
            }
            return key;
        }
        
        private class NullLicense : License
        {
            public NullLicense()
            {
            }

            public override string LicenseKey
            {
                get { 
                    return null; 
                }
            }

            public override void Dispose()
            {
            }
        }
        /// <summary>
        /// Static readonly, so both value names are computed once when the class is initialized and
        /// shared by every registry method above.
        /// </summary>
        private static readonly string TrialValueName = L.A(1548);
        private static readonly string LicenseValueName = L.A(1557);
        private const int Version = 1;
    }
}
