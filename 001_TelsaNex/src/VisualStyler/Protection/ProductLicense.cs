/*
 * Builds and reads license keys. The creating constructors compose the issue date, licensee,
 * edition, flags, an MD5 checksum and an upgrade code. They format these as one record, encrypt it
 * with TripleDES in ECB mode under a key chosen by product id, and store the result as Base64. The
 * string-parsing constructor reverses those steps and marks the license invalid on any failure.
 * IsValid recomputes the checksum and checks for a restricted marker and, optionally, a licensee
 * name. The edition and flag tests feed IsExpired, which applies age limits of 120 and 20 days.
 */
using System;
using System.Security.Permissions;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;

namespace TelsaNex.VisualStyler.Protection
{
    internal sealed class ProductLicense : System.ComponentModel.License
    {
        /// <summary>
        /// Edition and flags are set to the same values IsTrial compares against, so a license
        /// built here tests as a trial. The licensee is companyName.
        /// </summary>
        [DebuggerHidden]
        internal ProductLicense(global::System.Type typeOfControl, string companyName, int productId)
        {
            this._issueDate = global::System.DateTime.Now;
            this._edition = global::L.A(1753);
            this._licenseeName = companyName;
            this._flags = global::L.A(1659);
            this._upgradeCode = "";
            this._productId = productId;
            // The parsing constructor expects the date as comma-separated day, month and year.
            string dateText = string.Format(global::L.A(1806), _issueDate.Day, _issueDate.Month, _issueDate.Year);
            // The four strings are concatenated without separators before hashing. The issue date
            // is not part of the hashed text.
            this._checksum = this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode);
            // The argument order (date, licensee, edition, flags, checksum, upgrade code) must
            // match the field indices 0 to 5 read by the parsing constructor.
            this._licenseKey = this.Encrypt(string.Format(global::L.A(1829), new object[]
            {
				dateText,
				this._licenseeName,
				this._edition,
				this._flags,
				this._checksum,
				this._upgradeCode
			}), this.GetKey(productId));
        }

