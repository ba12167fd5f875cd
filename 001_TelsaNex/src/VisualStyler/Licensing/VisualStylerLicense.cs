/*
 * Holds a saved licence key string and can load one from a resources stream embedded in the
 * assembly that calls FromResource.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;

namespace TelsaNex.VisualStyler.Licensing
{
	[Serializable]
	public sealed class VisualStylerLicense
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string _savedKey;

		#region Constructor/Destructor(s)
		[DebuggerHidden]
		public VisualStylerLicense()
		{
		}
		[DebuggerHidden]
		public VisualStylerLicense(string data)
		{
			this._savedKey		= data;
		}
		#endregion

		#region Property accessors
		[DebuggerHidden]
		public string SavedKey
		{
			get { return _savedKey; }
			set { _savedKey = value; }
		}
		#endregion

		#region Public methods
		[DebuggerHidden]
		public static VisualStylerLicense FromResource(IComponent component, string name)
		{
			VisualStylerLicense license	= null;

			try
			{
				// Only the first entry is read, and a licence is built only when its value is a
				// string. A missing resource gives a null stream, and an empty one makes Value
				// throw after MoveNext returns false; the catch absorbs this, so every failure
				// returns null.
				using(Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(name))
				{
					if(stream != null)
					{
						using(ResourceReader reader = new ResourceReader(stream))
						{
							IDictionaryEnumerator en	= reader.GetEnumerator();
							en.MoveNext();
							if(en.Value is string)
							{
								license					= new VisualStylerLicense((string)en.Value);
							}
						}
					}
				}
			}
			catch{}	// Catch all exceptions
			return license;				
		}
		#endregion
	}
}
