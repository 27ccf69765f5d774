/*
 * Builds one plotted curve on a WPF canvas plus a side panel in a grid, with the same steps as
 * BHA, but it uses a single fixed point table and shows Ii as an editable panel value. The
 * constructor reads In and Ii from curveName.XML, builds the panel, creates the CurveData visuals,
 * wires the handlers, then calls initCurve and Draw. initCurve maps 27 points onto log-log canvas
 * coordinates and joins them with Bezier, line and arc segments. Save and Set move the panel text
 * and selection status through BPMeta, and Set reparses both In and Ii before rebuilding.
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
    class BP : ICurve
    {
        
        private Canvas canvas;
        private Grid grid;
        /// <summary>
        /// Used only to place the connection line in initCurve.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Raw alias kept for Save, so a restore can build the display alias again.
        /// </summary>
        private String aliasOrg;

        private double In;
        /// <summary>
        /// A multiple of In, shown in the panel and read back from it in Set.
        /// </summary>
        private double Ii;

        private MCB_Panel p;

        private String name;
        private String alias;
        private DataFormat.CurveData data;
        private StackPanel panel;

        public BP(String name,String alias, Canvas canvas,Grid grid)
        {
            
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Only parts 2 and 3 of the given alias are used, yet it still needs four
            // dash-separated parts; "A-B-C-D" becomes "MCB-BHAC-D".
            this.alias = "MCB-" + "B" + "HA" + alias.Split('-')[2] + "-" + alias.Split('-')[3];
            this.grid = grid;
            InitParasFromXml();
            this.panel = initPanel();

            // CurveData gets the raw alias argument and has to exist before initCurve fills its
            // MainCurve.
            data = new DataFormat.CurveData(name, alias, canvas);

            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            
            initCurve();
            data.Draw();
            
        }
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
        /// Toggles between Selected, through BeSelected, and Common with default brushes and the
        /// panel removed.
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
            // Here the Ii label, unit label and box are switched on, and Ii is shown, because
            // initParasFromControls reads Ii back from the panel.
            p.labelIi.IsEnabled = p.labelIis.IsEnabled = p.boxIi.IsEnabled = true;
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;
            return panel;
           
        }
        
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

        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }
        /// <summary>
        /// Reads In and Ii from the first &lt;class5&gt; element whose &lt;name&gt; text equals
        /// name; if nothing matches, curveInXml stays null and the parses below throw.
        /// </summary>
        public void InitParasFromXml()
        {
            String path = @AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(path);

            //获取xml文件的根元素
            XmlNode root = xml.DocumentElement;

            //搜索子结点name等于name的<class5>结点
            XmlNode curveInXml = null;
            foreach (XmlNode node in root.SelectNodes("//class5"))
            {
                if (node["name"] != null && node["name"].InnerText == name)
                {
                    curveInXml = node;
                    break;
                }
            }
            In = Double.Parse(curveInXml["In"]["value"].InnerText);
            Ii = Double.Parse(curveInXml["Ii"]["value"].InnerText);

        }

        public void BeSelected()
        {
            // Runs before this curve's own state changes, so resets it makes elsewhere cannot undo
            // the selection below.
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
            Point start = new Point();
            Point end = new Point();
            
            // Divided back by In at the end, so Ii is a multiple of In again outside initCurve; an
            // In of zero leaves it NaN.
            Ii *= In;

            // One table for every name code and every In: 27 points, with the fixed 100000 pair at
            // indices 12 and 13 that the segment indices below depend on.
            List<Point> points1 = new List<Point>{
            new Point(1.05*In,7200), 
            new Point(1.08*In,3600), 
            new Point(1.15*In,1200), 
            new Point(1.28*In,300), 
            new Point(1.66*In,60), 
            new Point(1.85*In,30), 
            new Point(2.37*In,10), 
            new Point(2.84*In,5), 
            new Point(4.66*In,1), 
            new Point(8.00*In , 0.233) , 
            new Point(8.00*In , 0.02) , 
            new Point(10.00 * In , 0.0105) , 
            new Point(  100000 , 0.01) , 
            new Point(  100000 , 0.018) , 
            new Point( 13.40* In, 0.019) , 
            new Point( 12.00* In, 0.028) , 
            new Point( 12.00* In, 1.1) , 
            new Point( 6.00*In, 5.00) , 
            new Point(4.50*In , 10.00) , 
            new Point(3.08*In , 30.00) , 
            new Point(2.50*In, 60.00) , 
            new Point(2.10*In, 120.00) , 
            new Point(1.80*In, 300) , 
            new Point(1.62*In, 600) , 
            new Point(1.50*In, 1200) , 
            new Point(1.35*In, 3600) , 
            new Point(1.30*In, 7200) 
            };
            // The same log-log mapping as BHA: five decades across, six decades up, with Y = 0.01
            // on the baseline.
            double[] coordinate = new double[] { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            for (int i = 0; i < points1.Count; i++)
            {
                double x = Math.Log10(points1[i].X) * coordinate[2] + coordinate[0];
                double y = coordinate[1] - ((Math.Log10(points1[i].Y) + 2) * coordinate[3]);
                points1[i] = new Point(x, y);
            }
            List<Point> ctrlPoints = new List<Point>();
            // Builds an incoming handle (2i) and a leaving handle (2i + 1) for each point; mul
            // keeps 60% of their distance from it.
            for (int i = 0; i < points1.Count; i++)
            {
                Point prep = new Point();
                Point nextp = new Point();
                prep = i == 0 ? points1[0] : average(points1[i - 1], points1[i]);
                nextp = i == points1.Count - 1 ? points1[points1.Count - 1] : average(points1[i], points1[i + 1]);
                Point avg = average(prep, nextp);
                Point ex = sub(points1[i], avg);
                prep = mul(add(prep, ex), points1[i], 0.6);
                nextp = mul(add(nextp, ex), points1[i], 0.6);
                ctrlPoints.Add(prep);
                ctrlPoints.Add(nextp);
            }

            PathFigure pl = new PathFigure();
            pl.StartPoint = points1[0];
            for (int i = 1; i < points1.Count; i++)
            {
                // Bezier below 9 and above 17; every index from 9 to 17 gets a line or an arc
                // instead, so each point from 1 on adds exactly one segment.
                if (i < 9 || i > 17)
                {
                    BezierSegment bs = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], points1[i],true);
                    bs.IsSmoothJoin = true;
                    pl.Segments.Add(bs);
                }
                // Lines at 9, 10, 12, 13, 14, 16 and 17, two more indices than in BHA.
                if (new double[] { 9, 10, 12, 13, 14, 16, 17 }.Contains(i))
                {
                    LineSegment ls = new LineSegment(points1[i], true);
                    pl.Segments.Add(ls);
                }
                if (new double[] { 11, 15 }.Contains(i))
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = points1[i];

                    // The radius is log10(2) decades at index 11 and log10(1.6) at 15; at 100
                    // pixels per decade that is about 30.1 and 20.4 pixels.
                    double arcForSize = i == 11 ? Math.Log10(2) : Math.Log10(1.6);

                    arc.Size = new Size(arcForSize * coordinate[3], arcForSize * coordinate[3]);
                    arc.SweepDirection = i == 11 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    arc.IsLargeArc = false;

                    pl.Segments.Add(arc);
                }

            }

            PathGeometry pathGeo = new PathGeometry();
            pathGeo.Figures.Add(pl);

            Ii /= In;

            // Starts at one of the mapped points 4 to 7, since Next excludes 8, and ends 30 to 99
            // pixels left or right and 10 to 79 pixels lower.
            start = points1[rand.Next(4, 8)];
            end = new Point(start.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), start.Y + rand.Next(10, 80));


            data.MainCurve.Data = pathGeo;

            data.ConnectionLine.X1 = start.X;
            data.ConnectionLine.Y1 = start.Y;
            data.ConnectionLine.X2 = end.X;
            data.ConnectionLine.Y2 = end.Y;

        }

        /// <summary>
        /// Saves the raw alias and the unparsed panel text for Set to parse again.
        /// </summary>
        public IMeta Save()
        {
            return new BPMeta()
            {
                Type="BP",
                Name = name,
                Alias = aliasOrg,
                In = this.p.boxIn.Text,
                Ii = this.p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }
        public void Set(IMeta meta)
        {
            // The cast throws InvalidCastException for any IMeta that is not a BPMeta.
            BPMeta m = (BPMeta)meta;
            this.p.boxIn.Text = m.In;
            // The restored Ii text goes back into the box, and initParasFromControls reads it back
            // with In.
            this.p.boxIi.Text = m.Ii;
            this.data.CurrentStatus = m.CurrentStatus;
            initParasFromControls();
            initCurve();
            if (m.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
            
        }
        /// <summary>
        /// Both boxes go through Tools.GetNumber with the current field as the second argument; Ii
        /// is taken as typed, a multiple of In.
        /// </summary>
        private void initParasFromControls()
        {
            In = Tools.GetNumber(p.boxIn, In);
            Ii = Tools.GetNumber(p.boxIi, Ii);
        }

        /// <summary>
        /// With alias "MCB-BHAC-D", In 16 and Ii 5, this gives "MCB-BHAC-D        : In=16A,
        /// Ii=5In", the alias padded to 18 characters.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            return new FormattedText(
            string.Format("{0,-18}: In={1}A, Ii={2}In", alias, In,Ii),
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
        /// Scales x's distance from y by d: d = 0.6 keeps 60% of it, d = 1 returns x and d = 0
        /// returns y.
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
    /// Serializable snapshot for Save and Set, holding the panel text of In and Ii as typed and the
    /// unconverted alias.
    /// </summary>
    [Serializable]
    struct BPMeta : IMeta
    {
        public String Type { get; set; }
        public String Name { get; set; }
        public String Alias { get; set; }
        public String In;
        public String Ii;
        public DataFormat.Status CurrentStatus;
    }
}
