/*
 * Builds ServiceControlForm on the test's home folder, shows it, and clicks each row's buttons,
 * then reads back the row label, the button texts and the status bar. tsvcctl runs inherit SCM_DIR
 * and share the window's scm folder, so a test can change a service's state before the window
 * loads or while it is open.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using Bramezo.Trip.TripSystem.ServiceControl;

namespace Bramezo.Trip.TripSystem.Tests
{
	/// <summary>
	/// Opens the service control window as Program does, under an X server, and clicks its buttons
	/// against the Service Control Manager stand-in.
	/// </summary>
	[TestFixture]
	public class WindowTests : TestFolders
	{
		ServiceControlForm form;

		/// <summary>
		/// Searches only the form's direct children, and a name that is not found throws at [0]
		/// instead of returning null.
		/// </summary>
		T Find<T>( string name ) where T : Control
		{
			return (T)form.Controls.Find( name, false )[0];
		}

		string Status
		{
			get { return ( (StatusStrip)form.Controls.Find( "statusStrip1", false )[0] ).Items["lblStatusMessage"].Text; }
		}

		[Test]
		public void ButtonsActOnEachService()
		{
			// home is passed with a trailing backslash, and the binary path checked in
			// ReinstallOfAServiceInstalledAtLoadKeepsItsDefinition still has one separator before
			// bin.
			using( form = new ServiceControlForm( home + "\\" ) )
			{
				form.Show();
				foreach( string row in new string[] { "Tripd", "Tripnetd" } )
				{
					string service = row.ToLower();
					Label state = Find<Label>( "lbl" + row );
					Button install = Find<Button>( "btn" + row + "Install" );
					Button startStop = Find<Button>( "btn" + row + "StartStop" );
					// Start/stop stays disabled until the row's service is installed.
					Assert.IsFalse( startStop.Enabled );

					install.PerformClick();
					Assert.AreEqual( "The " + service + " service is stopped", state.Text );
					Assert.AreEqual( "Uninstall", install.Text );
					Assert.AreEqual( "Start", startStop.Text );
					Assert.IsTrue( startStop.Enabled );
					StringAssert.StartsWith( "SUCCESS: ", Status );

					startStop.PerformClick();
					Assert.AreEqual( "The " + service + " service is running", state.Text );
					Assert.AreEqual( "Stop", startStop.Text );
					startStop.PerformClick();
					Assert.AreEqual( "The " + service + " service is stopped", state.Text );
					Assert.AreEqual( "SUCCESS: Service " + service + " stopped.", Status );

					install.PerformClick();
					Assert.AreEqual( "The " + service + " service is not installed", state.Text );
					Assert.IsFalse( startStop.Enabled );
				}
			}
		}

		[Test]
		public void InstallOfAServiceInstalledBehindTheWindowFails()
		{
			using( form = new ServiceControlForm( home + "\\" ) )
			{
				form.Show();
				// This install happens after the window has read the state, so the row still shows
				// the service as not installed.
				Run( "--console", "--home=" + home, "--install", "tripd" );
				Find<Button>( "btnTripdInstall" ).PerformClick();
				Assert.AreEqual( "ERROR: The specified service already exists.", Status );
				// A failed install leaves the row's label and button text unchanged.
				Assert.AreEqual( "The tripd service is not installed", Find<Label>( "lblTripd" ).Text );
				Assert.AreEqual( "Install", Find<Button>( "btnTripdInstall" ).Text );
			}
		}

		[Test]
		public void ReinstallOfAServiceInstalledAtLoadKeepsItsDefinition()
		{
			Run( "--console", "--home=" + home, "--install", "tripd" );
			Run( "--console", "--home=" + home, "--install", "tripnetd" );
			using( form = new ServiceControlForm( home + "\\" ) )
			{
				form.Show();
				foreach( string row in new string[] { "Tripd", "Tripnetd" } )
				{
					Find<Button>( "btn" + row + "Install" ).PerformClick();
					// The first click uninstalls the service found at load and the second installs
					// it again, so the record's second line is the binary path the window builds
					// itself.
					Find<Button>( "btn" + row + "Install" ).PerformClick();
					string[] record = File.ReadAllLines( Path.Combine( scm, row.ToLower() ) );
					Assert.AreEqual( home + "\\bin\\" + row.ToLower() + ".exe", record[1] );
				}
			}
		}
	}
}
