/*
 * Starts a Python script as a local SOAP server, stores its URL in the registry setting the
 * bootstrapper reads, and parses the reports the script appends to a temporary file as one JSON
 * object per line; Dispose stops the script and deletes that file.
 */
namespace Velmetor.Tests
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Web.Script.Serialization;

	using Velmetor.Bootstrapper.Registry;

	/// <summary>
	/// Runs the web service stand-in of stubs/webservice on a free port and points the
	/// WebServiceUrl setting at it.
	/// </summary>
	internal sealed class StubWebService : IDisposable
	{
		private readonly Process _server;

		private readonly string _reportsFile = Path.GetTempFileName();

		public StubWebService()
		{
			// Binding to port 0 lets the system choose a free port; the listener is stopped at
			// once so that the script can bind that port itself.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			// The script is found by going up four folders from the test output folder.
			var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/webservice/server.py");
			_server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{_reportsFile}\"") { UseShellExecute = false, RedirectStandardOutput = true });
			// The constructor blocks here until the script writes its first line of output, and
			// only then sets the URL.
			_server.StandardOutput.ReadLine();
			SetSetting("WebServiceUrl", $"http://127.0.0.1:{port}/WebService.asmx");
		}

		public static void SetSetting(string name, object value)
		{
			using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(SettingsClass.KeyPath))
			{
				// The key is created under LocalMachine if it is missing, so the tests need rights
				// to write there.
				key.SetValue(name, value);
			}
		}

		/// <summary>The request of each report received, by operation name.</summary>
		public Dictionary<string, Dictionary<string, object>> Reports()
		{
			var serializer = new JavaScriptSerializer();
			// Each line's operation name becomes the key and its nested request object the value;
			// two lines for the same operation make ToDictionary throw.
			return File.ReadAllLines(_reportsFile)
				.Select(line => (Dictionary<string, object>)serializer.DeserializeObject(line))
				.ToDictionary(report => (string)report["operation"], report => (Dictionary<string, object>)((Dictionary<string, object>)report["request"])["request"]);
		}

		public static IEnumerable<Dictionary<string, object>> Files(Dictionary<string, object> request)
		{
			// The file list sits under EngineFiles as a FileDefinition entry holding an array,
			// with one dictionary per file.
			return ((IEnumerable)((Dictionary<string, object>)request["EngineFiles"])["FileDefinition"]).Cast<Dictionary<string, object>>();
		}

		public void Dispose()
		{
			_server.Kill();
			// WaitForExit returns only after the process has ended, so the next test does not find
			// the old server still answering.
			_server.WaitForExit();
			File.Delete(_reportsFile);
		}
	}
}
