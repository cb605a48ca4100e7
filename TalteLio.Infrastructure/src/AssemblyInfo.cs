using System;
using System.Reflection;                                           // needed for Assembly version number 
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: ComVisible(true)]
[assembly: CLSCompliant(true)]

[assembly: AssemblyConfiguration("NET 3.5")]
[assembly: AssemblyCopyright("Rallera Quarefen")]
[assembly: AssemblyCompany("Rallera Quarefen")]
[assembly: AssemblyDescription("Rallera Quarefen")]
[assembly: AssemblyProduct("Rallera Quarefen")]

[assembly: AssemblyTrademark("Rallera Quarefen")]
[assembly: AssemblyVersion("3.1.0.5")]
[assembly: AssemblyTitle("TalteLio.Infrastructure")]
[assembly: Guid("C77F8A6F-1840-418a-B065-C3BA897BFC7B")]

[assembly: ThemeInfo(ResourceDictionaryLocation.SourceAssembly, ResourceDictionaryLocation.None)]
