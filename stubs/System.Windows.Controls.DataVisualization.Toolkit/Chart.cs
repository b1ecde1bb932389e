// Stand-in for the WPF Toolkit's charting Chart: a title over its series, which fill the rest.
// No legend, plot area or styling.
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class Chart : DockPanel
    {
        public string Title { get; set; }

        public Collection<LinearAxis> Axes { get; } = new Collection<LinearAxis>();

        public Collection<LineSeries> Series { get; } = new Collection<LineSeries>();

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The series become children, so they inherit the chart's DataContext and get the mouse.
            TextBlock title = new TextBlock { Text = Title, HorizontalAlignment = HorizontalAlignment.Center };
            SetDock(title, Dock.Top);
            Children.Add(title);
            foreach (LineSeries series in Series) Children.Add(series);
        }

        internal LinearAxis Axis(AxisOrientation orientation)
        {
            foreach (LinearAxis axis in Axes)
                if (axis.Orientation == orientation) return axis;
            return null;
        }
    }
}
