using System;
using System.Resources;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace TelsaNex.VisualStyler.Licensing
{
	/// <summary>
	/// Holds the license data used by VisualStyler.
	/// </summary>
	[Serializable()]
	public sealed class VisualStylerLicense
	{
        #region Private Fields

        /* Used by VisualStyler™ internal classes */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _savedKey = null;

        #endregion

        #region Public Constructors

        /// <summary>
		/// License class constructor.
		/// </summary>
		[DebuggerHidden]
		public VisualStylerLicense()
		{
		}

		/// <summary>
		/// License class constructor.
		/// </summary>
		/// <param name="data">A string that stores license data.</param>
		[DebuggerHidden]
		public VisualStylerLicense(string data)
		{
            _savedKey = data;
		}

        #endregion

        #region Public Properties

        #region SavedKey

        /// <summary>
        /// Returns the key of the license.
        /// </summary>
        [DebuggerHidden]
        public string SavedKey
        {
            get { return _savedKey; }
            set { _savedKey = value; }
        }

        #endregion
        
        #endregion

        #region Public Static Methods

        #region FromResource

        /// <summary>
        /// Loads a license from an assembly resource.
        /// </summary>
        [DebuggerHidden]
        public static VisualStylerLicense FromResource(IComponent component, string name)
        {
            VisualStylerLicense license = null;

            try
            {
                using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(name))
                {
                    if (stream != null)
                    {
                        using (ResourceReader reader = new ResourceReader(stream))
                        {
                            System.Collections.IDictionaryEnumerator e = reader.GetEnumerator();
                            e.MoveNext();
                            if (e.Value is String)
                            {
                                license = new VisualStylerLicense((String)e.Value);
                            }
                        }
                    }
                }
            }
            catch {}

            return license;
        }

		#endregion

		#endregion    
	}
}
