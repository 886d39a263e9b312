/*
 * Toolbar button that opens the CalculateLimitLine geoprocessing tool dialog on click, without
 * awaiting it.
 */
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Contracts;

namespace RenneMex.UI.Toolbar
{
    internal class CalculateLimitLineBtn : Button
    {
        protected override void OnClick() => Geoprocessing.OpenToolDialogAsync(@"MaritimeLimitsAndBoundaries.CalculateLimitLine");
    }
}
