/*
 * Each test gets its own host and control, joined in the constructor, because xUnit builds a new
 * instance of the class for every test. Calls go in through the AxScanner host and are checked
 * against the control's state. Reads go the other way, from Scan on the control through the sink
 * advised by AttachTo to the host's BarcodeArrive handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AxSCANNERLib;
using ScannerStub;
using Xunit;

namespace Tests
{
	public class AxScannerTests
	{
		private readonly AxScanner scanner = new AxScanner();
		private readonly ScannerControl control = new ScannerControl();

		public AxScannerTests()
		{
			control.AttachTo(scanner);
		}

		[Fact]
		public void CallWithoutControlThrowsInvalidActiveXState()
		{
			// This host was never given to AttachTo, so it has no control, and the call is
			// expected to throw.
			Assert.Throws<AxHost.InvalidActiveXStateException>(() => new AxScanner().Open(3));
		}

		[Fact]
		public void OpenGivesPortAndCloseClosesIt()
		{
			Assert.True(scanner.Open(3));
			Assert.Equal(3, scanner.GetPortNumber());
			scanner.Close();
			Assert.Equal(0, scanner.GetPortNumber());
		}

		[Fact]
		public void FailedOpenSetsErrorCode()
		{
			// Open rejects any port below 1, so port 0 fails and sets error code 1.
			Assert.False(scanner.Open(0));
			Assert.NotEqual(0, scanner.GetErrorCode());
		}

		[Fact]
		public void ReadReachesHandlerWithItsItems()
		{
			object from = null;
			List<string> read = new List<string>();
			scanner.BarcodeArrive += (sender, e) =>
			{
				from = sender;
				// GetItemLength gives 0 past the last item, so two items stop the loop at i = 2;
				// an empty item would end it as well.
				for (short i = 0; scanner.GetItemLength(i) > 0; i++)
				{
					read.Add(scanner.GetItemContent(i, scanner.GetItemLength(i)));
				}
			};
			scanner.Open(3);
			control.Scan("4006381333931", "ABC-1");
			// The sender is the host, not the control.
			Assert.Same(scanner, from);
			Assert.Equal(new[] { "4006381333931", "ABC-1" }, read);
		}

		[Fact]
		public void SetAttributeReachesControl()
		{
			scanner.SetAttribute("Reader", "Prefix", "Value", "]C1");
			Assert.Equal("]C1", control.Attributes[Tuple.Create("Reader", "Prefix", "Value")]);
		}

		[Fact]
		public void RemovedHandlerIsNotCalled()
		{
			int calls = 0;
			EventHandler handler = (sender, e) => calls++;
			scanner.BarcodeArrive += handler;
			scanner.BarcodeArrive -= handler;
			// The sink advised by AttachTo still gets this read, but no handler is left to call.
			control.Scan("1");
			Assert.Equal(0, calls);
		}
	}
}
