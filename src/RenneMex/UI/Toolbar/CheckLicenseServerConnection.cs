/*
 * Toolbar button asking the module singleton to show its license status message.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace RenneMex.UI.Toolbar
{
    internal class CheckLicenseServerConnection : Button
    {
        protected override void OnClick() => MLBModule.Current.CheckLicenseServerHeartBeat();
    }
}
