/*
 * Window that shows whether tripd and tripnetd are installed and running, and lets the user
 * install, uninstall, start or stop each. Load builds both Win32Service objects from the
 * installation directory and calls ToggleStatus, which queries each service and sets the labels
 * and button captions. Each click handler picks its action from the button's current caption,
 * performs it, refreshes through ToggleStatus, and shows success or the exception in the status
 * bar.
 */
using System;
using System.Windows.Forms;
using Bramezo.Trip.TripSystem.Install;

namespace Bramezo.Trip.TripSystem.ServiceControl
{
	public partial class ServiceControlForm : Form
	{
		/// <summary>
		/// Expected to end in a backslash, because the binary paths are built by appending bin\ and
		/// the file name.
		/// </summary>
		string installdir;
		/// <summary>
		/// Null until Load runs; ToggleStatus and every click handler depend on Load having created
		/// both services.
		/// </summary>
		Win32Service svcTripd;
		Win32Service svcTripnetd;

		public ServiceControlForm( string installdir )
		{
			this.installdir = installdir;
			InitializeComponent();
		}

		private void btnTripd_Click( object sender, EventArgs e )
		{
			try
			{
				// The caption holds the state. ToggleStatus writes Start or Stop from the running
				// state, so a click acts on what was last shown rather than on a fresh query.
				if( btnTripdStartStop.Text.Equals( "Start" ) )
				{
					svcTripd.Start();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripd started.";
				}
				else if( btnTripdStartStop.Text.Equals( "Stop" ) )
				{
					svcTripd.Stop();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripd stopped.";
				}
			}
			catch( Exception ex )
			{
				// Falls back to the exception's type name when its message is empty.
				if( ex.Message.Length > 0 )
					lblStatusMessage.Text = "ERROR: " + ex.Message;
				else
					lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
			}
		}

		private void btnTripdInstall_Click( object sender, EventArgs e )
		{
			try
			{
				// The Install or Uninstall caption comes from ToggleStatus's IsInstalled check.
				if( btnTripdInstall.Text.Equals( "Install" ) )
				{
					svcTripd.Install();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripd installed.";
				}
				else if( btnTripdInstall.Text.Equals( "Uninstall" ) )
				{
					svcTripd.Uninstall();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripd uinstalled.";
				}
			}
			catch( Exception ex )
			{
				if( ex.Message.Length > 0 )
					lblStatusMessage.Text = "ERROR: " + ex.Message;
				else
					lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
			}
		}

		private void btnTripnetd_Click( object sender, EventArgs e )
		{
			try
			{
				if( btnTripnetdStartStop.Text.Equals( "Start" ) )
				{
					svcTripnetd.Start();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripnetd started.";
				}
				else if( btnTripnetdStartStop.Text.Equals( "Stop" ) )
				{
					svcTripnetd.Stop();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripnetd stopped.";
				}
			}
			catch( Exception ex )
			{
				if( ex.Message.Length > 0 )
					lblStatusMessage.Text = "ERROR: " + ex.Message;
				else
					lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
			}
		}

		private void btnTripnetdInstall_Click( object sender, EventArgs e )
		{
			try
			{
				if( btnTripnetdInstall.Text.Equals( "Install" ) )
				{
					svcTripnetd.Install();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripnetd installed.";
				}
				else if( btnTripnetdInstall.Text.Equals( "Uninstall" ) )
				{
					svcTripnetd.Uninstall();
					ToggleStatus();
					lblStatusMessage.Text = "SUCCESS: Service tripnetd uninstalled.";
				}
			}
			catch( Exception ex )
			{
				if( ex.Message.Length > 0 )
					lblStatusMessage.Text = "ERROR: " + ex.Message;
				else
					lblStatusMessage.Text = "ERROR: " + ex.GetType().FullName;
			}
		}

		/// <summary>
		/// Each service is prepared with binary path, display name and description whether or not it
		/// is installed, so the Install button can register it after an Uninstall too.
		/// </summary>
		private void ServiceControlForm_Load( object sender, EventArgs e )
		{
			svcTripd = new Win32Service("Tripd",
				installdir + "bin\\tripd.exe",
				"Trip Daemon",
				"TRIPsystem service that controls batch job execution, locks and user concurrency" );
			svcTripnetd = new Win32Service("tripnetd",
				installdir + "bin\\tripnetd.exe",
				"Tripnet Daemon",
				"TRIPsystem network service" );
			ToggleStatus();
		}

		/// <summary>
		/// Refreshes both rows from live IsInstalled and IsRunning queries. A service that is not
		/// installed gets an Install caption and a disabled Start button, so start and stop can
		/// only be clicked for installed services.
		/// </summary>
		private void ToggleStatus()
		{
			if( svcTripd.IsInstalled )
			{
				if( svcTripd.IsRunning )
				{
					lblTripd.Text = "The tripd service is running";
					btnTripdStartStop.Text = "Stop";
				}
				else
				{
					lblTripd.Text = "The tripd service is stopped";
					btnTripdStartStop.Text = "Start";
				}
				btnTripdInstall.Text = "Uninstall";
				btnTripdStartStop.Enabled = true;
			}
			else
			{
				lblTripd.Text = "The tripd service is not installed";
				btnTripdInstall.Text = "Install";
				btnTripdStartStop.Text = "Start";
				btnTripdStartStop.Enabled = false;
			}

			if( svcTripnetd.IsInstalled )
			{
				if( svcTripnetd.IsRunning )
				{
					lblTripnetd.Text = "The tripnetd service is running";
					btnTripnetdStartStop.Text = "Stop";
				}
				else
				{
					lblTripnetd.Text = "The tripnetd service is stopped";
					btnTripnetdStartStop.Text = "Start";
				}
				btnTripnetdInstall.Text = "Uninstall";
				btnTripnetdStartStop.Enabled = true;
			}
			else
			{
				lblTripnetd.Text = "The tripnetd service is not installed";
				btnTripnetdInstall.Text = "Install";
				btnTripnetdStartStop.Text = "Start";
				btnTripnetdStartStop.Enabled = false;
			}
		}
	}
}
