using System.Reflection;

[assembly: AssemblyTitle("Weltador.Cloud.Uplink.Interface")]
[assembly: AssemblyProduct("WELTADOR Cloud Uplink")]
[assembly: AssemblyVersion("4.13.5806.27210")]
