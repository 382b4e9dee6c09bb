// Stand-in for SciChart (a commercial WPF renderer that no registry serves): the chart surface holds its series and axes and draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        public ObservableCollection<FastLineRenderableSeries> RenderableSeries { get; } = new ObservableCollection<FastLineRenderableSeries>();
        public IAxis XAxis { get; set; }
        public IAxis YAxis { get; set; }

        /// <summary>
        /// The stand-in makes and checks no licence key
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }
    }
}
