/*
 * Builds and manages one curve on a WPF canvas. It reads In and Ii from curveName.XML by name,
 * fills an MCB_Panel with them, maps a fixed table of points to log-log canvas positions and joins
 * them into one path of Bezier, line and arc segments. It also draws a connection line from a
 * random point near the start of the path. Clicking the curve toggles selection, which shows or
 * hides the panel in the host grid. Save captures the box texts and status as a BLMeta, and Set
 * writes them back, rereads In and Ii from the boxes, rebuilds the path and reselects if needed.
 */
using DataFormat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;


namespace Guider
{
    /// <summary>
    /// Snapshot passed from Save to Set; Alias holds the full unshortened alias.
    /// </summary>
    [Serializable]
    struct BLMeta : IMeta
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        /// <summary>
        /// Kept as the raw box text, so Set restores exactly what the user typed, even if it is not
        /// a number.
        /// </summary>
        public string In, Ii;
        public Status CurrentStatus;
    }
    class BL : ICurve
    {
        /// <summary>
        /// Used only to place the connection line, so each rebuild can put it somewhere different.
        /// </summary>
        Random rand = new Random();
        Canvas canvas;
        Grid grid;
        /// <summary>
        /// The alias as given, kept for Save; the alias field holds the shortened display form.
        /// </summary>
        string aliasOrg;
        double In;
        double Ii;

        MCB_Panel p;

        string name;
        string alias;
        public BL(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // The alias needs at least four '-' separated parts or indexing throws; "A-B-C-D"
            // becomes "B-CD", while "A-B-C-*" becomes "B-C".
            this.alias = alias.Split('-')[1] + "-" + alias.Split('-')[2];
            if (!alias.Split('-')[3].Contains("*")) this.alias += alias.Split('-')[3];
            this.grid = grid;

            // Runs before initPanel so the boxes show the XML values, and before initCurve, which
            // scales every point by In.
            InitParasFromXml();

            this.panel = initPanel();
            this.data = new CurveData(name, this.alias, this.canvas);
            this.data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            this.data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            // data must already exist because initCurve writes its MainCurve and ConnectionLine;
            // Draw comes after the geometry is set.
            initCurve();
            data.Draw();
        }
        /// <summary>
        /// Clears this curve's own visuals first, then has Tools drop it.
        /// </summary>
        void DelButton_Click(object sender, RoutedEventArgs e)
        {
            Remove();
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }
        void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A second click on a selected curve returns it to Common, restores both strokes and
            // hides the panel.
            switch (data.CurrentStatus)
            {
                case Status.Common:
                    BeSelected();
                    break;
                case Status.Selected:
                    {
                        data.CurrentStatus = Status.Common;
                        data.MainCurve.Stroke = data.commonBrush;
                        data.ConnectionLine.Stroke = data.lineBrush;
                        grid.Children.Remove(panel);
                        break;
                    }
            }
        }
        StackPanel initPanel()          // 初始化控制区域
        {
            StackPanel panel = new StackPanel();
            // The panel is positioned in the host grid here but only added to it in BeSelected.
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);

            this.p = new MCB_Panel();
            panel.Children.Add(p);
            panel.Height = p.Height;
            panel.Width = p.Width;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);

            // 曲线初始参数
            p.boxIn.Text = In.ToString();
            // Turns on the Ii label, unit label and box together.
            p.labelIi.IsEnabled = p.labelIis.IsEnabled = p.boxIi.IsEnabled = true;
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;

            return panel;
        }
        /// <summary>
        /// Truncates In and picks the point table and segment layout; In = 59.9 gives 59 and uses
        /// pts15, In = 60 uses pts30.
        /// </summary>
        public int IN
        {
            get { return (int)In; }
        }
        CurveData data;
        public CurveData Data
        {
            get { return data; }
        }
        StackPanel panel;
        public StackPanel Panel
        {
            get { return panel; }
        }
        public string Name
        {
            get { return name; }
        }
        public string Alias
        {
            get { return alias; }
        }
        /// <summary>
        /// Unlike a second click, the caller chooses the stroke, and the connection line's stroke
        /// is left unchanged.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Takes the first class5 element whose name child equals name and reads its In/value and
        /// Ii/value; if none matches, node is null and the indexing throws. Double.Parse uses the
        /// current culture.
        /// </summary>
        public void InitParasFromXml()
        {
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument xd = new XmlDocument();
            xd.Load(fileName);
            XmlNode root = xd.DocumentElement;
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            In = Double.Parse(node["In"]["value"].InnerText);
            Ii = Double.Parse(node["Ii"]["value"].InnerText);
        }

        /// <summary>
        /// Tools.RemovePanel runs first so other panels are cleared before this one is added;
        /// Remove then Draw puts the curve visuals back with the new stroke.
        /// </summary>
        public void BeSelected()
        {
            Tools.RemovePanel();
            data.CurrentStatus = Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        public void initCurve()
        {
            // 以60为界选择数据点
            List<Point> pts15 = new List<Point>{  new Point(1.04 * In, 7200),new Point(1.05*In, 3600),new Point(1.08*In, 1800),
                                                 new Point(1.15*In, 600),new Point(1.25*In, 224),new Point(1.5*In, 60),
                                                 new Point(2.25*In, 10),new Point(4.13*In, 2),new Point(8*In, 0.5),
                                                 new Point(10*In, 0.2),new Point(10*In, 0.03),new Point(20*In, 0.01),
                                                 new Point(100000, 0.01),   // 以上为上层

                                                 new Point(100000, 0.015),new Point(60*In, 0.015),  // 下层

                                                 new Point(50*In, 0.03),new Point(40*In, 0.075),new Point(20*In, 0.3),
                                                 new Point(15*In, 0.5),new Point(10*In, 0.97),new Point(7*In, 2),
                                                 new Point(3.64*In,10),new Point(2.12*In, 60),new Point(1.41*In,600),
                                                 new Point(1.25*In, 1800),new Point(1.16*In, 7200)    // 以上为下层
                                                    };

            List<Point> pts30 = new List<Point>{  new Point(1.02*In,7200),new Point(1.03*In,3600),new Point(1.08*In,1200),
                                                  new Point(1.27*In,240),new Point(1.65*In,60),new Point(3.4*In,5),
                                                  new Point(5.1*In,1),new Point(6*In,0.5),new Point(6.57*In,0.33),
                                                  new Point(14.6*In,0.01),new Point(100000, 0.01), // 以上为上层

                                                  new Point(100000, 0.014),new Point(60*In,0.014),    // 下层

                                                  new Point(23.05*In,0.02),new Point(20*In,0.06),new Point(17.1*In,0.5),
                                                  new Point(12.7*In,1),new Point(6.62*In,5),new Point(3.14*In,60),
                                                  new Point(2.28*In,240),new Point(1.39*In,3600),new Point(1.15*In,7200)// 以上为下层
                                                 };

            Ii *= In;


            // 转换为在canvas中的实际位置
            List<Point> pts = IN < 60 ? pts15 : pts30;
            // Origin at (50, Height-20); X spans five decades from 1 to 100000 and Y six decades
            // from 0.01 up, each decade (Width-50)/5 or (Height-20)/6 pixels.
            double[] coordinate = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            for (int i = 0; i < pts.Count; i++)
            {
                // With a 550 by 620 canvas the factors are {50, 600, 100, 100}; for In = 10 the
                // point (15, 60) maps to x ≈ 1.176*100+50 = 167.6 and y ≈ 600-3.778*100 = 222.2.
                double x = Math.Log10(pts[i].X) * coordinate[2] + coordinate[0];
                double y = coordinate[1] - (Math.Log10(pts[i].Y) + 2) * coordinate[3];
                // Overwrites the chosen list in place; both lists are rebuilt on every call.
                pts[i] = new Point(x, y);
            }
            // Each point gets two Bezier control points. They are the midpoints toward its
            // neighbours, shifted so the point sits midway between them, then pulled 60% of the
            // way back toward the point. The end points use themselves as the outer midpoint.
            // ctrlPoints[2i-1] and ctrlPoints[2i] are the controls leading into point i.
            List<Point> ctrlPoints = new List<Point>();
            for (int i = 0; i < pts.Count; i++)
            {
                Point p, pp;
                if (i == 0) p = pts[0];
                else
                    p = average(pts[i - 1], pts[i]);
                if (i == pts.Count - 1) pp = pts[pts.Count - 1];
                else
                    pp = average(pts[i], pts[i + 1]);
                // For neighbours (0,0), (10,0), (10,10): p = (5,0), pp = (10,5), x = (7.5,2.5), y
                // = (2.5,-2.5); with mul the controls for (10,0) end at (8.5,-1.5) and (11.5,1.5).
                Point x = average(p, pp), y = sub(pts[i], x);
                // mul(a, b, d) returns b + d*(a-b), so each control keeps 60% of its distance from
                // the point.
                p = mul(add(p, y), pts[i], 0.6);
                pp = mul(add(pp, y), pts[i], 0.6);
                ctrlPoints.Add(p);
                ctrlPoints.Add(pp);
            }
            PathFigure fig = new PathFigure();
            // The path starts at the first point; every loop step below adds a segment that ends
            // at pts[i].
            fig.StartPoint = pts[0];
            // These indices are tied to the exact order of pts15 and pts30. For pts15, points 1–9
            // and 16 onward get Bezier segments, points 10 and 12–14 get straight lines, and points
            // 11 and 15 get arcs. For pts30, points 1–9 and 14 onward get Beziers, 10–12 get lines
            // and 13 gets an arc. The -1 entries match no index. Adding or removing a point means
            // updating this table.
            int[] segmentIndex = IN < 60 ? new int[] { 9, 15, 10, 10, 12, 14, 11, 15 } : new int[] { 9, 13, -1, -1, 10, 12, 13, -1 };
            for (int i = 1; i < pts.Count; i++)
            {
                // ctrlPoints[i*2-1] is the outgoing control of point i-1 and ctrlPoints[i*2] the
                // incoming control of point i.
                if ((i <= segmentIndex[0]) || (i > segmentIndex[1]))
                {
                    BezierSegment bez = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], pts[i], true);
                    bez.IsSmoothJoin = true;
                    fig.Segments.Add(bez);
                }
                if (i >= segmentIndex[2] && i <= segmentIndex[3] || i >= segmentIndex[4] && i <= segmentIndex[5])
                {
                    LineSegment l = new LineSegment(pts[i], true);
                    fig.Segments.Add(l);
                }
                if (i == segmentIndex[6] || i == segmentIndex[7])
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = pts[i];
                    // The radius is log10(5) decades of the time axis in pixels for pts15 and
                    // log10(100) for pts30, and it is used for both axes.
                    double r = IN < 60 ? Math.Log10(5) : Math.Log10(100);
                    // With 100 pixels per decade, the pts15 radius is about 0.699*100 = 69.9
                    // pixels and the pts30 radius 200 pixels.
                    arc.Size = new Size(r * coordinate[3], r * coordinate[3]);
                    // Only index 11, an arc that pts15 alone has, bends counterclockwise; pts15
                    // index 15 and pts30 index 13 bend clockwise.
                    arc.SweepDirection = (i == 11 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise);
                    arc.IsLargeArc = false;
                    fig.Segments.Add(arc);
                }
            }

            PathGeometry geo = new PathGeometry();      // 曲线
            geo.Figures.Add(fig);


            /*  refresh the duanluqi ii */
            Ii /= In;


            // 绘制一条连接线，线从曲线上随机一点引出
            Point linePnt1 = pts[rand.Next(4, 8)];          // 绘制begin point
            // Next(4, 8) picks point 4 to 7; the end point is 30 to 99 pixels left or right and 10
            // to 79 pixels lower, since canvas Y grows downward.
            Point linePnt2 = new Point(linePnt1.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1),
                linePnt1.Y + rand.Next(10, 80));        // begin point的偏差值

            // Assigning Data replaces any geometry from an earlier build, so Set can rebuild
            // safely.
            this.data.MainCurve.Data = geo;
            this.data.ConnectionLine.X1 = linePnt1.X;
            this.data.ConnectionLine.Y1 = linePnt1.Y;
            this.data.ConnectionLine.X2 = linePnt2.X;
            this.data.ConnectionLine.Y2 = linePnt2.Y;
        }

        /// <summary>
        /// Stores box text rather than the parsed fields, so edits not yet applied to In and Ii are
        /// saved too.
        /// </summary>
        public IMeta Save()
        {
            return new BLMeta
            {
                Type = "BL",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus,
            };
        }

        public void Set(IMeta meta)
        {
            // Unboxing throws InvalidCastException if meta is not a BLMeta.
            var saved = (BLMeta)meta;
            p.boxIn.Text = saved.In;
            p.boxIi.Text = saved.Ii;
            data.CurrentStatus = saved.CurrentStatus;
            // In and Ii are read back from the restored boxes.
            initParasFromControls();
            // Rebuilds the path with the restored In, since the point table and scaling depend on
            // it.
            initCurve();
            if (saved.CurrentStatus == Status.Selected)
            {
                this.BeSelected();
            }
        }

        void initParasFromControls()
        {
            // Passes the current value as the second argument to Tools.GetNumber.
            In = Tools.GetNumber(p.boxIn, In);
            Ii = Tools.GetNumber(p.boxIi, Ii);
        }

        /// <summary>
        /// Alias is left-aligned in 18 characters, and Ii is printed as a multiple of In, as it is
        /// stored between calls.
        /// </summary>
        public System.Windows.Media.FormattedText GetFormattedParas()
        {
            return new FormattedText(
                string.Format("{0,-18}: In={1}A, Ii={2}In", alias, In, Ii),
                System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                18,
                Brushes.Black
                );
        }

        Point average(Point x, Point y) { return new Point((x.X + y.X) / 2, (x.Y + y.Y) / 2); }
        Point add(Point x, Point y) { return new Point(x.X + y.X, x.Y + y.Y); }
        Point sub(Point x, Point y) { return new Point(x.X - y.X, x.Y - y.Y); }
        /// <summary>
        /// Moves x toward y so only fraction d of the distance from y remains; d = 0.6 from
        /// (7.5,-2.5) to (10,0) gives (8.5,-1.5).
        /// </summary>
        Point mul(Point x, Point y, double d)
        {
            Point t = sub(x, y);
            t = new Point(t.X * d, t.Y * d);
            t = add(y, t);
            return t;
        }
    }


}
