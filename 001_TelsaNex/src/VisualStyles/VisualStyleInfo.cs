/*
 * Holds the metadata of one visual style as mutable properties, starting from defaults set by the
 * file-name constructor. Clone returns an independent copy built by the private copy constructor.
 * ToString builds the label shown in selection lists from the display name and colour scheme.
 * IsCompactStyle and IsNormalSize are read-only flags worked out from the scheme and the size.
 */
namespace TelsaNex.VisualStyles {
    using System;

    internal sealed class VisualStyleInfo : ICloneable {
        private string _displayName;
        private string _description;
        private string _author;
        private string _iniName;
        private string _colorScheme;
        private string _fileName;
        private string _url;
        private string _version;
        private string _skinVersion;
        private int _revision;
        private DateTime _lastUpdated;
        private FontSize _size;

        /// <summary>
        /// Reached only through Clone. string.Copy throws ArgumentNullException on null, so every
        /// string field must be non-null before cloning. A null can come from the fileName argument
        /// or from any setter. The date, revision and size are value types and are assigned
        /// directly.
        /// </summary>
        private VisualStyleInfo(VisualStyleInfo source) {
            _displayName = string.Copy(source._displayName);
            _fileName = string.Copy(source._fileName);
            _iniName = string.Copy(source._iniName);
            _colorScheme = string.Copy(source._colorScheme);
            _author = string.Copy(source._author);
            _description = string.Copy(source._description);
            _url = string.Copy(source._url);
            _version = string.Copy(source._version);
            _skinVersion = string.Copy(source._skinVersion);
            _lastUpdated = source._lastUpdated;
            _revision = source._revision;
            _size = source._size;
        }

        /// <summary>
        /// Every string except the file name starts empty rather than null, which IsCompactStyle
        /// and the copy constructor depend on. The skin version defaults to "1.0", the revision to
        /// 0 and the update date to the current day at midnight.
        /// </summary>
        public VisualStyleInfo(string fileName) {
            _fileName = fileName;
            _displayName = string.Empty;
            _description = string.Empty;
            _author = string.Empty;
            _iniName = string.Empty;
            _colorScheme = string.Empty;
            _version = string.Empty;
            _skinVersion = "1.0";
            _url = string.Empty;
            _lastUpdated = DateTime.Today;
            _size = FontSize.NormalSize;
            _revision = 0;
        }

        #region Method overlaods

        public object Clone() {
            return new VisualStyleInfo(this);
        }

        /// <summary>
        /// Capitalises the first character of the display name with invariant culture, so an empty
        /// display name throws IndexOutOfRangeException. The scheme is appended in parentheses only
        /// when it differs from the name, ignoring case. For example, "luna" with scheme "Luna"
        /// gives "Luna", and "luna" with scheme "Metallic" gives "Luna (Metallic)".
        /// </summary>
        public override string ToString() {
            if (string.Compare(_displayName, _colorScheme, true) == 0) {
                return string.Format("{0}{1}", char.ToUpperInvariant(_displayName[0]), _displayName.Substring(1));
            }
            return string.Format("{0}{1} ({2})", char.ToUpperInvariant(_displayName[0]), _displayName.Substring(1), _colorScheme);
        }

        #endregion

        #region Properties

        internal string FileName {
            get {
                return _fileName;
            }
            set {
                _fileName = value;
            }
        }

        internal string ININame {
            get {
                return _iniName;
            }
            set {
                _iniName = value;
            }
        }

        public string DisplayName {
            get {
                return _displayName;
            }
            set {
                _displayName = value;
            }
        }

        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }

        public string Author {
            get {
                return _author;
            }
            set {
                _author = value;
            }
        }

        public string URL {
            get {
                return _url;
            }
            set {
                _url = value;
            }
        }

        public string Version {
            get {
                return _version;
            }
            set {
                _version = value;
            }
        }

        public string SkinVersion {
            get {
                return _skinVersion;
            }
            set {
                _skinVersion = value;
            }
        }

        public int Revision {
            get {
                return _revision;
            }
            set {
                _revision = value;
            }
        }

        public DateTime LastUpdated {
            get {
                return _lastUpdated;
            }
            set {
                _lastUpdated = value;
            }
        }

        public string ColorScheme {
            get {
                return _colorScheme;
            }
            set {
                _colorScheme = value;
            }
        }

        /// <summary>
        /// Compares the stored size with FontSize.NormalSize, so it is false for any other size
        /// assigned through Size.
        /// </summary>
        public bool IsNormalSize {
            get {
                return _size == FontSize.NormalSize;
            }
        }

        /// <summary>
        /// Uses an ordinal, case-insensitive prefix test on the colour scheme. "CompactBlue" and
        /// "compact" give true; "Blue Compact" gives false.
        /// </summary>
        public bool IsCompactStyle {
            get {
                return _colorScheme.StartsWith("compact", StringComparison.OrdinalIgnoreCase);
            }
        }

        public FontSize Size {
            get {
                return _size;
            }
            set {
                _size = value;
            }
        }

        #endregion
    }
}
