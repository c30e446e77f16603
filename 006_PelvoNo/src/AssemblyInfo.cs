using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly: AssemblyTitle( "PelvoNo" )]
[assembly: AssemblyDescription( "" )]
[assembly: AssemblyConfiguration( "" )]
[assembly: AssemblyCompany( "Sample Imaging Software" )]
[assembly: AssemblyProduct( "PelvoNo" )]
[assembly: AssemblyCopyright( "Copyright ©2015-2016 Sample Imaging Software" )]
[assembly: AssemblyTrademark( "" )]
[assembly: AssemblyCulture( "" )]
[assembly: AssemblyVersion("1.4.81.0")]
