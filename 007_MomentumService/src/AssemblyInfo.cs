using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("MomentumService")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("MomentumService")]
[assembly: AssemblyCopyright("Copyright ©  2017")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// log4net reads its configuration (the log file) from MomentumService.exe.config.
[assembly: log4net.Config.XmlConfigurator]

// The tests reach the service's own SQL helpers (Defines).
[assembly: InternalsVisibleTo("Momentum.Tests")]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("7fbcf70a-5349-468f-a386-01ac1893cfc6")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
// You can specify all the values or you can default the Build and Revision Numbers 
// by using the '*' as shown below:
[assembly: AssemblyVersion("1.4.81.30062")]
[assembly: AssemblyFileVersion("1.4.81.30062")]
