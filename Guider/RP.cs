/*
 * Builds and shows a log-log time-current band for one breaker curve. The constructor reads In and
 * Ii from curveName.XML, builds an MCB_Panel editor, creates the CurveData visuals, wires the
 * click and delete handlers, computes the path geometry in initCurve and draws it. A click on the
 * curve toggles selection, which adds this object's panel to the grid or removes it. Save captures
 * the panel text and status in an RPMeta. Set writes that text back, re-reads In from the panel,
 * rebuilds the geometry and reselects the curve if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using MLang;
using System.Globalization;

namespace Guider
{
    class RP : ICurve
    {
        private Canvas canvas;
        private Grid grid;

        private string aliasOrg;

        private double In;
        private double Ii;

        private MCB_Panel p;

        private string name;
        private string alias;
        private DataFormat.CurveData data;

        private StackPanel panel;
        private Random rand = new Random();

        public RP(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Keeps hyphen-separated parts 1 and 3, so "a-b-c-d" becomes "MCB-b-d". An alias with
            // fewer than four parts throws IndexOutOfRangeException. The last character of part 3
            // later picks the point table.
            this.alias = "MCB-" + alias.Split('-')[1] + "-" + alias.Split('-')[3];
            this.grid = grid;
            // In must be loaded before initPanel copies it into boxIn and before initCurve scales
            // the point tables by it.
            InitParasFromXml();
            panel = initPanel();
            // CurveData receives the unshortened alias, while the panel and label text use the
            // shortened one.
            data = new DataFormat.CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();
        }

        /// <summary>
        /// The curve is removed from the display and its entry from Tools.CurveList.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            Remove();
            Tools.RemoveCurve(this);
        }

        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }
        /// <summary>
        /// The curve's status works as a toggle: Common selects it, and Selected returns it to the
        /// common brushes and hides the panel. Any other status is ignored.
        /// </summary>
        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (data.CurrentStatus)
            {
                case DataFormat.Status.Common:
                    BeSelected();
                    break;
                case DataFormat.Status.Selected:
                    data.CurrentStatus = DataFormat.Status.Common;
                    data.MainCurve.Stroke = data.commonBrush;
                    data.ConnectionLine.Stroke = data.lineBrush;
                    grid.Children.Remove(panel);
                    break;
            }
        }

        /// <summary>
        /// Lays the panel out for grid row 1, columns 3 to 6, sized to the MCB_Panel it hosts. It
        /// is only added to the grid by BeSelected.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);
            p = new MCB_Panel();
            panel.Children.Add(p);
            panel.Height = p.Height;
            panel.Width = p.Width;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);
            p.boxIn.Text = In.ToString();
            p.boxId.Text = alias;
            return panel;
        }

        /// <summary>
        /// The cast truncates toward zero, so an In of 6.3 reports 6.
        /// </summary>
        public int IN { get { return (int)In; } }

        public DataFormat.CurveData Data { get { return data; } }

        public StackPanel Panel { get { return panel; } }

        public string Name { get { return name; } }

        public string Alias { get { return alias; } }

        /// <summary>
        /// Unlike the click toggle, this leaves ConnectionLine's stroke untouched and applies the
        /// brush given by the caller.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Looks up the class5 element whose name child equals this curve's name. If none matches,
        /// rp is null and the indexer access throws. double.Parse uses the current culture, so the
        /// decimal separator must match it.
        /// </summary>
        public void InitParasFromXml()
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode root = doc.DocumentElement;
            var nodes = root.ChildNodes;
            XmlNode rp = root.SelectSingleNode("//class5[name='" + name + "']");
            In = double.Parse(rp["In"]["value"].InnerText);
            Ii = double.Parse(rp["Ii"]["value"].InnerText);
        }

        public void BeSelected()
        {
            // Tools.RemovePanel runs before this curve's status and brushes change.
            Tools.RemovePanel();
            data.CurrentStatus = DataFormat.Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;

            // The visuals are removed and drawn again after the stroke change.
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        public void initCurve()
        {
            PointCollection pc = new PointCollection();
            Point start, end;
            start = new Point();
            end = new Point();
            // Ii is converted to amperes only for the duration of this method and divided back at
            // the end, so across a call it is unchanged apart from rounding.
            Ii = Ii * In;
            // Each table gives X in amperes as a multiple of In and Y in seconds. Every table has
            // the same shape. Indices 0 to 9 fall along the lower edge, 10 is a vertical drop and
            // 11 rounds a corner. Indices 12 to 14 run out to 100000 A and back, 15 rounds the
            // opposite corner, 16 climbs vertically, and the rest return along the upper edge.
            List<Point> points1 = new List<Point>
            {
            new Point(1.01*In, 7200 ),
            new Point(1.05*In, 2000),
            new Point(1.09*In, 1000),
            new Point(1.13*In, 500),
            new Point(1.22*In, 200),
            new Point(1.31*In, 100),
            new Point(1.44*In, 50),
            new Point(1.74*In, 20),
            new Point(2.1*In, 10),
            new Point(3*In, 2),
            new Point(3*In, 0.02),
            new Point(4.5*In, 0.01),
            new Point(100000,0.01),
            new Point(100000,0.02),
            new Point(8*In,0.02),
            new Point(5*In, 0.05),
            new Point(5*In, 10),
            new Point(3.16*In, 50),
            new Point(2.45*In, 100),
            new Point(2*In, 200),
            new Point(1.56*In, 500),
            new Point(1.38*In, 1000),
            new Point(1.27*In, 2000),
            new Point(1.18*In, 7200),
            };
            List<Point> points2 = new List<Point>
            {
            new Point(1.01*In, 7200 ),
            new Point(1.04*In, 1000),
            new Point(1.06*In, 500),
            new Point(1.09*In, 200),
            new Point(1.11*In, 100),
            new Point(1.14*In, 50),
            new Point(1.2*In, 20),
            new Point(1.43*In, 5),
            new Point(1.88*In, 2),
            new Point(5*In, 0.8),
            new Point(5*In, 0.02),
            new Point(7*In, 0.01),
            new Point(100000,0.01),
            new Point(100000,0.015),
            new Point(15*In,0.015),
            new Point(10*In,0.03),
            new Point(10*In, 2),
            new Point(7*In, 5),
            new Point(4.15*In, 10),
            new Point(3.16*In, 20),
            new Point(2.39*In, 50),
            new Point(2.08*In, 100),
            new Point(1.82*In, 200),
            new Point(1.61*In, 500),
            new Point(1.49*In, 1000),
            new Point(1.39*In, 2000),
            new Point(1.27*In, 7200),
            };
            List<Point> points3 = new List<Point>
            {
            new Point(1.01*In, 7200 ),
            new Point(1.06*In, 2000),
            new Point(1.10*In, 1000),
            new Point(1.25*In, 200),
            new Point(1.38*In, 100),
            new Point(1.53*In, 50),
            new Point(1.8*In, 20),
            new Point(3*In, 5),
            new Point(5.23*In, 2),
            new Point(10*In, 0.5),
            new Point(10*In, 0.02),
            new Point(13*In, 0.01),
            new Point(100000,0.01),
            new Point(100000,0.015),
            new Point(30*In,0.015),
            new Point(20*In,0.03),
            new Point(20*In, 2),
            new Point(11.53*In, 5),
            new Point(5*In, 20),
            new Point(2.57*In, 50),
            new Point(2.12*In, 100),
            new Point(1.79*In, 200),
            new Point(1.54*In, 500),
            new Point(1.41*In, 1000),
            new Point(1.32*In, 2000),
            new Point(1.21*In, 7200),
            };
            List<Point> points4 = new List<Point>
            {
            new Point(1.01*In, 7200 ),
            new Point(1.03*In, 2000),
            new Point(1.06*In, 1000),
            new Point(1.11*In, 500),
            new Point(1.22*In, 200),
            new Point(1.65*In, 50),
            new Point(2.62*In, 20),
            new Point(4.42*In, 10),
            new Point(6.54*In, 5),
            new Point(8*In, 2),
            new Point(8*In, 0.03),
            new Point(11*In, 0.02),
            new Point(100000,0.02),
            new Point(100000,0.02),
            new Point(16*In,0.02),
            new Point(12*In, 0.03),
            new Point(12*In, 2),
            new Point(10.68*In, 5),
            new Point(8.68*In, 10),
            new Point(6.13*In, 20),
            new Point(3.25*In, 50),
            new Point(1.83*In, 200),
            new Point(1.53*In, 500),
            new Point(1.4*In, 1000),
            new Point(1.32*In,2000),
            new Point(1.23*In, 7200),
            };
            List<Point> points5 = new List<Point>
            {
            new Point(1.1*In, 7200 ),
            new Point(1.14*In, 2400),
            new Point(1.22*In, 600),
            new Point(1.33*In, 200),
            new Point(1.46*In, 60),
            new Point(1.78*In, 20),
            new Point(2.44*In, 5),
            new Point(3.9*In, 2),
            new Point(5.78*In, 1),
            new Point(8*In, 0.25),
            new Point(8*In, 0.02),
            new Point(11*In, 0.01),
            new Point(100000,0.01),
            new Point(100000,0.02),
            new Point(18*In,0.02),
            new Point(12*In, 0.05),
            new Point(12*In, 1),
            new Point(7*In, 5),
            new Point(3.19*In, 20),
            new Point(2.06*In, 60),
            new Point(1.7*In, 120),
            new Point(1.49*In, 600),
            new Point(1.36*In, 2400),
            new Point(1.32*In, 7200),
            };
            List<Point> points = new List<Point>();
            // Chooses the table from the last character of the shortened alias: B, C or D. Any
            // other character uses table 4 when the alias contains the text "RPC-10*In", and table
            // 5 otherwise. All five tables are rebuilt on every call.
            char curveType = alias.Last();
            switch (curveType)
            {
                case 'B':
                    points = points1;
                    break;
                case 'C':
                    points = points2;
                    break;
                case 'D':
                    points = points3;
                    break;
                default:
                    {
                        if (alias.Contains("RPC-10*In"))
                            points = points4;
                        else
                            points = points5;
                        break;
                    }
            }
            // The layout is x origin, y baseline, pixels per x decade (five decades) and pixels
            // per y decade (six decades). With this mapping 1 A falls at x=50 and 100000 A at the
            // canvas width. 0.01 s falls on the baseline and 10000 s at y=0.
            double[] transRec = { 50.0, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };

            for (int i = 0; i < points.Count; ++i)
            {
                // Worked example: with a canvas width of 550, transRec[2] is 100. For In=16, the
                // first point's X of 16.16 A maps to log10(16.16)*100+50 ≈ 170.9 px. An In of 0 or
                // less makes Log10 return -Infinity or NaN.
                double x1 = Math.Log10(points[i].X) * transRec[2] + transRec[0];
                double y1 = transRec[1] - (Math.Log10(points[i].Y) + 2) * transRec[3];
                // The chosen list is overwritten in place, so from here on points holds pixel
                // coordinates.
                points[i] = new Point(x1, y1);
            }
            // ctrlP[2i] is point i's incoming control and ctrlP[2i+1] its outgoing one. Each
            // starts at the midpoint toward a neighbour, or at the point itself at either end. The
            // pair is shifted so its midpoint lies on point i, then pulled to 0.6 of its distance.
            // Example: for (0,0), (10,0), (20,10), point 1 gets controls (7,-1.5) and (13,1.5).
            List<Point> ctrlP = new List<Point>();
            for (int i = 0; i < points.Count; ++i)
            {
                Point c1, c2;
                c1 = new Point();
                c2 = new Point();
                c1 = (i == 0) ? points[0] : average(points[i - 1], points[i]);
                c2 = (i == points.Count - 1) ? points[points.Count - 1] : average(points[i], points[i + 1]);

                Point avg = average(c1, c2);
                Point offset = sub(points[i], avg);
                c1 = mul(add(c1, offset), points[i], 0.6);
                c2 = mul(add(c2, offset), points[i], 0.6);
                ctrlP.Add(c1);
                ctrlP.Add(c2);
            }

            PathFigure pf = new PathFigure();
            pf.StartPoint = points[0];
            for (int i = 1; i < points.Count; ++i)
            {
                // Segment i runs from point i-1 to point i. Indices 1 to 9 and 17 onward are
                // Bezier curves using the previous point's outgoing control and this point's
                // incoming one. Indices 10, 12, 13, 14 and 16 are straight lines, and 11 and 15
                // are arcs.
                if (i < 10 || i > 16)
                {
                    BezierSegment bs = new BezierSegment(ctrlP[i * 2 - 1], ctrlP[i * 2], points[i], true);
                    bs.IsSmoothJoin = true;
                    pf.Segments.Add(bs);
                }
                double[] lineIndex = { 10, 12, 13, 14, 16 };
                if (lineIndex.Contains(i))
                {
                    LineSegment ls = new LineSegment(points[i], true);
                    pf.Segments.Add(ls);
                }
                double[] arcIndex = { 11, 15 };
                if (arcIndex.Contains(i))
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = points[i];
                    // The arc radius is log10(2) or log10(2.5) decades, converted to pixels with
                    // the y decade size. The arc into point 11 turns counterclockwise and the one
                    // into point 15 clockwise.
                    double r = (i == 11) ? Math.Log10(2) : Math.Log10(2.5);
                    arc.Size = new Size(r * transRec[3], r * transRec[3]);
                    arc.SweepDirection = (i == 11 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise);
                    arc.IsLargeArc = false;
                    pf.Segments.Add(arc);
                }
            }

            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(pf);

            // Restores Ii to a multiple of In, undoing the scaling at the start of the method.
            Ii = Ii / In;

            // The start is one of pixel points 4 to 7, since Next's upper bound is exclusive. The
            // end sits 30 to 99 px left or right and 10 to 79 px lower on screen, so each rebuild
            // places the connection line differently.
            start = points[rand.Next(4, 8)];
            end = new Point(start.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), start.Y + rand.Next(10, 80));

            data.MainCurve.Data = pg;
            data.ConnectionLine.X1 = start.X;
            data.ConnectionLine.Y1 = start.Y;
            data.ConnectionLine.X2 = end.X;
            data.ConnectionLine.Y2 = end.Y;
        }

        /// <summary>
        /// Alias stores the unshortened string, so passing it back to the constructor reproduces
        /// the same shortened alias. In and Ii are stored as the raw text box strings.
        /// </summary>
        public IMeta Save()
        {
            return new RPMeta
            {
                Type = "RP",
                Name = this.name,
                Alias = this.aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }
        /// <summary>
        /// Unboxing throws InvalidCastException unless meta is an RPMeta. Only In is re-read from
        /// the panel, so Ii keeps its value from the XML even though boxIi gets the saved text.
        /// </summary>
        public void Set(IMeta meta)
        {
            RPMeta saved = (RPMeta)meta;
            p.boxIn.Text = saved.In;
            p.boxIi.Text = saved.Ii;
            data.CurrentStatus = saved.CurrentStatus;

            initParasFromControls();
            initCurve();
            if (saved.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
        }

        private void initParasFromControls()
        {
            // In is replaced by whatever Tools.GetNumber returns for boxIn, with the current In
            // passed as its second argument.
            In = Tools.GetNumber(p.boxIn, In);

        }

        /// <summary>
        /// The alias is left-aligned and padded to 18 characters, followed by In in default
        /// formatting. The text uses 18-unit black Arial in the current MLanguage culture.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            return new FormattedText(String.Format("{0,-18}: In={1}A", alias, In), CultureInfo.GetCultureInfo(MLanguage.CurrentLang),
                System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }

        private Point average(Point x, Point y) { return new Point((x.X + y.X) / 2, (x.Y + y.Y) / 2); }

        private Point add(Point x, Point y) { return new Point(x.X + y.X, x.Y + y.Y); }

        private Point sub(Point x, Point y) { return new Point(x.X - y.X, x.Y - y.Y); }
        /// <summary>
        /// Returns y + (x - y) * d, which moves x toward y so that its distance from y is scaled by
        /// d. For x=(5,0), y=(10,0) and d=0.6, the result is (7,0).
        /// </summary>
        private Point mul(Point x, Point y, double d)
        {
            Point t = sub(x, y);
            t = new Point(t.X * d, t.Y * d);
            t = add(y, t);

            return t;
        }
    }

    /// <summary>
    /// A serializable snapshot used by Save and Set. In and Ii hold the panel text exactly as
    /// typed, not parsed numbers.
    /// </summary>
    [Serializable]
    internal struct RPMeta : IMeta
    {
        public string In;
        public string Ii;
        public DataFormat.Status CurrentStatus;
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
    }

}
