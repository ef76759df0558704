/*
 * Runs a license redemption dialog. Redeem starts a background POST to the license server, built
 * from AddQueryParameters and the subclass's SetBaseUrl, and copies progress from the returned
 * IProgress into StatusText and StatusProgress. When the work finishes, RedeemExecuteCompletion
 * takes the downloaded bytes, or offers a browser download if none came back. It checks them with
 * CheckLicenseServerResponse, writes them to the license file path and calls LicenseUpdated. The
 * constructor registers Close with the shutdown host command and OnViewClosed unregisters it, so
 * OnViewClosed must run when the view goes away.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;

using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.Utilities;

namespace Renrimex.RAMDisk
{
	public abstract class LicenseDownloadViewModelBase<TModel> : ViewModelBase<TModel> where TModel : LicenseDownloadViewModelBase<TModel>
	{
		/// <summary>
		/// Called after AddQueryParameters and before FullUrl is read, so the base URL set here is
		/// part of both the POST and the manual browser fallback.
		/// </summary>
		protected abstract void SetBaseUrl(IDownloader downloader);

		[ImportingConstructor]
		internal LicenseDownloadViewModelBase(IApplicationServices applicationServices)
		{
			ApplicationServices = applicationServices;
			// The logger is keyed on the runtime type, so entries carry the concrete subclass
			// rather than this base class.
			Logger = ApplicationServices.LogManager.GetLogger(GetType());
			AppIcon = ApplicationServices.Branding.AppIcon;

			// Cancel starts enabled so the dialog can be dismissed before any redeem has been
			// attempted.
			CancelCanExecute = true;

			// Paired with the unregister in OnViewClosed; if that is never called, Close stays
			// registered with the shutdown command.
			HostCommands.Shutdown.RegisterCommand(Close);
		}

		protected IApplicationServices ApplicationServices { get; private set; }

		public ImageSource AppIcon { get; private set; }

		public string StatusText
		{
			get
			{
				return _statusText;
			}
			protected set
			{
				if(value != _statusText)
				{
					_statusText = value;
					OnPropertyChanged(() => StatusText);
				}
			}
		}

		public bool StatusIsIndeterminate
		{
			get
			{
				return _statusIsIndeterminate;
			}
			private set
			{
				if(!value.Equals(_statusIsIndeterminate))
				{
					_statusIsIndeterminate = value;
					OnPropertyChanged(() => StatusIsIndeterminate);
				}
			}
		}

		public double StatusProgress
		{
			get
			{
				return _statusProgress;
			}
			private set
			{
				// A negative value only switches to indeterminate and is not stored. For example,
				// the -1.0 reported while contacting the server shows a busy state and keeps the
				// last real progress, and a later 1.0 clears the flag and stores 1.0.
				if(value < 0.0)
				{
					StatusIsIndeterminate = true;
				}
				else
				{
					StatusIsIndeterminate = false;

					if(!value.Equals(_statusProgress))
					{
						_statusProgress = value;
						OnPropertyChanged(() => StatusProgress);
					}
				}
			}
		}

		public ICommand Redeem
		{
			get
			{
				return CommandFor(model => model.Redeem, builder => builder.WithAction(RedeemExecute).CanExecute(() => RedeemCanExecute));
			}
		}

		public ICommand Cancel
		{
			get
			{
				return CommandFor(model => model.Cancel, builder => builder.WithAction(CancelExecute).CanExecute(() => CancelCanExecute));
			}
		}

		private ICommand Close
		{
			get
			{
				return CommandFor(model => model.Close, builder => builder.WithAction(OnCloseView));
			}
		}

		/// <summary>
		/// False from the moment a cancel is requested until OnBackgroundProgress sees the
		/// operation complete, so a second press does nothing while stopping.
		/// </summary>
		private bool CancelCanExecute
		{
			get
			{
				return _cancelCanExecute;
			}
			set
			{
				if(!value.Equals(_cancelCanExecute))
				{
					_cancelCanExecute = value;
					OnPropertyChanged(() => CancelCanExecute);
				}
			}
		}

		private void CancelExecute()
		{
			if(!CancelCanExecute)
			{
				return;
			}

			// With nothing running, Cancel closes the view. Otherwise it only requests
			// cancellation, and the view stays open until completion is reported.
			CancelCanExecute = false;
			if(BackgroundTaskProgress == null)
			{
				OnCloseView();
			}
			else
			{
				// Cancel background operation
				BackgroundTaskProgress.Cancel();
				StatusText = "Stopping...";
				StatusIsIndeterminate = true;
			}
		}

		protected IProgress BackgroundTaskProgress
		{
			get
			{
				return _backgroundTaskProgress;
			}
			private set
			{
				if(value == _backgroundTaskProgress)
				{
					return;
				}

				// Moves the base-class listener from the old progress object to the new one, so
				// notifications come only from the current operation.
				RemoveListener(_backgroundTaskProgress, () => BackgroundTaskProgress);
				_backgroundTaskProgress = value;
				AddListener(_backgroundTaskProgress, () => BackgroundTaskProgress);

				OnPropertyChanged(() => BackgroundTaskProgress);
			}
		}

		private void OnBackgroundProgress(Object sender, PropertyChangedEventArgs e)
		{
			// An empty or null property name is treated as a change of every property, so both
			// status text and progress are copied.
			Boolean initial = String.IsNullOrEmpty(e.PropertyName);
			IProgress progress = BackgroundTaskProgress;
			if(progress == null)
			{
				return;
			}

			if(progress.Complete)
			{
				StatusText = progress.StatusText;
				StatusProgress = progress.Progress;
				// Detaches the handler added in RedeemExecute before clearing the reference.
				// Setting null re-enables Redeem, since RedeemCanExecute requires no running
				// operation.
				BackgroundTaskProgress.PropertyChanged -= OnBackgroundProgress;
				BackgroundTaskProgress = null;
				CancelCanExecute = true;
			}
			else
			{
				if(initial || e.PropertyName == "StatusText")
				{
					StatusText = progress.StatusText;
				}
				if(initial || e.PropertyName == "Progress")
				{
					StatusProgress = progress.Progress;
				}
			}
		}

		protected void RedeemExecute()
		{
			if(!RedeemCanExecute)
			{
				return;
			}

			// Clears any earlier error title left in the status line by ShowError.
			StatusText = "";
			// RedeemExecuteThread runs in the background and RedeemExecuteCompletion receives its
			// task. The logger the operation passes in is ignored by the lambda.
			BackgroundTaskProgress = BackgroundOperation.Start<Byte[]>((progress, logger) => RedeemExecuteThread(progress), RedeemExecuteCompletion, Logger);
			BackgroundTaskProgress.PropertyChanged += OnBackgroundProgress;
		}

		[DependsOn("HasErrors", "BackgroundTaskProgress")]
		protected bool RedeemCanExecute
		{
			get
			{
				// DependsOn lists the two properties whose changes should re-evaluate this value.
				return BackgroundTaskProgress == null && !HasErrors;
			}
		}

		/// <summary>
		/// Sends hardware identifiers plus vendor and version. test_id is added only when the
		/// setting is non-empty. Overrides can call the base to keep these parameters.
		/// </summary>
		protected virtual void AddQueryParameters(IDownloader downloader)
		{
			downloader.AddQueryParameter("vol_serial_number", ApplicationServices.HWInfo.SystemInfo.SystemVolumeIdString);
			downloader.AddQueryParameter("mac_addrs", ApplicationServices.HWInfo.GetCurrentSystemSignature());
			downloader.AddQueryParameter("comp_serial_number", ApplicationServices.HWInfo.GetComputerSerialNumber());
			downloader.AddQueryParameter("graphics_serial_number", ApplicationServices.HWInfo.GetComputerGraphicsCardSerialNumber());
			downloader.AddQueryParameter("vendor_name", ApplicationServices.Branding.VendorId);
			downloader.AddQueryParameter("version_number", ApplicationServices.Branding.AppVersionString);
			if(!String.IsNullOrEmpty(ApplicationServices.ApplicationSettings.LicenseServerTestId))
			{
				downloader.AddQueryParameter("test_id", ApplicationServices.ApplicationSettings.LicenseServerTestId);
			}
		}

		private Byte[] RedeemExecuteThread(IReportProgress progress)
		{
			IDownloader downloader = ApplicationServices.NewDownloader();
			// The same 16 KB limit is checked again in UserDownload and in
			// CheckLicenseServerResponse.
			downloader.MaxLength = 16 * 1024;

			AddQueryParameters(downloader);

			SetBaseUrl(downloader);

			// Saved so UserDownload can open exactly this URL in the browser if the POST fails.
			FullUrl = downloader.FullUrl;

			// Links the Cancel command to the request through the operation's token.
			downloader.Cancellation = progress.CancellationToken;

			// -1.0 reaches StatusProgress through OnBackgroundProgress and makes the status
			// indeterminate.
			progress.ReportProgress(-1.0, "Contacting license server...");

			return downloader.GetBytesFromPost();
		}

		private Uri FullUrl
		{
			get;
			set;
		}

		private void RedeemExecuteCompletion(IReportProgress progress, Task<Byte[]> task)
		{
			Logger.Debug("Background thread completed");

			// A cancelled task is reported complete at 0 and nothing is written.
			if(task.IsCanceled)
			{
				progress.ReportProgress(0.0, "Operation cancelled", true);
			}
			else
			{
				// Completion is reported before the result is inspected, so Cancel is re-enabled
				// even when the download failed.
				progress.ReportProgress(1.0, "Download complete", true);
				try
				{
					Byte[] data = null;
					try
					{
						// A faulted task throws AggregateException here. Handle swallows
						// WebExceptions after showing a message, which leaves data null. Any other
						// inner exception makes Handle rethrow, and the rethrown
						// AggregateException reaches the general catch below.
						data = task.Result;
					}
					catch(AggregateException ae)
					{
						ae.Handle((Exception e) => {
							if(e is WebException)
							{
								Logger.InfoException("Error contacting license server", e);
								ApplicationServices.ShowMessage(
									"Error Registering " + ApplicationServices.Branding.AppName,
									String.Format(CultureInfo.InvariantCulture,
										"Product registration failed contacting license server. " +
										"The error was \"{0}\"\r\n\r\n" +
										"Verify that you are connected to the Internet and that your firewall " +
										"is configured to allow {1} to connect to the license server.",
										e.Message,
										ApplicationServices.Branding.ExecutableName)
									);
								return true;
							}
							else
							{
								return false;
							}
						});
					}

					// No bytes from the server, whether from a handled WebException or a null
					// result, lead to the manual browser download with a cleared status.
					if(data == null)
					{
						StatusProgress = 0.0;
						StatusText = "";
						data = UserDownload();
					}

					if(data != null)
					{
						if(CheckLicenseServerResponse(data))
						{
							ILicense license = ApplicationServices.License;
							// Only bytes that passed validation overwrite the license file.
							// Refresh then reloads it before LicenseUpdated runs.
							File.WriteAllBytes(license.LicenseFilePath, data);
							license.Refresh();
							LicenseUpdated();
						}
					}
				}
				catch(ApplicationException e)
				{
					Logger.InfoException("License file verification failed", e);
					ShowError("Error Registering RAMDisk", e.Message);
				}
				catch(UnauthorizedAccessException e)
				{
					Logger.InfoException("License file write failed", e);
					ShowError("Error Writing License File", e.Message);
				}
				catch(IOException e)
				{
					Logger.InfoException("License file write failed", e);
					ShowError("Error Writing License File", e.Message);
				}
				catch(SecurityException e)
				{
					Logger.InfoException("License file write failed", e);
					ShowError("Error Writing License File", e.Message);
				}
				catch(Exception e)
				{
					// Unexpected exceptions are logged as fatal and rethrown to whatever invoked
					// the completion callback.
					Logger.FatalException("License file download failed", e);
					throw;
				}
			}
		}

		/// <summary>
		/// Runs only after the license file has been written and refreshed. By default it closes
		/// the view.
		/// </summary>
		protected virtual void LicenseUpdated()
		{
			OnCloseView();
		}

		private void ShowError(String title, String message)
		{
			// Also puts the title in the status line so the failure stays visible after the
			// message is dismissed.
			StatusText = title;
			ApplicationServices.ShowMessage(title, message);
		}

		private Byte[] UserDownload()
		{
			Logger.Trace("UserDownload prompt");
			// Returns null at each step the user declines: first the browser offer, then the
			// download confirmation, then the file picker.
			if(!ApplicationServices.AskQuestion("Failed to contact license server",
				"Unable to contact the license server.\n\n" +
				"Download using your web browser instead?"))
			{
				Logger.Debug("UserDownload declined");
				return null;
			}

			Logger.Debug("Showing license download URL {0}", FullUrl);
			ApplicationServices.OpenWebpage(FullUrl);

			if(!ApplicationServices.AskQuestion("Manually downloading the license file",
				"A new web browser window or tab will be opened and you will be prompted to save a small file. " +
				"After saving the file, close the browser window or tab and return here.\n\n" +
				"Did the file download correctly?"))
			{
				ApplicationServices.ShowMessage("Unable to register",
					"The license server may be unavailable for maintenance. " +
					"Please try again in a few minutes. " +
					"If the problem persists, contact support.");
				Logger.Debug("UserDownload cancelled");
				return null;
			}

			// The picker opens on license.lic in the user's downloads folder and filters for .lic
			// files.
			String path = ApplicationServices.GetOpenFilePath(Path.Combine(SystemUtilities.FindDownloadsPath(), "license.lic"), ".lic", "License files (*.lic)|*.lic|All files (*.*)|*.*");
			if(String.IsNullOrEmpty(path))
			{
				Logger.Debug("User cancelled Open File");
				return null;
			}
			Logger.Info("User downloaded license file to {0}", path);

			FileInfo I = new FileInfo(path);
			// Checks the size before reading, so a large wrongly chosen file is rejected without
			// loading it.
			if(I.Length > (16 * 1024))
			{
				Logger.Debug("License file is {0} bytes", I.Length);
				ApplicationServices.ShowMessage("License file is invalid", "The selected file is not valid. Please try the download again.");
				return null;
			}

			return File.ReadAllBytes(path);
		}

		private void ShowResponseError(String error)
		{
			ApplicationServices.ShowMessage(
				"Error Registering " + ApplicationServices.Branding.AppName,
				String.Format(CultureInfo.InvariantCulture,
					"Product registration failed.\n\n{0}\n\n",
					error));
		}

		private Boolean CheckLicenseServerResponse(Byte[] data)
		{
			Logger.Debug("License data is {0} bytes", data.Length);
			// Checks run in order: size limit, ERROR prefix, minimum length, then a full license
			// parse.
			if(data.Length > (16 * 1024))
			{
				Logger.Debug("Too long");
				ShowResponseError("The license server response was too long.");
				return false;
			}

			// The ASCII text is used only to spot an error response and extract its message. A
			// valid license is parsed from the raw bytes.
			String s = System.Text.Encoding.ASCII.GetString(data);
			if(s.StartsWith("ERROR", StringComparison.Ordinal))
			{
				Logger.Debug("ERROR response");
				StringReader reader = new StringReader(s);
				// The first line is only logged. The second line is the message shown to the user.
				Logger.Debug("Line 1: {0}", StringUtilities.StripControlChars(reader.ReadLine()));

				String message = StringUtilities.StripControlChars(reader.ReadLine());
				if(String.IsNullOrEmpty(message))
				{
					message = "Invalid response from license server";
				}
				Logger.Debug("Line 2: {0}", message);
				// A message that begins with a code is replaced by a generic prompt. For example,
				// "E12: bad key" becomes "Error received from license server (E12). Please check
				// that you entered the correct key and try again".
				System.Text.RegularExpressions.Match error_match = System.Text.RegularExpressions.Regex.Match(message, @"^(E\d+):");
				if(error_match.Success)
				{
					message = "Error received from license server (" + error_match.Groups[1] + "). Please check that you entered the correct key and try again";
				}
				
				ShowResponseError(message);
				return false;
			}

			// Runs after the ERROR check, so a short error response still shows its own message
			// rather than "too short".
			if(data.Length < 144)	// 144 is the minimum license length
			{
				Logger.Debug("Too short");
				ShowResponseError("The license server response was too short.");
				return false;
			}

			License license = new License(ApplicationServices, data);
			// An invalid license shows its own errors, and nothing is written.
			if(!license.IsLicensed)
			{
				license.ShowErrors();
				return false;
			}

			return true;
		}

		private void OnCloseView()
		{
			if(CloseView != null)
			{
				CloseView(this, new EventArgs());
			}
		}

		public event EventHandler CloseView;
		public event EventHandler ViewClosed;

		/// <summary>
		/// Raises ViewClosed, then removes the shutdown registration made in the constructor.
		/// </summary>
		public void OnViewClosed()
		{
			if(ViewClosed != null)
			{
				ViewClosed(this, new EventArgs());
			}
			HostCommands.Shutdown.UnregisterCommand(Close);
		}

		Double _statusProgress;
		Boolean _statusIsIndeterminate;
		String _statusText;
		IProgress _backgroundTaskProgress;
		/// <summary>
		/// Defaults to false, and the constructor sets it to true.
		/// </summary>
		Boolean _cancelCanExecute;
	}
}
