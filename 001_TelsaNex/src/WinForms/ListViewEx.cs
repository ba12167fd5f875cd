/*
 * Standard list view that turns on the native double-buffer extended style whenever its handle is
 * created, so items paint through an off-screen buffer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.WinForms
{
	internal class ListViewEx : ListView
	{
		private IContainer components = null;

		public ListViewEx()
		{
			InitializeComponent();
		} //ListViewEx

		/// <summary>
		/// Runs again when the handle is recreated, so the style is reapplied.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// Adds the flag to the current styles, keeping those already set.
			int style = NativeMethods.SendMessageW(this.Handle, ListViewMessages.GETEXTENDEDLISTVIEWSTYLE, 0, 0);

			style |= ListViewExtendedStyles.LVS_EX_DOUBLEBUFFER;
			NativeMethods.SendMessageW(this.Handle, ListViewMessages.SETEXTENDEDLISTVIEWSTYLE, 0, style);
		} //OnHandleCreated

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		} //Dispose

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		} //InitializeComponent
	} //ListViewEx
} //namespace
