/*
 * Looks up and validates product licence keys, either from a key string passed in or from values
 * kept under a per-user registry key. That key holds a full-licence value and a trial value, and
 * the full-licence value is read first. OpenLicenseKey creates a missing key with a marker trial
 * value, which ValidateRegistryLicense replaces with the LicenseKey of a new E on first use.
 * Checks on a licence go through E, and the Is... helpers return false for anything that is not an
 * E. Message boxes appear only when showMessages is true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using E = TelsaNex.VisualStyler.Protection.ProductLicense;

namespace A {
	internal sealed class LicenseHelper {
		private static readonly string trialValueName = L.A(1229);
		private static readonly string licenseValueName = L.A(1238);
		/// <summary>
		/// Returned by ValidateLicenseKey on every failure, so that method never returns null.
		/// </summary>
		private class NullLicense : License {
			public override string LicenseKey {
				get {
					return null;
				}
			}
			public override void Dispose() {
			}
		}
		[DebuggerHidden]
		internal static License GetLicense(bool fromRegistry, Type type, object instance, bool showMessages, string keyOrRegistryPath, int productId) {
			License license;
			license = null;
			if (!fromRegistry) {
				license = ValidateLicenseKey(type, instance, showMessages, keyOrRegistryPath, productId);
			}
			else {
				license = ValidateRegistryLicense(type, instance, showMessages, keyOrRegistryPath, productId);
			}
			return license;
		}
		[DebuggerHidden]
		internal static bool IsEvaluationLicense(object value) {
			E license;
			license = value as E;
			return (license != null) && license.IsEvaluation();
		}
		[DebuggerHidden]
		internal static bool IsTrialLicense(object value) {
			E license;
			license = value as E;
			return (license != null) && license.IsTrial();
		}
		[DebuggerHidden]
		internal static bool IsExpiredLicense(object value) {
			E license;
			license = value as E;
			return (license != null) && license.IsExpired();
		}
		[DebuggerHidden]
		internal static bool IsLicensedFor(object value, Type type) {
			E license;
			license = value as E;
			return (license != null) && license.IsValid(type);
		}
		[DebuggerHidden]
		internal static bool IsRegistryLicenseValid(Type type, string registryPath, int productId) {
			RegistryKey key;
			key = OpenLicenseKey(registryPath);
			using (key) {
				E license;
				license = null;
				try {
					if (key != null) {
						if (key.GetValue(licenseValueName) !=  null) {
							license = new E((string)key.GetValue(licenseValueName), productId);
						}
						else
							if (key.GetValue(trialValueName) !=  null) {
								string storedValue;
								storedValue = (string)key.GetValue(trialValueName);
								if (storedValue != L.A(1)) {
									license = new E((string)key.GetValue(trialValueName), productId);
								}
							}
						if (license != null) {
							if (license.IsValid(type)) {
								if (!license.IsExpired()) {
									return true;
								}
							}
						}
					}
				}
				finally {
					if (license != null) {
						license.Dispose();
					}
				}
			}
			return false;
		}
		[DebuggerHidden]
		private static License ValidateLicenseKey(Type type, object instance, bool showMessages, string licenseKey, int productId) {
			if (licenseKey != null) {
				E license;
				license = new E(licenseKey, productId);
				if (license.IsValid(type)) {
					if (!license.IsExpired()) {
						// Notices depend on the day of the month: the first on even days, the
						// second on days divisible by 3. On day 6 only the first appears when A()
						// is true, because of the else.
						if (license.IsTrial() && showMessages && DateTime.Now.Day % 2 == 0) {
							MessageBox.Show(string.Format(L.A(16), type.Name), L.A(143));
						}
						else
							if (license.IsEvaluation() && showMessages && DateTime.Now.Day % 3 == 0) {
								MessageBox.Show(string.Format(L.A(160), type.Name), L.A(143));
							}
						return license;
					}
					else
						if (showMessages) {
							MessageBox.Show(string.Format(L.A(285), type.Name));
						}
				}
				else
					if (showMessages) {
						MessageBox.Show(string.Format(L.A(495), type.Name));
					}
			}
			else
				if (showMessages) {
					MessageBox.Show(string.Format(L.A(673), type.Name));
				}
			return new NullLicense();
		}
		[DebuggerHidden]
		private static License ValidateRegistryLicense(Type type, object instance, bool showMessages, string registryPath, int productId) {
			RegistryKey key;
			key = OpenLicenseKey(registryPath);
			using (key) {
				E license;
				license = null;
				if (key != null) {
					if (key.GetValue(licenseValueName) !=  null) {
						license = new E((string)key.GetValue(licenseValueName), productId);
					}
					else
						if (key.GetValue(trialValueName) !=  null) {
							string storedValue;
							storedValue = (string)key.GetValue(trialValueName);
							// The marker is replaced by a new key written back, and the licence is
							// then rebuilt from the stored string.
							if (storedValue == L.A(1)) {
								license = new E(type, productId);
								key.SetValue(trialValueName, license.LicenseKey);
							}
							license = new E((string)key.GetValue(trialValueName), productId);
						}
					if (license != null) {
						// When messages are off, a failed A(type) falls through to the following
						// check.
						if (!license.IsValid(type) && showMessages !=  false) {
							MessageBox.Show(string.Format(L.A(495), type.Name));
						}
						else
							if (license.IsEvaluation() || license.IsTrial()) {
								if (license.IsExpired()) {
									if (showMessages) {
										MessageBox.Show(string.Format(L.A(285), type.Name));
									}
								}
							}
					}
					else
						if (showMessages) {
							MessageBox.Show(string.Format(L.A(857), type.Name));
						}
				}
				else
					if (showMessages) {
						MessageBox.Show(string.Format(L.A(1039), type.Name));
					}
				return license;
			}
		}
		[DebuggerHidden]
		internal static License CreateLicense(Type type, string registryPath, int productId) {
			E license;
			license = new E(type, productId);
			using (RegistryKey key = OpenLicenseKey(registryPath)) {
				if (key != null) {
					key.DeleteValue(licenseValueName, false);
					key.SetValue(trialValueName, license.LicenseKey);
					key.Flush();
				}
			}
			return license;
		}
		[DebuggerHidden]
		private static bool StoreLicenseKey(E license, string registryPath) {
			RegistryKey key;
			key = OpenLicenseKey(registryPath);
			using (key) {
				if (key != null) {
					key.DeleteValue(trialValueName, false);
					key.SetValue(licenseValueName, license.LicenseKey);
					key.Flush();
					return true;
				}
			}
			return false;
		}
		[DebuggerHidden]
		internal static RegistryKey OpenLicenseKey(string registryPath) {
			RegistryKey key;
			key = null;
			key = Registry.CurrentUser.OpenSubKey(registryPath, true);
			if (key == null) {
				key = Registry.CurrentUser.CreateSubKey(registryPath);
				key.SetValue(trialValueName, L.A(1));
			}
			return key;
		}
	}
}
