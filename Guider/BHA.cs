/*
 * Builds one plotted curve on a WPF canvas, plus a side panel placed in a grid, from parameters
 * read out of curveName.XML. The constructor reads In and Ii, builds the panel, creates the
 * CurveData visuals, wires the mouse and delete handlers, then calls initCurve and Draw. That
 * order matters because the panel shows In and initCurve writes into data. initCurve picks one of
 * four fixed point tables by a code inside the name and by whether In is below 80. It maps the
 * table onto log-log canvas coordinates and joins the points with Bezier, line and arc segments.
 * Save and Set turn the panel text and the selection status into a BHAMeta and back, and Set
 * rebuilds the curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;

namespace Guider
{
    class BHA : ICurve
    {
        
        /// <summary>
        /// Drawing surface whose Width and Height set the plot area that initCurve maps points
        /// onto.
        /// </summary>
        private Canvas canvas;
        private Grid grid;
        /// <summary>
        /// Used only to place the connection line in initCurve, so each rebuild can put it
        /// somewhere new.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// The alias exactly as passed in; Save stores this one so a restored curve can build the
        /// display alias again.
        /// </summary>
        private String aliasOrg;

        /// <summary>
        /// Loaded from the XML and later reparsed from the panel; initCurve multiplies every table
        /// X value by it except the fixed 100000 ones.
        /// </summary>
        private double In;
        /// <summary>
        /// Holds a multiple of In; initCurve multiplies it by In and divides it back before
        /// returning, so outside that method it stays a multiple.
        /// </summary>
        private double Ii;

        /// <summary>
        /// Parameter panel whose text boxes Save reads and Set writes.
        /// </summary>
        private MCB_Panel p;

        private String name;
        private String alias;
        private DataFormat.CurveData data;
        /// <summary>
        /// Wrapper around p, created once by initPanel and added to or removed from grid as the
        /// selection changes.
        /// </summary>
        private StackPanel panel;

        public BHA(String name,String alias, Canvas canvas,Grid grid)
        {
            
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Uses dash-separated parts 1, 2 and 3 of the given alias, so the alias needs at least
            // four parts or indexing throws IndexOutOfRangeException; for example "A-B-C-D"
            // becomes "MCB-BC-D".
            this.alias = "MCB-" + alias.Split('-')[1] + alias.Split('-')[2] + "-" + alias.Split('-')[3];
            this.grid = grid;
            // In and Ii must be loaded before initPanel, which writes In into the panel box.
            InitParasFromXml();
            this.panel = initPanel();
            // CurveData receives the unmodified alias argument, not the display alias built above,
            // and it must exist before initCurve writes the geometry into its MainCurve.
            data = new DataFormat.CurveData(name, alias, canvas);
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            initCurve();
            data.Draw();
            
        }
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            Remove();
            // Removal from the drawing happens first, then this curve's entry leaves the shared
            // list.
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }

        
        /// <summary>
        /// Clicking the curve toggles it: an unselected curve becomes selected through BeSelected,
        /// and a selected one goes back to Common with its default brushes and its panel taken out
        /// of the grid.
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
        /// Places the wrapper at row 1, column 3, spanning four columns, aligned top-left with a 5
        /// pixel margin and sized to the MCB_Panel it holds.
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
            // Relies on In already being loaded; only In and the display alias are filled in here,
            // and the Ii box is left as the panel sets it.
            p.boxIn.Text = In.ToString();
            p.boxId.Text = alias;
            return panel;
           
        }
        
        /// <summary>
        /// Truncates In toward zero, so an In of 12.7 reports 12.
        /// </summary>
        public int IN
        {
            get
            {
                return (int)In;
            }
        }
        public DataFormat.CurveData Data
        {
            get 
            {
                return data;
            }
        }

        public StackPanel Panel
        {
            get
            {
                return panel;
            }
        }
        public String Name
        {
            get
            {
                return name;
            }
        }
        public String Alias
        {
            get
            {
                return alias;
            }
        }

        /// <summary>
        /// Deselects with a brush chosen by the caller; unlike the mouse-down path, it leaves the
        /// connection line stroke as it is.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }
        /// <summary>
        /// Fills In and Ii from the first &lt;class5&gt; element whose &lt;name&gt; child text
        /// equals this curve's name, in curveName.XML in the application base directory.
        /// </summary>
        public void InitParasFromXml()
        {
            String path = @AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";

            XmlDocument xml = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external DTDs or entities while
            // loading.
            xml.XmlResolver = null;
            xml.Load(path);

            //获取xml文件的根元素
            XmlNode root = xml.DocumentElement;

            //搜索子结点name等于name的<class5>结点
            XmlNode curveInXml = null;
            // The //class5 path matches at any depth and the first match wins; if none matches,
            // curveInXml stays null and the reads below throw NullReferenceException.
            foreach (XmlNode node in root.SelectNodes("//class5"))
            {
                if (node["name"] != null && node["name"].InnerText == name)
                {
                    curveInXml = node;
                    break;
                }
            }
            // Each value is the text of a <value> child under <In> or <Ii>; Double.Parse uses the
            // current culture and throws FormatException on text it cannot read.
            In = Double.Parse(curveInXml["In"]["value"].InnerText);
            Ii = Double.Parse(curveInXml["Ii"]["value"].InnerText);

        }

        public void BeSelected()
        {
            // Runs before this curve's own state changes, so nothing it resets on other curves can
            // undo the selection made below.
            Tools.RemovePanel();
            data.CurrentStatus = DataFormat.Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        /// <summary>
        /// Set calls this again after new panel values, so it builds every table and the geometry
        /// afresh from the current fields on each call.
        /// </summary>
        public void initCurve()
        {
            Point start = new Point();
            Point end = new Point();
            // Scaled to an absolute value here and divided back at the end, so callers only see
            // the multiple; an In of zero turns Ii into NaN.
            Ii *= In;
            // In each table X is a multiple of In except the fixed 100000 pair at indices 12 and
            // 13, and Y is an absolute value; the segment indices in the loop below depend on this
            // layout.
            List<Point> points2 = new List<Point>{
            new Point(1.13*In,7200), 
            new Point(1.13*In,3600), 
            new Point(1.20*In,600),
            new Point(1.45*In,120),
            new Point(2.00*In,25.00),
            new Point(2.55*In,9.00), 
            new Point(3.00*In , 5.00 ) , 
            new Point(4.00*In , 1.40) , 
            new Point(4.70*In , 0.50) , 
            new Point(5.00*In , 0.10) , 
            new Point(5.00*In , 0.02) , 
            new Point( 7.00*In , 0.01) , 
            new Point(  100000 , 0.01) , 
            new Point(  100000 , 0.02) , 
            new Point( 15.00*In, 0.02) , 
            new Point( 10.00*In, 0.05) ,
            new Point( 10.00*In, 0.10) , 
            new Point( 9.67*In, 0.2) , 
            new Point( 9.00*In, 0.5) ,
            new Point(8.20*In, 1.00), 
            new Point(7.24*In, 2.00), 
            new Point( 6.07*In , 5.00), 
            new Point(5.00*In , 10.00), 
            new Point(4.00*In , 20.00), 
            new Point(2.55*In, 120.00), 
            new Point(2.00*In, 360.00), 
            new Point(1.55*In, 1800), 
            new Point(1.45*In, 7200) 
            };

            // Same layout as points2, 28 points with the far-right pair at indices 12 and 13.
            List<Point> points1 = new List<Point>{
                new Point(1.13*In,7200),
                new Point(1.13*In,  3600), 
                new Point(1.20*In,600), 
                new Point(1.45*In,120), 
                new Point(2.00*In , 25.00) , 
                new Point(2.55*In , 9.55) , 
                new Point(4.33*In , 2.00) , 
                new Point(7.00*In , 0.50) , 
                new Point(9.00*In , 0.20) , 
                new Point(10.00*In , 0.10) , 
                new Point(10.00*In , 0.02) , 
                new Point(13.00*In, 0.01) , 
                new Point(100000, 0.01) , 
                new Point(100000, 0.02) , 
                new Point(23.00*In, 0.02) , 
                new Point(20.00*In , 0.03) , 
                new Point(20.00*In , 0.06) , 
                new Point(18.00*In , 0.2) , 
                new Point(15.20*In , 0.5) , 
                new Point(13.10*In , 1.0) , 
                new Point(7.80*In , 5.0) , 
                new Point(4.65*In , 20.0) , 
                new Point(2.97*In , 60.0) , 
                new Point(2.55*In , 111.0) , 
                new Point(2.02*In , 360.00) , 
                new Point(1.64*In , 1200.00) , 
                new Point(1.54*In , 3600.00) , 
                new Point(1.45*In , 7200.00) 
                };
            // points3 and points4 serve In of 80 or more and hold 25 points each, with the 100000
            // pair also at indices 12 and 13.
            List<Point> points3 = new List<Point>{
                new Point(1.20 * In , 7200)   , 
                new Point(1.26 * In , 1200)   , 
                new Point(1.41 * In , 120)    , 
                new Point(1.50 * In , 60)     , 
                new Point(1.70 * In , 30.00 ) , 
                new Point(1.91 * In , 20.00 ) , 
                new Point(2.56 * In , 10.00 ) , 
                new Point(3.34 * In , 5.00  ) , 
                new Point(5.04 * In , 2.00  ) , 
                new Point(8.00 * In , 0.39  ) , 
                new Point(8.00 * In , 0.02  ) , 
                new Point(10.00  * In , 0.011 ) , 
                new Point(100000  , 0.01   ) , 
                new Point(100000  , 0.015  ) , 
                new Point(12.00 * In, 0.019 ) , 
                new Point(10.00 * In, 0.031 ) , 
                new Point(10.00 * In, 0.79  ) , 
                new Point(8.56 * In , 2.00  ) , 
                new Point(5.58 * In , 5.00  ) , 
                new Point(4.00 * In , 10.00 ) , 
                new Point(2.89 * In , 20.00 ) , 
                new Point(2.00 * In , 60.00 ) , 
                new Point(1.69 * In , 120.00) , 
                new Point(1.52 * In , 600.00) , 
                new Point(1.34 * In , 7200) 
                };

            List<Point> points4 = new List<Point>{
                new Point(1.11 * In , 7200)    , 
                new Point(1.15 * In , 1200)   , 
                new Point(1.26 * In , 120)    , 
                new Point(1.52 * In , 30.00 ) , 
                new Point(2.00 * In , 10.00 ) , 
                new Point(3.55 * In , 2.00  ) , 
                new Point(4.68 * In , 1.00  ) , 
                new Point(6.35 * In , 0.50  ) , 
                new Point(9.12 * In , 0.20  ) , 
                new Point(10.00 * In , 0.086 )  , 
                new Point(10.00 * In , 0.02  )  , 
                new Point(15.00 * In  , 0.01   )  , 
                new Point(100000  , 0.01   )  , 
                new Point(100000  , 0.015  )  , 
                new Point(20.00 * In, 0.02  )  , 
                new Point(12.00 * In, 0.05  )  , 
                new Point(12.00 * In, 0.20  ) , 
                new Point(10.75 * In , 0.50  ) , 
                new Point(8.00 * In , 1.00  )  , 
                new Point(5.75 * In , 2.00  )   , 
                new Point(3.00 * In , 10.00 )  , 
                new Point(1.89 * In , 30.00 )  , 
                new Point(1.48 * In , 120.00) , 
                new Point(1.29 * In , 1200.00) , 
                new Point(1.23 * In , 7200) 
                };

            List<Point> points = new List<Point>();

            // Characters 2 and 3 of the name pick the table, so the name needs at least four
            // characters or Substring throws; for example "ab21cd" gives "21".
            String pre = name.Substring(2, 2);
            // Below 80, codes 11, 21 and 31 use points2 and codes 12, 22 and 32 use points1; from
            // 80 up they use points3 and points4. Any other code leaves points empty, and
            // points[0] below throws ArgumentOutOfRangeException.
            if (this.In < 80)
            {
                switch (pre)
                {
                    case "11":
                    case "21":
                    case "31":
                        points = points2;
                        break;
                    case "12":
                    case "22":
                    case "32":
                        points = points1;
                        break;
                }
            }
            else
            {
                switch (pre)
                {
                    case "11":
                    case "21":
                    case "31":
                        points = points3;
                         break;
                    case "12":
                         points = points4;
                         break;
                    case "22":
                        points = points4;
                        break;
                    case "32":
                        points = points4;
                        break;
                }
            }

            // Holds the origin X (50), the baseline Y (Height - 20), the pixels per decade in X
            // (five decades across Width - 50) and the pixels per decade in Y (six decades over
            // Height - 20).
            double[] coordinate = new double[] { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };

            for (int i = 0; i < points.Count; i++)
            {
                // X = 1 sits at the left edge; with Width 550 and Height 620 the array is {50,
                // 600, 100, 100}, and X = 100 maps to 2 * 100 + 50 = 250.
                double x = Math.Log10(points[i].X) * coordinate[2] + coordinate[0];
                // The +2 puts Y = 0.01 on the baseline at 600; Y = 7200 gives about 600 - 5.857 *
                // 100 = 14.3, higher on screen because WPF Y grows downward.
                double y = coordinate[1] - ((Math.Log10(points[i].Y) + 2) * coordinate[3]);
                points[i] = new Point(x, y);
            }
            // Two handles per point: index 2i is the one coming into point i and 2i + 1 the one
            // leaving it.
            List<Point> ctrlPoints = new List<Point>();
            for (int i = 0; i < points.Count; i++)
            {
                Point prep = new Point();
                Point nextp = new Point();
                // The first and last points stand in for the missing neighbour midpoint.
                prep = i == 0 ? points[0] : average(points[i - 1], points[i]);
                nextp = i == points.Count - 1 ? points[points.Count - 1] : average(points[i], points[i + 1]);
                Point avg = average(prep, nextp);
                // Both midpoints are shifted so they straddle point i, then mul keeps 60% of their
                // distance from it. For (0,0), (10,0), (20,10) at i = 1, the midpoints (5,0) and
                // (15,5) shift by (0,-2.5) and give the handles (7,-1.5) and (13,1.5).
                Point ex = sub(points[i], avg);
                prep = mul(add(prep, ex), points[i], 0.6);
                nextp = mul(add(nextp, ex), points[i], 0.6);
                ctrlPoints.Add(prep);
                ctrlPoints.Add(nextp);
            }

            PathFigure pl = new PathFigure();
            pl.StartPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                // Each index from 1 on adds exactly one segment: Bezier below 10 and above 16,
                // lines at 10, 12, 13, 14 and 16, and arcs at 11 and 15.
                if (i < 10 || i > 16)
                {//bezier
                    // The curve into point i uses point i - 1's leaving handle (2i - 1) and point
                    // i's incoming handle (2i).
                    BezierSegment bs = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], points[i],true);
                    bs.IsSmoothJoin = true;
                    pl.Segments.Add(bs);

                }
                if (new double[] { 10, 12, 13, 14, 16 }.Contains(i))
                {
                    LineSegment ls = new LineSegment(points[i], true);
                    pl.Segments.Add(ls);
                }
                if (new double[] { 11, 15 }.Contains(i))
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = points[i];

                    // The radius is the canvas height of log10(2) or log10(2.5) decades; at 100
                    // pixels per decade that is about 30.1 or 39.8 pixels.
                    double arcForSize = i == 11 ? Math.Log10(2) : Math.Log10(2.5);

                    arc.Size = new Size(arcForSize * coordinate[3], arcForSize * coordinate[3]);
                    // Index 11 bends counterclockwise and index 15 clockwise, and IsLargeArc false
                    // takes the shorter of the two possible arcs.
                    arc.SweepDirection = i == 11 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    arc.IsLargeArc = false;

                    pl.Segments.Add(arc);
                }

            }



            PathGeometry pathGeo = new PathGeometry();
            pathGeo.Figures.Add(pl);

            Ii /= In;

            // Random.Next excludes its upper bound, so the line starts at one of the mapped points
            // 4 to 7.
            start = points[rand.Next(4, 8)];
            // The end lies 30 to 99 pixels left or right at random and 10 to 79 pixels lower.
            end = new Point(start.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), start.Y + rand.Next(10, 80));


            data.MainCurve.Data = pathGeo;

            data.ConnectionLine.X1 = start.X;
            data.ConnectionLine.Y1 = start.Y;
            data.ConnectionLine.X2 = end.X;
            data.ConnectionLine.Y2 = end.Y;

        }

        /// <summary>
        /// Stores the raw alias and the panel text rather than parsed fields, so Set parses them
        /// again on restore.
        /// </summary>
        public IMeta Save()
        {
            return new BHAMeta()
            {
                Type = "BHA",
                Name = name,
                Alias = aliasOrg,
                In = this.p.boxIn.Text,
                Ii = this.p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }
        /// <summary>
        /// The cast throws InvalidCastException for any IMeta that is not a BHAMeta. The boxes are
        /// filled first, then In is parsed from them, the curve is rebuilt, and a saved Selected
        /// status is reapplied through BeSelected.
        /// </summary>
        public void Set(IMeta meta)
        {
            BHAMeta m = (BHAMeta)meta;
            this.p.boxIn.Text = m.In;
            this.p.boxIi.Text = m.Ii;
            this.data.CurrentStatus = m.CurrentStatus;
            // Only In is reparsed here; Ii keeps its current value while its box text is replaced.
            initParasFromControls();
            initCurve();
            if (m.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }

        }
        /// <summary>
        /// Tools.GetNumber receives the current In as its second argument, next to the box.
        /// </summary>
        private void initParasFromControls()
        {
            In = Tools.GetNumber(p.boxIn, In);
        }

        /// <summary>
        /// The alias is padded to 18 characters, so In 16 with alias "MCB-BC-D" gives "MCB-BC-D
        /// : In=16A" in black Arial at size 18, using the culture named by
        /// MLang.MLanguage.CurrentLang.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            return new FormattedText(
            string.Format("{0,-18}: In={1}A", alias, In),
            System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
            FlowDirection.LeftToRight,
            new Typeface("Arial"),
            18,
            Brushes.Black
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
        /// Moves x toward y so its distance from y is scaled by d: mul((5,-2.5), (10,0), 0.6) gives
        /// (7,-1.5); d = 1 returns x and d = 0 returns y.
        /// </summary>
        Point mul(Point x, Point y, double d)
        {
            Point addx = sub(x, y);
            addx = new Point(addx.X * d, addx.Y * d);
            addx = add(y, addx);
            return addx;
        }
    }

    /// <summary>
    /// Serializable snapshot written by Save and read by Set; In and Ii keep the panel text as
    /// typed, and Alias keeps the unconverted alias.
    /// </summary>
    [Serializable]
    struct BHAMeta : IMeta
    {
        public String Type { get; set; }
        public String Name { get; set; }
        public String Alias { get; set; }
        public String In;
        public String Ii;
        public DataFormat.Status CurrentStatus;
    }
}
