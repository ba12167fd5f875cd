using System;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using TelsaNex.UI;
using TelsaNex.VisualStyler.Interop;

namespace TelsaNex.VisualStyler
{
	/// <summary>
	/// A skin manager represents an entry point to the VisualStyler infrastructure inside an application.
	/// </summary>
	internal sealed class SkinManager
	{
		#region Private Constants

		private const int VISUALSTYLER_CONTEXT_ID = 0x4710099F;
		
		#endregion

		#region Private Fields

		[ThreadStatic]
		private static SkinContext _context = null;

		[ThreadStatic]
		private static int _threadID = 0;

		private static readonly object _synchObject = new Object();

		#endregion

		#region Private Static Constructor

		/// <summary>
		/// SkinManager type static constructor.
		/// </summary>
		static SkinManager()
		{
			if(Platform.IsWinXPPlus)
			{
				// Disable Ghosting
				NativeMethods.DisableProcessWindowsGhosting();
			}

			AppDomain.CurrentDomain.DomainUnload += new EventHandler(SkinManager_ProcessExit);
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(SkinManager_ProcessExit);
			Application.ThreadExit += new EventHandler(SkinManager_ThreadExit);
		}

		#endregion

		#region Internal Static Methods

		#region CreateContext

		/// <summary>
		/// Creates a valid skinning context.
		/// </summary>
		/// <param name="mode">A valid skinning mode value.</param>
		/// <returns>Returns a valid SkinContext instance.</returns>
		internal static SkinContext CreateContext(SkinMode mode)
		{
			lock(_synchObject)
			{
				if (_context == null)
				{
					LocalDataStoreSlot slot = Thread.GetNamedDataSlot("TelsaNex");

					object value = Thread.GetData(slot);
					if (value == null)
					{
						Thread.SetData(slot, VISUALSTYLER_CONTEXT_ID);
						
						_threadID = Thread.CurrentThread.ManagedThreadId;
						
						try
						{
							if(Platform.IsWin2000Plus == false)
							{
								throw new PlatformNotSupportedException("VisualStyler.Net does not support the current platform.");
							}

							_context = new SkinContext(mode);
						}
						catch(PlatformNotSupportedException ex)
						{
							MessageBox.Show(ex.Message, "TelsaNex");
						}
						catch(Exception ex)
						{
							MessageBox.Show(String.Format("Unable to create a skin context, ({0})", ex.Message), "TelsaNex");
						}

						if (_context == null)
						{
							Thread.SetData(slot, null);
							_threadID = 0;
						}
					}
				}
			}

			return _context;
		}

		#endregion

		#region ShutdownContext

		/// <summary>
		/// Shuts down the current context of the current thread.
		/// </summary>
		internal static void ShutdownContext()
		{
			lock(_synchObject)
			{
				if (_context != null)
				{
					LocalDataStoreSlot slot = Thread.GetNamedDataSlot("TelsaNex");
					Thread.SetData(slot, null);

					_threadID = 0;
					
					_context.Dispose(true);
					_context = null;
				}
			}
		}

		#endregion

		#region SkinManager_ProcessExit

		/// <summary>
		/// SkinManager ProcessExit event handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		[PrePrepareMethod()]
		private static void SkinManager_ProcessExit(object sender, EventArgs e)
		{
			lock(_synchObject)
			{
				if (_context != null)
				{
					_context.Dispose(false);
					_context = null;
				}
			}
		}

		#endregion
		
		#region SkinManager_ThreadExit

		/// <summary>
		/// Main thread exit handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		[PrePrepareMethod()]
		private static void SkinManager_ThreadExit(object sender, EventArgs e)
		{
			lock(_synchObject)
			{
				if (_context != null && Thread.CurrentThread != null && Thread.CurrentThread.ManagedThreadId == _threadID)
				{
					Thread.SetData(Thread.GetNamedDataSlot("TelsaNex"), null);
					_threadID = 0;

					_context.Dispose(false);
					_context = null;
				}
			}
		}

		#endregion
		
		#endregion

		#region Public Static Properties

		#region IsThreadSkinned

		/// <summary>
		/// Determines whether the current thread is skinned.
		/// </summary>
		[Description("Determines if the current thread is skinned.")]
		public static bool IsThreadSkinned
		{
			get
			{				
				LocalDataStoreSlot slot = Thread.GetNamedDataSlot("TelsaNex");
				
				object value = Thread.GetData(slot);
				
				return(value != null && (int)value != 0);
			}
		}

		#endregion

		#endregion

		#region Internal Static Properties

		/// <summary>
		/// Returns the current skin context.
		/// </summary>
		internal static SkinContext CurrentContext
		{
			get { return _context; }
		}
		
		#endregion
	}
}
