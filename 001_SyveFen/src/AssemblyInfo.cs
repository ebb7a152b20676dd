using System.Reflection;
using System.Windows;

[assembly: AssemblyVersion("2.3.3.0")]
