/*
 * Toolbar button that opens the multiple-input limit-line geoprocessing tool dialog on click,
 * without awaiting it.
 */
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Contracts;

namespace RenneMex.UI.Toolbar
{
    internal class CalculateLimitLineMultiBtn : Button
    {
        protected override void OnClick() => Geoprocessing.OpenToolDialogAsync(@"MaritimeLimitsAndBoundaries.CalculateLimitLineMultipleInput");
    }
}
