/*
 * Button that starts sign-in and license checkout; in JWT mode it only shows a message.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace RenneMex.UI.Toolbar
{
    internal class SignIn : Button
    {
        protected override void OnClick() => MLBModule.Current.ConsumeLicense();
    }
}
