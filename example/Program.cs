/*
 * Hooks a sample object into the settings panel. It adds a Point-to-string conversion and its
 * inverse, registers one SampleSettings instance with the shared SettingsManager, and runs a
 * PropertiesForm until it is closed. It then prints every public property so that edits made in
 * the form show on the console.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Torrimex.Toolkit.SettingsPanel;

namespace Example
{
	public enum Quality { Low, Medium, High }

	public class SampleSettings
	{
		[Setting] public int Width { get; set; } = 640;
		[Setting] public double Scale { get; set; } = 1.5;
		[Setting] public bool Fullscreen { get; set; }
		[Setting] public Quality Quality { get; set; } = Quality.Medium;
		[Setting] public string Title { get; set; } = "Sample";
		[Setting] public string Version { get { return "1.0"; } }
		[Setting("Window")] public Point Position { get; set; } = new Point(10, 20);

		public override string ToString() { return "Sample"; }
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			SettingsManager.Instance.AddConversion(typeof(Point), typeof(string),
				obj => ((Point)obj).X + ";" + ((Point)obj).Y);
			SettingsManager.Instance.AddConversion(typeof(string), typeof(Point), obj =>
			{
				string[] xy = ((string)obj).Split(';');
				// Text "10;20" splits into two parts and parses back to Point(10, 20); text with
				// no ';' gives one part, so xy[1] throws.
				return new Point(int.Parse(xy[0]), int.Parse(xy[1]));
			});
			SampleSettings settings = new SampleSettings();
			SettingsManager.Instance.Register(settings);

			Application.Run(new PropertiesForm());

			foreach (PropertyInfo p in typeof(SampleSettings).GetProperties())
				Console.WriteLine(p.Name + " = " + p.GetValue(settings, null));
		}
	}
}
