/*
 * Declares managed bindings for a COM scanner control: the dispatch interface _DScanner for its
 * methods, the outgoing event interface _DScannerEvents, and the coclass ScannerClass through
 * which both are reached. Adding a BarcodeArrive handler on the provider finds the source's
 * connection point on first use, advises a new sink helper for that handler and keeps the helper,
 * with its cookie, in a list. The COM object then calls the helper's BarcodeArrive, which forwards
 * to the stored delegate. Removing the last handler, or finalizing, unadvises and releases the
 * connection point, so a later add starts again through Init.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SCANNERLib 
{
	/// <summary>
	/// The event carries no data, so the barcode itself is not passed to the handler.
	/// </summary>
	[ComVisible(false)]
	public delegate void _DScannerEvents_BarcodeArriveEventHandler();

	/// <summary>
	/// Sink object handed to Advise; with ClassInterfaceType.None, COM reaches it only through
	/// _DScannerEvents.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _DScannerEvents_SinkHelper : _DScannerEvents
	{
		/// <summary>
		/// Cookie returned by Advise, needed later to Unadvise exactly this sink.
		/// </summary>
		public int m_dwCookie;
		/// <summary>
		/// Each helper forwards to exactly one handler.
		/// </summary>
		public _DScannerEvents_BarcodeArriveEventHandler m_BarcodeArriveDelegate;

		internal _DScannerEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_BarcodeArriveDelegate = null;
		}

		/// <summary>
		/// Called by the COM source; with no delegate set, the call does nothing.
		/// </summary>
		public void BarcodeArrive() 
		{ 
			if (m_BarcodeArriveDelegate != null) m_BarcodeArriveDelegate(); 
		}
	}

	internal sealed partial class _DScannerEvents_EventProvider : _DScannerEvents_Event, IDisposable
	{
		/// <summary>
		/// Set in the constructor by a cast, so an object that is not a connection point container
		/// fails there with InvalidCastException.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// One helper per added handler, in add order; null before the first add and after the last
		/// removal.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means no connection; add calls Init to obtain one.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point by the event interface's IID and starts an empty helper
		/// list.
		/// </summary>
		private void Init()
		{
			Guid iid = typeof(_DScannerEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public event _DScannerEvents_BarcodeArriveEventHandler BarcodeArrive
		{
			add
			{
				// Locking on the provider serializes add, remove and finalizer cleanup over the
				// shared list and connection point.
				lock(this)
				{
					if (m_ConnectionPoint == null) Init();

					_DScannerEvents_SinkHelper helper = new _DScannerEvents_SinkHelper();

					int cookie = 0;
					// Advise runs before the helper is listed, so if it throws, nothing is
					// recorded.
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_BarcodeArriveDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}
			remove
			{
				lock(this)
				{
					if (m_aEventSinkHelpers == null) return;
					int cnt = m_aEventSinkHelpers.Count;
					// Only the first helper whose delegate equals value is removed, so a handler
					// added twice needs two removes.
					for (int i = 0; i < cnt; i++) 
					{
						_DScannerEvents_SinkHelper helper = (_DScannerEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (helper.m_BarcodeArriveDelegate != null && helper.m_BarcodeArriveDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							// cnt is the count before removal: with 2, one helper stays and the
							// connection is kept; with 1, the connection point is released and
							// both fields reset.
							if (cnt > 1) break;
							System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
							break;
						}
					}
				}
			}
		}
    
		/// <summary>
		/// Only stores the container; nothing connects until the first add.
		/// </summary>
		public _DScannerEvents_EventProvider(object obj)
		{
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)obj; 
		}

		/// <summary>
		/// Runs the finalizer's cleanup through reflection, then suppresses finalization so it does
		/// not run a second time.
		/// </summary>
		public void Dispose()
		{
			MethodInfo finalize = GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic);
			if (finalize != null) finalize.Invoke(this, null);
			System.GC.SuppressFinalize(this); 
		}

		~_DScannerEvents_EventProvider()
		{
			// Unadvises every sink still advised and releases the connection point, as the last
			// remove does. An exception here would end the process, so it is dropped.
			try
			{
				lock(this)
				{
					if (m_ConnectionPoint == null) return;
					foreach (_DScannerEvents_SinkHelper helper in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(helper.m_dwCookie);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Routes events declared on this interface through _DScannerEvents_EventProvider.
	/// </summary>
	[ComEventInterface(typeof(_DScannerEvents), typeof(_DScannerEvents_EventProvider))]
	[ComVisible(false)]
	public interface _DScannerEvents_Event
	{
		event _DScannerEvents_BarcodeArriveEventHandler BarcodeArrive;
	}

	/// <summary>
	/// Members are invoked through IDispatch by their DispId.
	/// </summary>
	[ComImport]
	[Guid("3B8BE33F-4925-46E4-AF21-1592DB4CAB28")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DScanner
	{
		[DispId(1)]
		void Close();
		
		[DispId(2)]
		int GetItemLength(short iItemIndex);
		
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetItemContent(short iItemIndex, int iItemLength);
		
		[DispId(4)]
		int GetErrorCode();
		
		[DispId(5)]
		bool Open(short iPortNumber);
		
		[DispId(6)]
		short GetPortNumber();

		[DispId(7)]
		void SetAttribute([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strKey, [MarshalAs(UnmanagedType.BStr)] string strAttribute, [MarshalAs(UnmanagedType.BStr)] string strValue);
	}


	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("36B9C775-F1E8-43EC-8931-7AA85309F16C")]
	public interface _DScannerEvents
	{
		[DispId(1)]
		void BarcodeArrive();
	}

	/// <summary>
	/// The CoClass attribute makes new Scanner() create a ScannerClass.
	/// </summary>
	[ComImport]
	[Guid("3B8BE33F-4925-46E4-AF21-1592DB4CAB28")]
	[CoClass(typeof(ScannerClass))]
	public interface Scanner : _DScanner, _DScannerEvents_Event
	{
	}

	/// <summary>
	/// Extern members have no managed body; the runtime forwards each call to the COM object.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("SCANNERLib._DScannerEvents\0\0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), Guid("79ECFF0B-2236-4A9F-839E-553AAF38E0D5")]
	[ComImport]
	public class ScannerClass : _DScanner, Scanner, _DScannerEvents_Event
	{
		// Métodos
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void Close();
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern int GetItemLength(short iItemIndex);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetItemContent(short iItemIndex, int iItemLength);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern int GetErrorCode();
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(5)]
		public virtual extern bool Open(short iPortNumber);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(6)]
		public virtual extern short GetPortNumber();
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern void SetAttribute([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strKey, [MarshalAs(UnmanagedType.BStr)] string strAttribute, [MarshalAs(UnmanagedType.BStr)] string strValue);
		public virtual extern event _DScannerEvents_BarcodeArriveEventHandler BarcodeArrive;
	}
}
