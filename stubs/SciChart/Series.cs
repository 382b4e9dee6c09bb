// Stand-in for SciChart (a commercial WPF renderer that no registry serves): line series and their x, y data, kept and not drawn.
using System.Collections.Generic;
using System.Windows;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
    }

    public class XyDataSeries<TX, TY> : IDataSeries
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            xValues.AddRange(x);
            yValues.AddRange(y);
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : UIElement
    {
        public IDataSeries DataSeries { get; set; }
    }
}

namespace SciChart.Examples.ExternalDependencies.Data
{
    /// <summary>
    /// FFT of 2^logN points: the project calls only init
    /// </summary>
    public class FFT2
    {
        public uint Length { get; private set; }

        public void init(uint logN)
        {
            Length = 1u << (int)logN;
        }
    }
}
