using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;


[assembly: AssemblyTitle("TalteLio.ModuleMain")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("TalteLio")]
[assembly: AssemblyProduct("TalteLio.ModuleMain")]
[assembly: AssemblyCopyright("Copyright © 2023 TalteLio")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
















[assembly: AssemblyVersion("3.1.0.5")]
[assembly: AssemblyFileVersion("3.1.0.5")]