        /// <summary>
        /// Uses the control type's Name as the licensee, so IsValid given that same type passes the
        /// name comparison.
        /// </summary>
        [DebuggerHidden]
        internal ProductLicense(global::System.Type typeOfControl, int productId)
        {
            this._issueDate = global::System.DateTime.Now;
            this._edition = global::L.A(1753);
            this._licenseeName = typeOfControl.Name;
            this._flags = global::L.A(1659);
            this._upgradeCode = "";
            this._productId = productId;
            string dateText = string.Format(global::L.A(1806), _issueDate.Day, _issueDate.Month, _issueDate.Year);
            this._checksum = this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode);
            this._licenseKey = this.Encrypt(string.Format(global::L.A(1829), new object[]
            {
				dateText,
				this._licenseeName,
				this._edition,
				this._flags,
				this._checksum,
				this._upgradeCode
			}), this.GetKey(productId));
        }

        /// <summary>
        /// Any exception sets _invalid. That covers an unknown product id, bad Base64, wrong key or
        /// padding, fewer than five fields, or an unparsable date. Fields assigned before the
        /// failure keep their values. A five-field record parses with an empty upgrade code.
        /// </summary>
        [DebuggerHidden]
        internal ProductLicense(string licenseString, int productId)
        {
            this._licenseKey = licenseString;
            this._checksum = global::L.A(1876);
            this._upgradeCode = "";
            this._productId = productId;
            try
            {
                string[] fields = this.Decrypt(this._licenseKey, this.GetKey(productId)).Split(new char[]
                {
					'\n'
				});
                string[] dateParts = fields[0].Split(new char[]
                {
					','
				});
                // The DateTime arguments are year, month, day, taken from parts 2, 1 and 0 of the
                // comma-split date.
                this._issueDate = new global::System.DateTime(int.Parse(dateParts[2]), int.Parse(dateParts[1]), int.Parse(dateParts[0]));
                this._licenseeName = fields[1];
                this._edition = fields[2];
                this._flags = fields[3];
                this._checksum = fields[4];


                if (fields.Length > 5)
                {
                    this._upgradeCode = fields[5];
                }
            }
            catch
            {
                this._invalid = true;
            }
        }

        /// <summary>
        /// Edition and flags are trimmed and upper-cased, while the licensee is only trimmed, so
        /// its case is kept. Every argument must be non-null because Trim is called on each. No
        /// upgrade code is set.
        /// </summary>
        [DebuggerHidden]
        internal ProductLicense(string companyName, string productEdition, string productFlags, int productId)
        {
            this._upgradeCode = "";
            this._issueDate = global::System.DateTime.Now;

			// Newlines separate the fields of the license string, so none may be embedded
            this._edition = productEdition.Trim().ToUpper();
			this._edition = this._edition.Replace('\n', '_');

			this._licenseeName = companyName.Trim();
			this._licenseeName = this._licenseeName.Replace('\n', '_');

			this._flags = productFlags.Trim().ToUpper();
			this._flags = this._flags.Replace('\n', '_');

            this._productId = productId;
            string dateText = string.Format(global::L.A(1806), _issueDate.Day, _issueDate.Month, _issueDate.Year);
            this._checksum = this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode);
            this._licenseKey = this.Encrypt(string.Format(global::L.A(1829), new object[]
            {
				dateText,
				this._licenseeName,
				this._edition,
				this._flags,
				this._checksum,
				this._upgradeCode
			}), this.GetKey(productId));
        }

        /// <summary>
        /// Same as the previous constructor, except the trimmed upgradePS becomes the upgrade code,
        /// which is included in both the checksum and the record.
        /// </summary>
        [DebuggerHidden]
        internal ProductLicense(string licenseeName, string productEdition, string productFlags, string upgradePS, int productId)
        {
            this._issueDate = global::System.DateTime.Now;

			// Newlines separate the fields of the license string, so none may be embedded
			this._edition = productEdition.Trim().ToUpper();
			this._edition = this._edition.Replace('\n', '_');

			this._licenseeName = licenseeName.Trim();
			this._licenseeName = this._licenseeName.Replace('\n', '_');

			this._flags = productFlags.Trim().ToUpper();
			this._flags = this._flags.Replace('\n', '_');
			this._upgradeCode = upgradePS.Trim();

            this._productId = productId;
            string dateText = string.Format(global::L.A(1806), _issueDate.Day, _issueDate.Month, _issueDate.Year);
            this._checksum = this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode);
            this._licenseKey = this.Encrypt(string.Format(global::L.A(1829), new object[]
            {
				dateText,
				this._licenseeName,
				this._edition,
				this._flags,
				this._checksum,
				this._upgradeCode
			}), this.GetKey(productId));
        }

        /// <summary>
        /// Clears the decoded fields but keeps _licenseKey, _productId and _invalid, so LicenseKey
        /// still returns the key.
        /// </summary>
        [DebuggerHidden]
        public override void Dispose()
        {
            this._issueDate = global::System.DateTime.MinValue;
            this._licenseeName = null;
            this._edition = null;
            this._flags = null;
            this._checksum = null;
			this._upgradeCode = null;
        }

        /// <summary>
        /// Fails for a license marked invalid, for a stored checksum that differs from a fresh hash
        /// of the four fields, and when edition or flags contains RestrictedMarker. With a non-null
        /// controlType it also requires the licensee to equal the type's Name, ignoring case; null
        /// skips that check.
        /// </summary>
        [DebuggerHidden]
        internal bool IsValid(global::System.Type controlType)
        {
            if (!this._invalid)
            {
                if (controlType != null)
                {
                    if (this._checksum == this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode))
                    {
                        if (!this._edition.Contains(this.RestrictedMarker))
                        {
                            if (!this._flags.Contains(this.RestrictedMarker))
                            {
                                return this.EqualsIgnoreCase(controlType.Name, this._licenseeName);
                            }
                        }
                    }
                    return false;
                }
                if (this._checksum == this.ComputeHash(this._edition + this._licenseeName + this._flags + this._upgradeCode))
                {
                    if (!this._edition.Contains(this.RestrictedMarker))
                    {
                        return !this._flags.Contains(this.RestrictedMarker);
                    }
                }
                return false;
            }
            return false;
        }

        [DebuggerHidden]
        internal bool IsEvaluation()
        {
            if (!this._invalid)
            {
                // Edition and flags are compared case-insensitively, so the upper-casing done by
                // the constructors does not affect the match.
                return this.EqualsIgnoreCase(this._edition, global::L.A(1582)) && this.EqualsIgnoreCase(this._flags, global::L.A(1659));
            }
            return false;
        }

        [DebuggerHidden]
        internal bool IsFull()
        {
            if (!this._invalid)
            {
                return this.EqualsIgnoreCase(this._edition, global::L.A(1676)) && this.EqualsIgnoreCase(this._flags, global::L.A(1659));
            }
            return false;
        }

        [DebuggerHidden]
        internal bool IsTrial()
        {
            if (!this._invalid)
            {
                return this.EqualsIgnoreCase(this._edition, global::L.A(1753)) && this.EqualsIgnoreCase(this._flags, global::L.A(1659));
            }
            return false;
        }

        [DebuggerHidden]
        internal bool IsExpired()
        {
            // A full license returns false before any other check. Otherwise the license is
            // expired if it is an evaluation older than 120 days, a trial older than 20 days, or
            // fails IsValid(null). Example: a trial issued 21 days ago has 21 > 20, so it is
            // expired. An invalid license fails all three type tests and IsValid, so it is
            // reported as expired.
            return !this.IsFull() && ((this.IsEvaluation() && global::System.DateTime.Now - this._issueDate > new global::System.TimeSpan(120, 0, 0, 0)) || (this.IsTrial() && global::System.DateTime.Now - this._issueDate > new global::System.TimeSpan(20, 0, 0, 0)) || !this.IsValid(null));
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes, encoded as Base64: 16 bytes become 24 characters. If hashing
        /// throws, the current _checksum value is returned.
        /// </summary>
        [DebuggerHidden]
        private string ComputeHash(string text)
        {
            string result;
            try
            {
                using (global::System.Security.Cryptography.MD5CryptoServiceProvider mD5CryptoServiceProvider = new global::System.Security.Cryptography.MD5CryptoServiceProvider())
                {
                    byte[] bytes = global::System.Text.Encoding.UTF8.GetBytes(text);
                    byte[] inArray = mD5CryptoServiceProvider.ComputeHash(bytes);
                    result = global::System.Convert.ToBase64String(inArray);
                }
            }
            catch
            {
                result = this._checksum;
            }
            return result;
        }

        /// <summary>
        /// Uses the default PKCS7 padding; ECB mode uses no IV. Example: 50 UTF-8 bytes pad to 56,
        /// and 56 bytes encode to 76 Base64 characters.
        /// </summary>
        [DebuggerHidden]
        private string Encrypt(string data, byte[] key)
        {
            global::System.Security.Cryptography.TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new global::System.Security.Cryptography.TripleDESCryptoServiceProvider();
            tripleDESCryptoServiceProvider.Key = key;
            tripleDESCryptoServiceProvider.Mode = global::System.Security.Cryptography.CipherMode.ECB;
            byte[] bytes = global::System.Text.Encoding.UTF8.GetBytes(data);
            return global::System.Convert.ToBase64String(tripleDESCryptoServiceProvider.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
        }

        /// <summary>
        /// Throws on malformed Base64 or on padding that fails under the given key; the parsing
        /// constructor turns these into _invalid.
        /// </summary>
        [DebuggerHidden]
        private string Decrypt(string data, byte[] key)
        {
            global::System.Security.Cryptography.TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new global::System.Security.Cryptography.TripleDESCryptoServiceProvider();
            tripleDESCryptoServiceProvider.Key = key;
            tripleDESCryptoServiceProvider.Mode = global::System.Security.Cryptography.CipherMode.ECB;
            byte[] inputBuffer = global::System.Convert.FromBase64String(data);
            return global::System.Text.Encoding.UTF8.GetString(tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(inputBuffer, 0, inputBuffer.Length));
        }

        /// <summary>
        /// Ordinal comparison ignoring case. Two nulls compare equal, and a single null never
        /// matches.
        /// </summary>
        [DebuggerHidden]
        private bool EqualsIgnoreCase(string first, string second)
        {
            return global::System.String.Compare(first, second, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        [DebuggerHidden]
        private byte[] GetKey(int productId)
        {
            // Placeholder keys; supply the product's own 16-byte keys.
            if (productId == 0)
            {
                return new byte[]{
				0x01,
				0x02,
				0x03,
				0x04,
				0x05,
				0x06,
				0x07,
				0x08,
				0x09,
				0x0A,
				0x0B,
				0x0C,
				0x0D,
				0x0E,
				0x0F,
				0x10
			};
            }
            if (productId == 1)
            {
                return new byte[]{
				0x11,
				0x12,
				0x13,
				0x14,
				0x15,
				0x16,
				0x17,
				0x18,
				0x19,
				0x1A,
				0x1B,
				0x1C,
				0x1D,
				0x1E,
				0x1F,
				0x20
			};
            }
            throw new global::System.InvalidOperationException(global::L.A(1764));
        }

        /// <summary>
        /// If this substring appears in the edition or the flags, IsValid fails.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string RestrictedMarker
        {
            get
            {
                return global::L.A(1799);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int ProductId
        {
            get
            {
                return this._productId;
            }
        }

        /// <summary>
        /// Base64 ciphertext from a creating constructor, or the string given to the parsing
        /// constructor, stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override string LicenseKey
        {
            get
            {
                return this._licenseKey;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::System.DateTime IssueDate
        {
            get
            {
                return this._issueDate;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string LicenseeName
        {
            get
            {
                return this._licenseeName;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string Edition
        {
            get
            {
                return this._edition;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string UpgradeCode
        {
            get
            {
                return this._upgradeCode;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string Flags
        {
            get
            {
                return this._flags;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string Checksum
        {
            get
            {
                return this._checksum;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private global::System.DateTime _issueDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _licenseeName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _edition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _flags;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _upgradeCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _checksum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _licenseKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _productId;

        /// <summary>
        /// Set only by the parsing constructor on failure; it makes IsValid and the Is* edition
        /// tests return false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _invalid;
    }
}
