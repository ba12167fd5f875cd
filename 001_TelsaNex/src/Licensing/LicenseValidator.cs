/*
 * Validates a license key for a type and instance and tracks progress in static bit flags. Every
 * request adds Requested, and a returned license whose key passes a second check adds Validated.
 * Flags are only ever added, never cleared.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TelsaNex.Licensing {
	sealed class LicenseValidator {
		#region AntiCrack Fields
		[Flags]
		internal enum LicenseState {
			None=0, Initialized=5375, Requested=17107, Validated=30719,
		}
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		static LicenseState _state=LicenseState.Initialized;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal static UInt32 State { get { return (UInt32)_state; } }
		static LicenseValidator() { }
		#endregion AntiCrack Fields
		[System.Diagnostics.DebuggerHidden]
		internal static License Validate(Type type, Object instance, Boolean allowExceptions, string key) {
			// A null or empty key throws LicenseException before any state changes.
			if (key==null || key.Length == 0) throw new LicenseException(type, instance, global::A.L.A(1885));
			_state|=LicenseState.Requested;
			License license=global::A.LicenseHelper.GetLicense(false, type, instance, allowExceptions, key, 1);
			// A license without a key is returned as it is, and Validated stays unset.
			if (license.LicenseKey != null) {
				if (global::A.LicenseHelper.IsLicensedFor((object)license, type)) _state|=LicenseState.Validated;
			}
			return license;
		}
	}
}
