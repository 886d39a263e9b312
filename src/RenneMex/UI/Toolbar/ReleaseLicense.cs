/*
 * Toolbar button that signs the user out via the module singleton.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace RenneMex.UI.Toolbar
{
    internal class ReleaseLicense : Button
    {
        protected override void OnClick() => MLBModule.Current.ReleaseLicenseButtonClicked();
    }
}
