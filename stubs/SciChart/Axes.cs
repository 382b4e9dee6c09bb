// Stand-in for SciChart (a commercial WPF renderer that no registry serves): axes, their visible range and label provider.
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Once,
        Never
    }

    public interface IAxis
    {
        LabelProviderBase LabelProvider { get; set; }
        AutoRange AutoRange { get; set; }
        IRange VisibleRange { get; set; }
    }

    public class NumericAxis : IAxis
    {
        private LabelProviderBase labelProvider;

        public LabelProviderBase LabelProvider
        {
            get { return labelProvider; }
            set
            {
                labelProvider = value;
                labelProvider.ParentAxis = this;
            }
        }

        public AutoRange AutoRange { get; set; }
        public IRange VisibleRange { get; set; } = new DoubleRange(0, 10);
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public abstract class LabelProviderBase
    {
        public IAxis ParentAxis { get; internal set; }

        public virtual string FormatLabel(IComparable dataValue)
        {
            return dataValue.ToString();
        }

        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
        IRange SetMinMax(double min, double max);
    }

    public class DoubleRange : IRange
    {
        private double min;
        private double max;

        public DoubleRange(double min, double max)
        {
            this.min = min;
            this.max = max;
        }

        public IComparable Min { get { return min; } }
        public IComparable Max { get { return max; } }

        public IRange SetMinMax(double min, double max)
        {
            this.min = min;
            this.max = max;
            return this;
        }
    }
}
