/*
 * Shows one curve on a shared canvas with an MCB_Panel, where only In drives the drawing. The
 * constructor loads In and Ii for the name from curveName.XML, fills the panel's In and id boxes,
 * creates the CurveData and builds the geometry. Clicks toggle selection and the panel, and the
 * delete button removes both and tells Tools. Save and Set carry the panel's text and status
 * through a BHNMeta, after which Set rereads only In and rebuilds the path.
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
    class BHN : ICurve
    {
        private Canvas canvas;
        private Grid grid;
        private Random rand = new Random();

        /// <summary>
        /// Alias as passed in; Save persists this rather than the derived form.
        /// </summary>
        private String aliasOrg;
        /// <summary>
        /// Ii is loaded from XML but is neither shown in the panel nor reread from it.
        /// </summary>
        private double In, Ii;
        private MCB_Panel p;
        private String name;
        private String alias;
        private CurveData data;
        private StackPanel panel;
        public BHN(String name,String alias,Canvas canvas,Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // The third and fourth '-' parts form the display id, so "x-y-2-5" becomes
            // "MCB-BHN2-5"; an alias with fewer than four parts throws.
            this.alias = "MCB-BHN" + alias.Split('-')[2] + "-" + alias.Split('-')[3];
            this.grid = grid;
            // The XML values must exist before initPanel shows In, and data must exist before
            // initCurve fills data.MainCurve.
            InitParasFromXml();
            panel = initPanel();
            data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            initCurve();
            data.Draw();
        }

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


        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A plain curve becomes selected on click; a selected one returns to the common
            // brushes and its panel leaves the grid.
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

            // Only In and the id are filled; the Ii box keeps whatever MCB_Panel starts with, and
            // Save stores that text as Ii.
            p.boxIn.Text = In.ToString();
            p.boxId.Text = alias;
            return panel;
        }


        public int IN
        {
            // Truncates toward zero, so 6.3 becomes 6.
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
        /// Deselects with the caller's brush and leaves the connection line stroke as it is.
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
            // First class5 element anywhere whose name child matches. An apostrophe in the name
            // breaks the XPath, and no match makes child null so the parse below throws.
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

            // Paired with the division after the path; dropping either would make repeated
            // initCurve calls from Set scale Ii again each time.
            Ii *= In;
            // Twenty-six points: 0 to 12 go out to x = 100000 along one edge, and 13 to 25 return
            // to 1.45 In at 7200 along the other. Points 9 and 10, 12 and 13, and 15 and 16 share
            // an x value.
            List<Point> points = new List<Point>()
            {
                new Point(1.13*In,7200)//point1
                , new Point(1.13*In,3600)
                , new Point(1.20*In,600)
                , new Point(1.45*In,120)
                , new Point(2.00*In,25)
                , new Point(2.55*In,9)
                , new Point(3.00*In,5)
                , new Point(4.00*In,1.4)
                , new Point(4.70*In,0.5)
                , new Point(5.00*In,0.2)
                , new Point(5.00*In,0.02)
                , new Point(7.00*In,0.01)
                , new Point(100000,0.0100)
                , new Point(100000,0.02)
                , new Point(15*In,0.02)
                , new Point(10*In,0.05)
                , new Point(10*In,0.1)
                , new Point(8*In,1)
                , new Point(7*In,2.5)
                , new Point(6*In,5)
                , new Point(5*In,10)
                , new Point(4*In,20)
                , new Point(2.55*In,120)
                , new Point(2.00*In,360)
                , new Point(1.55*In,1800)
                , new Point(1.45*In,7200)//point26
            };
            double unit = 20;//the mininal length
            // Each x decade is (Width - 50)/5 px after a 50 px margin, and each y decade is
            // (Height - 20)/6 px, with 0.01 at the bottom. With In 10, Width 550 and Height 620,
            // point 4 (20, 25) maps to x = 1.301*100 + 50 = 180.1 and y = 600 - 3.398*100 = 260.2.
            double[] coordinate = { 50,canvas.Height - unit ,(canvas.Width - 50) / 5,(canvas.Height - unit) / 6};//[datum_x,datum_y,xunit,yunit]              
            for (int i = 0; i < points.Count; i++)//normalization
            {
                double x = Math.Log10(points[i].X) * coordinate[2] + coordinate[0] ;
                double y = coordinate[1] - (Math.Log10(points[i].Y) + 2) * coordinate[3];
                points[i] = new Point(x, y);
            }

            #region bezier
            // Per point, the neighbour midpoints are shifted so they centre on the point and then
            // pulled in to 60% of their distance. Even slot 2i feeds the segment ending at i, and
            // odd slot 2i+1 feeds the one leaving i.
            List<Point> ccPoints = new List<Point>();//control points
            for (int i = 0; i < points.Count(); i++)
            {
                Point Ppre, Ppost;
                Ppre = new Point();
                Ppost = new Point();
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
                // Segments 1 to 9 and 17 to 25 are Beziers. Segments 10 to 16 each fall in exactly
                // one of the line and arc lists, and segment 10 drops straight from 0.2 to 0.02 at
                // 5 In.
                if ((i < 10 || i > 16))//should draw bezier
                {
                    BezierSegment bs = new BezierSegment(ccPoints[i * 2 - 1], ccPoints[i * 2], points[i], true);
                    bs.IsSmoothJoin = true;
                    pathf.Segments.Add(bs);
                }
                double[] lineList = { 10, 12, 13, 14, 16 };//line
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
                    // The radii are log10(2) ≈ 0.301 and log10(2.5) ≈ 0.398 decades of y, about 30
                    // px and 40 px when the y unit is 100.
                    double r = (i == 11 ? Math.Log10(2) : Math.Log10(2.5));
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
            // The start is one of points 4 to 7, since Next excludes 8. The end is 30 to 99 px
            // left or right and 10 to 79 px lower, chosen anew on each call.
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
        /// Saves the box text and the unaltered alias; Ii comes from the box that initPanel never
        /// fills.
        /// </summary>
        public IMeta Save()
        {
            return new BHNMeta() 
            {
                Type="BHN",
                Name = this.name,
                Alias = this.aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus=this.data.CurrentStatus
            };
        }

        public void Set(IMeta meta)
        {
            // Any other IMeta type makes this cast throw.
            BHNMeta bhn = (BHNMeta)meta;
            p.boxIn.Text = bhn.In;
            p.boxIi.Text = bhn.Ii;
            data.CurrentStatus = bhn.CurrentStatus;
            // Only In is reread, so Ii keeps its XML value even though its box was just restored.
            initParasFromControls();
            initCurve();
            if (bhn.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }

        private void initParasFromControls()
        {
            this.In = Tools.GetNumber(p.boxIn, this.In);
        }

        public FormattedText GetFormattedParas()
        {
            // With In 10 the text reads "MCB-BHN2-5        : In=10A", the alias padded to 18
            // characters.
            return new FormattedText(string.Format("{0,-18}: In={1}A", this.alias, this.In), System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }


        #region methods as help of poly-line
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
        /// <summary>
        /// Returns y + d*(x - y); with d = 0.6, x = (15,1.25) and y = (10,0) the result is
        /// (13,0.75).
        /// </summary>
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
    /// Snapshot between Save and Set, holding In and Ii as the raw panel strings.
    /// </summary>
    [Serializable]
    struct BHNMeta : IMeta
    {
        public String In,Ii;

        public String Type { get; set; }

        public String Name { get; set; }

        public String Alias { get; set; }
        
        public Status CurrentStatus;
    }
}
