/*
 * Tests TestController through its public members, with ticks driven either by hand through a
 * subclass or by the controller's own timer after Connect. One test counts SetPointReached across
 * two set points, and another checks the set-point limits. Others round-trip settings XML and
 * watch NewValues stop after Disconnect.
 */
using System;
using System.Threading;
using JalviRel.DeviceInterface;
using JalviRel.DeviceInterface.TestController;
using Xunit;

public class TestControllerTests
{
	/// <summary>
	/// Ticks by hand, so nothing waits on the timer.
	/// </summary>
	class TickingController
		: TestController
	{
		/// <summary>
		/// Calls the inherited TimerTick directly with a null state, count times, on the test's own
		/// thread.
		/// </summary>
		public void Tick(int count)
		{
			for (int i = 0; i < count; i++)
				TimerTick(null);
		}
	}

	[Fact]
	public void TemperaturesFollowSetPointAndReachItOnce()
	{
		TickingController controller = new TickingController();
		Parameter temperature = controller.Parameters[0];
		int reached = 0;
		controller.SetPointReached += delegate { reached++; };
		temperature.SetPoint = 400;
		controller.Tick(1);
		Assert.Equal(300, temperature.Values[0], 9);
		Assert.Equal(310, temperature.Values[1], 9);
		controller.Tick(1);
		Assert.Equal(303, temperature.Values[0], 9);
		controller.Tick(200);
		Assert.InRange(temperature.Values[0], 399.5, 400.5);
		// Only one event is raised over 200 ticks near 400, so reaching is reported once per set
		// point, not on every tick.
		Assert.Equal(1, reached);
		temperature.SetPoint = 350;
		controller.Tick(200);
		// Assigning 350 clears IsAtSetPoint in the Parameter setter, which lets reaching the new
		// point raise the event again.
		Assert.Equal(2, reached);
	}

	[Fact]
	public void SetPointOutsideLimitsIsRefused()
	{
		Parameter temperature = new TestController().Parameters[0];
		Assert.Throws<ArgumentOutOfRangeException>(delegate { temperature.SetPoint = 700.1; });
		Assert.Throws<ArgumentOutOfRangeException>(delegate { temperature.SetPoint = 199.9; });
		// Both refused writes throw before assigning, so the starting set point of 300 is kept.
		Assert.Equal(300, temperature.SetPoint);
	}

	[Fact]
	public void SerialisedSettingsRoundTrip()
	{
		IDeviceController controller = new TestController();
		// A fresh controller reports an empty string rather than null.
		Assert.Equal("", controller.SerialisedSettings);
		Assert.Null(controller.Settings);
		string xml = Settings.Serialize(new TestSettings());
		controller.SerialisedSettings = xml;
		Assert.IsType<TestSettings>(controller.Settings);
		Assert.Equal(xml, controller.SerialisedSettings);
		controller.SerialisedSettings = "";
		Assert.Null(controller.Settings);
	}

	[Fact]
	public void ConnectTwiceThenDisconnectStopsTicking()
	{
		IDeviceController controller = new TestController();
		ManualResetEvent newValues = new ManualResetEvent(false);
		controller.NewValues += delegate { newValues.Set(); };
		controller.Connect();
		controller.Connect();
		Assert.True(newValues.WaitOne(5000));
		Assert.True(controller.IsConnected);
		// lets both first ticks, 1 ms after each Connect, finish
		Thread.Sleep(100);
		controller.Disconnect();
		Assert.False(controller.IsConnected);
		newValues.Reset();
		// After Disconnect, no further NewValues may arrive within 1.5 s.
		Assert.False(newValues.WaitOne(1500));
	}
}
