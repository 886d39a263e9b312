// Stands in for ArcGIS Pro starting the add-in: it loads the module that Config.daml marks
// autoLoad="true" and shows what the host shows the user. It clicks no buttons.
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

// Reads Config.daml, creates MLBModule and runs Initialize, which picks the licence mode.
var extension = (IExtensionConfig)FrameworkApplication.FindModule("MLBAddin_Module");
Console.WriteLine($"Licensing: {extension.ProductName} | {extension.State} | {extension.Message}");

var signIn = FrameworkApplication.GetPlugInWrapper("RenneMex_ConsumeLicenseButton", false);
Console.WriteLine($"MLB sign-in button: {signIn.Caption} | {signIn.Tooltip}");
