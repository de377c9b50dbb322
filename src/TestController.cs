using System;
using System.Collections.Generic;
using System.Threading;

namespace JalviRel.DeviceInterface.TestController
{
	/// <summary>
	/// This implements the TestController.
	/// </summary>
	public class TestController
		: IDeviceController
	{
		#region Constructor/Destructor

		/// <summary>
		/// Constructs a new <see cref="TestController"/>
		/// </summary>
		public TestController()
		{
			m_Parameters = new ParameterCollection.EditableParameterCollection(); 

			TemperatureValues = new Dictionary<string, double>();
			// Both temperatures start at the initial 300 K set point, so no set point approach is
			// pending at start.
			TemperatureValues.Add("Sample", 300);
			TemperatureValues.Add("Control", 300);

			Parameter temperature = new Parameter("Temperature", "K", 200, 700, 
			                          TemperatureValues);
			temperature.SetPoint = 300;
			EditableParameters.Add(temperature);
			temperature.SetPointChanged +=
				new EventHandler(temperature_SetPointChanged);
		}

		#endregion

		#region IDeviceController Members

		private Dictionary<string, double> m_TemperatureValues;
		
		protected Dictionary<string, double> TemperatureValues
		{
			get { return m_TemperatureValues; }
			set { m_TemperatureValues = value; }
		}


		public string Name
		{
			get { return "Test Controller"; }
		}


		/// <summary>
		/// Longer Description of the Device.
		/// </summary>
		public string Description
		{
			get { return "For testing a temperature experiment without needing a temperature controller"; }
		}

		private TestSettings m_Settings;
		public object Settings
		{
			get { return m_Settings; }
		}

		public string SerialisedSettings
		{
			get
			{
				// With no settings, an empty string is returned, and the setter maps null or empty
				// back to no settings, so the two round-trip.
				if (m_Settings == null)
					return ("");
				else
					return global::JalviRel.DeviceInterface.Settings.Serialize(m_Settings);
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					m_Settings = null;
				else
					m_Settings = (TestSettings)global::JalviRel.DeviceInterface.Settings.Deserialize(typeof(TestSettings), value);
			}
		}

		private ParameterCollection.EditableParameterCollection m_Parameters;
		public ParameterCollection Parameters
		{
			get
			{
				if (m_Parameters == null)
					return null;
				else
					return m_Parameters.ReadOnlyCollection;
			}
		}

		protected ParameterCollection.EditableParameterCollection EditableParameters
		{
			get
			{
				return m_Parameters;
			}
		}

		public void Connect()
		{
			StopTimer();
			StartTimer();
			m_bIsConnected = true;
		}

		public void Disconnect()
		{
			StopTimer();
			m_bIsConnected = false;
		}


		bool m_bIsConnected;


		public bool IsConnected
		{
			get { return m_bIsConnected; }
		}



		public event EventHandler NewValues;

		protected void OnNewValues(EventArgs e)
		{
			if (NewValues != null)
				NewValues(this, e);
		}

		/// <summary>
		/// Event that is raised when the setpoint has been reached.
		/// </summary>
		public event EventHandler SetPointReached;

		protected void OnSetPointReached(EventArgs e)
		{
			if (SetPointReached != null)
				SetPointReached(this, e);
		}
		Timer m_commsTimer;
		/// <summary>
		/// Starts the Timer
		/// </summary>
		protected void StartTimer()
		{
			// The first tick comes after 1 ms and then every 1000 ms; callbacks run on thread-pool
			// threads, not the caller's.
			m_commsTimer = new Timer(new TimerCallback(TimerTick), null, 1, 1000);
		}

		/// <summary>
		/// Stops the Timer
		/// </summary>
		protected void StopTimer()
		{
			if (m_commsTimer != null)
			{
				m_commsTimer.Dispose();
				m_commsTimer = null;
			}
		}




		void temperature_SetPointChanged(object sender, EventArgs e)
		{
			try
			{
				Parameter parameter = sender as Parameter;
			}
			catch (DeviceUserMsgException e_user)
			{
				throw e_user;
			}
			catch (Exception e_comms)
			{
				throw new DeviceErrorException("Error changing Set Point : "
				                               + e_comms.Message, e_comms);
			}
		}


		protected void TimerTick(object stateInfo)
		{
			bool bSetPointReached = false;
			// Index 0 assumes the temperature parameter is the only one and was added first in the
			// constructor; adding another parameter ahead of it would make the tick drive the
			// wrong one.
			Parameter temperature = m_Parameters[0];
			double rate;
			// Locks on the parameter so a tick running on a thread-pool thread does not update
			// values while another thread holds the same parameter.
			lock (temperature)
			{
				// based on thermal conductivity, the difference between the
				// sample temperature is fairly slowly responding to the control
				// temperature.
				// The control temperature in turn responds to the control algorithm.
				// The time constants of the three processes are also different, and
				// certainly not simple.
				// Here we'll use some completely arbitrarily made up ones
				rate = 0.3; // sample temp responds rapidlyish to control temp
				// Values[0] is read as Sample and Values[1] as Control, following the dictionary's
				// insertion order. With sample 300, control 310 and rate 0.3, the sample moves to
				// 303.
				TemperatureValues["Sample"] = TemperatureValues["Sample"] +
					(rate * (temperature.Values[1] - temperature.Values[0]));
				rate = 0.1; // control temp converges onto the setpoint
				// With set point 400 and sample 300, control rises by 0.1 * 100 = 10 per tick. The
				// gap is measured to the sample, so control keeps moving until the sample itself
				// arrives.
				TemperatureValues["Control"] = TemperatureValues["Control"] +
					(rate * (temperature.SetPoint - temperature.Values[0]));

				// IsAtSetPoint keeps the event to one firing per approach, and 0.5 K is the
				// tolerance for counting the set point as reached.
				if (!temperature.IsAtSetPoint && Math.Abs(temperature.SetPoint - temperature.Values[0]) < 0.5)
				{
					temperature.SetPointHasNowBeenReached();
					bSetPointReached = true;
				}
			}
			// Events are raised after the lock is released, so handlers never run while it is
			// held.
			OnNewValues(EventArgs.Empty);
			if (bSetPointReached)
				OnSetPointReached(EventArgs.Empty);
		}
		#endregion
	}




	public class TestSettings
		: Settings
	{
		void BeforePropertySet(object value, string sPropertyName)
		{
			ValidatingSettingEventArgs eValidating = new ValidatingSettingEventArgs(sPropertyName, value);
			this.OnValidatingSetting(eValidating);
			// A cancelled validation throws before the value is stored.
			if (eValidating.Cancel)
				throw new ArgumentException("This value is not valid for this setting", sPropertyName);
		}

		void AfterPropertySet(string sPropertyName)
		{
			OnSettingChanged(new System.ComponentModel.PropertyChangedEventArgs(sPropertyName));
		}
	}
}
