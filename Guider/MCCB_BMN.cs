/*
 * Draws one curve on a log-log WPF canvas from point tables in curveName.XML and shows a side
 * panel for editing its In and Ii values. The constructor reads parameters and point sets with
 * InitParasFromXml, builds the panel, then builds the path geometry with initCurve and draws it
 * through CurveData. Clicking the curve toggles selection, which adds or removes the panel in the
 * grid; the panel's Ii buttons step Ii and trigger a redraw. initCurve reloads the XML every time
 * and edits the point list in place, so In and Ii are carried across the reload. Save and Set pass
 * the alias, box texts and selection status through a BMNMeta value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using DataFormat;
using MLang;

namespace Guider
{
    /// <summary>
    /// Per-curve state shared across calls: InitParasFromXml fills the point lists, keypoints and
    /// radii, and both the panel handlers and initCurve read and write In and Ii.
    /// </summary>
    class MCCB_BMN:ICurve
    {
        /// <summary>
        /// Used only to place the connection line, so its free end lands somewhere new on each
        /// redraw.
        /// </summary>
        private Random rand = new Random();

        private Canvas canvas;
        private Grid grid;

        private string aliasOrg;

        /// <summary>
        /// Replaced as a whole by one of the type_ arrays from the XML; initCurve reads entries 0
        /// to 7, so each array used needs at least eight values.
        /// </summary>
        private int[] keypoints = new int[8];
        private double In;
        private double Ii;
        /// <summary>
        /// Filled only when frameLevel is 600 or more; Button_Click and initCurve depend on it
        /// being set in that case.
        /// </summary>
        private double[] IiArray;
        /// <summary>
        /// Arc radii measured in decades (log10 of a factor); initCurve multiplies them by the
        /// vertical pixels per decade, so Math.Log10(10) = 1 gives one decade. Some switch cases
        /// overwrite them, and because this is a field, those values stay through later reloads.
        /// </summary>
        private double[] radius = { Math.Log10(10), Math.Log10(25) };
        /// <summary>
        /// First run of digits in the alias passed to the constructor; 600 or more turns on the Ii
        /// step table, the step buttons and the point splice.
        /// </summary>
        private int frameLevel;

        /// <summary>
        /// list is the base point set; list_1 to list_4 are alternative runs, one of which
        /// initCurve splices into list according to the selected Ii.
        /// </summary>
        private List<Point> list, list_1, list_2, list_3, list_4;

        private string name;
        private string alias;
        private CurveData data;
        private StackPanel panel;
        /// <summary>
        /// Created by its field initializer, so it already exists when InitParasFromXml writes its
        /// unit label during construction.
        /// </summary>
        private MCCB_Panel p = new MCCB_Panel();

        
        private Dictionary<String, double> dicIi = new Dictionary<string, double>()
        {
            {"LO", 1},{"2", 2},{"3", 3},{"HI", 4}
        };

        public MCCB_BMN(String name, String alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Joins the second and third dash-separated parts, so "a-b-c-d" becomes "a-bc-d";
            // parts after the fourth are dropped, and an alias with fewer than four parts throws
            // IndexOutOfRangeException.
            this.alias = alias.Split('-')[0] + "-" + alias.Split('-')[1] + alias.Split('-')[2] + "-" + alias.Split('-')[3]; ;
            this.grid = grid;

            // Uses the alias parameter, not the rebuilt field; an alias with no digits gives an
            // empty match and int.Parse throws FormatException.
            this.frameLevel = int.Parse(Regex.Match(alias, @"\d+").Value);

            // The XML is read before initPanel because the panel boxes show the In and Ii it
            // loads; data must exist before initCurve, which writes into data.MainCurve and
            // data.ConnectionLine.
            InitParasFromXml();
            panel = initPanel();

            data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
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
            // Clicking toggles selection: Common selects, Selected restores the normal brushes and
            // hides the panel, and any other status is ignored.
            switch (data.CurrentStatus)
            {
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

        private StackPanel initPanel()
        {
            StackPanel result = new StackPanel();
            // Places the panel in row 1, from column 3 across four columns, sized to the
            // MCCB_Panel it wraps.
            Grid.SetRow(result, 1);
            Grid.SetColumn(result, 3);
            Grid.SetColumnSpan(result, 4);
            result.Children.Add(p);
            result.Height = p.Height;
            result.Width = p.Width;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.VerticalAlignment = VerticalAlignment.Top;
            result.Margin = new Thickness(5, 5, 0, 0);

            p.boxIn.Text = In.ToString();
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;
            // Only frames of 600 or more have an Ii step table, so only those get working step
            // buttons.
            if (frameLevel >= 600)
            {
                p.Ii_Reduce.IsEnabled = p.Ii_Add.IsEnabled = true;
            }
            // Both step buttons share one handler, which tells them apart by Content and Name.
            p.Ii_Add.Click += Button_Click;
            p.Ii_Reduce.Click += Button_Click;

            return result;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            Button sendButton = sender as Button;
            string direction = sendButton.Content.ToString();
            // The part of the button name before '_' picks the text box, e.g. "Ii_Add" gives
            // "boxIi"; if p.grid has no element registered under that name, FindName returns null
            // and the next line throws.
            string boxName = "box" + sendButton.Name.Split('_')[0];
            TextBox box = p.grid.FindName(boxName) as TextBox;

            // The stepped value goes into the box first, so initParasFromControls picks it up
            // before the redraw.
            box.Text = Tools.GetNext(  Double.Parse(box.Text), IiArray, direction).ToString();
            initParasFromControls();
            initCurve();
        }

        private void initParasFromControls()
        {
            // In and Ii are read back from the text boxes. An In box without a number keeps In;
            // unparseable Ii text throws here.
            this.In = Tools.GetNumber(p.boxIn, this.In);
            this.Ii = Double.Parse(p.boxIi.Text);
        }

        public int IN
        {
            // Truncates toward zero, e.g. 63.9 becomes 63.
            get { return (int)this.In; }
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
            get { return this.name; }
        }

        public String Alias
        {
            get { return this.alias; }
        }

        /// <summary>
        /// Deselects with the caller's brush and leaves the connection line brush as it is.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        public void InitParasFromXml()
        {
            // New lists on every call, so repeated loads from initCurve do not pile points onto
            // the old ones.
            list = new List<Point>();
            list_1 = new List<Point>();
            list_2 = new List<Point>();
            list_3 = new List<Point>();
            list_4 = new List<Point>();

            XmlDocument xd = new XmlDocument();
            string file = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            xd.Load(file);
            XmlNode root = xd.DocumentElement;
            // Picks the first class5 element whose name child equals this curve's name; with no
            // match node is null and the next line throws NullReferenceException.
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            In = Double.Parse(node["In"]["value"].InnerText);
            Ii = Double.Parse(node["Ii"]["value"].InnerText);
            

            XmlNode pointRoot = root.SelectSingleNode("//points");

            String pointSet = String.Empty;
            int thisIn = (int)In;
            List<int[]> listKeyPoints = new List<int[]>();
            // Reads type_0 to type_3, each a '/'-separated list of integers, e.g. "1/2/3" becomes
            // {1, 2, 3}; these are the keypoint layouts the switch picks from.
            for (int j = 0; j < 4; j++)
            {
                var strArray = pointRoot["type_" + j]
                                .InnerText.Split('/');
                int[] intArray = new int[(strArray.Length)];
                int i = 0;
                foreach (var ss in strArray)
                {
                    intArray[i] = int.Parse(ss);

                    i++;
                }
                listKeyPoints.Add(intArray);
            }

            // The first seven characters of the alias are skipped so that only the frame and
            // series remain for matching. An alias with no matching case leaves pointSet empty, and
            // the final lookup of pointRoot[pointSet] then fails.
            String frameSeries = alias.Remove(0, 7);
            // Each case sets the point set name, which type_ layout supplies keypoints, and
            // sometimes the radii and Ii unit label. thisIn comes from the file's In, not the
            // panel's, so the point set does not follow edits to In. Example: "100-H" with a file
            // In of 40 gives "h7_1a", layout type_2 and both radii Math.Log10(5).
            switch (frameSeries)
            {
                case "30-CN":
                case "30-SN":
                    pointSet = "n8";
                    keypoints = listKeyPoints[0];
                    break;
                case "50-CN":
                case "50-SN":
                case "60/63-SN":
                case "60/63-HN":
                case "100-MN":
                case "100-SN":
                case "100-CN":
                case "125-SN":
                    if (thisIn <= 50)
                    {
                        pointSet = "n8";
                    }
                    else
                    {
                        pointSet = "n6_2";
                    }
                    keypoints = listKeyPoints[0];
                    break;
                case "50-HN":
                case "60/63-HBN":
                case "100-HN":
                case "125-HN":
                    if (thisIn <= 50)
                    {
                        pointSet = "n5_1";
                    }
                    else
                    {
                        pointSet = "n5_2";
                    }
                    keypoints = listKeyPoints[0];
                    radius[1] = Math.Log10(8);
                    break;
                case "160-CN":
                case "160-SN":
                case "160-HN(电动机)":
                case"225-CN":
                case "225-SN":
                case "250-CN":
                case "250-SN":
                case "250-HN(电动机)":
                    pointSet = "n4";
                    keypoints = listKeyPoints[2];
                    break;
                case "160-HN(配电型)":
                case "250-HN(配电型)":
                    pointSet = "n4_1";
                    keypoints = listKeyPoints[2];
                    break;
                case "400-CN":
                case "400-SN":
                case "400-HN":
                case "400-RN":
                case "400-UN":
                    pointSet = "n3";
                    keypoints = listKeyPoints[2];
                    radius[0] = radius[1] = Math.Log10(5);
                    break;
                case "100-H":
                case "100-HC":
                case "100-HS":
                    if (thisIn <= 30)
                    {
                        pointSet = "h7_2";
                    }
                    else if (thisIn <= 50)
                    {
                        pointSet = "h7_1a";
                    }
                    else
                    {
                        pointSet = "h7_1b";
                    }
                    keypoints = thisIn <= 30 ? listKeyPoints[1] : listKeyPoints[2];
                    if (thisIn <= 30)
                    {
                        radius[0] = Math.Log10(20);
                    }
                    else
                    {
                        radius[0] = radius[1] = Math.Log10(5);
                    }
                    break;
                case "100-HBN":
                    if (thisIn <= 63)
                    {
                        pointSet = "n9_1";
                    }
                    else
                    {
                        pointSet = "n9";
                    }
                    keypoints = listKeyPoints[3];
                    radius[0] = radius[1] = Math.Log10(1.5);
                    if (thisIn <= 63)
                        p.labelIis.Content = "A";
                    break;
                case "160-HB":
                case "160-HC":
                case "160-HS":
                case "225-HB":
                case "225-HC":
                case "250-HB":
                case "250-HC":
                case "250-HS":
                    pointSet = "h6";
                    keypoints = listKeyPoints[2];
                    radius[1] = Math.Log10(10);
                    break;
                case "400-HC":
                    pointSet = "h5";
                    keypoints = listKeyPoints[2];
                    radius[1] = Math.Log10(10);
                    break;
                case "630-CN":
                case "630-SN":
                case "630-HN":
                case "630-RN":
                case "630-UN":
                    p.labelIis.Content = MLanguage.GetString("s0018");
                    pointSet = "n2";
                    keypoints = listKeyPoints[3];
                    radius[0] = radius[1] = Math.Log10(1.5);
                    break;
                case "800-CN":
                case "800-SN":
                case "800-HN":
                case "800-RN":
                    // The unit depends on the Ii value just read from the file: below 100 the
                    // localized string, otherwise "A".
                    p.labelIis.Content = Ii < 100 ? MLanguage.GetString("s0018") : "A";
                    pointSet = "d3";
                    keypoints = listKeyPoints[3];
                    radius[0] = 0;
                    radius[1] = Math.Log10(1.5);
                    break;
                case "600-HC":
                    pointSet = "h4";
                    keypoints = listKeyPoints[3];
                    radius[0] = radius[1] = Math.Log10(3.5);
                    break;
                case "800-HC":
                case "800-HS":
                    pointSet = "h3";
                    keypoints = listKeyPoints[3];
                    radius[0] = 0;
                    radius[1] = Math.Log10(3.5);
                    break;
                case "1000-HS":
                case "1200-HS":
                    p.labelIis.Content = MLanguage.GetString("s0018");
                    pointSet = "d1";
                    keypoints = listKeyPoints[3];
                    radius[0] = 0;
                    radius[1] = Math.Log10(2);
                    break;
                case "1600-HS":
                    p.labelIis.Content = MLanguage.GetString("s0018");
                    pointSet = "d2";
                    keypoints = listKeyPoints[3];
                    radius[0] = 0;
                    radius[1] = Math.Log10(2);
                    break;
            }

            if (frameLevel >= 600)
            {
                // Ii steps are '*'-separated numbers. The loop below then reads four alternative
                // runs named after the point set, e.g. "n2" reads n2_1 to n2_4 into list_1 to
                // list_4; a missing node throws.
                String[] IiStrArray = node["Ii"]["array"].InnerText.Split('*');
                IiArray = new double[IiStrArray.Length];
                for (int s = 0; s < IiStrArray.Length; s++)
                    IiArray[s] = double.Parse(IiStrArray[s]);
                for (int i = 1; i < 5; i++)
                {
                    var strArray = pointRoot[pointSet + "_" + i]
                                    .InnerText.Split('/');
                    for (int j = 0; j < strArray.Length; j++)
                    {
                        switch (i)
                        {
                            case 1:
                                list_1.Add(Point.Parse(strArray[j]));
                                break;
                            case 2:
                                list_2.Add(Point.Parse(strArray[j]));
                                break;
                            case 3:
                                list_3.Add(Point.Parse(strArray[j]));
                                break;
                            case 4:
                                list_4.Add(Point.Parse(strArray[j]));
                                break;
                        }
                    }
                }
            }

            // The base set is '/'-separated points, each parsed by Point.Parse as "x,y".
            var strArrayOrg = pointRoot[pointSet]
                            .InnerText.Split('/');
            for (int i = 0; i < strArrayOrg.Length; i++)
            {
                list.Add(Point.Parse(strArrayOrg[i]));
            }
        }

        public void BeSelected()
        {
            // Clears whatever panel Tools tracks before this curve takes the selected state and
            // adds its own panel to the grid.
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
            // The XML is reloaded on every redraw because the steps below overwrite list in place
            // (splicing, scaling, pixel conversion). Without a fresh load, a second call would
            // scale and log-transform points that are already in pixels. The reload also resets
            // In and Ii to the file values, so the values set in the panel are kept across it.
            double heldIn = In, heldIi = Ii;
            InitParasFromXml();
            In = heldIn;
            Ii = heldIi;

            Point p0 = new Point();
            Point p1 = new Point();

            // Ii is multiplied by In here and divided back near the end, so for a nonzero In it
            // leaves initCurve unchanged.
            Ii = Ii * In;
            List<Point> points = list;
            if (frameLevel >= 600)
            {
                // Finds the index of the box's Ii in IiArray by exact double equality; with no
                // match rank ends at IiArray.Length, and any rank above 3 leaves listNew empty so
                // nothing is spliced.
                int rank = 0;
                foreach (double n in IiArray)
                {
                    if (n == Double.Parse(p.boxIi.Text))
                    {
                        break;
                    }
                    rank++;
                }

                List<Point> listNew = new List<Point>();
                switch (rank)
                {
                    case 0:
                        listNew = list_1;
                        break;
                    case 1:
                        listNew = list_2;
                        break;
                    case 2:
                        listNew = list_3;
                        break;
                    case 3:
                        listNew = list_4;
                        break;
                }
                // The alternative run goes in at index 5, so the base set needs at least five
                // points. Example: a four-point list_3 fills indexes 5 to 8 and the old point 5
                // moves to 9. points is list itself, so keypoints index the spliced list.
                int pos = 5;
                foreach (Point pointNew in listNew)
                {
                    points.Insert(pos, pointNew);
                    pos++;
                }
            }

            for (int i = 0; i < points.Count; i++)
            {
                // X values up to 500 are taken as multiples of In, larger ones as absolute: with
                // In = 100, X = 1.5 becomes 150 and X = 600 stays 600.
                double x = points[i].X <= 500 ? points[i].X * In : points[i].X;
                points[i] = new Point(x, points[i].Y);
            }

            //画布像素规划
            double[] wh = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            // Maps to pixels with wh = {left offset, baseline y, pixels per decade in X, pixels
            // per decade in Y}: X covers five decades from 1, Y six decades from 0.01. On a 550 x
            // 620 canvas wh = {50, 600, 100, 100}, so X = 100 gives x = 250 and Y = 1 gives y =
            // 400. A zero X or Y yields negative infinity from Log10.
            for (int i = 0; i < points.Count; i++)
            {
                double x = Math.Log10(points[i].X) * wh[2] + wh[0];
                double y = wh[1] - (Math.Log10(points[i].Y) + 2) * wh[3];

                points[i] = new Point(x, y);
            }



            List<Point> ctrlPoints = new List<Point>();
            // Each point gets two Bezier control points. They are the midpoints to its neighbours,
            // shifted so that their centre sits on the point and then pulled 60% of the way toward
            // it. ctrlPoints therefore holds 2*Count entries, and the segment into point i
            // uses entries 2i-1 and 2i.
            for (int i = 0; i < points.Count; i++)
            {
                Point p_0 = new Point();
                Point p_1 = new Point();
                // The end points have only one neighbour, so the point itself stands in for the
                // missing midpoint.
                p_0 = i == 0 ? points[0] : average(points[i - 1], points[i]);
                p_1 = i == points.Count - 1 ? points[points.Count - 1] : average(points[i], points[i + 1]);
                Point p_m = average(p_0, p_1);
                Point p_s = sub(points[i], p_m);
                p_0 = mul(add(p_0, p_s), points[i], 0.6);
                p_1 = mul(add(p_1, p_s), points[i], 0.6);

                ctrlPoints.Add(p_0);
                ctrlPoints.Add(p_1);
            }

            PathFigure pf = new PathFigure();
            pf.StartPoint = points[0];
            // Each index from 1 is tested against keypoints by three separate ifs: Bezier up to
            // keypoints[0] and from keypoints[7], lines from keypoints[3] to [4] and at [1] and
            // [6], arcs at [2] and [5]. An index matching none adds no segment, so the next
            // segment starts from the last point reached; an index matching two adds both.
            for (int i = 1; i < points.Count; i++)
            {

                if (i <= keypoints[0] || i >= keypoints[7])
                {
                    BezierSegment bs = new BezierSegment(ctrlPoints[i * 2 - 1], ctrlPoints[i * 2], points[i], true);
                    bs.IsSmoothJoin = true;
                    pf.Segments.Add(bs);
                }
                if ((i >= keypoints[3] && i <= keypoints[4]) || i == keypoints[1] || i == keypoints[6])
                {
                    LineSegment ls = new LineSegment(points[i], true);
                    pf.Segments.Add(ls);
                }
                if (i == keypoints[2] || i == keypoints[5])
                {
                    ArcSegment arcs = new ArcSegment();
                    arcs.Point = points[i];
                    double r = i == keypoints[2] ? radius[0] : radius[1];
                    // Radius in decades times vertical pixels per decade, e.g. Math.Log10(1.5) ≈
                    // 0.176 with wh[3] = 100 gives about 17.6 pixels.
                    arcs.Size = new Size(r * wh[3], r * wh[3]);
                    // The arc at keypoints[2] turns counterclockwise and the one at keypoints[5]
                    // clockwise.
                    arcs.SweepDirection = i == keypoints[2] ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    arcs.IsLargeArc = false;
                    pf.Segments.Add(arcs);
                }
            }
            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(pf);

            
            Ii = Ii / In;
            // Anchors the connection line at point 3 or 4 (the upper bound of Next is excluded),
            // then puts its other end 30 to 99 pixels left or right and 10 to 79 pixels lower.
            p0 = points[rand.Next(3, 5)];
            p1 = new Point(p0.X + rand.Next(30, 100) * (rand.Next()%2 ==0 ? 1 : -1), p0.Y + rand.Next(10, 80));
            data.MainCurve.Data = pg;

            data.ConnectionLine.X1 = p0.X;
            data.ConnectionLine.Y1 = p0.Y;
            data.ConnectionLine.X2 = p1.X;
            data.ConnectionLine.Y2 = p1.Y;

        }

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
        /// Returns y + (x - y) * d, the point at fraction d of the way from y to x; with x = (10,
        /// 0), y = (0, 0) and d = 0.6 it gives (6, 0).
        /// </summary>
        private Point mul(Point x, Point y, double d)
        {
            Point result = sub(x, y);
            result = new Point(result.X * d, result.Y * d);
            result = add(y, result);
            return result;
        }

        public IMeta Save()
        {
            // Stores aliasOrg rather than the rebuilt alias, so passing it back through the
            // constructor rebuilds the same display alias; In and Ii are kept as the box text.
            return new BMNMeta() { Type = "MCCB_BMN", Name = name, Alias = aliasOrg, In = p.boxIn.Text, Ii = p.boxIi.Text, CurrentStatus = data.CurrentStatus };
        }

        public void Set(IMeta meta)
        {
            // Unboxing throws InvalidCastException if the meta is not a BMNMeta.
            BMNMeta meta1 = (BMNMeta)meta;
            p.boxIn.Text = meta1.In;
            p.boxIi.Text = meta1.Ii;

            data.CurrentStatus = meta1.CurrentStatus;

            // Reads the restored box text back into In and Ii before redrawing, then reselects if
            // the saved status was Selected.
            initParasFromControls();
            initCurve();

            if (meta1.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }

        public FormattedText GetFormattedParas()
        {           
            // The Ii chosen in the panel, in the unit its label shows.
            String paras = String.Format("{0,-18}: In={1}A, Ii={2}{3}", alias, In, p.boxIi.Text, p.labelIis.Content);

            // The alias is padded left-aligned to 18 characters; the text is 18-point black Arial
            // in the culture named by MLanguage.CurrentLang, which GetCultureInfo must recognise.
            return new FormattedText( paras, 
               System.Globalization.CultureInfo.GetCultureInfo(MLanguage.CurrentLang), 
               FlowDirection.LeftToRight, 
               new Typeface("Arial"), 18, Brushes.Black);
        }

    }

    /// <summary>
    /// Snapshot written by Save and read by Set; In and Ii hold the panel box text as strings.
    /// </summary>
    [Serializable]
    struct BMNMeta : IMeta
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string In;
        public string Ii;
        public Status CurrentStatus;
    }
}
