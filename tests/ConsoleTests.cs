/*
 * Runs the built tsvcctl.exe end to end as a child process and checks its exit code, what it
 * printed and the per-service record files it leaves in the test's scm folder. TestFolders builds
 * a fresh folder tree for each test in SetUp, exports the scm path through SCM_DIR, and deletes
 * the whole tree in TearDown. Run then starts the tool under mono with its registry inside that
 * tree. Each ConsoleTests case chains several Run calls, and later calls depend on the records
 * earlier ones left, so the order of calls inside a test matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;
using Bramezo.Trip.TripSystem.ServiceControl;

namespace Bramezo.Trip.TripSystem.Tests
{
	/// <summary>
	/// Gives each test its own Service Control Manager folder, registry and home folder holding
	/// bin/tripd.exe, and runs the built tsvcctl.exe in them as a user does. PATH must reach
	/// stubs/taskkill and MONO_IOMAP must be all, as the README's test command sets them.
	/// </summary>
	public abstract class TestFolders
	{
		/// <summary>
		/// root holds every folder a test touches, scm receives one record file per installed
		/// service, and home is the folder passed with --home.
		/// </summary>
		protected string root, scm, home;
		protected string output;

		[SetUp]
		public void SetUp()
		{
			// A random folder name keeps each test from seeing another test's records or registry
			// values.
			root = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			scm = Path.Combine( root, "scm" );
			home = Path.Combine( root, "home" );
			Directory.CreateDirectory( scm );
			Directory.CreateDirectory( Path.Combine( home, "bin" ) );
			// An empty bin/tripd.exe is enough for home to pass the tool's required-files check;
			// tripnetd.exe is never created, yet installing tripnetd still succeeds.
			File.WriteAllText( Path.Combine( home, "bin/tripd.exe" ), "" );
			// The window's calls read it from this process; the tsvcctl runs inherit it.
			Environment.SetEnvironmentVariable( "SCM_DIR", scm );
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete( root, true );
		}

		/// <summary>
		/// Runs tsvcctl with stdin closed, so a pause for a key ends at once. Keeps what it printed
		/// in output and returns its exit code.
		/// </summary>
		protected int Run( params string[] args )
		{
			string exe = Path.Combine( Path.GetDirectoryName( typeof( ServiceControlForm ).Assembly.Location ), "tsvcctl.exe" );
			// Arguments are joined with single spaces and not quoted, so an argument reaches
			// tsvcctl whole only if it has no spaces; only the exe path is wrapped in quotes.
			ProcessStartInfo psi = new ProcessStartInfo( "mono", "\"" + exe + "\" " + string.Join( " ", args ) );
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			// Points the tool's registry at root/reg, the folder SetRegistryHome writes into, so
			// no run reads values written by another test.
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine( root, "reg" );
			using( Process p = Process.Start( psi ) )
			{
				// With stdin closed, a wait for a key reads end of input at once instead of
				// blocking the test.
				p.StandardInput.Close();
				// Reading all output before WaitForExit keeps a full stdout pipe from blocking the
				// child while the test waits for it.
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}
	}

	[TestFixture]
	public class ConsoleTests : TestFolders
	{
		string Record( string service )
		{
			// A record holds one item per line: the name, the binary path, the display name, the
			// description and the state, stopped or running.
			return File.ReadAllText( Path.Combine( scm, service ) );
		}

		void SetRegistryHome( string key, string dir )
		{
			// The tool reads TDBS_HOME from values.xml in a folder under LocalMachine/software
			// named after key.
			string path = Path.Combine( root, "reg/LocalMachine/software/" + key + "/tripsystem" );
			Directory.CreateDirectory( path );
			File.WriteAllText( Path.Combine( path, "values.xml" ),
				"<values><value name=\"TDBS_HOME\" type=\"string\">" + dir + "</value></values>" );
		}

		[Test]
		public void StatusIsTheDefaultAction()
		{
			// The upper-case name is accepted and reported in lower case, and with no action flag
			// the tool only prints the status.
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "TRIPD" ) );
			StringAssert.Contains( "Service tripd is not installed and is not running.", output );
		}

		[Test]
		public void InstallRegistersEachServiceWithItsBinaryAndDescription()
		{
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--install", "tripd" ) );
			StringAssert.Contains( "Service tripd installed", output );
			// The binary path joins home to bin\tripd.exe with backslashes, and a newly installed
			// service is stopped.
			Assert.AreEqual( "Tripd\n" + home + "\\bin\\tripd.exe\nTrip Daemon\n" +
				"TRIPsystem service that controls batch job execution, locks and user concurrency\nstopped\n", Record( "tripd" ) );
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--install", "tripnetd" ) );
			Assert.AreEqual( "tripnetd\n" + home + "\\bin\\tripnetd.exe\nTripnet Daemon\nTRIPsystem network service\nstopped\n",
				Record( "tripnetd" ) );
		}

		[Test]
		public void InstallStartStopUninstall()
		{
			// Status reports running, so in one run it is taken after the start.
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--install", "--start", "--status", "tripd" ) );
			StringAssert.Contains( "Service tripd started", output );
			StringAssert.Contains( "Service tripd is installed and is running.", output );
			StringAssert.EndsWith( "running\n", Record( "tripd" ) );
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--stop", "--status", "tripd" ) );
			StringAssert.Contains( "Service tripd is installed and is not running.", output );
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--start", "tripd" ) );
			// Uninstall succeeds on the service the previous run left running, and the service's
			// record file is removed.
			Assert.AreEqual( 0, Run( "--console", "--home=" + home, "--uninstall", "--status", "tripd" ) );
			StringAssert.Contains( "Service tripd is not installed and is not running.", output );
			Assert.IsFalse( File.Exists( Path.Combine( scm, "tripd" ) ) );
		}

		[Test]
		public void HelpPrintsTheUsage()
		{
			Assert.AreEqual( 0, Run( "--console", "--help", "tripd" ) );
			StringAssert.Contains( "USAGE: [OPTIONS] servicename", output );
		}

		[Test]
		public void RefusedCommandsExitWithOne()
		{
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "tripdd" ) );
			StringAssert.Contains( "ERROR: Invalid service name \"tripdd\"", output );
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "--restart", "tripd" ) );
			StringAssert.Contains( "ERROR: Invalid argument \"--restart\"", output );
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "--install", "--uninstall", "tripd" ) );
			StringAssert.Contains( "I cannot do both", output );
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "--start", "--stop", "tripd" ) );
			StringAssert.Contains( "I cannot do both", output );
			// None of the refused commands wrote a record before exiting.
			Assert.IsFalse( File.Exists( Path.Combine( scm, "tripd" ) ) );

			Run( "--console", "--home=" + home, "--install", "tripd" );
			// A repeated install, and a stop of a stopped service, both exit with 1 and print the
			// system's message after MESSAGE:.
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "--install", "tripd" ) );
			StringAssert.Contains( "MESSAGE: The specified service already exists.", output );
			Assert.AreEqual( 1, Run( "--console", "--home=" + home, "--stop", "tripd" ) );
			StringAssert.Contains( "MESSAGE: The service has not been started.", output );
		}

		[Test]
		public void HomeFolderFromOptionOrRegistry()
		{
			// The escaped quotes reach tsvcctl as quote marks around the path, which are stripped
			// before the binary path is built.
			Assert.AreEqual( 0, Run( "--console", "--home=\\\"" + home + "\\\"", "--install", "tripd" ) );
			StringAssert.Contains( "\n" + home + "\\bin\\tripd.exe\n", Record( "tripd" ) );

			Assert.AreEqual( 1, Run( "--console", "--home=" + home + "/none", "tripd" ) );
			StringAssert.Contains( "ERROR: Parameter --home did not specify a valid directory", output );
			Assert.AreEqual( 1, Run( "--console", "--home=" + root, "tripd" ) );
			StringAssert.Contains( "Reason: Required files do not exist.", output );

			Assert.AreEqual( 1, Run( "--console", "tripd" ) );
			StringAssert.Contains( "ERROR: The TRIPsystem installation directory could not be found.", output );
			// A registry home without the required files fails, and the tool echoes the value it
			// read after Value:.
			SetRegistryHome( "bramezo", root );
			Assert.AreEqual( 1, Run( "--console", "tripd" ) );
			StringAssert.Contains( "Value: " + root, output );
			// With a second key naming the valid home, the run succeeds although the first key
			// still holds root; the service was installed by this test's first run.
			SetRegistryHome( "drarodor services", home );
			Assert.AreEqual( 0, Run( "--console", "tripd" ) );
			StringAssert.Contains( "Service tripd is installed", output );
		}

		[Test]
		public void InstallerModeClosesMmcAndNeverWaits()
		{
			string mmc = Path.Combine( root, "mmc.exe" );
			// A copy of sleep named mmc.exe, run for 60 seconds, gives taskkill a process to end
			// by that name.
			File.Copy( "/bin/sleep", mmc );
			Process.Start( "chmod", "+x " + mmc ).WaitForExit();
			using( Process p = Process.Start( mmc, "60" ) )
			{
				Assert.AreEqual( 0, Run( "--is-installer", "--home=" + home, "--install", "tripd" ) );
				// Installer mode first prints the program name and each argument on its own
				// indented line; taskkill, found through PATH, then reports ending mmc.exe.
				StringAssert.StartsWith( "tsvcctl\n   --is-installer\n   --home=" + home + "\n   --install\n   tripd\n", output );
				StringAssert.Contains( "SUCCESS: The process \"mmc.exe\"", output );
				StringAssert.DoesNotContain( "Press any key", output );
				// The mmc.exe process must exit long before its 60 seconds run out.
				Assert.IsTrue( p.WaitForExit( 5000 ) );
			}
		}
	}
}
