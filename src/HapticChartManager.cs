/*
 * Keeps a WPF toolkit chart's line data as an observable list of Location points, and converts
 * between those points, mouse positions and device intensity bytes. Axes[0] is taken as the time
 * axis and Axes[1] as the intensity axis. The list lives in the chart's DataContext:
 * InitHapticChart or SetRawDataOnChart puts it there, and the other methods read it back.
 * Intensities from 0 to the y maximum map linearly onto bytes 80 to 255 in both directions.
 * Location raises PropertyChanged on every property set, so edits to existing points redraw
 * without rebuilding the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using Microsoft.Win32;

namespace SeltaVan
{
    class HapticChartManager
    {
        public static double endTime = 0;

        /// <summary>
        /// Places flat points at the y minimum every x interval from 0 up to the x maximum
        /// inclusive. Decimal stepping avoids floating drift, so Maximum 2 with Interval 0.1 makes
        /// exactly 21 points. Interval must be positive for the loop to end.
        /// </summary>
        public static void InitHapticChart(Chart hapticChart)
        {
            LinearAxis x = (LinearAxis)hapticChart.Axes[0];
            LinearAxis y = (LinearAxis)hapticChart.Axes[1];
            ObservableCollection<Location> dataList = new ObservableCollection<Location>();
            decimal end       = Convert.ToDecimal(x.Maximum);
            decimal interval  = Convert.ToDecimal(x.Interval);

            for (decimal i = 0; i <= end; i = i + interval)
            {
                dataList.Add(new Location((double)i, (double)y.Minimum));
            }
            hapticChart.DataContext = dataList;
        }

        public static Location SetGraphPoint(Point p, Chart chart)
        {
            LinearAxis x = (LinearAxis)chart.Axes[0];
            LinearAxis y = (LinearAxis)chart.Axes[1];
            LineSeries lineSeries = (LineSeries)chart.Series[0];
            double xMax = (double)x.Maximum;
            double yMax = (double)y.Maximum;
            double interval = (double)x.Interval;

            // Maps a pixel x onto the time axis: a 400-pixel width, x maximum 2 and p.X 100 give
            // 0.5, and half an interval (0.05 at Interval 0.1) is then added.
            double x1 = (p.X * xMax) / lineSeries.ActualWidth;
            
            x1 += (interval / 10) * 5;  // 간격의 절반을 추가하기 위해 interval 의 1/10 의 5배수를 더한다.

            // Pixel y grows downward, so it is subtracted from the top: height 200, y maximum 10
            // and p.Y 50 give 7.5, which Math.Round's to-even rounding turns into 8.
            double y1 = yMax - p.Y * yMax / (lineSeries.ActualHeight);
            y1 = Math.Round(y1);

            return new Location(x1, y1);
        }


        /// <summary>
        /// Overwrites the intensity of the first point lying within one interval of the new time;
        /// only when there is none is the point appended, at the end of the list whatever its time.
        /// </summary>
        public static void insertData(Location location, Chart caller, double interval)
        {
            LineSeries lineSeries = (LineSeries)caller.Series[0];
            ObservableCollection<Location> dataLine = (ObservableCollection<Location>)lineSeries.DataContext;

            IEnumerator<Location> iter = dataLine.GetEnumerator();

            while (iter.MoveNext())
            {
                if (Math.Abs(iter.Current.time - location.time) < interval)
                {
                    iter.Current.intense = location.intense;
                    return;                         // if same x of location is exist, just overWrite it.
                }
            }

            dataLine.Add(location);                 // add the new point on haptic data chart.
        }

        public static Location[] GetSeriesData(Chart c)
        {
            ObservableCollection<Location> dataLine = (ObservableCollection<Location>)c.DataContext;
            return dataLine.ToArray<Location>();
        }

        /// <summary>
        /// Points whose time lies inside [from, to] become bytes and the rest stay 0. Each
        /// intensity is scaled to 80..255 and then by weight as a percentage: y maximum 10,
        /// intensity 5 and weight 100 give 167.5, which Convert.ToByte rounds to 168, and weight 50
        /// gives 84.
        /// </summary>
        public static byte[] GetSeriesIntenseData(Chart c, double weight, double from, double to)
        {
            ObservableCollection<Location> dataLine = (ObservableCollection<Location>)c.DataContext;
            LinearAxis yAxis = (LinearAxis)c.Axes[1];
            byte yMax = Convert.ToByte(yAxis.Maximum);

            Location[] getArray = dataLine.ToArray<Location>();
            

            byte[] data= new byte[getArray.Length];

            for (int i = 0; i < getArray.Length; i++)
            {
                if (getArray[i].time >= from && getArray[i].time <= to ) {
                    // 0..yMax maps to 80..255, the inverse of SetRawDataOnChart.
                    double max = 175;
                    max = max / yMax;

                    double dByte = ((getArray[i].intense * max + HapticsData.MIN_OUT) * (weight / 100));

                    if (dByte > 255) dByte = 255;
                    if (dByte < 0) dByte = 0;

                    data[i] = Convert.ToByte(dByte);
                }
            }

            return data;
        }

        /// <summary>
        /// Sets the x interval, fixes the visible range at 20 intervals and makes one point per
        /// byte at i * interval. The point count is the larger of rawData.Length and y maximum over
        /// y interval, so y maximum 10, y interval 1 and six bytes add four zero points.
        /// </summary>
        public static void SetRawDataOnChart(Chart c, byte[] rawData, double interval)
        {
            ObservableCollection<Location> dataLine = new ObservableCollection<Location>();

            LinearAxis x = (LinearAxis)c.Axes[0];
            LinearAxis y = (LinearAxis)c.Axes[1];

            x.Interval = interval;
            x.Maximum = x.Interval * 20;
            x.InputScope = new InputScope() { RegularExpression = x.Interval + "" };

            byte length = Convert.ToByte((y.Maximum / y.Interval));
            int realLength = length < rawData.Length? rawData.Length : length;

            byte max = 175;
            
            for (int i=0; i< realLength; i++)
            {
                if (i < rawData.Length)
                {
                    // 80..255 maps back to 0..yMax, rounded as GetSeriesIntenseData rounds; a byte
                    // below 80 reads as 0, and the caller's array is left as it is.
                    int intense = Math.Max(rawData[i] - HapticsData.MIN_OUT, 0);
                    dataLine.Add(new Location(i * interval, Math.Round((intense * (double)y.Maximum) / max)));
                }
                else
                {
                    dataLine.Add(new Location(i * interval, 0)); // add space if rawData is shorter than the y axis length
                }
            }

            c.DataContext = dataLine;
        }

        /// <summary>
        /// Takes the second point's time as the old interval, so going from 0.1 to 0.2 gives a
        /// ratio of 2. The list needs at least two points and a nonzero second time; the first
        /// point is not rescaled, which keeps it in place when it sits at 0.
        /// </summary>
        public static void ScalingXData(Chart c, double interval) // when change Interval, scaling Xdata of chart.
        {
            ObservableCollection<Location> dataLine = (ObservableCollection<Location>)c.DataContext;
            IEnumerator<Location> iter = dataLine.GetEnumerator();

            iter.MoveNext();
            iter.MoveNext();

            double scaleRatio = (interval/iter.Current.time);

            do
            {
                iter.Current.time = iter.Current.time * scaleRatio;
            } while (iter.MoveNext());
        }
    }

    /// <summary>
    /// The constructor and the public fields skip notification; only the properties update a bound
    /// chart.
    /// </summary>
    class Location : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public double _time;     // x
        public double _intense; //  y

        public Location(double x, double y)
        {
            _time = x;
            _intense = y;
        }

        public double time
        {
            get { return _time; }
            set
            {
                _time = value;
                NotifyPropertyChanged("time");
            }
        }
        public double intense
        {
            get { return _intense; }
            set
            {
                _intense = value;
                NotifyPropertyChanged("intense");
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }


}
