/*
 * Sets the thread culture and the WPF element language to pt-BR, then keeps a single instance
 * running. If another process with the same name exists, it sends the first command-line argument
 * (or an empty string) as one line over the named pipe to that process and shuts down. Otherwise
 * it builds MainWindow and shows it only when the window's parsed parameters ask for it.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrintIntegrator.Properties;
using ERP_PrintIntegrator.Services;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace ERP_PrintIntegrator {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		private void Application_Startup(object sender, StartupEventArgs e) {
			Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			Process proc = Process.GetCurrentProcess();
			var process = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName && p.Id != proc.Id).FirstOrDefault();
			if (process != null) {
				var args = Environment.GetCommandLineArgs();
				var data = string.Empty;
				if (args.Length > 1) {
					data = args[1];
				}

				using (var client = new NamedPipeClientStream("PrintIntegratorPipeStream")) {
					if (!client.IsConnected) {
						// Waits up to 10000 ms for the running instance's pipe server; if nothing
						// accepts in time, Connect throws a TimeoutException.
						client.Connect(10000);
					}

					using (var writer = new StreamWriter(client)) {
						writer.WriteLine(data);
						writer.Flush();
					}
				}

				Application.Current.Shutdown();
				return;
			}

			var window = new MainWindow();
			if (window.mustShowWindow) {
				window.Show();
			}
		}
	}
}
