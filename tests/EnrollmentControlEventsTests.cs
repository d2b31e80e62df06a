/*
 * Checks that an event sent to a multicaster built on a control reaches that control's OnEnroll
 * subscriber. The control must arrive as sender, and the arguments must arrive unchanged, with the
 * template as the same instance.
 */
using AxDPFPCtlXLib;
using Xunit;

namespace Tests
{
	public class EnrollmentControlEventsTests
	{
		[Fact]
		public void ReaderEventReachesTheControlsSubscribersWithTheControlAsSender()
		{
			var control = new AxDPFPEnrollmentControl();
			object sender = null;
			_IDPFPEnrollmentControlEvents_OnEnrollEvent received = null;
			control.OnEnroll += (s, e) => { sender = s; received = e; };
			var template = new byte[] { 1, 2, 3 };

			new AxDPFPEnrollmentControlEventMulticaster(control).OnEnroll(32, template, "ok");

			Assert.Same(control, sender);
			Assert.Equal(32, received.lFingerMask);
			Assert.Same(template, received.pTemplate);
			Assert.Equal("ok", received.pStatus);
		}
	}
}
