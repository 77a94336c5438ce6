using System;
using System.Runtime.InteropServices;

namespace Bramezo.Trip.TripSystem.Install
{
	/// <summary>
	/// One Windows service, driven through the Service Control Manager. A failing call throws an
	/// exception carrying the system's message for the last Win32 error.
	/// </summary>
	class Win32Service
	{
		private const uint SC_MANAGER_CONNECT = 0x0001;
		private const uint SC_MANAGER_CREATE_SERVICE = 0x0002;
		private const uint SERVICE_QUERY_STATUS = 0x0004;
		private const uint SERVICE_ALL_ACCESS = 0xF01FF;
		private const uint SERVICE_WIN32_OWN_PROCESS = 0x00000010;
		private const uint SERVICE_AUTO_START = 0x00000002;
		private const uint SERVICE_ERROR_NORMAL = 0x00000001;
		private const uint SERVICE_CONFIG_DESCRIPTION = 1;
		private const uint SERVICE_CONTROL_STOP = 0x00000001;
		private const uint SERVICE_RUNNING = 0x00000004;

		[StructLayout(LayoutKind.Sequential)]
		private struct SERVICE_STATUS
		{
			public uint dwServiceType;
			public uint dwCurrentState;
			public uint dwControlsAccepted;
			public uint dwWin32ExitCode;
			public uint dwServiceSpecificExitCode;
			public uint dwCheckPoint;
			public uint dwWaitHint;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SERVICE_DESCRIPTION
		{
			public string lpDescription;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern IntPtr OpenSCManager( string lpMachineName, string lpDatabaseName, uint dwDesiredAccess );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern IntPtr CreateService( IntPtr hSCManager, string lpServiceName, string lpDisplayName, uint dwDesiredAccess, uint dwServiceType, uint dwStartType, uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ChangeServiceConfig2( IntPtr hService, uint dwInfoLevel, ref SERVICE_DESCRIPTION lpInfo );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern IntPtr OpenService( IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool StartService( IntPtr hService, uint dwNumServiceArgs, IntPtr lpServiceArgVectors );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ControlService( IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool QueryServiceStatus( IntPtr hService, ref SERVICE_STATUS lpServiceStatus );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool DeleteService( IntPtr hService );

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle( IntPtr hSCObject );

		string name;
		string binaryPath;
		string displayName;
		string description;

		/// <summary>
		/// A service known by name only, enough for every action but Install.
		/// </summary>
		public Win32Service( string name )
		{
			this.name = name;
		}

		public Win32Service( string name, string binaryPath, string displayName, string description )
		{
			this.name = name;
			this.binaryPath = binaryPath;
			this.displayName = displayName;
			this.description = description;
		}

		/// <summary>
		/// Opens the manager with scmAccess and the service through open, makes one call on the
		/// service and closes both handles. The error message is read before any handle is closed,
		/// since closing would overwrite the last error.
		/// </summary>
		private void Run( uint scmAccess, Func<IntPtr, IntPtr> open, Func<IntPtr, bool> call )
		{
			IntPtr hSCM = OpenSCManager( null, null, scmAccess );
			IntPtr hService = IntPtr.Zero;
			try
			{
				if( hSCM == IntPtr.Zero || ( hService = open( hSCM ) ) == IntPtr.Zero || !call( hService ) )
					throw new Exception( Win32Error.GetLastMessage() );
			}
			finally
			{
				if( hService != IntPtr.Zero )
					CloseServiceHandle( hService );
				if( hSCM != IntPtr.Zero )
					CloseServiceHandle( hSCM );
			}
		}

		private void Run( uint access, Func<IntPtr, bool> call )
		{
			Run( SC_MANAGER_CONNECT, hSCM => OpenService( hSCM, name, access ), call );
		}

		/// <summary>
		/// Registers the service to start with Windows, then sets its description.
		/// </summary>
		public void Install()
		{
			SERVICE_DESCRIPTION sd;
			sd.lpDescription = description;
			Run( SC_MANAGER_CREATE_SERVICE,
				hSCM => CreateService( hSCM, name, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
					SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, binaryPath, null, IntPtr.Zero, null, null, null ),
				hService => ChangeServiceConfig2( hService, SERVICE_CONFIG_DESCRIPTION, ref sd ) );
		}

		public void Uninstall()
		{
			Run( SERVICE_ALL_ACCESS, hService => DeleteService( hService ) );
		}

		public void Start()
		{
			Run( SERVICE_ALL_ACCESS, hService => StartService( hService, 0, IntPtr.Zero ) );
		}

		public void Stop()
		{
			SERVICE_STATUS ss = new SERVICE_STATUS();
			Run( SERVICE_ALL_ACCESS, hService => ControlService( hService, SERVICE_CONTROL_STOP, ref ss ) );
		}

		/// <summary>
		/// Only a service that cannot be opened counts as not installed; a manager that cannot be
		/// opened throws.
		/// </summary>
		public bool IsInstalled
		{
			get
			{
				IntPtr hSCM = OpenSCManager( null, null, SC_MANAGER_CONNECT );
				if( hSCM == IntPtr.Zero )
					throw new Exception( Win32Error.GetLastMessage() );
				IntPtr hService = OpenService( hSCM, name, SERVICE_QUERY_STATUS );
				if( hService != IntPtr.Zero )
					CloseServiceHandle( hService );
				CloseServiceHandle( hSCM );
				return hService != IntPtr.Zero;
			}
		}

		/// <summary>
		/// A service that is not installed is not running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				SERVICE_STATUS ss = new SERVICE_STATUS();
				if( IsInstalled )
					Run( SERVICE_QUERY_STATUS, hService => QueryServiceStatus( hService, ref ss ) );
				return ss.dwCurrentState == SERVICE_RUNNING;
			}
		}
	}
}
