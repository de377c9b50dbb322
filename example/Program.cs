/*
 * Runs a TestController from the console, using its first parameter and any settings text kept in
 * settings.xml. A NewValues handler prints the two current values, and a SetPointReached handler
 * signals an AutoResetEvent. The loop applies each argument as a set point and connects on the
 * first accepted one. It then blocks on that event before taking the next argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JalviRel.DeviceInterface;
using JalviRel.DeviceInterface.TestController;

/// <summary>
/// Does the host program's part: loads the controller, keeps its settings in settings.xml,
/// sends each set point given on the command line and waits for it to be reached.
/// </summary>
class Program
{
	static void Main(string[] args)
	{
		IDeviceController controller = new TestController();
		Parameter parameter = controller.Parameters[0];
		Console.WriteLine(controller.Name + ": " + controller.Description);
		Console.WriteLine(parameter.Name + " in " + parameter.Units + ", from "
		                  + parameter.Minimum + " to " + parameter.Maximum);
		bool bHasSettingsFile = File.Exists("settings.xml");
		if (bHasSettingsFile)
		{
			controller.SerialisedSettings = File.ReadAllText("settings.xml");
			Console.WriteLine("Settings: " + (controller.Settings == null ? "none" : controller.Settings.GetType().Name));
		}

		AutoResetEvent setPointReached = new AutoResetEvent(false);
		controller.NewValues += delegate
		{
			IList<double> values = parameter.Values;
			Console.WriteLine("{0} {1:F2} {2:F2} {3}", parameter.Name, values[0], values[1], parameter.Units);
		};
		controller.SetPointReached += delegate { setPointReached.Set(); };
		foreach (string arg in args)
		{
			// Parsing uses the current culture, and a non-numeric argument throws FormatException,
			// which is not caught here.
			double setPoint = double.Parse(arg);
			try
			{
				lock (parameter)
					parameter.SetPoint = setPoint;
			}
			catch (ArgumentOutOfRangeException e)
			{
				Console.WriteLine(e.Message);
				// The setter throws before storing, so the previous set point stays and nothing is
				// awaited for this argument.
				continue;
			}
			Console.WriteLine("Set point " + setPoint + " " + parameter.Units);
			if (!controller.IsConnected)
				controller.Connect();
			setPointReached.WaitOne();
			Console.WriteLine("Reached " + setPoint + " " + parameter.Units);
		}
		controller.Disconnect();
		// Settings are written back only if the file existed at start, so a run without
		// settings.xml never creates it.
		if (bHasSettingsFile)
			File.WriteAllText("settings.xml", controller.SerialisedSettings);
	}
}
