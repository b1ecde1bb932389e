// Stand-in for the WPF Toolkit's charting LinearAxis: a range only, drawn by nothing.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation { X, Y }

    public class LinearAxis : FrameworkElement
    {
        public AxisOrientation Orientation { get; set; }

        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        public double? Interval { get; set; }
    }
}
