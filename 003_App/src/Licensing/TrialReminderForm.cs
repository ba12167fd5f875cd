/*
 * Shows a dialog titled with the current licence's type name, with its activation date and a box
 * for a new key. On OK it builds a licence from the trimmed key and keeps it only if
 * MatchesLicensedType(null) holds, it is not an evaluation, and its type name equals the current
 * one ignoring case. RegisteredLicense returns that licence, or null if none was kept.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Licensing;

namespace Licensing
{
	internal class TrialReminderForm : Form
	{
		private readonly RuntimeLicense _license;
		private readonly TextBox _keyBox = new TextBox();
		private RuntimeLicense _registeredLicense;

		internal TrialReminderForm(RuntimeLicense license)
		{
			_license = license;
			Text = license.GetLicensedTypeName();
			// The button's DialogResult closes a modal dialog even when OnOk rejects the key.
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			okButton.Click += OnOk;
			_keyBox.Dock = DockStyle.Top;
			Controls.Add(new Label { Text = license.GetActivationDate().ToShortDateString(), Dock = DockStyle.Top });
			Controls.Add(_keyBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void OnOk(object sender, EventArgs e)
		{
			RuntimeLicense license = new RuntimeLicense(_keyBox.Text.Trim());
			if (license.MatchesLicensedType(null) && !license.IsEvaluation()
				&& string.Compare(license.GetLicensedTypeName(), _license.GetLicensedTypeName(), StringComparison.OrdinalIgnoreCase) == 0)
				_registeredLicense = license;
		}

		internal License RegisteredLicense()
		{
			return _registeredLicense;
		}
	}
}
