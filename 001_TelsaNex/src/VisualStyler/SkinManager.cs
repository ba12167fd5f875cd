/*
 * Keeps one skin context per UI thread. CreateContext builds it once per thread (trying again
 * after a failed build) and marks the thread in a named thread-local slot, and ShutdownContext or
 * the thread's exit handler clears both. Handlers registered in the
 * static constructor dispose the context when the domain unloads, the process exits or a
 * message-loop thread exits. The context and thread id are thread-static, so every method,
 * including the handlers, sees only the running thread's values, while one shared lock serialises
 * all of them.
 */
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Windows.Forms;
using TelsaNex.UI;
using TelsaNex.VisualStyler.Interop;

namespace TelsaNex.VisualStyler
{
	internal sealed class SkinManager
	{
		private const int VISUALSTYLER_CONTEXT_ID		= 0x4710099F;

		[ThreadStatic]
		private static SkinContext _context				= null;
		[ThreadStatic]
		private static int _threadID					= 0;

		private static readonly object _synchObject;

		#region Constructor/Destructor
		static SkinManager()
		{
			_synchObject								= new object();

			// Disables window ghosting.
			if(Platform.IsWinXPPlus)
			{
				NativeMethods.DisableProcessWindowsGhosting();
			}

			// An application generates these events when the runtime shuts down.
			AppDomain.CurrentDomain.DomainUnload		+= new EventHandler(SkinManager_ProcessExit);
			AppDomain.CurrentDomain.ProcessExit			+= new EventHandler(SkinManager_ProcessExit);
			// Raised when a thread is about to exit.
			Application.ThreadExit						+= new EventHandler(SkinManager_ThreadExit);
		}
		#endregion

		#region Public methods
		internal static SkinContext CreateContext(SkinMode mode)
		{
			lock(_synchObject)
			{
				if(_context == null)
				{
					LocalDataStoreSlot slotContext	= Thread.GetNamedDataSlot("TelsaNex");
					object objContext				= Thread.GetData(slotContext);
					if(objContext == null)
					{
						// The slot marker is written before creation is tried and cleared again if
						// creation fails, so a later call on this thread tries again.
						Thread.SetData(slotContext, VISUALSTYLER_CONTEXT_ID);
						_threadID					= Thread.CurrentThread.ManagedThreadId;

						try
						{
							if(Platform.IsWin2000Plus == false)
							{
								throw new PlatformNotSupportedException("VisualStyler.Net does not support the current platform.");
							}

							_context				= new SkinContext(mode);
						}
						catch(PlatformNotSupportedException platEx)
						{
							// Failures are shown in a message box rather than thrown, and the
							// method then returns null.
							MessageBox.Show(platEx.Message, "TelsaNex");
						}
						catch(Exception ex)
						{
							string message			= String.Format("Unable to create a skin context, ({0})", ex.Message);
							MessageBox.Show(message, "TelsaNex");
						}

						if(_context == null)
						{
							Thread.SetData(slotContext, null);
							_threadID				= 0;
						}
					}
				}
			}
			return _context;
		}
		internal static void ShutdownContext()
		{
			lock(_synchObject)
			{
				if(_context != null)
				{
					LocalDataStoreSlot slotContext	= Thread.GetNamedDataSlot("TelsaNex");
					Thread.SetData(slotContext, null);
					_threadID						= 0;

					// Shutdown passes true to Dispose, while the exit handlers pass false.
					_context.Dispose(true);

					_context						= null;
				}
			}
		}
		#endregion

		#region Event handlers
		[PrePrepareMethod]
		private static void SkinManager_ProcessExit(object sender, EventArgs e)
		{
			lock(_synchObject)
			{
				if(_context != null)
				{
					_context.Dispose(false);
					_context						= null;
				}
			}
		}

		[PrePrepareMethod]
		private static void SkinManager_ThreadExit(object sender, EventArgs e)
		{
			lock(_synchObject)
			{
				// Runs on the thread whose message loop is ending, and the id check limits
				// disposal to the thread that created its context.
				if(_context != null && Thread.CurrentThread != null && Thread.CurrentThread.ManagedThreadId == _threadID)
				{
					Thread.SetData(Thread.GetNamedDataSlot("TelsaNex"), null);
					_threadID						= 0;

					_context.Dispose(false);
					_context						= null;
				}
			}
		}
		#endregion

		#region Property accessors
		/// <summary>
		/// Returns a value indicating whether the current thread is skinned.
		/// </summary>
		[Description("Determines if the current thread is skinned.")]
		public static bool IsThreadSkinned
		{
			get
			{
				LocalDataStoreSlot slotContext	= Thread.GetNamedDataSlot("TelsaNex");
				object objValue					= Thread.GetData(slotContext);

				// True from the moment CreateContext marks the thread, and false again when
				// building the context failed, after the thread's exit handler or ShutdownContext.
				return (objValue != null && (int)objValue != 0);
			}
		}
		internal static SkinContext CurrentContext
		{
			get { return _context; }
		}
		#endregion
	}
}
