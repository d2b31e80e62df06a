// Stand-in for DPFPCtlXLib, the interop assembly of the fingerprint reader's ActiveX type library,
// which no package registry serves and which needs the reader's device software. It holds only
// what AxDPFPCtlXLib uses: the enrollment control's event interface and its class, whose GUID is
// this stand-in's own. The real interop assembly replaces it as it is.
using System.Runtime.InteropServices;

namespace DPFPCtlXLib
{
    public interface _IDPFPEnrollmentControlEvents
    {
        void OnDelete(int lFingerMask, object pStatus);
        void OnEnroll(int lFingerMask, object pTemplate, object pStatus);
        void OnFingerTouch(string pSerialNumber, int lEnrolledFinger);
        void OnFingerRemove(string pSerialNumber, int lEnrolledFinger);
        void OnComplete(string pSerialNumber, int lEnrolledFinger);
        void OnReaderConnect(string pSerialNumber, int lEnrolledFinger);
        void OnReaderDisconnect(string pSerialNumber, int lEnrolledFinger);
        void OnSampleQuality(string pSerialNumber, int lEnrolledFinger, int lSampleQuality);
        void OnStartEnroll(string pSerialNumber, int lEnrolledFinger);
        void OnCancelEnroll(string pSerialNumber, int lEnrolledFinger);
    }

    [Guid("63858b1d-42c3-4584-a34d-85c98d53ddbf")]
    public class DPFPEnrollmentControlClass
    {
    }
}
