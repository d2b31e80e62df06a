/*
 * Relays enrollment-control callbacks to the owning AxDPFPEnrollmentControl. Each callback in the
 * event-interface implementation packs its arguments into a matching event-argument object. It
 * then hands that object to the parent's RaiseOnOn... method, with the parent as sender. The
 * delegate types declared after the class give the handler signatures for those objects; one of
 * them takes the verification control's OnComplete object instead. The only state is the parent
 * reference set at construction, so a sink stays bound to one control.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace AxDPFPCtlXLib
{
	/// <summary>
	/// With no class interface generated, COM clients reach this class only through the events
	/// interface it implements.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxDPFPEnrollmentControlEventMulticaster : DPFPCtlXLib._IDPFPEnrollmentControlEvents
	{

		/// <summary>
		/// Every callback forwards to this control, which is set once in the constructor and never
		/// reassigned; a null parent would make each callback throw NullReferenceException.
		/// </summary>
		private AxDPFPEnrollmentControl parent;

		public AxDPFPEnrollmentControlEventMulticaster(AxDPFPEnrollmentControl parent)
		{
			this.parent = parent;
		}

		public virtual void OnDelete(int lFingerMask, object pStatus)
		{

			// Arguments pass through unchanged, and pStatus stays an untyped object, so any
			// conversion is left to the handler.
			_IDPFPEnrollmentControlEvents_OnDeleteEvent e = new _IDPFPEnrollmentControlEvents_OnDeleteEvent(lFingerMask, pStatus);

			// The parent is passed as sender, so handlers receive the control rather than this
			// sink.
			parent.RaiseOnOnDelete(parent, e);

		}

		public virtual void OnEnroll(int lFingerMask, object pTemplate, object pStatus)
		{

			// pTemplate and pStatus are object-typed and stored as they arrive, so the event
			// object holds whatever the callback supplied.
			_IDPFPEnrollmentControlEvents_OnEnrollEvent e = new _IDPFPEnrollmentControlEvents_OnEnrollEvent(lFingerMask, pTemplate, pStatus);

			parent.RaiseOnOnEnroll(parent, e);

		}

		public virtual void OnFingerTouch(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnFingerTouchEvent e = new _IDPFPEnrollmentControlEvents_OnFingerTouchEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnFingerTouch(parent, e);

		}

		public virtual void OnFingerRemove(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnFingerRemoveEvent e = new _IDPFPEnrollmentControlEvents_OnFingerRemoveEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnFingerRemove(parent, e);

		}

		public virtual void OnComplete(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnCompleteEvent e = new _IDPFPEnrollmentControlEvents_OnCompleteEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnComplete(parent, e);

		}

		public virtual void OnReaderConnect(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnReaderConnectEvent e = new _IDPFPEnrollmentControlEvents_OnReaderConnectEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnReaderConnect(parent, e);

		}

		public virtual void OnReaderDisconnect(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent e = new _IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnReaderDisconnect(parent, e);

		}

		/// <summary>
		/// Only this callback carries a third value, lSampleQuality, which is stored in the event
		/// object alongside pSerialNumber and lEnrolledFinger.
		/// </summary>
		public virtual void OnSampleQuality(string pSerialNumber, int lEnrolledFinger, int lSampleQuality)
		{

			_IDPFPEnrollmentControlEvents_OnSampleQualityEvent e = new _IDPFPEnrollmentControlEvents_OnSampleQualityEvent(pSerialNumber, lEnrolledFinger, lSampleQuality);

			parent.RaiseOnOnSampleQuality(parent, e);

		}

		public virtual void OnStartEnroll(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnStartEnrollEvent e = new _IDPFPEnrollmentControlEvents_OnStartEnrollEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnStartEnroll(parent, e);

		}

		/// <summary>
		/// Like the other callbacks, this one returns only after the parent's raise method does, so
		/// a slow handler delays whoever invoked the callback.
		/// </summary>
		public virtual void OnCancelEnroll(string pSerialNumber, int lEnrolledFinger)
		{

			_IDPFPEnrollmentControlEvents_OnCancelEnrollEvent e = new _IDPFPEnrollmentControlEvents_OnCancelEnrollEvent(pSerialNumber, lEnrolledFinger);

			parent.RaiseOnOnCancelEnroll(parent, e);

		}

	}

	/// <summary>
	/// This handler type takes the verification control's OnComplete event object, unlike the
	/// enrollment handler types that follow.
	/// </summary>
	public delegate void _IDPFPVerificationControlEvents_OnCompleteEventHandler(System.Object sender, _IDPFPVerificationControlEvents_OnCompleteEvent e);
	/// <summary>
	/// Each enrollment handler type pairs with one event-argument class built in the sink above;
	/// sender is typed as object, and the sink passes the parent control there.
	/// </summary>
	public delegate void _IDPFPEnrollmentControlEvents_OnDeleteEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnDeleteEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnEnrollEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnEnrollEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnFingerTouchEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnFingerTouchEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnFingerRemoveEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnFingerRemoveEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnCompleteEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnCompleteEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnReaderConnectEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnReaderConnectEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnReaderDisconnectEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnReaderDisconnectEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnSampleQualityEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnSampleQualityEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnStartEnrollEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnStartEnrollEvent e);
	public delegate void _IDPFPEnrollmentControlEvents_OnCancelEnrollEventHandler(System.Object sender, _IDPFPEnrollmentControlEvents_OnCancelEnrollEvent e);
}
