using System.Reflection;

[assembly: AssemblyTitle( "WELTADOR Cloud Uplink Service Manager" )]
[assembly: AssemblyDescription( "Creates, configures, starts and stops the WELTADOR Cloud Uplink Service instances of this machine." )]
[assembly: AssemblyVersion( "1.0.0.0" )]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Weltador.Tests" )]
