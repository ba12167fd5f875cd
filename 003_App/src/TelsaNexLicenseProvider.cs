using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Windows.Forms;
using App.Licensing;
using App.Licensing.Support;
using App.Licensing.Text;
using Licensing;

/// <summary>
/// This class provides license verification for VisualStyler license keys.
/// The class will check if the license key is valid and registered. If the license key value
/// is null or if the license is invalid, an empty license is returned instead.
/// </summary>
public sealed class TelsaNexLicenseProvider
{
	const int keyFormat = 0x02;
	static readonly string licenseKeyRegistryString;
	static readonly string licenseKeyLicKeyRegistryString;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TelsaNexLicenseProvider()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static TelsaNexLicenseProvider()
	{
		if (CryptoHelpers.hr(Convert.ToBase64String(typeof(TelsaNexLicenseProvider).Assembly.GetName().GetPublicKeyToken()), TextDecoder.DecodeBase64Unicode("")) != TextDecoder.DecodeBase64Unicode("xjuI978S6TE="))
		{
			byte divisor = 0;
			divisor /= divisor;
		}

		licenseKeyRegistryString = string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode("YHCMkDJlHUoaxm9kNNYL4Z=="), 184583752));
		licenseKeyLicKeyRegistryString = string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode("21bwRJEL2Dnwl4y+DgswHs=="), 1221751589));
	}

	/// <summary>
	/// Creates and validates a license for a control based on the type. If the license can be
	/// granted, this method will create the license. Otherwise, an empty license is returned.
	/// </summary>
	/// <param name="isDefaultContext">
	/// True to read the license from the registry at design time; false to validate the given license key.
	/// </param>
	/// <param name="type">
	/// The Type of the component that is being scanned for licensing.
	/// </param>
	/// <param name="licensedObject">
	/// An instance of a component that is being checked for licensing details.
	/// </param>
	/// <param name="allowExceptions">
	/// Passed on to the license checks.
	/// </param>
	/// <param name="licenseKeyRegistryPath">
	/// Licensing registry key path at design time, or the license key at run time.
	/// </param>
	/// <returns>
	/// A valid or invalid License object.
	/// </returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static License GetLicense(bool isDefaultContext, Type type, object licensedObject,
									  bool allowExceptions, string licenseKeyRegistryPath)
	{
		License currentLicense = null;

		if (isDefaultContext)
		{
			currentLicense = GetDesignLicense(type, licensedObject, allowExceptions, licenseKeyRegistryPath);
		}
		else
		{
			currentLicense = GetRuntimeLicense(type, licensedObject, allowExceptions, licenseKeyRegistryPath);
		}
		return currentLicense;
	}

	/// <summary>
	/// Determines if the given object is a license in evaluation mode.
	/// </summary>
	/// <param name="licensedObject">
	/// The license that is being checked.
	/// </param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool IsLicensed(object licensedObject)
	{
		RuntimeLicense license = licensedObject as RuntimeLicense;
		if (license == null)
			return false;
		return IsLicenseActive(license);
	}

	/// <summary>
	/// Determines if the given object is an expired license.
	/// </summary>
	/// <param name="licensedObject">
	/// The license that is being checked.
	/// </param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool IsLicenseValid(object licensedObject)
	{
		RuntimeLicense license = licensedObject as RuntimeLicense;
		if (license == null)
			return false;
		return IsLicenseUsable(license);
	}

	/// <summary>
	/// Checks whether the registry holds a license that matches the type and has not expired.
	/// </summary>
	/// <param name="type">Licensed component type.</param>
	/// <param name="licenseKeyRegistryPath">Licensing registry key path.</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool ValidateStoredLicense(Type type, string licenseKeyRegistryPath)
	{
		using (RegistryKey licenseKeyRegistry = OpenLicenseKey(licenseKeyRegistryPath))
		{
			RuntimeLicense runtimeLicense = null;
			try
			{
				if (licenseKeyRegistry != null)
				{
					if (licenseKeyRegistry.GetValue(licenseKeyLicKeyRegistryString) != null)
					{
						runtimeLicense = new RuntimeLicense((string)licenseKeyRegistry.GetValue(licenseKeyLicKeyRegistryString));
					}
					else if (licenseKeyRegistry.GetValue(licenseKeyRegistryString) != null)
					{
						string licenseKey = (string)GetRegistryValue(licenseKeyRegistry, licenseKeyRegistryString);
						if (IsNotEqualString(licenseKey, string.Intern((string)DecodeString(TextDecoder.DecodeBase64Unicode("ddVaUhG9Gj7qNTpWZC/JDX=="), 1932078629))))
						{
							runtimeLicense = new RuntimeLicense((string)licenseKeyRegistry.GetValue(licenseKeyRegistryString));
						}
					}

					if (runtimeLicense != null && runtimeLicense.MatchesLicensedType(type) && !runtimeLicense.IsExpired())
						return true;
				}
			}
			finally
			{
				if (runtimeLicense != null)
					DisposeLicense(runtimeLicense);
			}
		}
		return false;
	}

	/// <summary>
	/// Shows the registration dialog for the given license and stores the registered license.
	/// </summary>
	/// <param name="component">The licensed component.</param>
	/// <param name="licensedObject">The current license.</param>
	/// <param name="licenseKeyRegistryPath">Licensing registry key path.</param>
	/// <returns>The registered license, or null.</returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static License RegisterLicense(IComponent component, object licensedObject, string licenseKeyRegistryPath)
	{
		RuntimeLicense runtimeLicense = licensedObject as RuntimeLicense;
		if (runtimeLicense == null)
			return null;

		TrialReminderForm reminderForm = new TrialReminderForm(runtimeLicense);
		try
		{
			if (ShowLicenseForm(reminderForm) == DialogResult.OK && reminderForm.RegisteredLicense() != null)
			{
				runtimeLicense = (RuntimeLicense)GetFormLicense(reminderForm);
				if (StoreLicense(runtimeLicense, licenseKeyRegistryPath))
					return runtimeLicense;
			}
		}
		finally
		{
			if (reminderForm != null)
				DisposeResource(reminderForm);
		}
		return null;
	}

	#region Private methods

	/// <summary>
	/// Returns runtime license based on the given license key.
	/// </summary>
	/// <param name="type">Licensed object type.</param>
	/// <param name="licensedObject">Licensed object.</param>
	/// <param name="allowExceptions">Not used.</param>
	/// <param name="licenseKey">License key.</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static License GetRuntimeLicense(Type type, object licensedObject, bool allowExceptions, string licenseKey)
	{
		if (licenseKey == null)
		{
			MessageBox.Show((string)FormatMessage(string.Intern((string)DecodeString(TextDecoder.DecodeBase64Unicode("MTIWb4sZ3JE/9M40wINRTM7iDmKgNW2P"), 1560915129)), type.Name));
			return new EmptyLicense();
		}

		RuntimeLicense runtimeLicense = new RuntimeLicense(licenseKey);
		if (!runtimeLicense.MatchesLicensedType(type))
		{
			MessageBox.Show(string.Format(string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode("wzWeWpdpdi8WfaGCAiI4P2pQIqLtp8ZF"), 416200024)), GetTypeName(type)));
			return new EmptyLicense();
		}

		if (IsLicenseUsable(runtimeLicense))
		{
			MessageBox.Show((string)FormatMessage(string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode(""), 357632019)), type.Name));
			return new EmptyLicense();
		}

		if (runtimeLicense.IsEvaluation() && DateTime.Now.Day % 2 == 0)
		{
			ShowMessage(string.Format((string)InternString(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode(""), 1178532174)), (object)type.Name),
				string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode(""), 1066512361)));
		}
		return runtimeLicense;
	}

	/// <summary>
	/// Returns design license based on the license key values in the registry.
	/// </summary>
	/// <param name="type">Licensed assembly type.</param>
	/// <param name="licensedObject">Licensed object.</param>
	/// <param name="allowExceptions">Not used.</param>
	/// <param name="licenseKeyRegistryPath">Licensing registry key path.</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static License GetDesignLicense(Type type, object licensedObject, bool allowExceptions, string licenseKeyRegistryPath)
	{
		using (RegistryKey licenseKeyRegistry = OpenLicenseKey(licenseKeyRegistryPath))
		{
			RuntimeLicense runtimeLicense = null;
			if (licenseKeyRegistry != null)
			{
				if (licenseKeyRegistry.GetValue(licenseKeyLicKeyRegistryString) != null)
				{
					runtimeLicense = new RuntimeLicense((string)licenseKeyRegistry.GetValue(licenseKeyLicKeyRegistryString));
				}
				else if (licenseKeyRegistry.GetValue(licenseKeyRegistryString) != null)
				{
					string firstLicenseKey = (string)licenseKeyRegistry.GetValue(licenseKeyRegistryString);
					if (IsEqualString(firstLicenseKey, string.Intern((string)DecodeString(TextDecoder.DecodeBase64Unicode("xKTbW9TYdmFZQ+kfhmzttU=="), 429207428))))
					{
						runtimeLicense = new RuntimeLicense(type);
						SetRegistryValue(licenseKeyRegistry, licenseKeyRegistryString, runtimeLicense.LicenseKey);
					}
					runtimeLicense = new RuntimeLicense((string)GetRegistryValue(licenseKeyRegistry, licenseKeyRegistryString));
				}

				if (runtimeLicense != null && runtimeLicense.MatchesLicensedType(type))
					return runtimeLicense;

				ShowAlert(FormatMessage(string.Intern((string)DecodeString(TextDecoder.DecodeBase64Unicode("evzfgkcHN4WaXCqUCx05FyDd8uMZCBNX"), 1678658858)), GetTypeName(type)));
			}
			else
			{
				MessageBox.Show(string.Format(string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode("i5upYOJMPXGqLGidOv6BMYCtnX6d80hf"), 1576462273)), GetTypeName(type)));
			}
		}
		return new EmptyLicense();
	}

	/// <summary>
	/// Stores the key of a registered license in the registry.
	/// </summary>
	/// <param name="runtimeLicense">Registered license.</param>
	/// <param name="licenseKeyRegistryPath">Licensing registry key path.</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool StoreLicense(RuntimeLicense runtimeLicense, string licenseKeyRegistryPath)
	{
		RegistryKey licenseKeyRegistry = (RegistryKey)OpenRegistryKey(licenseKeyRegistryPath);
		try
		{
			if (licenseKeyRegistry != null)
			{
				licenseKeyRegistry.DeleteValue(licenseKeyRegistryString, false);
				SetRegistryValue(licenseKeyRegistry, licenseKeyLicKeyRegistryString, GetLicenseKey(runtimeLicense));
				FlushRegistryKey(licenseKeyRegistry);
				return true;
			}
		}
		finally
		{
			if (licenseKeyRegistry != null)
				DisposeResource(licenseKeyRegistry);
		}
		return false;
	}

	/// <summary>
	/// Opens the licensing registry key of the current user, creating it when missing.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static RegistryKey OpenLicenseKey(string licenseKeyRegistryPath)
	{
		RegistryKey licenseKeyRegistry = (RegistryKey)OpenSubKey2(Registry.CurrentUser, licenseKeyRegistryPath, true);
		if (licenseKeyRegistry == null)
		{
			licenseKeyRegistry = (RegistryKey)CreateSubKey2(Registry.CurrentUser, licenseKeyRegistryPath);
			SetRegistryValue(licenseKeyRegistry, licenseKeyRegistryString, InternString(DecodeString(TextDecoder.DecodeBase64Unicode("m7xbCMRpooO0/e/t5e6LZM=="), 1880898233)));
		}
		return licenseKeyRegistry;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsLicenseActive(object license)
	{
		return ((RuntimeLicense)license).IsEvaluation();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsLicenseUsable(object license)
	{
		return ((RuntimeLicense)license).IsExpired();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object DecodeString(object value, int seed)
	{
		return StringDecoder.DecodeObfuscatedString((string)value, seed);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsNotEqualString(object licenses, object license)
	{
		return (string)licenses != (string)license;
	}

	/// <summary>
	/// Retrieves a value from the registry key specified.
	/// </summary>
	/// <param name="key">Registry key.</param>
	/// <param name="value">Registry value name.</param>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetRegistryValue(object key, object value)
	{
		return ((RegistryKey)key).GetValue((string)value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeLicense(object licenses)
	{
		((License)licenses).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowLicenseForm(object form)
	{
		return ((Form)form).ShowDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetFormLicense(object form)
	{
		return ((TrialReminderForm)form).RegisteredLicense();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeResource(object resource)
	{
		((IDisposable)resource).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FormatMessage(object maskFormat, object str1)
	{
		return string.Format((string)maskFormat, str1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetTypeName(object type)
	{
		return ((MemberInfo)type).Name;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object InternString(object str)
	{
		return string.Intern((string)str);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowMessage(object str, object str2)
	{
		return MessageBox.Show((string)str, (string)str2);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowAlert(object str)
	{
		return MessageBox.Show((string)str);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetRegistryValue(object key, object name, object licenseKey)
	{
		((RegistryKey)key).SetValue((string)name, licenseKey);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsEqualString(object licenses, object line)
	{
		return (string)licenses == (string)line;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object OpenRegistryKey(object licenseKeyRegistryPath)
	{
		return OpenLicenseKey((string)licenseKeyRegistryPath);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetLicenseKey(object license)
	{
		return ((License)license).LicenseKey;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void FlushRegistryKey(object key)
	{
		((RegistryKey)key).Flush();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateSubKey2(object main, object str)
	{
		return ((RegistryKey)main).CreateSubKey((string)str);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object OpenSubKey2(object main, object str, bool write)
	{
		return ((RegistryKey)main).OpenSubKey((string)str, write);
	}
	#endregion

	private class EmptyLicense : License
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EmptyLicense()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static EmptyLicense()
		{
			if (CryptoHelpers.hr(Convert.ToBase64String(GetPublicKeyToken2(typeof(TelsaNexLicenseProvider.EmptyLicense).Assembly.GetName())), TextDecoder.DecodeBase64Unicode("")) != TextDecoder.DecodeBase64Unicode("xjuI978S6TE="))
			{
				byte divisor = 0;
				divisor /= divisor;
			}
		}

		public override string LicenseKey
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return null; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Dispose()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] GetPublicKeyToken2(object assemblyName)
		{
			return ((AssemblyName)assemblyName).GetPublicKeyToken();
		}
	}
}
