using System;
using AxSCANNERLib;
using ScannerStub;

namespace Example
{
	/// <summary>
	/// Opens the port given as the first argument and prints every item of each read. Each line of
	/// standard input is one read of the stand-in control, its items separated by spaces.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			AxScanner scanner = new AxScanner();
			ScannerControl control = new ScannerControl();
			control.AttachTo(scanner);
			scanner.BarcodeArrive += (sender, e) =>
			{
				AxScanner source = (AxScanner)sender;
				for (short i = 0; source.GetItemLength(i) > 0; i++)
				{
					Console.WriteLine("Item " + i + ": " + source.GetItemContent(i, source.GetItemLength(i)));
				}
			};
			if (!scanner.Open(short.Parse(args[0])))
			{
				Console.WriteLine("Open failed, error code " + scanner.GetErrorCode());
				return 1;
			}
			Console.WriteLine("Port " + scanner.GetPortNumber());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				control.Scan(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}
			scanner.Close();
			return 0;
		}
	}
}
