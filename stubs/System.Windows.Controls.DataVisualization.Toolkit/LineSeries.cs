// Stand-in for the WPF Toolkit's charting LineSeries: its points as one plain line over the
// chart's X and Y axes, drawn again when a point is added or a point's value changes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(LineSeries),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnItemsSourceChanged));

        readonly List<INotifyPropertyChanged> watchedItems = new List<INotifyPropertyChanged>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= series.Redraw;
            if (e.NewValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += series.Redraw;
        }

        void Redraw(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        double Value(object item, string path)
        {
            return Convert.ToDouble(item.GetType().GetProperty(path).GetValue(item));
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A transparent background lets a click anywhere on the series reach it.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

            foreach (INotifyPropertyChanged item in watchedItems) item.PropertyChanged -= Redraw;
            watchedItems.Clear();

            Chart chart = Parent as Chart;
            LinearAxis x = chart?.Axis(AxisOrientation.X);
            LinearAxis y = chart?.Axis(AxisOrientation.Y);
            // With no X or Y axis this stub draws nothing, while the Toolkit creates axes for the
            // data itself.
            if (ItemsSource == null || x == null || y == null) return;

            // A missing Minimum or Maximum falls back to 0 or 1 here, where the Toolkit fits the
            // range to the data.
            double xMin = x.Minimum ?? 0, xMax = x.Maximum ?? 1, yMin = y.Minimum ?? 0, yMax = y.Maximum ?? 1;
            List<Point> points = new List<Point>();
            foreach (object item in ItemsSource)
            {
                if (item is INotifyPropertyChanged watched)
                {
                    watched.PropertyChanged += Redraw;
                    watchedItems.Add(watched);
                }
                points.Add(new Point(
                    (Value(item, IndependentValuePath) - xMin) * ActualWidth / (xMax - xMin),
                    ActualHeight - (Value(item, DependentValuePath) - yMin) * ActualHeight / (yMax - yMin)));
            }

            Pen pen = new Pen(Brushes.SteelBlue, 2);
            Point[] line = points.OrderBy(p => p.X).ToArray();
            // Only a plain line is drawn, without the Toolkit's data point markers.
            for (int i = 1; i < line.Length; i++) dc.DrawLine(pen, line[i - 1], line[i]);
        }
    }
}
