/*
 * Hosts the fingerprint enrollment ActiveX control in Windows Forms and turns its COM events into
 * .NET events. When AxHost asks for an event sink, CreateSink builds an
 * AxDPFPEnrollmentControlEventMulticaster around this control and connects it to the control's
 * event interface. The multicaster then calls the internal RaiseOnOn methods, and each of those
 * invokes the matching public event. DetachSink undoes the connection through the cookie that
 * CreateSink kept. Each event carries its COM parameters in a small argument class, and the reader
 * events that take a serial number and a finger share one abstract base.
 */
using System;
using System.Windows.Forms;
namespace AxDPFPCtlXLib
{
	/// <summary>
	/// Windows Forms host of the fingerprint enrollment ActiveX control. The control's COM events
	/// reach this class through AxDPFPEnrollmentControlEventMulticaster and are raised as .NET
	/// events with the control as sender.
	/// </summary>
	public class AxDPFPEnrollmentControl : AxHost
	{

		/// <summary>
		/// The object the connection point calls; it is kept in a field next to the cookie.
		/// </summary>
		private AxDPFPEnrollmentControlEventMulticaster eventMulticaster;
		/// <summary>
		/// Set only when the connection succeeds, and used by DetachSink to disconnect. If
		/// CreateSink failed, it stays null and the exception from DetachSink's call is caught
		/// there.
		/// </summary>
		private AxHost.ConnectionPointCookie cookie;

		/// <summary>
		/// AxHost identifies the ActiveX control by a CLSID string, read here from the Guid
		/// attribute of DPFPEnrollmentControlClass, so the CLSID follows whatever Guid that class
		/// declares.
		/// </summary>
		public AxDPFPEnrollmentControl() : base(typeof(DPFPCtlXLib.DPFPEnrollmentControlClass).GUID.ToString())
		{
		}

		/// <summary>
		/// There is one public event per method of _IDPFPEnrollmentControlEvents, and subscribers
		/// receive the control as sender along with the matching argument object.
		/// </summary>
		public event _IDPFPEnrollmentControlEvents_OnDeleteEventHandler OnDelete;
		public event _IDPFPEnrollmentControlEvents_OnEnrollEventHandler OnEnroll;
		public event _IDPFPEnrollmentControlEvents_OnFingerTouchEventHandler OnFingerTouch;
		public event _IDPFPEnrollmentControlEvents_OnFingerRemoveEventHandler OnFingerRemove;
		public event _IDPFPEnrollmentControlEvents_OnCompleteEventHandler OnComplete;
		public event _IDPFPEnrollmentControlEvents_OnReaderConnectEventHandler OnReaderConnect;
		public event _IDPFPEnrollmentControlEvents_OnReaderDisconnectEventHandler OnReaderDisconnect;
		public event _IDPFPEnrollmentControlEvents_OnSampleQualityEventHandler OnSampleQuality;
		public event _IDPFPEnrollmentControlEvents_OnStartEnrollEventHandler OnStartEnroll;
		public event _IDPFPEnrollmentControlEvents_OnCancelEnrollEventHandler OnCancelEnroll;

