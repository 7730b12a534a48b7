using System.Reflection;

// The title names the registry key "Software\Ralbevel Media\MyTube" and the AppData folder;
// the trademark is the web address that the about view opens.
[assembly: AssemblyTitle("MyTube")]
[assembly: AssemblyDescription("MyTube")]
[assembly: AssemblyCompany("Ralbevel Media")]
[assembly: AssemblyProduct("MyTube")]
[assembly: AssemblyCopyright("Copyright © Ralbevel Media")]
[assembly: AssemblyTrademark("http://www.ralbevel.example/")]
[assembly: AssemblyVersion("6.0.0.0")]
[assembly: AssemblyFileVersion("6.0.0.0")]
