using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace JalviRel.DeviceInterface
{
	/// <summary>
	/// A device controller, as a host program loads, connects and drives it.
	/// </summary>
	public interface IDeviceController
	{
		string Name { get; }

		/// <summary>
		/// Longer Description of the Device.
		/// </summary>
		string Description { get; }

		object Settings { get; }

		/// <summary>
		/// The settings as text for the host to keep; null or empty means no settings.
		/// </summary>
		string SerialisedSettings { get; set; }

		ParameterCollection Parameters { get; }

		void Connect();

		void Disconnect();

		bool IsConnected { get; }

		event EventHandler NewValues;

		/// <summary>
		/// Event that is raised when the setpoint has been reached.
		/// </summary>
		event EventHandler SetPointReached;
	}

	/// <summary>
	/// A quantity that a device measures (its values) and drives to a set point.
	/// </summary>
	public class Parameter
	{
		/// <summary>
		/// Constructs a new <see cref="Parameter"/> over the device's own dictionary of values.
		/// </summary>
		public Parameter(string name, string units, double minimum, double maximum,
		                 Dictionary<string, double> values)
		{
			m_Name = name;
			m_Units = units;
			m_Minimum = minimum;
			m_Maximum = maximum;
			m_Values = values;
		}

		private string m_Name;
		public string Name
		{
			get { return m_Name; }
		}

		private string m_Units;
		public string Units
		{
			get { return m_Units; }
		}

		private double m_Minimum;
		public double Minimum
		{
			get { return m_Minimum; }
		}

		private double m_Maximum;
		public double Maximum
		{
			get { return m_Maximum; }
		}

		private Dictionary<string, double> m_Values;
		/// <summary>
		/// The current values, in the order they were added to the dictionary.
		/// </summary>
		public IList<double> Values
		{
			get { return new List<double>(m_Values.Values); }
		}

		private double m_SetPoint;
		/// <summary>
		/// The set point; a value outside Minimum..Maximum is refused.
		/// </summary>
		public double SetPoint
		{
			get { return m_SetPoint; }
			set
			{
				if (value < m_Minimum || value > m_Maximum)
					throw new ArgumentOutOfRangeException("SetPoint", value, m_Name + " set point must be from "
					                                      + m_Minimum + " to " + m_Maximum + " " + m_Units);
				m_SetPoint = value;
				m_IsAtSetPoint = false;
				OnSetPointChanged(EventArgs.Empty);
			}
		}

		private bool m_IsAtSetPoint;
		public bool IsAtSetPoint
		{
			get { return m_IsAtSetPoint; }
		}

		public void SetPointHasNowBeenReached()
		{
			m_IsAtSetPoint = true;
		}

		public event EventHandler SetPointChanged;

		protected void OnSetPointChanged(EventArgs e)
		{
			if (SetPointChanged != null)
				SetPointChanged(this, e);
		}
	}

	/// <summary>
	/// The parameters of a device, read-only for the host.
	/// </summary>
	public class ParameterCollection
		: ReadOnlyCollection<Parameter>
	{
		private ParameterCollection(IList<Parameter> list)
			: base(list)
		{
		}

		/// <summary>
		/// The parameters as the device itself adds them.
		/// </summary>
		public class EditableParameterCollection
			: Collection<Parameter>
		{
			public EditableParameterCollection()
			{
				m_ReadOnlyCollection = new ParameterCollection(Items);
			}

			private ParameterCollection m_ReadOnlyCollection;
			public ParameterCollection ReadOnlyCollection
			{
				get { return m_ReadOnlyCollection; }
			}
		}
	}

	/// <summary>
	/// The base of a device's settings, kept by the host as XML.
	/// </summary>
	public abstract class Settings
	{
		public static string Serialize(object settings)
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(settings.GetType()).Serialize(writer, settings);
				return writer.ToString();
			}
		}

		public static object Deserialize(Type type, string text)
		{
			using (StringReader reader = new StringReader(text))
				return new XmlSerializer(type).Deserialize(reader);
		}

		/// <summary>
		/// Raised before a setting is stored; a host may cancel the value.
		/// </summary>
		public event EventHandler<ValidatingSettingEventArgs> ValidatingSetting;

		protected void OnValidatingSetting(ValidatingSettingEventArgs e)
		{
			if (ValidatingSetting != null)
				ValidatingSetting(this, e);
		}

		public event PropertyChangedEventHandler SettingChanged;

		protected void OnSettingChanged(PropertyChangedEventArgs e)
		{
			if (SettingChanged != null)
				SettingChanged(this, e);
		}
	}

	public class ValidatingSettingEventArgs
		: CancelEventArgs
	{
		public ValidatingSettingEventArgs(string propertyName, object value)
		{
			m_PropertyName = propertyName;
			m_Value = value;
		}

		private string m_PropertyName;
		public string PropertyName
		{
			get { return m_PropertyName; }
		}

		private object m_Value;
		public object Value
		{
			get { return m_Value; }
		}
	}

	/// <summary>
	/// An error whose message is meant for the user.
	/// </summary>
	public class DeviceUserMsgException
		: Exception
	{
	}

	/// <summary>
	/// An error of the device or its communications.
	/// </summary>
	public class DeviceErrorException
		: Exception
	{
		public DeviceErrorException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
