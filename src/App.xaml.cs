using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SuperShootEmUp {
	/// <summary>
	/// Super Shoot-em-up
	/// </summary>
	public partial class App : Application {

		/// <summary>
		/// Constructor
		/// </summary>
		public App() {
			this.Startup += this.Application_Startup;
			this.Exit += this.Application_Exit;
			this.UnhandledException += this.Application_UnhandledException;

			var host = Application.Current.Host;
			var settings = host.Settings;
			// Caps rendering at 60 frames per second before the page is built.
			settings.MaxFrameRate = 60;

			InitializeComponent();
		}

		/// <summary>
		/// Application starts up
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event arguments</param>
		private void Application_Startup(object sender, StartupEventArgs e) {
			// Load resources from initparams
			foreach (var item in e.InitParams) {
				// Each init parameter becomes an application resource; a repeated key makes Add
				// throw.
				Application.Current.Resources.Add(item.Key, item.Value);
			}

			// The page is created after the resources are loaded so it can read them.
			this.RootVisual = new MainPage();
		}

		/// <summary>
		/// Application exits
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event arguments</param>
		private void Application_Exit(object sender, EventArgs e) {
		}

		/// <summary>
		/// Unhandled error
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">error</param>
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
			// If the app is running outside of the debugger then report the exception using
			// the browser's exception mechanism. On IE this will display it a yellow alert 
			// icon in the status bar and Firefox will display a script error.
			if (!System.Diagnostics.Debugger.IsAttached) {

				// NOTE: This will allow the application to continue running after an exception has been thrown
				// but not handled. 
				// For production applications this error handling should be replaced with something that will 
				// report the error to the website and stop the application.
				e.Handled = true;
				// The report is posted to the dispatcher so it runs after the handler returns.
				Deployment.Current.Dispatcher.BeginInvoke(delegate { this.ReportErrorToDOM(e); });
			}
		}
		private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e) {
			try {
				string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
				// Double quotes become single quotes and CRLF becomes a literal \n so the text
				// fits inside the quoted script string.
				errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

				// Raising a script error shows the fault in the browser's error console.
				System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
			} catch (Exception) {
			}
		}
	}
}
