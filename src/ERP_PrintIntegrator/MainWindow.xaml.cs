/*
 * The window is both the settings and log UI and the dispatcher for print requests.
 * OnConstructWindow parses the request from the command line or from a pipe message. With no known
 * invoke type, or MustConfig set, it registers the custom protocol and Windows startup; otherwise
 * it checks that the saved printer is installed and runs Print. StartServer accepts one message
 * per pipe connection and then listens again. Combo box changes save through ConfigurationService
 * and start or update the ElranexService integration, and closing the window hides it to the tray
 * unless the process is elevated.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using ERP_PrintIntegrator.Enums;
using ERP_PrintIntegrator.Models;
using ERP_PrintIntegrator.Properties;
using ERP_PrintIntegrator.Services;
using ERP_PrintIntegrator.Services.Prints;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ZXing;
using ZXing.Common;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Ellipse = System.Windows.Shapes.Ellipse;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;

namespace ERP_PrintIntegrator
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The first entry is selected when no configuration has been saved yet.
		/// </summary>
		private readonly string[] Sizes = new string[] { "80 mm", "58 mm" };
		/// <summary>
		/// The tray icon is created once by OnConstructWindow, so later pipe requests reuse it;
		/// CloseApp and ReopenApp dispose it.
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyIcon = null;
		/// <summary>
		/// Set by CloseApp so that OnClosing exits the process instead of cancelling and hiding.
		/// </summary>
		private bool ClosingApp = false;
		/// <summary>
		/// App reads this after construction; it starts as Parameters.ShowWindow and is cleared
		/// when a print request goes ahead.
		/// </summary>
		public bool mustShowWindow = true;
		/// <summary>
		/// Read and replaced from the UI thread, the pipe thread and ElranexService callbacks;
		/// ClearParameters swaps in a fresh instance rather than editing this one.
		/// </summary>
		public InvokeParams Parameters = new InvokeParams();
		public MainWindow()
		{
			try
			{
				// Only queues work on the dispatcher at Background priority, so the status
				// controls already exist by the time it runs.
				SetElranexStatus(ElranexConnectionStatus.Disconnected);
				InitializeComponent();
				StartServer();
				OnConstructWindow(null);
				ElranexService.InitIntegrationAsync(SetConnectionStatus, RefreshLogs, ClearParameters);
			}
			catch (Exception ex)
			{
				// Any failure during construction is logged with a permission message; the user is
				// then offered a relaunch with elevation.
				LogsService.Write(ex, "Seu usuário não tem permissão para associar o Print Integrator com o Google Chrome, tente executar como administrador");
				RefreshLogs();
				ClearParameters();

				if (MessageBox.Show("Deseja reiniciar o aplicativo ERP Integração Impressora como Administrador?", "Alerta", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
				{
					// The relaunch carries the current Parameters, so a pending print request is
					// not lost.
					ReopenApp();
				}
			}
		}

		public void ClearParameters() {
			Parameters = new InvokeParams();
		}

		public void RefreshLogs()
		{
			// Marshals to the UI thread because callers include the pipe thread and service
			// callbacks; while the window is hidden nothing is reloaded, and MenuOpen reloads
			// through GetData.
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				if (Visibility == Visibility.Visible)
					GetLogs();
			}));
		}

		private static bool IsAdministrator()
		{
			var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
			var principal = new System.Security.Principal.WindowsPrincipal(identity);
			return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
		}

		private void OnConstructWindow(string args)
		{
			var arg = Environment.GetCommandLineArgs();
			// With a command-line argument, a pipe message in args takes precedence and arg[1] is
			// the fallback; without one, only args is used, which is null on the first
			// construction. Example: started with no arguments, then pipe message "X" gives
			// GetParams("X").
			Parameters = ParametersService.GetParams(arg.Length > 1 ? (args ?? arg[1]) : args);
			mustShowWindow = Parameters.ShowWindow;

			if (notifyIcon == null)
			{
				notifyIcon = new System.Windows.Forms.NotifyIcon()
				{
					Icon = new System.Drawing.Icon(
						(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf("\\") + 1)) + "printer.ico"
					),
					Visible = true
				};

				notifyIcon.DoubleClick +=
					delegate (object sender, EventArgs _args)
					{
						this.Show();
					};
				notifyIcon.MouseDown += NotifierMouseDown;

			}

			GetData();

			// An empty Type list or one holding only Unknown counts as no request. Example:
			// [Unknown] registers the protocol; [Nfce] with MustConfig false takes the print
			// branch.
			if (!Parameters.Type.Any(x => x != InvokeType.Unknown) || Parameters.MustConfig)
			{
				//Registers protocol
				RegisterProtocolService.Register(System.Windows.Forms.Application.ExecutablePath, AppSettingsService.CustomProtocolName, AppSettingsService.ChromeWhitelistProtocolPath);
				RegisterProtocolService.RegisterStartupWindows(System.Windows.Forms.Application.ExecutablePath);
			}
			else if(Parameters.Type.Any(x => x != InvokeType.Unknown)) {
				// When no installed printer is configured, nothing prints and mustShowWindow keeps
				// the parsed value.
				if (!InitializeApp()) return;

				if (mustShowWindow) {
					mustShowWindow = false;
				}

				// Runs on the caller's thread: the UI thread during the constructor, or the pool
				// thread when the request came through the pipe.
				Print();
			}
		}

		private bool InitializeApp()
		{
			//Will not print and needs to be configured
			if (MustConfigApp())
			{
				//will print but needs to be configured
				if (WillPrint())
				{
					// Shown only when a real request (user id and known type) would otherwise have
					// printed.
					MessageBox.Show("Por favor, selecione uma impressora para continuar", null, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
				}

				return false;
			}

			return true;
		}

		private void GetConfiguration()
		{
			Printers.ItemsSource = (new PrintOrderService()).GetInstalledPrinters();
			TagPrinters.ItemsSource = (new PrintOrderService()).GetInstalledPrinters();
			PrinterSizes.ItemsSource = Sizes;

			// With no saved configuration, only the size gets a default and both printer lists
			// stay unselected.
			var config = ConfigurationService.Get();
			if (config == null)
			{
				PrinterSizes.SelectedItem = Sizes.First();
				return;
			}

			// Setting SelectedItem to a value present in the list raises the SelectionChanged
			// handlers, which save the configuration again and may start the integration.
			Printers.SelectedItem = config.PrinterName;
			TagPrinters.SelectedItem = config.TagPrinterName;
			PrinterSizes.SelectedItem = config.PrintSize;

		}

		private void StartServer()
		{
			// Runs on a pool task and handles one client per server instance; the call at the end
			// queues a new task with a new server, so listening resumes after each connection.
			Task.Factory.StartNew(() =>
			{
				using (var server = new NamedPipeServerStream("PrintIntegratorPipeStream"))
				{
					// Blocks this pool thread until another instance connects.
					server.WaitForConnection();

					using (var reader = new StreamReader(server))
					{
						while (server.IsConnected)
						{
							// Only the first non-empty line is handled, because both paths below
							// break out; ReadLine returns null once the client closes.
							var data = reader.ReadLine();

							if (!string.IsNullOrEmpty(data))
							{
								try
								{
									// The whole request, including printing and any message box,
									// runs here on the pool thread.
									OnConstructWindow(data);
									break;
								}
								catch (Exception ex)
								{
									LogsService.Write(ex);
									RefreshLogs();
									ClearParameters();
									break;
								}
							}
						}
					}
				}

				StartServer();
			});
		}

		private void Print()
		{
			// Every copy goes through all types in order. Example: Copies 2 with Type [Nfce,
			// ProductTag] prints Nfce, ProductTag, Nfce, ProductTag; Copies 0 prints nothing.
			for (var i = 0; i < Parameters.Copies; i++) {
				foreach (var type in Parameters.Type) {
					switch (type) {
						// These four types share the order print service and identify the document
						// by SaleId.
						case InvokeType.Nfce:
						case InvokeType.Cfe:
						case InvokeType.SalesReceipt:
						case InvokeType.SimpleBudget:
							(new PrintOrderService()).Print(type, Parameters.UserId, Parameters.SaleId);
							break;
						case InvokeType.ProductTag:
							(new PrintProductTagService(type, Parameters.UserId, Parameters.TagId)).Print();
							break;
						case InvokeType.ExpeditionTag:
							(new PrintExpeditionTagService(Parameters.UserId, Parameters.SaleId)).Print();
							break;
						case InvokeType.PdvOperation:
							(new PrintOperationsPDV()).Print(type, Parameters.UserId, Parameters.PdvOperationId);
							break;
						case InvokeType.NfeSimplified:
							(new PrintInvoiceService()).Print(Parameters.UserId, Parameters.NfeId);
							break;
						case InvokeType.ExchangeCoupon:
							(new PrintExchangeCouponService()).Print(type, Parameters.UserId, Parameters.SaleId);
							break;
						// Unknown and any unlisted type are skipped.
						default:
							break;
					}
				}
			}

			RefreshLogs();
			// Resetting here makes WillPrint false, so OnClosing does not print the same request
			// again.
			ClearParameters();
		}

		private bool MustConfigApp()
		{
			var configs = ConfigurationService.Get();
			var printerExists = configs != null && PrinterExists(configs);

			// True when there is no configuration or the saved printer is not installed.
			return !printerExists;
		}

		private bool PrinterExists(PrintConfiguration config)
		{
			var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
			// Matching is by substring: a saved "HP" matches an installed "HP LaserJet". An empty
			// saved name never matches.
			return !string.IsNullOrEmpty(config.PrinterName) && printers.Any(x => x.Contains(config.PrinterName));
		}

		private void CloseApp()
		{
			ClosingApp = true;
			notifyIcon?.Dispose();
			Application.Current.Shutdown();
		}

		private void ReopenApp()
		{
			try
			{
				// UseShellExecute with the runas verb asks for elevation; if the prompt is
				// declined, Start throws Win32Exception, which is logged, and this instance keeps
				// running.
				Process.Start(new ProcessStartInfo()
				{
					FileName = System.Windows.Forms.Application.ExecutablePath,
					Arguments = ParametersService.GetParamsBase64(Parameters),
					UseShellExecute = true,
					Verb = "runas"
				});
			}
			catch (Win32Exception ex)
			{
				LogsService.Write(ex, "Falha ao reiniciar o aplicativo como Administrador");
				return;
			}

			// the new instance hands its request to a running one: this one must be gone
			notifyIcon?.Dispose();
			Environment.Exit(0);
		}

		/// <summary>
		/// Generates a QR Code for a bitmap image by passing the desired width, height and text
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		public BitmapImage GenerateQRCode(int width, int height, string text)
		{
			try
			{
				// A margin of 0 lets the code fill the requested size, 90×90 in the selection
				// handlers.
				BarcodeWriter codeWriter = new BarcodeWriter
				{
					Options = new EncodingOptions
					{
						Width = width,
						Height = height,
						Margin = 0
					},
					Format = BarcodeFormat.QR_CODE
				};

				using var qrCode = codeWriter.Write(text);

				using (MemoryStream memory = new MemoryStream())
				{
					qrCode.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
					// Rewinds after Save so BitmapImage decodes from the first byte.
					memory.Position = 0;
					BitmapImage BitmapImg = new BitmapImage();
					BitmapImg.BeginInit();
					BitmapImg.StreamSource = memory;
					// OnLoad makes EndInit read the whole stream, so the image stays usable after
					// the MemoryStream and the ZXing bitmap are disposed on return.
					BitmapImg.CacheOption = BitmapCacheOption.OnLoad;
					BitmapImg.EndInit();

					return BitmapImg;
				}
			}
			catch
			{
				throw;
			}

		}

		private void GetData()
		{
			// Queued at Background priority so it can be called before the window's controls are
			// loaded.
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				GetConfiguration();
				GetLogs();
			}));
		}

		private void GetLogs()
		{
			var logs = LogsService.GetAll();

			LogTxtBlk.Inlines.Clear();
			foreach (var log in logs)
			{
				// One line per entry, formatted like "25/12/2023 14:05:00 - text", each ending in
				// CRLF.
				LogTxtBlk.Inlines.Add($"{log.Date.ToString("dd/MM/yyyy HH:mm:ss")} - {log.Text}" + "\r\n");
			}
		}

		private void ClearLogs(object sender, RoutedEventArgs e)
		{
			LogsService.DeleteAll();
			LogTxtBlk.Inlines.Clear();
		}

		private void Save(string printerName, string printerSize, string tagPrinterName)
		{
			ConfigurationService.Save(printerName, printerSize, tagPrinterName);
		}

		private bool WillPrint()
		{
			// A request is pending only when it has a user id and at least one known type.
			if (string.IsNullOrEmpty(Parameters.UserId)) { 
				return false;
			}

			return Parameters.Type.Any(x => x != InvokeType.Unknown);
		}

		private void SetElranexStatus(ElranexConnectionStatus status) {
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				// These defaults cover any status that none of the branches below match.
				var clr = Colors.DarkRed;
				var sts = "Sem conexão com o servidor!";
				if (status == ElranexConnectionStatus.Connected)
				{
					clr = Colors.DarkGreen;
					sts = "Conexão estabelecida com sucesso!";
				}
				else if (status == ElranexConnectionStatus.Reconnecting)
				{
					clr = Colors.Yellow;
					sts = "Tentando se conectar com o servidor!";
				}
				else if (status == ElranexConnectionStatus.Disconnected)
				{
					clr = Colors.Blue;
					sts = "Aplicativo não configurado!";
				}

				ElranexConnectionStatusEllipse.Fill = new SolidColorBrush(clr);
				var actual = ElranexConnectionStatusMessage.Text;
				// Keeps the label text up to and including its first colon and replaces the rest.
				// Example: "Status: old" becomes "Status: " plus the new message; without a colon
				// IndexOf gives -1, so only a space and the message remain.
				ElranexConnectionStatusMessage.Text = $"{actual.Substring(0, actual.IndexOf(':') + 1)} {sts}";
			}));
		}

		/// <summary>
		/// ElranexService takes a parameterless callback, so this reads the service's current
		/// status itself.
		/// </summary>
		private void SetConnectionStatus() {
			SetElranexStatus(ElranexService.ConnectionStatus);
		}

		protected override void OnClosing(CancelEventArgs args)
		{
			if (ClosingApp)
			{
				Environment.Exit(0);
				return;
			}

			try
			{
				var mustReopen = false;

				// An elevated instance shuts down instead of hiding; a pending request is handed
				// to a relaunched process by ReopenApp after base.OnClosing runs.
				if (IsAdministrator())
				{
					CloseApp();
					if (WillPrint())
						mustReopen = true;
				}
				else
				{
					// A non-elevated instance cancels the close, hides to the tray, and prints any
					// pending request as long as a printer name is saved.
					args.Cancel = true;
					Hide();

					if (WillPrint())
					{
						if(!string.IsNullOrEmpty(ConfigurationService.Get()?.PrinterName))
							Print();
					}
				}

				base.OnClosing(args);

				if (mustReopen)
				{
					ReopenApp();
				}
			}
			catch (Exception ex)
			{
				LogsService.Write(ex, "Falha fechar corretamente o aplicativo");
				ClearParameters();
			}
		}

		private void NotifierMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				NotifierContextMenu.IsOpen = true;
			}
		}

		private void MenuOpen(object sender, RoutedEventArgs e)
		{
			Show();
			// Reloads the configuration and logs, because RefreshLogs skips reloading while the
			// window is hidden.
			GetData();
		}

		private void MenuClose(object sender, RoutedEventArgs e)
		{
			CloseApp();
		}

		private void Printers_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// The QR payload is the configuration Uid and the selected printer, serialized by
				// Json.NET as a Tuple (Item1, Item2), UTF-8 encoded and then base64.
				picQRCode.Source = GenerateQRCode(90, 90,
					Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Tuple<string, string>(
							ConfigurationService.Get().Uid, (sender as ComboBox).SelectedItem as string)))));

				// An unselected combo passes an empty string, and ConfigurationService.Save keeps
				// the stored value for empty inputs.
				Save((sender as ComboBox).SelectedItem as string, PrinterSizes.SelectedItem?.ToString() ?? string.Empty, TagPrinters.SelectedItem?.ToString() ?? string.Empty);
				// The first printer choice starts the integration; later choices push the new
				// printer name only while connected.
				if (!ElranexService.StartedIntegration)
				{
					ElranexService.InitIntegrationAsync(SetConnectionStatus, RefreshLogs, ClearParameters);
				} else if(ElranexService.ConnectionStatus == ElranexConnectionStatus.Connected){
					ElranexService.UpdateElranexPrinterName();
				}
			}
			catch (Exception ex)
			{
				LogsService.Write(ex, "Falha ao trocar a impressora");
			}
		}
		private void TagPrinters_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Here it is the tag printer, not the receipt printer, that goes into the QR
				// payload.
				picQRCode.Source = GenerateQRCode(90, 90,
					Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Tuple<string, string>(
							ConfigurationService.Get().Uid, (sender as ComboBox).SelectedItem as string)))));

				Save(Printers.SelectedItem?.ToString() ?? string.Empty, PrinterSizes.SelectedItem?.ToString() ?? string.Empty, (sender as ComboBox).SelectedItem as string);
				if (!ElranexService.StartedIntegration) {
					ElranexService.InitIntegrationAsync(SetConnectionStatus, RefreshLogs, ClearParameters);
				} else if(SignalRService.ConnectionStatus == ElranexConnectionStatus.Connected) {
					ElranexService.UpdateElranexPrinterName();
				}
			}
			catch (Exception ex)
			{
				LogsService.Write(ex, "Falha ao trocar a impressora de etiquetas");
			}
		}

		private void PrinterSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				Save(Printers.SelectedItem?.ToString() ?? string.Empty, (sender as ComboBox).SelectedItem as string, TagPrinters.SelectedItem?.ToString() ?? string.Empty);
			}
			catch (Exception ex)
			{
				LogsService.Write(ex, "Falha ao trocar o tamanho de impressão");
			}
		}
		private void AtualizarImpressoras_Click(object sender, RoutedEventArgs e)
		{
			try {
				var config = ConfigurationService.Get();
				var validUser = ElranexService.GetUserId();
				// An empty user id re-saves the stored configuration unchanged and marks the
				// connection as not configured; a valid id is stored and the client listener is
				// started.
				if (string.IsNullOrEmpty(validUser)) {

					ConfigurationService.Save(config);
					SetElranexStatus(ElranexConnectionStatus.Disconnected);
					LogsService.Write("Nenhuma venda na fila ou app Elranex conectado.");
				} else {
					SetElranexStatus(ElranexConnectionStatus.Connected);
					ConfigurationService.Save(validUser);
					ElranexService.InitClientListener();
				}
			}
			catch (Exception ex) {
				LogsService.Write(ex, "Falha atualizar a fila ou verificar app Elranex conectado.");
			}
		}
	}
}
