/*
 * Builds and manages one curve on a shared canvas. Its shape comes from fixed point tables scaled
 * by a rated value In, which is read from curveName.XML. The constructor loads In and Ii, builds
 * the side panel and creates the CurveData visuals. It then calls initCurve, which picks a table
 * by alias suffix and In, maps it to log-scaled canvas coordinates and turns it into a path of
 * Bezier, line and arc segments. Clicking the curve toggles between common and selected, and
 * selecting shows the parameter panel in the grid. Save and Set carry state through the
 * serializable MCCB_BMA_XTAMeta struct, and Set rebuilds the path from the panel's In text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace Guider
{
    class MCCB_BMA_XTA : ICurve
    {
        /// <summary>
        /// Used only to place the connection line, so each rebuild may put it somewhere else.
        /// </summary>
        Random rand = new Random();

        Canvas canvas;
        Grid grid;

        /// <summary>
        /// The alias exactly as passed in, kept unchanged so Save hands back what the constructor
        /// received.
        /// </summary>
        string aliasOrg;

        /// <summary>
        /// Read from XML, or after Set from the panel's In box; it scales most X values in the
        /// point tables and chooses which table is drawn.
        /// </summary>
        double In;

        /// <summary>
        /// Read from XML; initCurve multiplies it by In and divides it back, so it leaves with its
        /// incoming value when In is non-zero.
        /// </summary>
        double Ii;

        /// <summary>
        /// The MCB_Panel whose text boxes hold In, Id and Ii; Save and Set read and write these
        /// boxes directly.
        /// </summary>
        MCB_Panel p;

        String name;

        /// <summary>
        /// Display alias rebuilt in the constructor; its last dash part selects the curve family in
        /// initCurve.
        /// </summary>
        String alias;

        DataFormat.CurveData data;

        /// <summary>
        /// StackPanel wrapping p; it is added to grid on selection and removed on deselection or
        /// deletion.
        /// </summary>
        StackPanel panel;

        public MCCB_BMA_XTA(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Needs at least four dash-separated parts or the indexing throws; part 0 is dropped
            // and parts 1 and 2 are joined without a dash, e.g. "X-A-B-C" becomes "MCCB-AB-C".
            this.alias = "MCCB-" + alias.Split('-')[1] + alias.Split('-')[2] + '-' + alias.Split('-')[3];
            this.grid = grid;
            // Order matters: In must be loaded before initPanel writes it into the box and before
            // initCurve scales the tables, and data must exist before initCurve assigns its path.
            InitParasFromXml();
            panel = initPanel();
            // Here alias is the constructor parameter, not the rebuilt field, so CurveData
            // receives the original string.
            data = new DataFormat.CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();
        }
        /// <summary>
        /// Clears this curve's panel and visuals, then passes itself to Tools.RemoveCurve.
        /// </summary>
        void DelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Remove();
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            this.grid.Children.Remove(panel);
            data.Remove();
        }

        /// <summary>
        /// A click on a common curve selects it; a click on a selected one restores the normal
        /// strokes and hides the panel; any other status is left unchanged.
        /// </summary>
        void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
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
        /// Places the panel at grid row 1, column 3 spanning four columns, sizes it to the
        /// MCB_Panel and fills the In and Id boxes; the Ii box is not written here.
        /// </summary>
        StackPanel initPanel()
        {
            StackPanel canvasPanel = new StackPanel();
            Grid.SetRow(canvasPanel, 1);
            Grid.SetColumn(canvasPanel, 3);
            Grid.SetColumnSpan(canvasPanel, 4);
            p = new MCB_Panel();
            canvasPanel.Children.Add(p);
            canvasPanel.Height = p.Height;
            canvasPanel.Width = p.Width;
            canvasPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            canvasPanel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            canvasPanel.Margin = new Thickness(5, 5, 0, 0);
            p.boxIn.Text = this.In.ToString();
            p.boxId.Text = this.alias;
            return canvasPanel;
        }

        /// <summary>
        /// In truncated toward zero by the cast, e.g. 12.7 gives 12.
        /// </summary>
        public int IN
        {
            get { return (int)this.In; }
        }

        public DataFormat.CurveData Data
        {
            get { return this.data; }
        }

        public StackPanel Panel
        {
            get { return this.panel; }
        }

        public string Name
        {
            get { return this.name; }
        }
        public string Alias
        {
            get { return this.alias; }
        }

        /// <summary>
        /// Deselects from outside: detaches the panel and applies the caller's brush; unlike a
        /// click, the connection line stroke is not touched.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Looks up the first class5 element anywhere in curveName.XML, taken from the application
        /// base directory, whose name child equals this curve's name, and parses its In/value and
        /// Ii/value texts with the current culture.
        /// </summary>
        public void InitParasFromXml()
        {
            string curveNameXML = System.AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument xml = new XmlDocument();
            xml.Load(curveNameXML);
            XmlNode xn = xml.DocumentElement;
            XmlNodeList xnl = xn.ChildNodes;
            // If no element matches, node is null and the next line throws.
            XmlNode node = xn.SelectSingleNode("//class5[name='" + this.name + "']");
            In = Double.Parse(node["In"]["value"].InnerText);
            Ii = Double.Parse(node["Ii"]["value"].InnerText);
        }


        /// <summary>
        /// Calls Tools.RemovePanel first, then marks this curve selected, recolours it, removes and
        /// redraws its visuals and shows its panel in the grid.
        /// </summary>
        public void BeSelected()
        {
            Tools.RemovePanel();
            data.CurrentStatus = DataFormat.Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        public void initCurve()
        {
            PointCollection points = new PointCollection();
            Point start = new Point();
            Point end = new Point();
            // Scaled here and divided back at the end of the method; nothing in between reads it.
            Ii *= In;
            // Linear in In: 0.25 at In=15 and 0.15 at In=32; only lowFix uses it, as the time of
            // its point at current 600.
            double tMax = 0.25 - 0.1 * (In - 15) / (32 - 15);
            // Each table outlines a closed band in (current, time) terms: the left edge from time
            // 7200 downward, straight legs along time 0.01 out to current 100000 and back at 0.02,
            // then the right edge up to 7200 again. The values 400, 600, 800 and 100000 are
            // absolute; the rest are multiples of In. The segment rules below expect indices 10 to
            // 15 to be these bottom legs in every table.
            List<Point> lowFix = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.08 * In, 3600),new Point(1.09 * In, 600),new Point(1.13 * In, 360),new Point(1.3 * In, 128),new Point(2 * In, 28),new Point(3 * In, 10),new Point(4 * In, 5),new Point(6.02 * In, 2),
                new Point(400,0.2), new Point(400,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(800, 0.02), new Point(600, 0.05), new Point(600,tMax), new Point(18.24 * In, 1), new Point(12.36 * In, 2), new Point(7.82 * In, 5), new Point(5.57 * In, 10), new Point(4 * In, 20), new Point(2.64 * In, 60), new Point(2.14*In, 120),
                new Point(1.65 * In, 360),new Point(1.52*In, 600),new Point(1.3*In, 2909),new Point(1.27*In, 7200)
            };
            List<Point> mediumFix1 = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.08 * In, 1800),new Point(1.12 * In, 840),new Point(1.18 * In, 480),new Point(1.3 * In, 249),new Point(2 * In, 56),new Point(3.07 * In, 20),new Point(4.52 * In, 10),new Point(9.19 * In, 3),new Point(11.2 * In, 1.2),
                new Point(11.2*In,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(24.59 * In, 0.02), new Point(16.8 * In, 0.05), new Point(16.8*In, 2.2), new Point(13.93 * In, 5.4), new Point(5.35 * In, 30), new Point(4 * In, 53), new Point(2.83 * In, 120), new Point(1.96*In, 360),new Point(1.72*In,600),new Point(1.48*In,1200),
                new Point(1.3*In,3324),new Point(1.27*In,7200)
            };
            List<Point> mediumFix2 = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.08 * In, 1800),new Point(1.12 * In, 840),new Point(1.18 * In, 480),new Point(1.3 * In, 249),new Point(2 * In, 56),new Point(3.07 * In, 20),new Point(4.52 * In, 10),new Point(7.86 * In, 4),new Point(9.52 * In, 1.6),
                new Point(9.52*In,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(20 * In, 0.02), new Point(14.38 * In, 0.05), new Point(14.38*In, 3), new Point(11.92 * In, 7), new Point(5.35 * In, 30), new Point(4 * In, 53), new Point(2.83 * In, 120), new Point(1.96*In,360),new Point(1.72*In,600),new Point(1.48*In,1200),
                new Point(1.3*In,3324),new Point(1.27*In,7200)
            };
            // Linear in In: 0.2 at In=15 and 0.34 at In=32; used by lowFormer as the time of its
            // (400, tMin) point.
            double tMin = 0.2 + 0.14 * (In - 15) / (32 - 15);
            List<Point> lowFormer = new List<Point>() {
                new Point(1.07 * In, 7200),new Point(1.08 * In, 1200),new Point(1.09 * In, 600),new Point(1.14 * In, 360),new Point(1.3 * In, 128),new Point(1.95 * In, 30),new Point(3 * In, 10),new Point(5 * In, 3),new Point(8.95 * In, 1),
                new Point(400,tMin), new Point(400,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(800, 0.02), new Point(600, 0.05), new Point(600, 0.36), new Point(15 * In, 3.4), new Point(8.27 * In, 10), new Point(4.81 * In, 30), new Point(2.72 * In, 120), new Point(1.89 * In, 360),new Point(1.52*In,840),new Point(1.28*In,3238),
                new Point(1.28*In,7200)
            };
            List<Point> mediumLatter1 = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.08 * In, 1800),new Point(1.15 * In, 600),new Point(1.22 * In, 360),new Point(1.55 * In, 120),new Point(2 * In, 56),new Point(3 * In, 21),new Point(4.52 * In, 10),new Point(7 * In, 4.8),new Point(11.19 * In, 1.4),
                new Point(11.19*In,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(22.3 * In, 0.02), new Point(16.8 * In, 0.05), new Point(16.8*In, 1), new Point(15 * In, 4.2), new Point(10 * In, 9.6), new Point(6 * In, 24), new Point(4 * In, 54), new Point(3 * In, 104),new Point(2*In,339),new Point(1.58*In,840),
                new Point(1.3*In,3402),new Point(1.27*In,7200)
            };
            List<Point> mediumLatter2 = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.09 * In, 1200),new Point(1.14 * In, 600),new Point(1.3 * In, 249),new Point(1.56 * In, 120),new Point(2 * In, 56),new Point(3 * In, 21),new Point(4.44 * In, 10),new Point(7 * In, 4.9),new Point(11.19 * In, 1.4),
                new Point(11.19*In,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(22.3 * In, 0.02), new Point(16.8 * In, 0.05), new Point(16.8*In, 1), new Point(15 * In, 4.2), new Point(9.75 * In, 10), new Point(6 * In, 22), new Point(3.72 * In, 60), new Point(2.85 * In, 120), new Point(2*In,371),
                new Point(1.66*In,840),new Point(1.3*In,4733),new Point(1.28*In,7200)
            };
            List<Point> upperFix = new List<Point>() {
                new Point(1.08 * In, 7200),new Point(1.08 * In, 1800),new Point(1.11 * In, 840),new Point(1.17 * In, 479),new Point(1.3 * In, 243),new Point(2 * In, 57),new Point(3 * In, 24),new Point(4.67 * In, 10),new Point(7.38 * In, 4.5),new Point(9.5 * In, 1.6),
                new Point(9.5*In,0.01), new Point(100000,0.01), new Point(100000,0.02),
                new Point(19.3* In, 0.02), new Point(14.53 * In, 0.05), new Point(14.53*In, 1.6), new Point(11.24 * In, 7.9), new Point(6 * In, 25), new Point(3.82 * In, 60), new Point(2.88 * In, 120), new Point(2*In,369),
                new Point(1.66*In,840),new Point(1.44*In,1800),new Point(1.3*In,4680),new Point(1.27*In,7200)
            };

            // Stays empty for any suffix other than STA, LTA or HTA, and points_[0] below then
            // throws.
            List<Point> points_ = new List<Point>();
            string connectWay = alias.Split('-').Last();
            // Bounds are inclusive, so In=32 takes the low table and In=100 still takes the second
            // medium one; HTA adds a split at 63.
            switch (connectWay)
            {
                case "STA":
                case "LTA":
                    if (In <= 32)
                        points_ = lowFix;
                    else if (In <= 100)
                        points_ = mediumFix1;
                    else
                        points_ = mediumFix2;
                    break;
                case "HTA":
                    if (In <= 32)
                        points_ = lowFormer;
                    else if (In <= 63)
                        points_ = mediumLatter1;
                    else if (In <= 100)
                        points_ = mediumLatter2;
                    else
                        points_ = upperFix;
                    break;
            }

            // Offset X, bottom Y, pixels per decade of current (five decades, 1 to 100000) and
            // pixels per decade of time (six decades, 0.01 to 10000).
            double[] coordinate = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            for (int i = 0; i < points_.Count; i++)
            {
                // E.g. current 100 on a 550-wide canvas: log10(100)=2, so 2*100+50 gives X=250.
                double X = Math.Log10(points_[i].X) * coordinate[2] + coordinate[0];
                // Time 0.01 lands on the bottom line; time 1 sits two decades, 2*coordinate[3]
                // pixels, above it.
                double Y = coordinate[1] - (Math.Log10(points_[i].Y) + 2) * coordinate[3];
                points_[i] = new Point(X, Y);
            }

            List<Point> ctrlPoints = new List<Point>();
            // For each point, two Bezier control points are built from the midpoints to its
            // neighbours, shifted so their mean sits on the point and pulled 60% of the way
            // towards it; this keeps the curve smooth through every table point. ctrlPoints holds
            // two entries per point, at 2i and 2i+1.
            for (int i = 0; i < points_.Count; i++)
            {
                Point p1 = new Point(), p2 = new Point();
                p1 = (i == 0) ? points_[0] : average(points_[i - 1], points_[i]);
                p2 = (i == points_.Count - 1) ? points_[points_.Count - 1] : average(points_[i], points_[i + 1]);
                Point mid = average(p1, p2);
                Point del = sub(points_[i], mid);
                p1 = mul(add(p1, del), points_[i], 0.6);
                p2 = mul(add(p2, del), points_[i], 0.6);
                ctrlPoints.Add(p1);
                ctrlPoints.Add(p2);
            }
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = points_[0];
            // Segment i ends at point i; Beziers use the outgoing control of point i-1 (index
            // 2i-1) and the incoming control of point i (index 2i), while points 10 to 13 and 15
            // get straight lines and point 14 an arc.
            for (int i = 1; i < points_.Count; i++)
            {
                if (i <= 9 || i >= 16)
                {
                    BezierSegment bs = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], points_[i], true);
                    bs.IsSmoothJoin = true;
                    pathFigure.Segments.Add(bs);
                }
                double[] special = { 10, 11, 12, 13, 15 };
                if (special.Contains(i))
                {
                    LineSegment ls = new LineSegment(points_[i], true);
                    pathFigure.Segments.Add(ls);
                }
                special = new double[] { 14 };
                if (special.Contains(i))
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = points_[i];
                    // Radius is log10(3) decades of the time axis in pixels; inside this branch i
                    // is 14, so the sweep resolves to clockwise.
                    double r = Math.Log10(3);
                    arc.Size = new Size(r * coordinate[3], r * coordinate[3]);
                    arc.SweepDirection = (i == 11) ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    arc.IsLargeArc = false;
                    pathFigure.Segments.Add(arc);
                }
            }
            PathGeometry pathGeo = new PathGeometry();
            pathGeo.Figures.Add(pathFigure);

            Ii /= In;
            // Random.Next excludes its upper bound, so the line starts at one of points 4 to 7,
            // all on the left edge.
            start = points_[rand.Next(4, 8)];
            // The end lies 30 to 99 pixels left or right and 10 to 79 pixels lower, since screen Y
            // grows downward.
            end = new Point(start.X + rand.Next(30, 100) * ((rand.Next() % 2 == 0) ? 1 : -1), start.Y + rand.Next(10, 80));
            data.MainCurve.Data = pathGeo;
            data.ConnectionLine.X1 = start.X;
            data.ConnectionLine.Y1 = start.Y;
            data.ConnectionLine.X2 = end.X;
            data.ConnectionLine.Y2 = end.Y;
        }

        /// <summary>
        /// Values are taken from the text boxes rather than the fields, so In and Ii are saved as
        /// typed, together with the original alias and current status.
        /// </summary>
        public IMeta Save()
        {
            MCCB_BMA_XTAMeta meta = new MCCB_BMA_XTAMeta();
            meta.Type = "MCCB_BMA_XTA";
            meta.Name = name;
            meta.Alias = aliasOrg;
            meta.In = p.boxIn.Text;
            meta.Ii = p.boxIi.Text;
            meta.CurrentStatus = data.CurrentStatus;
            return meta;
        }

        /// <summary>
        /// The cast throws for any other IMeta type. Only In is parsed back from its box before the
        /// path is rebuilt; the Ii box is restored but not read. A saved Selected status re-runs
        /// BeSelected so the panel shows again.
        /// </summary>
        public void Set(IMeta meta)
        {
            MCCB_BMA_XTAMeta metaObject = (MCCB_BMA_XTAMeta)meta;
            p.boxIn.Text = metaObject.In;
            p.boxIi.Text = metaObject.Ii;
            data.CurrentStatus = metaObject.CurrentStatus;
            initParasFromControls();
            initCurve();
            if (metaObject.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
        }
        /// <summary>
        /// Passes the box and the current In to Tools.GetNumber and stores its result as In.
        /// </summary>
        void initParasFromControls()
        {
            In = Tools.GetNumber(p.boxIn, In);
        }
        /// <summary>
        /// Pads the alias left-aligned to 18 columns, e.g. "MCCB-AB-C         : In=32A", drawn in
        /// Arial 18 black with the culture named by MLang.MLanguage.CurrentLang.
        /// </summary>
        public System.Windows.Media.FormattedText GetFormattedParas()
        {
            return new System.Windows.Media.FormattedText(
                String.Format("{0,-18}: In={1}A", alias, In),
                System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Arial"),
                18.0,
                System.Windows.Media.Brushes.Black
                );
        }

        Point average(Point x, Point y)
        {
            return new Point((x.X + y.X) / 2, (x.Y + y.Y) / 2);
        }

        Point add(Point x, Point y)
        {
            return new Point(x.X + y.X, x.Y + y.Y);
        }
        Point sub(Point x, Point y)
        {
            return new Point(x.X - y.X, x.Y - y.Y);
        }
        /// <summary>
        /// Returns y + (x - y) * d, a point d of the way from y to x; e.g. y=(0,0), x=(10,0), d=0.6
        /// gives (6,0).
        /// </summary>
        Point mul(Point x, Point y, double d)
        {
            Point p = sub(x, y);
            p = new Point(p.X * d, p.Y * d);
            p = add(y, p);
            return p;
        }
    }
    /// <summary>
    /// Snapshot written by Save and read by Set; In and Ii hold the panel's raw text and Alias the
    /// unmodified constructor alias.
    /// </summary>
    [Serializable()]
    struct MCCB_BMA_XTAMeta : IMeta
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string In;
        public string Ii;
        public DataFormat.Status CurrentStatus;
    }
}
