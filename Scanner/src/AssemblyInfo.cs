using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly : AssemblyTitle("Scanner")]
[assembly : AssemblyDescription("")]
[assembly : AssemblyConfiguration("")]
[assembly : AssemblyCompany("Example Systems")]
[assembly : AssemblyProduct("Scanner")]
[assembly : AssemblyCopyright("Copyright © Example Systems 2019")]
[assembly : AssemblyTrademark("")]
[assembly : AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.

[assembly : ComVisible(false)]
[assembly : InternalsVisibleTo("Scanner.Tests")]

// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly : Guid("55c4d21f-0df2-4e2b-87fb-201eac8fc93d")]

// Version information for an assembly consists of the following four values:
//
//      Major Build
//      Minor Revision
//
// You can specify all the values or you can default the Revision and Build Numbers 
// by using the '*' as shown below:

[assembly : AssemblyVersion("1.0.0.0")]
[assembly : AssemblyFileVersion("1.0.0.0")]
