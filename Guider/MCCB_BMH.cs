/*
 * Draws the time-current trip curve of one breaker on a log-log canvas and shows a small settings
 * panel for it. The constructor reads the rated current and a list of selectable settings from
 * curveName.XML, builds the panel, and then builds the curve geometry. The curve is joined from
 * three point tables (an upper-left branch, a bottom block chosen by the current instantaneous
 * setting, and an upper-right branch) and drawn with Bezier, line and arc segments. Clicking the
 * curve toggles selection, which adds or removes the panel. The step buttons and Set rebuild the
 * fields from the panel boxes and redraw the curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DataFormat;

namespace Guider
{
    /// <summary>
    /// One curve instance ties a CurveData visual on the shared canvas to an MCCB_Panel hosted in
    /// the shared grid. The panel text boxes are the source of the current settings: the fields are
    /// refreshed from them before each redraw.
    /// </summary>
    internal class MCCB_BMH:ICurve
    {
        #region 字段
        private Canvas canvas;
        private Grid grid;

        /// <summary>
        /// The panel's boxes are read by getBMPoints, initParasFromControls and Save, so they must
        /// hold values before initCurve runs.
        /// </summary>
        private MCCB_Panel p = new MCCB_Panel();
        /// <summary>
        /// The full alias as passed in. Only Save writes it out, so a reloaded curve gets back all
        /// its parts and not just the first four.
        /// </summary>
        private string aliasOrg;
        /// <summary>
        /// Rated current from the XML, later overwritten from boxIn. Every table point whose X is
        /// written as a multiple of In scales with it.
        /// </summary>
        private double In;
        /// <summary>
        /// Current Ir setting text. Being non-null is what makes initParasFromControls write the
        /// box text here instead of into strIi.
        /// </summary>
        private string strIr;
        private string strIi;
        /// <summary>
        /// Settings split from the XML array text. At most one of the two lists is filled, and Ir
        /// takes priority.
        /// </summary>
        private List<string> IrArray;
        private List<string> IiArray;
        private string name;
        private string alias;
        /// <summary>
        /// Used only to place the connection line, so its position changes on each redraw.
        /// </summary>
        private Random rand = new Random();
        private CurveData data;
        private StackPanel panel;
        #endregion

        #region 构造函数
        /// <summary>
        /// The order of steps matters: the XML fields must be loaded before initPanel copies them
        /// into the boxes, and the boxes must be filled before initCurve reads boxIi to choose the
        /// bottom block.
        /// </summary>
        public MCCB_BMH(string name,string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Keeps at most four dash-separated parts. For example "a-b-800-HS-x" becomes
            // "a-b-800-HS", and getBMPoints takes its parts two and three from this shortened
            // value.
            this.alias = string.Join("-", alias.Split('-').Take(4));
            this.grid = grid;

            InitParasFromXml();

            // 参数面板
            panel = initPanel();

            // 曲线
            data = new CurveData(name, alias, this.canvas);
            // Hooks up the selection toggle and the delete button on the visuals that CurveData
            // creates.
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            // Sets MainCurve.Data and the connection line ends before Draw puts them on the
            // canvas.
            initCurve();
            data.Draw();
        }
        #endregion
        
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // The visuals and panel are removed before the curve is dropped from Tools.CurveList.
            Remove();
            Tools.RemoveCurve(this);
        }

        /// <summary>
        /// Takes the panel off the grid and the visuals off the canvas, but leaves this object in
        /// Tools.CurveList. DelButton_Click does that removal afterwards.
        /// </summary>
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }

        /// <summary>
        /// Toggles selection. Clicking a common curve selects it through BeSelected. Clicking a
        /// selected curve restores the common brushes and hides the panel without touching the
        /// other curves.
        /// </summary>
        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (data.CurrentStatus)
            {
                //可以被选中
                case Status.Common:
                    BeSelected();
                    break;
                case Status.Selected:
                    data.CurrentStatus = Status.Common;
                    data.MainCurve.Stroke = data.commonBrush;
                    data.ConnectionLine.Stroke = data.lineBrush;
                    grid.Children.Remove(panel);
                    break;
            }
        }

        /// <summary>
        /// Wraps the MCCB_Panel in a StackPanel placed at row 1, starting at column 3 and spanning
        /// four columns of the grid, sized to the inner panel. It is not added to the grid here;
        /// BeSelected does that.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);
            panel.Children.Add(p);
            panel.Height = p.Height;
            panel.Width = p.Width;
            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);
            
            // boxIn shows the rated current and boxId shows the shortened alias.
            p.boxIn.Text = In.ToString();
            p.boxId.Text = alias;
            // The add and reduce buttons share one handler, which tells them apart by their
            // Content.
            p.Ii_Add.Click += new RoutedEventHandler(Ii_Click);
            p.Ii_Reduce.Click += new RoutedEventHandler(Ii_Click);
            // When the breaker has Ir settings, the same box and buttons are relabelled to step
            // Ir. Tag carries the list that Ii_Click walks. If neither list exists, the buttons
            // are not enabled here and Tag stays unset.
            if (IrArray != null)
            {
                p.labelIi.Content = "Ir";
                p.labelIis.Content = "In";
                p.Ii_Add.IsEnabled = p.Ii_Reduce.IsEnabled = true;
                p.boxIi.Text = strIr;
                p.boxIi.Tag = IrArray;
            }
            else if (IiArray != null)
            {
                // Ii mode keeps the default labels and only blanks the secondary label.
                p.labelIis.Content = "";
                p.Ii_Add.IsEnabled = p.Ii_Reduce.IsEnabled = true;
                p.boxIi.Text =strIi;
                p.boxIi.Tag = IiArray;
            }
            return panel;
        }

        /// <summary>
        /// Moves boxIi one entry along the list stored in its Tag and redraws. The "-" button goes
        /// one entry back, and any other content goes one entry forward.
        /// </summary>
        private void Ii_Click(object sender, RoutedEventArgs e)
        {
            string direction = (sender as Button).Content.ToString();
            string content = p.boxIi.Text;
            List<string> settings = (List<string>)p.boxIi.Tag;
            // The lookup is by exact text, so the box must hold one of the list strings. A value
            // that is not found gives -1, and then the forward step lands on the first entry.
            int index = settings.IndexOf(content);
            if (direction == "-")
            {
                // Clamped at the first entry: with the list {"2","3","4"} and the box at "2", "-"
                // leaves it at "2".
                p.boxIi.Text = index == 0 ? settings.First() : settings[index - 1];
            }
            else
            {
                // Clamped at the last entry in the same way: "4" stays "4" when stepping forward.
                p.boxIi.Text = index == settings.Count - 1 ? settings.Last() : settings[index + 1];
            }
            // Refreshes In and the active setting from the boxes, then rebuilds the geometry.
            // getBMPoints reads boxIi directly to choose the bottom block.
            initParasFromControls();
            initCurve();
        }

        #region 属性
        /// <summary>
        /// Truncates the rated current toward zero, so 1250.7 gives 1250.
        /// </summary>
        public int IN
        {
            get { return (int)In; }
        }

        public CurveData Data { get { return data; } }

        public StackPanel Panel { get { return panel; } }

        public string Name { get { return name; } }

        public string Alias { get { return alias; } }
        #endregion

        /// <summary>
        /// Deselects with a stroke chosen by the caller, unlike the click toggle, which uses
        /// data.commonBrush. It leaves the connection line brush unchanged.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Looks up the class5 element whose name child equals this curve's name. It reads In from
        /// In/value. If Ir or Ii has exactly two child nodes, it reads the array and value from
        /// that element.
        /// </summary>
        public void InitParasFromXml()
        {
            // The file is resolved next to the application base directory, not the working
            // directory.
            string path = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            XmlNode root = xml.DocumentElement;
            XmlNodeList list = root.ChildNodes;
            // The XPath starts with //, so the class5 element can sit at any depth under the
            // document, and the first match is used.
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            
            In = double.Parse(node["In"]["value"].InnerText);
            XmlElement Ir = node["Ir"];
            XmlElement Ii = node["Ii"];
            // The child count must be exactly two (array and value), so an Ir element with extra
            // or missing children is ignored and Ii is tried instead.
            if (Ir != null && Ir.ChildNodes.Count == 2)
            {
                // The array text is split on '*', so "1*1.5*2" becomes the three settings "1",
                // "1.5" and "2", kept as strings for the text box to step through.
                IrArray = Ir["array"].InnerText.Split('*').ToList();
                strIr = Ir["value"].InnerText;
            }
            else if (Ii != null && Ii.ChildNodes.Count == 2)
            {
                IiArray = node["Ii"]["array"].InnerText.Split('*').ToList();
                strIi = Ii["value"].InnerText;
            }
        }

        /// <summary>
        /// Selects this curve. Tools.RemovePanel is called first, then the selected brushes are
        /// set, then the visuals are removed and drawn again, and finally the panel is added to the
        /// grid.
        /// </summary>
        public void BeSelected()
        {
            Tools.RemovePanel();

            data.CurrentStatus = Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;

            // Removing and drawing again puts the visuals back on the canvas with the new brushes
            // applied.
            data.Remove();
            data.Draw();

            // Adds the wrapper panel, so the Remove calls elsewhere take it back off the grid by
            // the same reference.
            grid.Children.Add(panel);
        }

        /// <summary>
        /// Builds the curve geometry in four steps. It fetches the table points, maps them onto the
        /// canvas in log-log scale, derives two Bezier control points per point, and then emits
        /// Bezier, line or arc segments depending on each point's position relative to fromWhich.
        /// </summary>
        public void initCurve()
        {
            PointCollection points = new PointCollection();
            Point p0 = new Point();
            Point p1 = new Point();

            List<Point> myPoints = new List<Point> ();

            // Radii for the arc, in decades of the time axis: log10(3)≈0.477 and log10(2)≈0.301.
            // The table getters take these by ref but do not change them.
            double arc1 = Math.Log10(2);
            double arc2 = Math.Log10(3);

            // Fills myPoints with (current, time) pairs. It returns the index where the
            // straight-line bottom block begins, and the segment choice below depends on that
            // index.
            int fromWhich = getBMPoints(ref myPoints, ref arc1, ref arc2);

            //300顶部；canvas.Width-50是右边，所以实际长度是这两个绝对值之差
            //the origin cross coordinate
            double[] ox_oy_width_height = new double[] { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            // Both axes are logarithmic. x = 50 + log10(X)·(W−50)/5, so X=1 maps to 50 and
            // X=100000 maps to W: five decades across. y = (H−20) − (log10(Y)+2)·(H−20)/6, so
            // Y=0.01 maps to the baseline H−20 and Y=10000 maps to 0: six decades upward.
            for (int i = 0; i < myPoints.Count; i++)
            {
                Point p = myPoints[i];
                double x = Math.Log10(p.X) * ox_oy_width_height[2] + ox_oy_width_height[0];
                // Screen Y grows downward, so longer times sit higher. For example, Y=1 gives
                // (H−20)−2·(H−20)/6, which is two decades above the baseline.
                double y = ox_oy_width_height[1] - (Math.Log10(myPoints[i].Y) + 2) * ox_oy_width_height[3];
                myPoints[i] = new Point(x, y);
            }

            List<Point> ctrlPoints = new List<Point>();
            // Each point gets an incoming and an outgoing control point, stored in pairs at 2n and
            // 2n+1. At the two ends the point itself stands in for the missing neighbour midpoint.
            for (int n = 0; n < myPoints.Count; n++)//控制点集合
            {
                Point _p1 = new Point();
                Point _p2 = new Point();

                //n==0时，P曲线的起始点
                _p1 = (n == 0 ? myPoints[0] : average(myPoints[n - 1], myPoints[n]));//p1是n-1和n中点处曲线的切线
                _p2 = (n == myPoints.Count - 1 ? myPoints[myPoints.Count - 1] : average(myPoints[n], myPoints[n + 1]));//p2是n和n+1中点处曲线的切线
                //对称化p1和p2
                Point _pMid = average(_p1, _p2);//pMid是n-1和n+1的中点
                // Shifts both neighbour midpoints by the same offset, so the point lies exactly
                // halfway between them. The tangent then passes through the point.
                Point _pDiff = sub(myPoints[n], _pMid);
                // mul(a, b, 0.6) = b + 0.6·(a − b), pulling each control point 60% of the way from
                // the point toward the shifted midpoint. Example with points (0,0), (10,0),
                // (20,10) and n=1: the midpoints are (5,0) and (15,5), the offset is (0,−2.5), and
                // the controls come out as (7,−1.5) and (13,1.5).
                _p1 = mul(add(_p1, _pDiff), myPoints[n], 0.6);
                _p2 = mul(add(_p2, _pDiff), myPoints[n], 0.6);
                ctrlPoints.Add(_p1);
                ctrlPoints.Add(_p2);
            }

            //points used to draw
            PathFigure pf = new PathFigure();
            // The figure starts at the first point and is left open.
            pf.StartPoint = myPoints[0];
            for (int i = 1; i < myPoints.Count; i++)//生成Bezier曲线，每两个点补出中间4个点，即（i0，i1），(c10,c11),(c20,c21)，(i2,i3)...
            {
                // Points up to fromWhich and from fromWhich+7 on are reached with smooth Bezier
                // segments. The seven points in between are joined as sharp corners.
                if (i <= fromWhich || i >= fromWhich + 7)
                {
                    // ctrlPoints holds two control points per point, so the segment ending at
                    // point i uses the outgoing control of point i−1 (ctrlPoints[2i−1]) and the
                    // incoming control of point i (ctrlPoints[2i]).
                    BezierSegment bs = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], myPoints[i], true);
                    bs.IsSmoothJoin = true;
                    pf.Segments.Add(bs);
                }

                // Inside the block, the points at fromWhich+1 to +4 and +6 are reached with
                // straight lines. For an 800-HS table with fromWhich=5, this draws the vertical
                // drop to 0.01 s, the run to 100000 and back at 0.02 s, and the final vertical
                // rise.
                double[] toLine = new double[] { fromWhich + 1, fromWhich + 2, fromWhich + 3, fromWhich + 4, fromWhich + 6 };
                if (toLine.Contains<double>(i))
                {
                    LineSegment ls = new LineSegment(myPoints[i], true);
                    pf.Segments.Add(ls);
                }

                // Only the point at fromWhich+5 is reached with an arc, rounding the corner
                // between the 0.02 s line and the vertical at the next current.
                double[] needArc = new double[] { fromWhich + 5 };
                if (needArc.Contains<double>(i))
                {
                    ArcSegment arc = new ArcSegment();
                    arc.Point = myPoints[i];
                    // Arcs are only added at fromWhich+5, so this always picks arc2 and the
                    // clockwise sweep: a radius of log10(3) time decades in pixels.
                    var _arc = (i == fromWhich + 1 ? arc1 : arc2);
                    arc.Size = new Size(_arc * ox_oy_width_height[3], _arc * ox_oy_width_height[3]);
                    arc.SweepDirection = i == fromWhich + 1 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    arc.IsLargeArc = false;
                    pf.Segments.Add(arc);
                }
            }

            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(pf);

            // The connection line starts at a random point with an index from 1 to 4 (the upper
            // bound is exclusive). The curve therefore needs at least five points.
            p0 = myPoints[rand.Next(1, 5)];
            // The end of the line is offset 30 to 99 pixels left or right at random, and 10 to 79
            // pixels down the screen.
            p1 = new Point(p0.X + rand.Next(30, 100) * (rand.Next()%2==0?1:-1), p0.Y + rand.Next(10, 80));


            // Replacing Data updates the existing path in place. Draw is only needed when the
            // visuals are re-added, as in BeSelected.
            data.MainCurve.Data = pg;
            data.ConnectionLine.X1 = p0.X;
            data.ConnectionLine.Y1 = p0.Y;
            data.ConnectionLine.X2 = p1.X;
            data.ConnectionLine.Y2 = p1.Y;
        }

        /// <summary>
        /// 获取正确的曲线集合
        /// </summary>
        /// <param name="points">用以绘图的点集</param>
        /// <param name="arc1">较小扇形面积</param>
        /// <param name="arc2">较大扇形面积</param>
        /// <returns>从曲线点集的第几个开始</returns>
        private int getBMPoints(ref List<Point> points, ref double arc1, ref double arc2)
        {
            // Joins dash parts two and three of the shortened alias, so "a-b-1200-HS" gives
            // "1200-HS".
            string aimKind = String.Join("-", alias.Split('-'), 2, 2);

            // The level is the position of the current instantaneous setting in the Ii list, and
            // each table uses it to pick the bottom block. Every position beyond 2 falls into the
            // default block, as does a breaker whose box steps Ir and so has no Ii list.
            int level = IiArray == null ? -1 : IiArray.IndexOf(p.boxIi.Text);
            // An alias that matches no case returns 0 and leaves the point list empty.
            switch (aimKind)
            {
                case "800-HS":
                    return get800HS(ref points, level);
                case "1000-HS":
                    return get1000HS(ref points, level);
                case "1200-HS":
                    return get1200HS(ref points, level);
                case "1600-HS":
                    // The 1600-HS frame uses the 1400 tables when In is exactly 1400, and the 1600
                    // tables otherwise.
                    if (In != 1400)
                        return get1600HS(ref points, level);
                    return get1400HS(ref points, level);
            }
            return 0;
        }

        /// <summary>
        /// 获取800-HS的曲线
        /// </summary>
        /// <param name="points">曲线点集</param>
        /// <param name="level">瞬时脱扣动作整定值挡位</param>
        /// <returns>有几个点</returns>
        private int get800HS(ref List<Point> points, int level)
        {
            // Table points are (current, time in seconds). The current is a multiple of In, so the
            // branch slides along the x axis with the rated current.
            List<Point> topLeft = new List<Point>
            {
                new Point(1.09 * In , 7200)    ,
                new Point(1.28 * In , 1800)  ,
                new Point(1.59 * In , 600)   ,
                new Point(1.81 * In , 360)   ,
                new Point(2.79 * In , 120)   
            };
            List<Point> topRight = new List<Point>
            {
                new Point(4 * In , 170)  ,
                new Point(2.37 * In , 600)   ,
                new Point(1.91 * In , 1200)  ,
                new Point(1.72 * In , 1800)  ,
                new Point(1.29 * In , 7200)  
            };
            // Each block has seven points: the top of the left vertical, the drop to 0.01 s, the
            // corners at 100000 A, the return at 0.02 s, then a rise to 0.05 s and up the right
            // vertical. Their order matches the line and arc pattern in initCurve.
            List<Point> bottoms = new List<Point>();
            switch (level)
            {
                case 0:
                    bottoms = new List<Point>
                    {
                        new Point(3.2 * In,30),
                        new Point(3.2 * In,0.01),
                        new Point(100000 , 0.01),
                        new Point(100000 , 0.02),
                        new Point(6.5 * In,0.02),
                        new Point(4.8 * In,0.05),
                        new Point(4.8 * In,50)
                    };
                    break;
                case 1:
                    bottoms = new List<Point>
                    {
                        new Point(4.8 * In , 20)    ,
                        new Point(4.8 * In , 0.01)  ,
                        new Point(100000   , 0.01)  ,
                        new Point(100000   , 0.02)  ,
                        new Point(11 * In  , 0.02)  ,
                        new Point(7.2 * In , 0.05)  ,
                        new Point(7.2 * In , 30)    
                        
                    };
                    break;
                case 2:
                    bottoms = new List<Point>
                    {
                        new Point(6.4 * In , 12)    ,
                        new Point(6.4 * In , 0.01)  ,
                        new Point(100000   , 0.01)  ,
                        new Point(100000   , 0.02)  ,
                        new Point(15 * In  , 0.02)  ,
                        new Point(9.6 * In , 0.05)  ,
                        new Point(9.6 * In , 20)    
                    };
                    break;
                default:
                    bottoms = new List<Point>
                    {
                        new Point(8 * In , 8)       ,
                        new Point(8 * In , 0.01)    ,
                        new Point(100000 , 0.01)    ,
                        new Point(100000 , 0.02)    ,
                        new Point(18 * In  , 0.02)  ,
                        new Point(12 * In  , 0.05)  ,
                        new Point(12 * In  , 15)    
                    };
                    break;
            }
            // The top branches are cut where they reach the block's verticals. With In=100 and
            // level 0, the left vertical is at 320, so all five left points (109 to 279) stay.
            topLeft = topLeft.FindAll(new Predicate<Point>(point => point.X < bottoms.First().X));
            topRight = topRight.FindAll(new Predicate<Point>(point => point.X < bottoms.Last().X));

            // The list passed in is refilled in place, in the order left branch, block, right
            // branch. The right branch runs from high current back to low current, so the drawn
            // path turns back over the block.
            points.Clear();
            points.AddRange(topLeft);
            points.AddRange(bottoms);
            points.AddRange(topRight);
            // Returns the number of left-branch points, which is the index of the first block
            // point. initCurve uses it as fromWhich.
            return topLeft.Count;
        }

        /// <summary>
        /// 获取1000-HS的曲线
        /// </summary>
        /// <param name="points">曲线点集</param>
        /// <param name="level">瞬时脱扣动作整定值挡位</param>
        /// <returns>有几个点</returns>
        private int get1000HS(ref List<Point> points, int level)
        {
            // This frame's branches are not filtered. Its nine-point blocks add a sloped lead-in
            // point before the left vertical and a lead-out point after the right vertical.
            List<Point> topLeft = new List<Point>
            {
                new Point(1.06 * In , 7200)  ,
                new Point(1.09 * In , 3600)  ,
                new Point(1.27 * In , 1800)  ,
                new Point(1.79 * In , 600)   
            };
            List<Point> topRight = new List<Point>
            {
                new Point(2.24 * In , 1200)  ,
                new Point(1.81 * In , 1800)  ,
                new Point(1.3 * In , 3600)   ,
                new Point(1.22 * In , 7200)  
            };
            List<Point> bottoms = new List<Point>();
            switch(level)
            {
                case 0:
                    bottoms = new List<Point>
                    {
                        new Point(2.3 * In , 360)   ,
                        new Point(2560 , 70)      ,
                        new Point(2560 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(5000 , 0.02)    ,
                        new Point(3840 , 0.03)    ,
                        new Point(3840 , 140)     ,
                        new Point(3.41 * In , 600)  
                    };
                    break;
                case 1:
                    bottoms = new List<Point>
                    {
                        new Point(2.77 * In , 240)  ,
                        new Point(3840 , 50)      ,
                        new Point(3840 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(7000 , 0.02)    ,
                        new Point(5760 , 0.03)    ,
                        new Point(5760 , 80)      ,
                        new Point(4.68 * In , 360)
                    };
                    break;
                case 2:
                    bottoms = new List<Point>
                    {
                        new Point(4 * In , 120) ,
                        new Point(5120 , 20)      ,
                        new Point(5120 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(9000 , 0.02)    ,
                        new Point(7680 , 0.03)    ,
                        new Point(7680 , 40)      ,
                        new Point(7 * In , 174)   
                    };
                    break;
                default:
                    bottoms = new List<Point>
                    {
                        new Point(5.62 * In  , 60),
                        new Point(6400  , 10)    ,
                        new Point(6400  , 0.01)  ,
                        new Point(100000, 0.01)  ,
                        new Point(100000, 0.02)  ,
                        new Point(11000 , 0.02)  ,
                        new Point(9600  , 0.03)  ,
                        new Point(9600  , 40)    ,
                        new Point(7 * In   ,174) 
                    };
                    break;
            }

            points.Clear();
            points.AddRange(topLeft);
            points.AddRange(bottoms);
            points.AddRange(topRight);
            // Adding one skips the lead-in point. With four left points, fromWhich is 5, so the
            // lines and the arc fall on block points 2 to 7, and the lead-in and lead-out are
            // drawn as Bezier.
            return topLeft.Count + 1;
        }

        /// <summary>
        /// 获取1200-HS的曲线
        /// </summary>
        /// <param name="points">曲线点集</param>
        /// <param name="level">瞬时脱扣动作整定值挡位</param>
        /// <returns>有几个点</returns>
        private int get1200HS(ref List<Point> points, int level)
        {
            // Unlike the blocks, this frame's branches scale with In, while the blocks sit at
            // fixed currents, so the filtering below decides how much of each branch survives.
            List<Point> topLeft = new List<Point>
            {
                new Point(1.05 * In , 7200)  ,
                new Point(1.09 * In , 3600)  ,
                new Point(1.27 * In , 1800)  ,
                new Point(1.39 * In , 1200)  ,
                new Point(1.79 * In , 600)   ,
                new Point(2.29 * In , 360)   ,
                new Point(2.77 * In , 240)   ,
                new Point(4.17 * In , 120)   ,
                new Point(6 * In , 60)        
            };
            List<Point> topRight = new List<Point>
            {
                new Point(7 * In , 175)     ,
                new Point(5.89 * In , 240)   ,
                new Point(4.65 * In , 360)   ,
                new Point(3.9 * In , 480)   ,
                new Point(3.4 * In , 600)   ,
                new Point(2.73 * In , 840)    ,
                new Point(2 * In , 1500)    ,
                new Point(1.81 * In , 1800)  ,
                new Point(1.3 * In , 3600)   ,
                new Point(1.22 * In , 7200)  
            };
            List<Point> bottoms = new List<Point>();
            switch (level)
            {
                case 0://2560
                    bottoms = new List<Point>
                    {
                        new Point(2560 , 100),
                        new Point(2560 , 0.01),
                        new Point(100000 , 0.01),
                        new Point(100000 , 0.02),
                        new Point(5000 , 0.02),
                        new Point(3840 , 0.03),
                        new Point(3840 , 200)
                    };
                    break;
                case 1:
                    bottoms = new List<Point>
                    {
                        new Point(3840 , 60)      ,
                        new Point(3840 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(7000 , 0.02)    ,
                        new Point(5760 , 0.03)    ,
                        new Point(5760 , 100)    
                    };
                    break;
                case 2:
                    bottoms = new List<Point>
                    {
                        new Point(5120 , 40)      ,
                        new Point(5120 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(9000 , 0.02)    ,
                        new Point(7680 , 0.03)    ,
                        new Point(7680 , 60)      
                    };
                    break;
                default:
                    bottoms = new List<Point>
                    {
                        new Point(6400  , 30),
                        new Point(6400  , 0.01)  ,
                        new Point(100000, 0.01)  ,
                        new Point(100000, 0.02)  ,
                        new Point(11000 , 0.02)  ,
                        new Point(9600  , 0.03)  ,
                        new Point(9600  , 50)    
                    };
                    break;
            }

            // Example with In=630 and level 0: the left points at 2627.1 and 3780 pass the 2560
            // vertical and are dropped, which leaves seven and gives fromWhich=7.
            topLeft = topLeft.FindAll(new Predicate<Point>(point => point.X < bottoms.First().X));
            topRight = topRight.FindAll(new Predicate<Point>(point => point.X < bottoms.Last().X));

            points.Clear();
            points.AddRange(topLeft);
            points.AddRange(bottoms);
            points.AddRange(topRight);
            // The left branch must keep at least five points overall for the connection-line pick
            // in initCurve to stay in range.
            return topLeft.Count;
        }

        /// <summary>
        /// 获取1400-HS的曲线
        /// </summary>
        /// <param name="points">曲线点集</param>
        /// <param name="level">瞬时脱扣动作整定值挡位</param>
        /// <returns>有几个点</returns>
        private int get1400HS(ref List<Point> points, int level)
        {
            // Point tables used for the 1600-HS frame when In is exactly 1400.
            List<Point> topLeft = new List<Point>
            {
                new Point(1.06 * In , 7200)  ,
                new Point(1.11 * In , 3600)  ,
                new Point(1.3 * In , 2100),
                new Point(1.56 * In , 1200)  ,
                new Point(1.85 * In , 840)   ,
                new Point(2.44 * In , 600)   ,
                new Point(3.55 * In , 360),
                new Point(4.52 * In , 240)
            };
            List<Point> topRight = new List<Point>
            {
                new Point(5 * In , 600)     ,
                new Point(3.8 * In , 840)    ,
                new Point(2.84 * In , 1200)  ,
                new Point(2 * In , 1800)    ,
                new Point(1.3 * In , 3600)   ,
                new Point(1.22 * In , 7200)  
            };
            List<Point> bottoms = new List<Point>();
            switch (level)
            {
                case 0:
                    bottoms = new List<Point>
                    {
                        new Point(2560 , 320),
                        new Point(2560 , 0.01),
                        new Point(100000 , 0.01),
                        new Point(100000 , 0.02),
                        new Point(5000 , 0.02),
                        new Point(3840 , 0.03),
                        new Point(3840 , 500)
                    };
                    break;
                case 1:
                    bottoms = new List<Point>
                    {
                        new Point(3840 , 160)      ,
                        new Point(3840 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(7000 , 0.02)    ,
                        new Point(5760 , 0.03)    ,
                        new Point(5760 , 280)    
                    };
                    break;
                case 2:
                    bottoms = new List<Point>
                    {
                        new Point(5120 , 100)      ,
                        new Point(5120 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(9000 , 0.02)    ,
                        new Point(7680 , 0.03)    ,
                        new Point(7680 , 200)      
                    };
                    break;
                default:
                    bottoms = new List<Point>
                    {
                        new Point(6400,80),
                        new Point(6400  , 0.01)  ,
                        new Point(100000, 0.01)  ,
                        new Point(100000, 0.02)  ,
                        new Point(11000 , 0.02)  ,
                        new Point(9600  , 0.03)  ,
                        new Point(9600  , 160)    
                    };
                    break;
            }

            topLeft = topLeft.FindAll(new Predicate<Point>(point => point.X < bottoms.First().X));
            topRight = topRight.FindAll(new Predicate<Point>(point => point.X < bottoms.Last().X));

            // After filtering, one more point is dropped at each joint: the last left-branch point
            // and the first right-branch point. The block is therefore approached from further
            // away.
            topLeft = topLeft.Take(topLeft.Count - 1).ToList();
            // Skip(1) followed by Take(Count−1) keeps every remaining element except the first.
            topRight = topRight.Skip(1).Take(topRight.Count - 1).ToList();

            points.Clear();
            points.AddRange(topLeft);
            points.AddRange(bottoms);
            points.AddRange(topRight);
            return topLeft.Count;
        }

        /// <summary>
        /// 获取1600-HS的曲线
        /// </summary>
        /// <param name="points">曲线点集</param>
        /// <param name="level">瞬时脱扣动作整定值挡位</param>
        /// <returns>有几个点</returns>
        private int get1600HS(ref List<Point> points, int level)
        {
            // The branch tables are the same as for 1400, but the block heights differ and the
            // branches are only filtered, not trimmed.
            List<Point> topLeft = new List<Point>
            {
                new Point(1.06 * In , 7200)  ,
                new Point(1.11 * In , 3600)  ,
                new Point(1.3 * In , 2100),
                new Point(1.56 * In , 1200)  ,
                new Point(1.85 * In , 840)   ,
                new Point(2.44 * In , 600)   ,
                new Point(3.55 * In , 360),
                new Point(4.52 * In , 240)
            };
            List<Point> topRight = new List<Point>
            {
                new Point(5 * In , 600)     ,
                new Point(3.8 * In , 840)    ,
                new Point(2.84 * In , 1200)  ,
                new Point(2 * In , 1800)    ,
                new Point(1.3 * In , 3600)   ,
                new Point(1.22 * In , 7200)  
            };
            List<Point> bottoms = new List<Point>();
            switch (level)
            {
                case 0:
                    bottoms = new List<Point>
                    {
                        new Point(2560 , 300)     ,
                        new Point(2560 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(5000 , 0.02)    ,
                        new Point(3840 , 0.03)    ,
                        new Point(3840 , 440) 
                    };
                    break;
                case 1:
                    bottoms = new List<Point>
                    {
                        new Point(3840 , 180)     ,
                        new Point(3840 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(7000 , 0.02)    ,
                        new Point(5760 , 0.03)    ,
                        new Point(5760 , 300)   
                    };
                    break;
                case 2:
                    bottoms = new List<Point>
                    {
                        new Point(5120 , 140)     ,
                        new Point(5120 , 0.01)    ,
                        new Point(100000 , 0.01)  ,
                        new Point(100000 , 0.02)  ,
                        new Point(9000 , 0.02)    ,
                        new Point(7680 , 0.03)    ,
                        new Point(7680 , 240)      
                    };
                    break;
                default:
                    bottoms = new List<Point>
                    {
                        new Point(6400,100),
                        new Point(6400  , 0.01)  ,
                        new Point(100000, 0.01)  ,
                        new Point(100000, 0.02)  ,
                        new Point(11000 , 0.02)  ,
                        new Point(9600  , 0.03)  ,
                        new Point(9600  , 160)  
                    };
                    break;
            }

            // With In=1600 and level 0, only left points below 2560 stay (1696, 1776, 2080 and
            // 2496), so fromWhich is 4.
            topLeft = topLeft.FindAll(new Predicate<Point>(point => point.X < bottoms.First().X));
            topRight = topRight.FindAll(new Predicate<Point>(point => point.X < bottoms.Last().X));

            points.Clear();
            points.AddRange(topLeft);
            points.AddRange(bottoms);
            points.AddRange(topRight);
            return topLeft.Count;
        }

        #region 配置文件
        /// <summary>
        /// Captures what Set needs to rebuild the curve: the full original alias, the raw box texts
        /// and the selection status.
        /// </summary>
        public IMeta Save()
        {
            return new BMHMeta
            {
                Type = "MCCB_BMH",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }

        /// <summary>
        /// Reverses Save. The box texts are restored first, then the fields are refreshed from
        /// them, and then the curve is rebuilt.
        /// </summary>
        public void Set(IMeta meta)
        {
            // A direct cast, so a meta of another type throws InvalidCastException instead of
            // being ignored.
            BMHMeta bmh = (BMHMeta)meta;
            p.boxIn.Text = bmh.In;
            p.boxIi.Text = bmh.Ii;
            data.CurrentStatus = bmh.CurrentStatus;
            // Must run before initCurve: In scales the table points, and the active setting feeds
            // the level choice.
            initParasFromControls();
            initCurve();
            // A saved selection is re-applied through BeSelected, which also shows the panel and
            // redraws with the selected brush.
            if (bmh.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }
        #endregion

        #region 备选功能
        /// <summary>
        /// Copies the panel's boxes back into the fields. Which field receives boxIi depends only
        /// on whether strIr was loaded.
        /// </summary>
        private void initParasFromControls()
        {
            // In keeps its value when its box holds no number. Only the active setting, Ir or Ii,
            // takes the box text.
            In = Tools.GetNumber(p.boxIn, In);
            if (strIr != null)
                strIr = p.boxIi.Text;
            else
                strIi = p.boxIi.Text;
        }

        /// <summary>
        /// Builds the one-line label text: the shortened alias padded on the right to 18
        /// characters, then the rated current, in 18-point black Arial.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            // Alignment -18 pads only. An alias longer than 18 characters is not cut, and the In
            // part shifts to the right.
            string paras = string.Format("{0,-18}: In={1}A", alias, In);
            return new FormattedText(paras, System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), 
                FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }

        /// <summary>
        /// The midpoint of two points, used for the neighbour midpoints in the control-point step.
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

        /// <summary>
        /// Linear interpolation from y toward x by factor d: d=0 returns y, d=1 returns x and 0.6
        /// lands 60% of the way to x.
        /// </summary>
        private Point mul(Point x, Point y, double d)
        {
            Point temp = sub(x, y);
            temp = new Point(temp.X * d, temp.Y * d);
            temp = add(y, temp);
            return temp;
        }
        #endregion
    }
}
