/*
 * Shows one curve on a shared canvas together with an MCB_Panel of its settings. The constructor
 * reads In and Ii for the curve's name from curveName.XML, copies them into the panel, creates a
 * CurveData for the drawing and then calls initCurve. initCurve turns a fixed list of In-scaled
 * points into a log-log path and places a randomly offset connection line. Clicking the curve
 * toggles selection, which adds or removes the panel in the grid, and the delete button takes both
 * off screen and tells Tools. Save and Set carry the panel's text and selection status through a
 * BHA_DCMeta, and Set rebuilds the curve from the restored text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using DataFormat;
using System;

namespace Guider
{
    class BHA_DC : ICurve
    {
        private Canvas canvas;
        private Grid grid;
        private Random rand = new Random();

        /// <summary>
        /// The alias exactly as passed in; Save stores this value, not the derived alias below.
        /// </summary>
        private String aliasOrg;
        /// <summary>
        /// In is held in amps; Ii is held as a multiple of In and is scaled to amps only while
        /// initCurve runs.
        /// </summary>
        private double In, Ii;
        /// <summary>
        /// The settings panel; its text boxes are what Save reads and Set writes.
        /// </summary>
        private MCB_Panel p;
        private String name;
        private String alias;
        private CurveData data;
        private StackPanel panel;
        public BHA_DC(String name,String alias,Canvas canvas,Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Needs at least four '-'-separated parts and keeps the third and fourth: "x-y-3-7"
            // becomes "MCB-BHA3-7". With fewer parts the indexing throws and the constructor
            // fails.
            this.alias = "MCB-BHA" + alias.Split('-')[2] + "-" + alias.Split('-')[3];
            this.grid = grid;
            // Order matters: the XML values must be loaded before initPanel copies them into the
            // boxes, and data must exist before initCurve writes the geometry into data.MainCurve.
            InitParasFromXml();
            panel = initPanel();
            // CurveData receives the alias as passed, not the derived MCB-BHA form.
            data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            initCurve();
            data.Draw();
        }

        void DelButton_Click(object sender, RoutedEventArgs e)
        {
            Remove();
            // Drops this curve's entry from the shared list.
            Tools.RemoveCurve(this);
        }

        public void Remove() 
        {
            grid.Children.Remove(panel);
            data.Remove();
        }


        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the state: a plain curve becomes selected, and a selected one goes
            // back to the common brushes and loses its panel.
            switch (data.CurrentStatus)
            {
                case Status.Common:
                    BeSelected();
                    break;
                case Status.Selected:
                    data.CurrentStatus = Status.Common;                   
                    data.MainCurve.Stroke = this.data.commonBrush;
                    data.ConnectionLine.Stroke = this.data.lineBrush;
                    grid.Children.Remove(panel);
                    break;
            }
        }

        private StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            // Places the panel in row 1, spanning columns 3 to 6 of the host grid, sized to the
            // MCB_Panel it wraps.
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
            // The Ii label and box are switched on here, since this curve has an Ii value to show.
            p.labelIi.IsEnabled = p.labelIis.IsEnabled = p.boxIi.IsEnabled = true;
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;
            return panel;
        }


        public int IN
        {
            // The cast truncates toward zero, so an In of 6.3 reads as 6.
            get { return (int)In; }
        }

        public CurveData Data
        {
            get { return data; }
        }

        public StackPanel Panel
        {
            get { return panel; }
        }

        public String Name
        {
            get { return name; }
        }

        public String Alias
        {
            get { return alias; }
        }

        /// <summary>
        /// Deselects with a stroke chosen by the caller; unlike the click path, it leaves the
        /// connection line's stroke unchanged.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        public void InitParasFromXml()
        {
            string xmlPath = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlPath);
            XmlNode root = xmlDoc.DocumentElement;
            XmlNodeList childNodeList = root.ChildNodes;
            // The XPath picks the first class5 element anywhere in the file whose name child
            // equals this curve's name. A name holding an apostrophe breaks the query, and if
            // nothing matches, child is null and the next line throws. Both values are parsed with
            // the current culture's number format.
            XmlNode child = root.SelectSingleNode("//class5[name='" + name + "']");
            this.In = Double.Parse(child["In"]["value"].InnerText);
            this.Ii = Double.Parse(child["Ii"]["value"].InnerText);
        }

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
            PointCollection pc = new PointCollection();
            Point p1 = new Point();
            Point p2 = new Point();

            // Scales Ii from a multiple of In to amps; the division after the path is built turns
            // it back. The two steps must stay paired, because Set calls initCurve again. An
            // unmatched multiply would compound: In 16 with Ii 10 would give 160, then 2560.
            Ii *= In;
            // Each point is (multiple of In, fixed value). Points 0 to 12 run out along one edge
            // to x = 100000, and points 13 to 26 come back along the other edge to 1.3 In at 7200.
            // Together they form one figure.
            List<Point> points = new List<Point>()
            {
                new Point(1.05*In,7200)//point1
                , new Point(1.08*In,3600)
                , new Point(1.15*In,1200)
                , new Point(1.28*In,300)
                , new Point(1.66*In,60)
                , new Point(1.85*In,30)
                , new Point(2.37*In,10)
                , new Point(2.84*In,5)
                , new Point(4.66*In,1)
                , new Point(8*In,0.233)
                , new Point(8*In,0.02)
                , new Point(10*In,0.0105)
                , new Point(100000,0.0100)
                , new Point(100000,0.018)
                , new Point(13.4*In,0.019)
                , new Point(12*In,0.028)
                , new Point(12*In,1.1)
                , new Point(6*In,5)
                , new Point(4.5*In,10)
                , new Point(3.08*In,30)
                , new Point(2.5*In,60)
                , new Point(2.1*In,120)
                , new Point(1.8*In,300)
                , new Point(1.62*In,600)
                , new Point(1.5*In,1200)
                , new Point(1.35*In,3600)
                , new Point(1.3*In,7200)//point27
            };
            double unit = 20;//the mininal length
            // Maps five decades of x (1 to 100000) across the width after a 50 px left margin. It
            // maps six decades of y (0.01 to 10000) up the height above a 20 px bottom margin. The
            // canvas needs explicit Width and Height, since unset WPF sizes are NaN.
            double[] coordinate = { 50,canvas.Height - unit ,(canvas.Width - 50) / 5,(canvas.Height - unit) / 6};//[datum_x,datum_y,xunit,yunit]              
            // With Width 550 and Height 620 both units are 100, and the point (160, 1) maps to x =
            // 2.204*100 + 50 = 270.4 and y = 600 - (0 + 2)*100 = 400. Larger values move up
            // because screen y grows downward.
            for (int i = 0; i < points.Count; i++)//normalization
            {
                double x = Math.Log10(points[i].X) * coordinate[2] + coordinate[0] ;
                double y = coordinate[1] - (Math.Log10(points[i].Y) + 2) * coordinate[3];
                points[i] = new Point(x, y);
            }

            #region bezier
            // Two control points per point: ccPoints[2i] leads into point i and ccPoints[2i+1]
            // leads out of it. The midpoints with both neighbours are shifted so their own
            // midpoint lands on point i, then placed 60% of the way out from it. For (0,0),
            // (10,0), (20,5) at i = 1 this gives (7,-0.75) and (13,0.75).
            List<Point> ccPoints = new List<Point>();//control points
            for (int i = 0; i < points.Count(); i++)
            {
                Point Ppre, Ppost;
                Ppre = new Point();
                Ppost = new Point();
                // The first and last points have only one neighbour, so the missing side uses the
                // point itself.
                Ppre = i == 0 ? points[0] : average(points[i - 1], points[i]);
                Ppost = i == points.Count() - 1 ? points[points.Count() - 1] : average(points[i], points[i + 1]);
                Point Pmid = average(Ppre, Ppost);
                Point vec = sub(points[i], Pmid);
                Ppre = mul(add(Ppre, vec), points[i], 0.6);
                Ppost = mul(add(Ppost, vec), points[i], 0.6);
                ccPoints.Add(Ppre);
                ccPoints.Add(Ppost);
            }
            #endregion

            #region curve show
            PathFigure pathf = new PathFigure();
            pathf.StartPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                // Segment i ends at point i and uses the outgoing control of point i-1 and the
                // incoming control of point i. Segments 1 to 8 and 18 to 26 are Beziers, and 9 to
                // 17 each get exactly one line or arc from the lists below. Edits must keep the
                // three rules from overlapping or leaving a gap.
                if ((i < 9 || i > 17))//should draw bezier
                {
                    BezierSegment bs = new BezierSegment(ccPoints[i * 2 - 1], ccPoints[i * 2], points[i], true);
                    bs.IsSmoothJoin = true;
                    pathf.Segments.Add(bs);
                }
                double[] lineList = { 9, 10, 12, 13, 14, 16, 17 };//line
                if (lineList.Contains(i))
                {
                    LineSegment ls = new LineSegment(points[i], true);
                    pathf.Segments.Add(ls);
                }
                double[] arcList = { 11, 15 };//arc
                if (arcList.Contains(i))
                {
                    ArcSegment arcs = new ArcSegment();
                    arcs.Point = points[i];
                    // The radius is a y distance in decades times the y unit: log10(2) ≈ 0.301 for
                    // segment 11 and log10(1.6) ≈ 0.204 for segment 15, about 30 px and 20 px when
                    // the unit is 100. The two arcs bend in opposite directions.
                    double r = (i == 11 ? Math.Log10(2) : Math.Log10(1.6));
                    arcs.Size = new Size(r*coordinate[3], r*coordinate[3]);
                    arcs.SweepDirection = (i == 11 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise);
                    arcs.IsLargeArc = false;
                    pathf.Segments.Add(arcs);
                }
            }

            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(pathf);
            #endregion

            Ii /= In;
            // Next(4, 8) excludes 8, so the line starts at one of points 4 to 7. It then ends 30
            // to 99 px left or right and 10 to 79 px lower on screen. The choice is made again on
            // every call, so Set moves the line too.
            p1 = points[rand.Next(4, 8)];
            #region the line
            int lineSign1 = rand.Next() % 2;
            int length1 = rand.Next(30, 100);
            int length2 = rand.Next(10, 80);
            p2 = new Point(p1.X + length1 * (lineSign1 == 0 ? 1 : -1), p1.Y + length2);
            #endregion
            data.MainCurve.Data = pg;
            data.ConnectionLine.X1 = p1.X;
            data.ConnectionLine.Y1 = p1.Y;
            data.ConnectionLine.X2 = p2.X;
            data.ConnectionLine.Y2 = p2.Y;
        }

        /// <summary>
        /// Stores the panel's text rather than the parsed fields, and the alias as passed in, so
        /// the snapshot holds what the boxes last showed.
        /// </summary>
        public IMeta Save()
        {
            return new BHA_DCMeta() 
            {
                Type="BHA_DC",
                Name = this.name,
                Alias = this.aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus=this.data.CurrentStatus
            };
        }

        public void Set(IMeta meta)
        {
            // A meta of any other type makes this cast throw InvalidCastException.
            BHA_DCMeta bhadc = (BHA_DCMeta)meta;
            p.boxIn.Text = bhadc.In;
            p.boxIi.Text = bhadc.Ii;
            // The boxes must be filled before the read-back below; initCurve afterwards rebuilds
            // the path with the restored In and draws a new random connection line.
            data.CurrentStatus = bhadc.CurrentStatus;
            // In and Ii are read back from the restored boxes.
            initParasFromControls();
            initCurve();
            if (bhadc.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }

        private void initParasFromControls()
        {
            this.In = Tools.GetNumber(p.boxIn, this.In);
            this.Ii = Tools.GetNumber(p.boxIi, this.Ii);
        }

        public FormattedText GetFormattedParas()
        {
            // The alias is left-aligned in 18 characters, so In 16 and Ii 10 give "MCB-BHA3-7
            // : In=16A, Ii=10In". Ii prints as a multiple because initCurve divided it back.
            return new FormattedText(string.Format("{0,-18}: In={1}A, Ii={2}In", this.alias, this.In, this.Ii), System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }


        #region methods as help of poly-line
        /// <summary>
        /// mul(x, y, d) returns y + d*(x - y), the point a fraction d of the way from y to x. With
        /// d = 0.6, x = (5,-0.75+(-0.5)) and y = (10,0) it gives (7,-0.75).
        /// </summary>
        private Point average(Point x, Point y)
        {
            return new Point((x.X + y.X) / 2, (x.Y + y.Y) / 2);
        }
        private Point add(Point x, Point y)
        {
            return new Point(x.X + y.X, x.Y + y.Y);
        }
        private Point sub(Point x, Point y)
        {
            return new Point(x.X - y.X, x.Y - y.Y);
        }
        private Point mul(Point x, Point y, double d)
        {
            Point p = sub(x, y);
            p = (new Point(p.X * d, p.Y * d));
            p = add(y, p);
            return p;
        }
        #endregion
    }

    /// <summary>
    /// Snapshot passed from Save to Set; In and Ii stay as the raw box strings until Set reads them
    /// back.
    /// </summary>
    [Serializable]
    struct BHA_DCMeta : IMeta
    {
        public String In, Ii;

        public String Type { get; set; }

        public String Name { get; set; }

        public String Alias { get; set; }
        
        public Status CurrentStatus;
    }
}
