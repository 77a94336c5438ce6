/*
 * Command-line and windowed controller for the tripd and tripnetd Windows services. Main first
 * chooses console mode (set by --console or --is-installer before the last argument) or window
 * mode, then parses the options. It then resolves the installation directory from --home, from the
 * registry or, for an installer run, from the executable's own location, and checks the candidate
 * with VerifyInstallDir. In window mode it hides the console and hands the directory to
 * ServiceControlForm; in console mode it runs the requested Win32Service actions and prints the
 * outcome. The static CONSOLEMODE flag is shared by every helper and decides whether errors go to
 * the console or to message boxes, and whether WaitForKey pauses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Bramezo.Trip.TripSystem.ServiceControl;

namespace Bramezo.Trip.TripSystem.Install
{
	class Program
	{
		/// <summary>
		/// Read by every helper; Main sets it before any output, and --help clears it again.
		/// </summary>
		static bool CONSOLEMODE = false;

		[DllImport("user32.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		private static void Usage()
		{
			Console.WriteLine( "USAGE: [OPTIONS] servicename" );
			Console.WriteLine();
			Console.WriteLine( "OPTIONS:" );
			Console.WriteLine( "   --home=<homedir>      The TRIPsystem installation directory" );
			Console.WriteLine( "   --install             Install specified service" );
			Console.WriteLine( "   --uninstall           Uninstall specified service" );
			Console.WriteLine( "   --start               Start the specified service" );
			Console.WriteLine( "   --stop                Stop the specified service" );
			Console.WriteLine( "   --status              Show status of the service (default)" );
			Console.WriteLine( "   --console             Force use of console mode when run by regular user" );
			Console.WriteLine();
			Console.WriteLine( "\"servicename\" must be be one of:" );
			Console.WriteLine( "   tripd" );
			Console.WriteLine( "   tripnetd" );
			Console.WriteLine();
		}

		/// <summary>
		/// Checks the path as a directory when isDir is true, otherwise as a file; a directory
		/// checked as a file reports false.
		/// </summary>
		private static bool Exists( string p, bool isDir )
		{
			DirectoryInfo di;
			if( isDir )
			{
				di = new DirectoryInfo( p );
				return di.Exists;
			}
			FileInfo fi = new FileInfo( p );
			return fi.Exists;
		}

		/// <summary>
		/// Accepts a directory only if it exists and contains bin\tripd.exe, even when only
		/// tripnetd is being controlled. isArg only picks the wording of the error (--home versus
		/// the registry value). It reports the error itself before returning false, so callers just
		/// exit.
		/// </summary>
		private static bool VerifyInstallDir( string installdir, bool isArg )
		{
			if( !Exists( installdir, true ) )
			{
				if( CONSOLEMODE )
				{
					if( isArg )
					{
						Console.WriteLine("ERROR: Parameter --home did not specify a valid directory");
					}
					else
					{
						Console.WriteLine( "ERROR: TDBS_HOME in HKLM:SOFTWARE\\Bramezo\\TRIPsystem did not specify" );
						Console.WriteLine( "       a valid directory." );
					}
				}
				else
				{
					MessageBox.Show("The TRIPsystem installation directory could not be found.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				return false;
			}

			if( !Exists(installdir + "\\bin\\tripd.exe", false) )
			{
				if( CONSOLEMODE )
				{
					Console.Write("ERROR: TRIPsystem installation directory ");
					if( isArg )
					{
						Console.WriteLine("specified using --home ");
					}
					else
					{
						Console.WriteLine("found in registry ");
					}
					Console.WriteLine(" is not valid.");
					Console.WriteLine( "       Reason: Required files do not exist." );
					if( !isArg )
					{
						Console.WriteLine( "       Value: " + installdir );
					}
				}
				else
				{
					MessageBox.Show("A valid TRIPsystem installation directory could not be found.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Force-kills every mmc.exe with taskkill. Standard output is read to the end before
		/// WaitForExit so a full pipe cannot block the child, and it is echoed only when taskkill
		/// exits with 0.
		/// </summary>
		private static void CloseMMC()
		{
			if(CONSOLEMODE) Console.WriteLine( "Shutting down all MMC.EXE processes because of risk for interference." );
			ProcessStartInfo psi = new ProcessStartInfo( "taskkill", "/F /IM mmc.exe" );
			psi.ErrorDialog = false;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;

			Process pTaskkill = Process.Start( psi );
			string s = pTaskkill.StandardOutput.ReadToEnd();
			pTaskkill.WaitForExit();

			if( pTaskkill.ExitCode == 0 )
			{
				if(CONSOLEMODE) Console.WriteLine( s );
			}
			pTaskkill.Close();
		}

		/// <summary>
		/// Exit codes returned by Main: 0 for success, 1 for any error.
		/// </summary>
		const int TMG_EXIT_OK = 0;
		const int TMG_EXIT_NG = 1;
		/// <summary>
		/// Returns rc unchanged so callers can write return WaitForKey(...). It pauses for a key
		/// only in console mode when dowait is set, which Main passes as false for installer runs.
		/// </summary>
		static int WaitForKey( int rc, bool dowait )
		{
			if( dowait && CONSOLEMODE )
			{
				Console.WriteLine();
				Console.WriteLine("Press any key to continue . . .");
				Console.ReadKey(true);
			}
			return rc;
		}

		static int Main( string[] args )
		{
			string service = null;
			string installdir = null;
			bool install = false;
			bool uninstall = false;
			bool start = false;
			bool stop = false;
			bool status = false;
			bool interactive = true;

			//if we should use console
			for( int i=0; interactive && i < args.Length - 1; i++ )
			{
				// Only arguments before the last are scanned, since the last is the service name.
				// The loop stops once --is-installer is seen, which turns on console mode and
				// turns off pausing.
				if( args[i].Equals("--is-installer") )
				{
					interactive = false;
					CONSOLEMODE = true;
				}
				else if( args[i].Equals("--console") )
				{
					CONSOLEMODE = true;
				}
			}

			if( CONSOLEMODE )
			{
				if( !interactive )
				{
					// An installer run echoes the program name and every argument before doing
					// anything else.
					Console.WriteLine( "tsvcctl" );
					foreach (string s in args )
					{
						Console.WriteLine("   {0}", s);
					}
					Console.WriteLine();
				}

				// With no arguments at all, console mode prints usage and fails, while window mode
				// carries on with no service name.
				if( args.Length == 0 )
				{
					Usage();
					return WaitForKey( TMG_EXIT_NG, interactive );
				}

				// The service name is matched case-insensitively, so TRIPD is accepted and stored
				// as tripd.
				if( !args[args.Length - 1].Equals( "tripd", StringComparison.CurrentCultureIgnoreCase ) &&
					!args[args.Length - 1].Equals( "tripnetd", StringComparison.CurrentCultureIgnoreCase ) )
				{
					Console.WriteLine( "ERROR: Invalid service name \"" + args[args.Length - 1] + "\"" );
					Console.WriteLine();
					Usage();
					return WaitForKey( TMG_EXIT_NG, interactive );
				}

				service = args[args.Length - 1].ToLower();
			}

			//check arguments
			for( int i=0; i < args.Length - 1; i++ )
			{
				// Options are matched in lower case, but values come from the original argument,
				// so --HOME=C:\Trip keeps the path's case.
				string arg = args[i].ToLower();
				if( arg.Equals( "--help" ) )
				{
					// Clearing CONSOLEMODE here means WaitForKey returns without pausing after the
					// usage text.
					CONSOLEMODE = false;
					Usage();
					return WaitForKey( TMG_EXIT_OK, interactive );
				}
				else if( arg.StartsWith( "--home=" ) )
				{
					// Drops the seven characters of --home= and at most one leading and one
					// trailing quote, e.g. --home="C:\Trip" gives C:\Trip.
					installdir = args[i].Substring( 7 );
					if( installdir.StartsWith( "\"" ) )
						installdir = installdir.Substring( 1 );
					if( installdir.EndsWith( "\"" ) && installdir.Length > 1 )
						installdir = installdir.Substring( 0, installdir.Length - 1 );
				}
				else if( arg.Equals( "--install" ) )
				{
					install = true;
				}
				else if( arg.Equals( "--uninstall" ) )
				{
					uninstall = true;
				}
				else if( arg.Equals( "--start" ) )
				{
					start = true;
				}
				else if( arg.Equals( "--stop" ) )
				{
					stop = true;
				}
				else if( arg.Equals( "--status" ) )
				{
					status = true;
				}
				else if( !arg.Equals("--is-installer") && !arg.Equals("--console") )
				{
					Console.WriteLine( "ERROR: Invalid argument \"" + args[i] + "\"" );
					Console.WriteLine();
					Usage();
					return WaitForKey( TMG_EXIT_NG, interactive );
					
				}
			}

			if( installdir != null && !VerifyInstallDir( installdir, true ) )
			{
				return WaitForKey( TMG_EXIT_NG, interactive );	//error messages have been output by VerifyInstallDir...
			}

			//find the installdir if needed
			if( installdir == null )
			{
				try
				{
					// A key that exists but has no TDBS_HOME value leaves installdir null, and
					// that is reported as not found below.
					RegistryKey rKey = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\draroDor Services\\TRIPsystem");
					if( rKey == null )
						rKey = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\Bramezo\\TRIPsystem" );	//Look for old registry placement
					if( rKey != null )
					{
						object rv = rKey.GetValue( "TDBS_HOME" );
						if( rv != null )
							installdir = rv.ToString();
						rKey.Close();
					}
					else if( !interactive )
					{
						// With no registry key, an installer run assumes the executable sits in a
						// folder one level below the installation, e.g. X\bin\tool.exe gives X.
						Process pWhoami = Process.GetCurrentProcess();
						FileInfo fi = new FileInfo(pWhoami.MainModule.FileName);
						installdir = fi.Directory.Parent.FullName;
					}
				}
				catch( Exception ex )
				{
					// Any failure here is printed and treated as not found, so the
					// missing-directory error below follows.
					Console.WriteLine("EXCEPTION: " + ex.GetType().FullName);
					Console.WriteLine();
					Console.WriteLine("MESSAGE: " + ex.Message);
					Console.WriteLine("STACKTRACE:");
					Console.WriteLine(ex.StackTrace);
					Console.WriteLine();
					installdir = null;
				}
			}
			if( installdir != null && !VerifyInstallDir( installdir, false ) )
			{
				return WaitForKey( TMG_EXIT_NG, interactive );	//error messages have been output by VerifyInstallDir...
			}

			if( installdir == null )
			{
				if( CONSOLEMODE )
				{
					Console.WriteLine( "ERROR: The TRIPsystem installation directory could not be found." );
					Console.WriteLine( "       Please use the --home option to specify it." );
					Console.WriteLine();
					Usage();
				}
				else
				{
					MessageBox.Show("The TRIPsystem installation directory could not be found.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				return WaitForKey( TMG_EXIT_NG, interactive );
			}

			// Later paths are built as installdir + "bin\\...", so a trailing backslash is
			// required.
			if( !installdir.EndsWith( "\\" ) )
				installdir = installdir + "\\";

			if( !CONSOLEMODE )
			{
				// Hides the console window (nCmdShow 0) while the form is shown; the dialog's
				// result is ignored and 0 is returned.
				ShowWindow( Process.GetCurrentProcess().MainWindowHandle, 0 );

				ServiceControlForm svcForm = new ServiceControlForm( installdir );
				svcForm.ShowDialog();
				return TMG_EXIT_OK;
			}
			else
			{
				// With no action requested, only the status is reported.
				if( !install && !uninstall && !start && !stop )
				{
					status = true;
				}

				if( install )
				{
					if( uninstall )
					{
						Console.WriteLine( "ERROR: Do you wish to install or uninstall? I cannot do both at the same time." );
						Console.WriteLine();
						Usage();
						return WaitForKey( TMG_EXIT_NG, interactive );
					}
				}

				if( start )
				{
					if( stop )
					{
						Console.WriteLine( "ERROR: Do you wish to start or stop? I cannot do both at the same time." );
						Console.WriteLine();
						Usage();
						return WaitForKey( TMG_EXIT_NG, interactive );
					}
				}

				// a service that is being installed is not stopped
				if( install )
				{
					if( stop )
						stop = false;
				}

				// a service that is being uninstalled is not started
				if( uninstall )
				{
					if( start )
						start = false;
				}

				if( !interactive && CONSOLEMODE )
				{
					CloseMMC();
				}

				try
				{
					Win32Service svc = null;
					if( install )
					{
						// Installing needs the binary path, display name and description; the
						// other actions open the service by its lower-case name only. tripd is
						// installed under the name Tripd.
						if( service.Equals( "tripd" ) )
						{
							svc = new Win32Service("Tripd",
								installdir + "bin\\tripd.exe",
								"Trip Daemon",
								"TRIPsystem service that controls batch job execution, locks and user concurrency");
						}
						else
						{
							svc = new Win32Service("tripnetd",
								installdir + "bin\\tripnetd.exe",
								"Tripnet Daemon",
								"TRIPsystem network service");
						}
					}
					else
					{
						svc = new Win32Service( service );
					}

					// Actions run in a fixed order: install, start, stop, uninstall, then status.
					// So --stop --uninstall stops the service before removing it, and --install
					// --start starts the newly installed service.
					if( install )
					{
						svc.Install();
						Console.WriteLine("Service {0} installed", service);
					}
					if( start )
					{
						if( install )
						{
							// Waits one second between registering the service and starting it.
							Thread.Sleep(1000);
						}
						svc.Start();
						Console.WriteLine("Service {0} started", service);
					}
					if( stop )
					{
						svc.Stop();
						Console.WriteLine("Service {0} stopped", service);
					}
					if( uninstall )
					{
						svc.Uninstall();
						Console.WriteLine("Service {0} uninstalled", service);
					}
					if( status )
					{
						// Status can be combined with any action and shows the state after that
						// action.
						Console.WriteLine("Service {0} is {1}installed and is {2}running.", service, (svc.IsInstalled)?"":"not ", (svc.IsRunning)?"":"not ");
					}
				}
				catch( Exception ex )
				{
					// Any service error ends the run with exit code 1, after whatever actions had
					// already succeeded.
					Console.WriteLine("EXCEPTION: " + ex.GetType().FullName);
					Console.WriteLine();
					Console.WriteLine("MESSAGE: " + ex.Message);
					Console.WriteLine("STACKTRACE:");
					Console.WriteLine(ex.StackTrace);
					return WaitForKey( TMG_EXIT_NG, interactive );
				}
				return WaitForKey( TMG_EXIT_OK, interactive );
			}
		}
	}
}
