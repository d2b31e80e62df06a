using System;
using AxDPFPCtlXLib;

namespace Example
{
	/// <summary>
	/// Hosts an enrollment control and plays the part of the reader's COM event source: it calls
	/// the multicaster that CreateSink connects, and prints what each subscribed handler receives.
	/// The control is not shown on a form, so no ActiveX handle is needed.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			var control = new AxDPFPEnrollmentControl();
			control.OnReaderConnect += (s, e) => Print("OnReaderConnect", s == control, "pSerialNumber=" + e.pSerialNumber);
			control.OnFingerTouch += (s, e) => Print("OnFingerTouch", s == control, "pSerialNumber=" + e.pSerialNumber + " lEnrolledFinger=" + e.lEnrolledFinger);
			control.OnSampleQuality += (s, e) => Print("OnSampleQuality", s == control, "lSampleQuality=" + e.lSampleQuality);
			control.OnEnroll += (s, e) => Print("OnEnroll", s == control, "lFingerMask=" + e.lFingerMask + " pTemplate=" + e.pTemplate);
			control.OnReaderDisconnect += (s, e) => Print("OnReaderDisconnect", s == control, "pSerialNumber=" + e.pSerialNumber);

			var reader = new AxDPFPEnrollmentControlEventMulticaster(control);
			reader.OnReaderConnect("SN-0042", 0);
			reader.OnFingerTouch("SN-0042", 6);
			reader.OnSampleQuality("SN-0042", 6, 0);
			reader.OnEnroll(32, "template-bytes", null);
			reader.OnReaderDisconnect("SN-0042", 0);
		}

		private static void Print(string name, bool senderIsControl, string arguments)
		{
			Console.WriteLine(name + ": " + arguments + " (sender is the control: " + senderIsControl + ")");
		}
	}
}
