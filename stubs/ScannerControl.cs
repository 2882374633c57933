// Stand-in for the Scanner ActiveX control (a COM control that reads a barcode scanner on a serial
// port), which can't be had here: no COM, no device. It keeps the open port, the items of the last
// read and the attributes set, and raises BarcodeArrive on its advised sinks when Scan is called.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using AxSCANNERLib;
using SCANNERLib;

namespace ScannerStub
{
	public class ScannerControl : _DScanner, IConnectionPointContainer, IConnectionPoint
	{
		public readonly Dictionary<int, _DScannerEvents> Sinks = new Dictionary<int, _DScannerEvents>();
		public readonly Dictionary<Tuple<string, string, string>, string> Attributes = new Dictionary<Tuple<string, string, string>, string>();
		private int lastCookie;
		private short port;
		private int errorCode;
		private string[] items = new string[0];

		/// <summary>
		/// Does AxHost's part, which Mono lacks: keeps this control as the host's ocx and connects
		/// the host's event multicaster to this control's connection point.
		/// </summary>
		public void AttachTo(AxScanner host)
		{
			typeof(AxScanner).GetField("ocx", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(host, this);
			int cookie;
			Advise(new AxScannerEventMulticaster(host), out cookie);
		}

		/// <summary>
		/// One read of the scanner: keeps its items and tells every advised sink.
		/// </summary>
		public void Scan(params string[] items)
		{
			this.items = items;
			foreach (_DScannerEvents sink in Sinks.Values)
			{
				sink.BarcodeArrive();
			}
		}

		public void Close()
		{
			port = 0;
		}

		public int GetItemLength(short iItemIndex)
		{
			return iItemIndex < items.Length ? items[iItemIndex].Length : 0;
		}

		public string GetItemContent(short iItemIndex, int iItemLength)
		{
			return items[iItemIndex].Substring(0, iItemLength);
		}

		public int GetErrorCode()
		{
			return errorCode;
		}

		public bool Open(short iPortNumber)
		{
			if (iPortNumber < 1)
			{
				errorCode = 1;
				return false;
			}
			port = iPortNumber;
			errorCode = 0;
			return true;
		}

		public short GetPortNumber()
		{
			return port;
		}

		public void SetAttribute(string strPath, string strKey, string strAttribute, string strValue)
		{
			Attributes[Tuple.Create(strPath, strKey, strAttribute)] = strValue;
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			if (riid != typeof(_DScannerEvents).GUID) throw new COMException("No such connection point", unchecked((int)0x80040200));
			ppCP = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = ++lastCookie;
			Sinks.Add(pdwCookie, (_DScannerEvents)pUnkSink);
		}

		public void Unadvise(int dwCookie)
		{
			Sinks.Remove(dwCookie);
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(_DScannerEvents).GUID;
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			ppCPC = this;
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}
	}
}
