/*
 * These tests build the runtime's event provider for _DScannerEvents_Event directly over the
 * control, without an AxScanner host. Handlers added to or removed from the provider should turn
 * into Advise and Unadvise calls on the control's connection point. The tests check this by
 * counting the calls to two handlers and by looking at the control's Sinks.
 */
using System;
using System.Runtime.InteropServices;
using SCANNERLib;
using ScannerStub;
using Xunit;

namespace Tests
{
	public class EventProviderTests
	{
		private readonly ScannerControl control = new ScannerControl();
		private readonly _DScannerEvents_Event provider;
		private int firstCalls, secondCalls;

		public EventProviderTests()
		{
			// As the runtime does when a caller subscribes to a Scanner's BarcodeArrive.
			ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)typeof(_DScannerEvents_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0];
			// The provider type comes from the interface's attribute, and the control is passed to
			// it as the source of events.
			provider = (_DScannerEvents_Event)Activator.CreateInstance(attribute.EventProvider, control);
		}

		private void First()
		{
			firstCalls++;
		}

		private void Second()
		{
			secondCalls++;
		}

		[Fact]
		public void BothHandlersGetReadUntilOneIsRemoved()
		{
			provider.BarcodeArrive += First;
			provider.BarcodeArrive += Second;
			control.Scan("1");
			provider.BarcodeArrive -= First;
			control.Scan("2");
			// First was removed before the second read, so it sees one read; Second sees both.
			Assert.Equal(1, firstCalls);
			Assert.Equal(2, secondCalls);
		}

		[Fact]
		public void RemovingHandlerNeverAddedChangesNothing()
		{
			provider.BarcodeArrive -= First;
			provider.BarcodeArrive += Second;
			provider.BarcodeArrive -= First;
			control.Scan("1");
			// Removing First, which was never added, must leave Second's sink as the only one.
			Assert.Single(control.Sinks);
			Assert.Equal(1, secondCalls);
		}

		[Fact]
		public void DisposeUnadvisesEverySink()
		{
			provider.BarcodeArrive += First;
			provider.BarcodeArrive += Second;
			((IDisposable)provider).Dispose();
			control.Scan("1");
			// Dispose is expected to unadvise both sinks, so the read reaches no handler.
			Assert.Empty(control.Sinks);
			Assert.Equal(0, firstCalls + secondCalls);
		}
	}
}