		/// <summary>
		/// The multicaster must exist before the cookie, because the cookie connects that object to
		/// the OCX's connection point for _IDPFPEnrollmentControlEvents. Any failure is swallowed,
		/// and the control then raises no COM-driven events.
		/// </summary>
		protected override void CreateSink()
		{
			try
			{
				this.eventMulticaster = new AxDPFPEnrollmentControlEventMulticaster(this);
				this.cookie = new AxHost.ConnectionPointCookie(this.GetOcx(), this.eventMulticaster, typeof(DPFPCtlXLib._IDPFPEnrollmentControlEvents));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Failures are swallowed so that teardown continues, including the case where the cookie
		/// was never set.
		/// </summary>
		protected override void DetachSink()
		{
			try
			{
				this.cookie.Disconnect();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The multicaster calls these methods, one per event. The null-conditional invoke drops an
		/// event that has no subscribers, and sender is passed through as given.
		/// </summary>
		internal void RaiseOnOnDelete(object sender, _IDPFPEnrollmentControlEvents_OnDeleteEvent e) { OnDelete?.Invoke(sender, e); }
		internal void RaiseOnOnEnroll(object sender, _IDPFPEnrollmentControlEvents_OnEnrollEvent e) { OnEnroll?.Invoke(sender, e); }
		internal void RaiseOnOnFingerTouch(object sender, _IDPFPEnrollmentControlEvents_OnFingerTouchEvent e) { OnFingerTouch?.Invoke(sender, e); }
		internal void RaiseOnOnFingerRemove(object sender, _IDPFPEnrollmentControlEvents_OnFingerRemoveEvent e) { OnFingerRemove?.Invoke(sender, e); }
		internal void RaiseOnOnComplete(object sender, _IDPFPEnrollmentControlEvents_OnCompleteEvent e) { OnComplete?.Invoke(sender, e); }
		internal void RaiseOnOnReaderConnect(object sender, _IDPFPEnrollmentControlEvents_OnReaderConnectEvent e) { OnReaderConnect?.Invoke(sender, e); }
		internal void RaiseOnOnReaderDisconnect(object sender, _IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent e) { OnReaderDisconnect?.Invoke(sender, e); }
		internal void RaiseOnOnSampleQuality(object sender, _IDPFPEnrollmentControlEvents_OnSampleQualityEvent e) { OnSampleQuality?.Invoke(sender, e); }
		internal void RaiseOnOnStartEnroll(object sender, _IDPFPEnrollmentControlEvents_OnStartEnrollEvent e) { OnStartEnroll?.Invoke(sender, e); }
		internal void RaiseOnOnCancelEnroll(object sender, _IDPFPEnrollmentControlEvents_OnCancelEnrollEvent e) { OnCancelEnroll?.Invoke(sender, e); }
	}

	/// <summary>
	/// Arguments of each event, stored unchanged in public fields named as the COM parameters.
	/// </summary>
	public class _IDPFPEnrollmentControlEvents_OnDeleteEvent
	{
		/// <summary>
		/// Values are stored as received. Object-typed values such as status and template are kept
		/// by reference, so a handler sees the same instance the source sent.
		/// </summary>
		public int lFingerMask;
		public object pStatus;
		public _IDPFPEnrollmentControlEvents_OnDeleteEvent(int lFingerMask, object pStatus) { this.lFingerMask = lFingerMask; this.pStatus = pStatus; }
	}

	public class _IDPFPEnrollmentControlEvents_OnEnrollEvent
	{
		public int lFingerMask;
		public object pTemplate;
		public object pStatus;
		public _IDPFPEnrollmentControlEvents_OnEnrollEvent(int lFingerMask, object pTemplate, object pStatus) { this.lFingerMask = lFingerMask; this.pTemplate = pTemplate; this.pStatus = pStatus; }
	}

	/// <summary>
	/// Sample quality takes a third parameter, so it is its own class and does not derive from the
	/// shared reader base.
	/// </summary>
	public class _IDPFPEnrollmentControlEvents_OnSampleQualityEvent
	{
		public string pSerialNumber;
		public int lEnrolledFinger;
		public int lSampleQuality;
		public _IDPFPEnrollmentControlEvents_OnSampleQualityEvent(string pSerialNumber, int lEnrolledFinger, int lSampleQuality) { this.pSerialNumber = pSerialNumber; this.lEnrolledFinger = lEnrolledFinger; this.lSampleQuality = lSampleQuality; }
	}

	/// <summary>
	/// The reader events that carry a serial number and a finger share these fields.
	/// </summary>
	public abstract class _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		/// <summary>
		/// These are public, mutable fields, and every handler of one event gets the same instance,
		/// so a change made by one handler is seen by the handlers after it.
		/// </summary>
		public string pSerialNumber;
		public int lEnrolledFinger;
		/// <summary>
		/// The constructor is protected, so only the derived event classes can build on this base.
		/// </summary>
		protected _IDPFPEnrollmentControlEvents_ReaderEvent(string pSerialNumber, int lEnrolledFinger) { this.pSerialNumber = pSerialNumber; this.lEnrolledFinger = lEnrolledFinger; }
	}

	/// <summary>
	/// The subclasses add no members. Each event gets its own argument type while sharing the two
	/// fields.
	/// </summary>
	public class _IDPFPEnrollmentControlEvents_OnFingerTouchEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnFingerTouchEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnFingerRemoveEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnFingerRemoveEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnCompleteEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnCompleteEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnReaderConnectEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnReaderConnectEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnStartEnrollEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnStartEnrollEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	public class _IDPFPEnrollmentControlEvents_OnCancelEnrollEvent : _IDPFPEnrollmentControlEvents_ReaderEvent
	{
		public _IDPFPEnrollmentControlEvents_OnCancelEnrollEvent(string pSerialNumber, int lEnrolledFinger) : base(pSerialNumber, lEnrolledFinger) { }
	}

	/// <summary>
	/// Argument of the verification control's OnComplete handler; nothing here raises it.
	/// </summary>
	public class _IDPFPVerificationControlEvents_OnCompleteEvent
	{
	}
}
