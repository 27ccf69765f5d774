/*
 * Draws one log-log curve on a canvas from point sets stored in curveName.XML and pairs it with a
 * settings panel that is shown in a grid while the curve is selected. InitParasFromXml reads In,
 * Ii, the key indices, the arc radii and the point lists, choosing them from the series in the
 * alias; for frame ratings above 600 it also reads a list of allowed Ii values and four extra
 * point sets. initCurve reloads those lists, splices in the extra set that matches the Ii in the
 * panel, maps the points to pixels, and builds the path from Bezier, line and arc segments. Clicks
 * on the curve toggle selection. The step buttons and Set re-read the panel and redraw. Save and
 * Set move the panel values through BLNMeta.
 */
using Microsoft.Win32;
using MLang;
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
    /// The fields below are shared between loading, panel handling and drawing, so the order of
    /// calls in the constructor matters.
    /// </summary>
    class MCCB_BLN : ICurve
    {
        /// <summary>
        /// Eight indices into the point list, replaced by one of the sets read from the XML;
        /// initCurve reads entries 0 to 7 to pick the segment kind that ends at each point.
        /// </summary>
        int[] keypoints = new int[8];
        /// <summary>
        /// Arc radii in decades of the vertical axis, because initCurve multiplies them by pixels
        /// per decade: log10(10) spans one decade and log10(25) about 1.4. Some series overwrite
        /// one or both in InitParasFromXml.
        /// </summary>
        double[] radius = new[] { Math.Log10(10), Math.Log10(25) };

        private Canvas canvas;
        private Grid grid;
        /// <summary>
        /// The alias as given. Save writes this one, while alias keeps only its first four
        /// dash-separated parts.
        /// </summary>
        private string aliasOrg;
        Random rand = new Random();
        private double In;
        private double Ii;
        /// <summary>
        /// The Ii values the step buttons move through. It is filled only when the frame rating is
        /// above 600 and is null otherwise.
        /// </summary>
        private double[] IiArray;

        /// <summary>
        /// list holds the main point set. list_1 to list_4 hold the extra sets for the matching
        /// IiArray entries.
        /// </summary>
        List<Point> list, list_1, list_2, list_3, list_4;
        private MCCB_Panel p;
        private string name;
        private string alias;
        private DataFormat.CurveData data;
        private StackPanel panel;

        /// <summary>
        /// XML is read before initPanel because the panel boxes are filled from In and Ii. The
        /// panel must exist before initCurve because, for large frames, initCurve reads p.boxIi.
        /// </summary>
        public MCCB_BLN(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            aliasOrg = alias;
            // For example "A-B-100-SN-X" becomes "A-B-100-SN". Parts 2 and 3 later give the frame
            // rating and the series.
            this.alias = string.Join("-", alias.Split('-').Take(4));
            this.grid = grid;
            InitParasFromXml();
            panel = initPanel();

            // CurveData receives the full alias, not the shortened one.
            data = new DataFormat.CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();
        }

        /// <summary>
        /// Removes the panel and the drawing, then removes this curve from the Tools collection.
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
        /// A click toggles selection. Deselecting restores both strokes and takes the panel out of
        /// the grid.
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
        /// Builds the panel in grid row 1, starting at column 3 and spanning four columns. It is
        /// not added to the grid here; BeSelected adds it.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);
            p = new MCCB_Panel();

            panel.Children.Add(p);
            panel.Height = this.p.Height;
            panel.Width = this.p.Width;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);
            this.p.boxIn.Text = In.ToString();
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;
            // The third dash-separated part of the alias must be an integer, or int.Parse throws.
            int frameRating = int.Parse(alias.Split('-')[2]);
            if (frameRating > 600)
            {
                // The Ii step buttons are enabled here only for frames above 600, the same case in
                // which IiArray is filled.
                p.Ii_Reduce.IsEnabled = p.Ii_Add.IsEnabled = true;
            }
            p.Ii_Add.Click += Button_Click;
            p.Ii_Reduce.Click += Button_Click;
            return panel;
        }
        /// <summary>
        /// Works out the box from the button name: "Ii_Add" gives "boxIi". The button content is
        /// passed to Tools.GetNext as the direction, and the next value is always taken from
        /// IiArray. The fields are then re-read and the curve is rebuilt.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button bu = sender as Button;
            string updown = bu.Content.ToString();
            string boxName = "box" + (bu.Name.Split('_')[0]);
            TextBox tb = p.grid.FindName(boxName) as TextBox;
            tb.Text = Tools.GetNext(double.Parse(tb.Text), IiArray, updown).ToString();
            initParasFromControls();
            initCurve();
        }
        /// <summary>
        /// In goes through Tools.GetNumber, with the current In passed as the second argument. Ii
        /// is parsed directly, so text that is not a number throws.
        /// </summary>
        private void initParasFromControls()
        {
            In = Tools.GetNumber(p.boxIn, In);
            Ii = double.Parse(p.boxIi.Text);
        }
        /// <summary>
        /// The cast truncates toward zero, so 12.7 gives 12.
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
        public string Name
        {
            get
            {
                return name;
            }
        }
        public string Alias
        {
            get
            {
                return alias;
            }
        }
        /// <summary>
        /// Deselects using the brush the caller supplies. The connection line stroke is left as it
        /// is.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Recreates all five lists on each call, which lets initCurve call it before every redraw.
        /// It also overwrites In and Ii with the file values.
        /// </summary>
        public void InitParasFromXml()
        {
            list = new List<Point>();
            list_1 = new List<Point>();
            list_2 = new List<Point>();
            list_3 = new List<Point>();
            list_4 = new List<Point>();
            string xmlPath = AppDomain.CurrentDomain.BaseDirectory + @"curveName.XML";
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            XmlNode root = doc.DocumentElement;
            // Selects the first class5 element whose name child equals name.
            XmlNode xNode = root.SelectSingleNode("//class5[name='" + name + "']");
            In = double.Parse(xNode["In"]["value"].InnerText);
            Ii = double.Parse(xNode["Ii"]["value"].InnerText);
            string pointSet = string.Empty;
            int rate = (int)In;
            XmlNode points = root.SelectSingleNode("//points");
            List<int[]> keyPointSets = new List<int[]>();
            // Reads four key sets, type_0 to type_3. Each is a '/'-separated list of integers such
            // as "1/2/3".
            for (int i = 0; i < 4; ++i)
            {
                string[] keystr = points["type_" + i].InnerText.Split('/');
                int[] key = new int[keystr.Length];
                int count = 0;
                foreach (var x in keystr)
                {
                    key[count] = int.Parse(x);
                    ++count;
                }
                keyPointSets.Add(key);
            }

            // Joins alias parts 2 and 3, so "A-B-100-SN" gives "100-SN".
            string frameSeries = string.Join("-", alias.Split('-'), 2, 2);
            // Each case sets the point set name, the key set and sometimes the radii. rate is In
            // truncated. If no case matches, pointSet stays empty and keypoints keeps its previous
            // value.
            switch (frameSeries)
            {
                case "30-SN":
                    pointSet = "n8";
                    keypoints = keyPointSets[0];
                    break;
                case "50-SN":
                case "50-HN":
                    if (rate <= 50)
                    {
                        pointSet = "n8";
                        keypoints = keyPointSets[0];
                    }
                    else
                    {
                        pointSet = "n6_2";
                        keypoints = keyPointSets[0];
                    }
                    break;
                case "100-MN":
                case "100-CN":
                case "100-SN":
                case "100-HN":
                case "125-SN":
                case "125-HN":
                    if (rate <= 50)
                    {
                        pointSet = "n5_1";
                        keypoints = keyPointSets[0];
                        radius[1] = Math.Log10(8);
                    }
                    else
                    {
                        pointSet = "n5_2";
                        keypoints = keyPointSets[0];
                        radius[1] = Math.Log10(8);
                    }
                    break;
                case "160-SN":
                case "160-HN":

                case "225-CN":
                case "225-SN":

                case "250-CN":
                case "250-SN":
                case "250-HN":
                    pointSet = "n4";
                    keypoints = keyPointSets[2];
                    break;
                case "400-CN":
                case "400-SN":
                case "400-HN":
                case "400-RN":
                case "400-UN":
                    pointSet = "n3";
                    keypoints = keyPointSets[2];
                    // Both arcs get the same radius for these series.
                    radius[0] = radius[1] = Math.Log10(5);
                    break;
                case "630-SN":
                case "630-HN":
                case "630-RN":
                case "630-UN":
                    pointSet = "n2";
                    keypoints = keyPointSets[3];
                    radius[0] = radius[1] = Math.Log10(1.5);
                    break;
                case "800-CN":
                case "800-SN":
                case "800-HN":
                case "800-RN":
                    pointSet = "n1";
                    keypoints = keyPointSets[3];
                    radius[0] = radius[1] = Math.Log10(1.5);
                    break;
            }
            // Larger frames add four extra point sets, pointSet_1 to pointSet_4, one for each entry
            // of IiArray, in the same order.
            int frameRating = int.Parse(alias.Split('-')[2]);
            if (frameRating > 600)
            {
                // The allowed Ii values, separated by '*', in the same order as pointSet_1 to
                // pointSet_4.
                string[] iarray = xNode["Ii"]["array"].InnerText.Split('*');
                IiArray = new double[iarray.Length];
                for (int i = 0; i < iarray.Length; ++i)
                {
                    IiArray[i] = double.Parse(iarray[i]);
                }
                // Reads elements named like "n2_1" to "n2_4" into list_1 to list_4.
                for (int i = 1; i < 5; ++i)
                {
                    string[] pic_p = points[pointSet + "_" + i.ToString()].InnerText.Split('/');
                    for (int j = 0; j < pic_p.Length; ++j)
                    {
                        switch (i)
                        {
                            case 1:
                                list_1.Add(Point.Parse(pic_p[j]));
                                break;
                            case 2:
                                list_2.Add(Point.Parse(pic_p[j]));
                                break;
                            case 3:
                                list_3.Add(Point.Parse(pic_p[j]));
                                break;
                            case 4:
                                list_4.Add(Point.Parse(pic_p[j]));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // The main set is read whatever the frame rating. Point.Parse expects "x,y" pairs
            // separated by '/'.
            string[] piclist = points[pointSet].InnerText.Split('/');
            for (int j = 0; j < piclist.Length; ++j)
            {
                list.Add(Point.Parse(piclist[j]));
            }
        }

        /// <summary>
        /// Calls Tools.RemovePanel before marking this curve as selected. It then redraws the curve
        /// data with the selected brush and adds the panel to the grid.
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
            // The list is reloaded first because the insert and the rescaling below rewrite list
            // in place; points is list itself, not a copy. The reload also resets In and
            // Ii to the file values, so the values set in the panel are kept across it.
            double heldIn = In, heldIi = Ii;
            InitParasFromXml();
            In = heldIn;
            Ii = heldIi;

            Point start = new Point();
            Point end = new Point();

            // Ii is held in amperes only while the curve is built and is divided back at the end,
            // so the field stays a multiple of In between calls.
            Ii *= In;
            List<Point> points = list;
            int frameRating = int.Parse(alias.Split('-')[2]);
            if (frameRating > 600)
            {
                // Looks for an exact match of the box value in IiArray. If there is none, index
                // ends at IiArray.Length, templist stays empty and nothing is inserted.
                int index = 0;
                foreach (var item in IiArray)
                {
                    if (item == double.Parse(p.boxIi.Text))
                    {
                        break;
                    }
                    ++index;
                }
                List<Point> templist = new List<Point>();
                switch (index)
                {
                    case 0:
                        templist = list_1;
                        break;
                    case 1:
                        templist = list_2;
                        break;
                    case 2:
                        templist = list_3;
                        break;
                    case 3:
                        templist = list_4;
                        break;
                    default:
                        break;
                }
                // The extra points are inserted in order from index 5, which shifts the later main
                // points back. keypoints is not adjusted for this, and list must hold at least
                // five points.
                int pos = 5;
                foreach (var point in templist)
                {
                    points.Insert(pos++, point);
                }
            }
            for (int i = 0; i < points.Count; i++)
            {
                // X values are stored as multiples of In: with In=100, an X of 8 becomes 800. The
                // value 100000 is kept unscaled and maps to the right edge.
                double Xv = points[i].X == 100000 ? points[i].X : points[i].X * In;
                points[i] = new Point(Xv, points[i].Y);
            }
            // scales holds the 50px left margin, the baseline y, the pixels per decade along X
            // (five decades) and the pixels per decade along Y (six decades).
            double[] scales = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };

            for (int i = 0; i < points.Count; i++)
            {
                // With width 550, scales[2] is 100, so X=100 gives 2*100+50=250 and X=100000 gives
                // 550. With height 620, Y=1 gives 600-2*100=400, Y=0.01 gives the bottom (600) and
                // Y=10000 gives the top (0).
                double Xv = Math.Log10(points[i].X) * scales[2] + scales[0];
                double Yv = scales[1] - (Math.Log10(points[i].Y) + 2) * scales[3];
                points[i] = new Point(Xv, Yv);
            }
            // Each point gets two control points. They are the midpoints to its neighbours (or the
            // point itself at the ends), shifted so their centre lands on the point, then pulled
            // 60% of the way from the point toward them. b_ps[2i] is the incoming control and
            // b_ps[2i+1] the outgoing one.
            List<Point> b_ps = new List<Point>();
            for (int i = 0; i < points.Count; i++)
            {
                Point f1, f2;
                f1 = (i == 0 ? points[0] : average(points[i - 1], points[i]));
                f2 = (i == points.Count - 1 ? points[points.Count - 1] : average(points[i], points[i + 1]));
                Point mid = average(f1, f2);
                Point direction = sub(points[i], mid);
                f1 = mul(add(f1, direction), points[i], 0.6);
                f2 = mul(add(f2, direction), points[i], 0.6);
                b_ps.Add(f1);
                b_ps.Add(f2);
            }

            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                // The three tests are independent. Each test that holds for i appends its own
                // segment ending at points[i].
                if (i <= keypoints[0] || i >= keypoints[7])
                {
                    // The segment into point i uses the outgoing control of point i-1 and the
                    // incoming control of point i.
                    BezierSegment bz = new BezierSegment(b_ps[i * 2 - 1], b_ps[i * 2], points[i], true);
                    bz.IsSmoothJoin = true;
                    pathFigure.Segments.Add(bz);
                }
                if ((i >= keypoints[3] && i <= keypoints[4]) || i == keypoints[1] || i == keypoints[6])
                {
                    LineSegment ls = new LineSegment(points[i], true);
                    pathFigure.Segments.Add(ls);
                }
                if (i == keypoints[2] || i == keypoints[5])
                {
                    ArcSegment As = new ArcSegment();
                    As.Point = points[i];
                    double r = i == keypoints[2] ? radius[0] : radius[1];
                    // The radius is r decades tall on the Y axis. For example, r=1 with
                    // scales[3]=100 gives a 100px radius.
                    As.Size = new Size(r * scales[3], r * scales[3]);
                    As.SweepDirection = i == keypoints[2] ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    As.IsLargeArc = false;
                    pathFigure.Segments.Add(As);
                }
            }
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);
            Ii /= In;
            // rand.Next(3, 5) gives index 3 or 4. The end is 30 to 99px to the left or right and
            // 10 to 79px lower, and it changes on every redraw.
            start = points[rand.Next(3, 5)];
            end = new Point(start.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), start.Y + rand.Next(10, 80));
            data.MainCurve.Data = pathGeometry;
            data.ConnectionLine.X1 = start.X;
            data.ConnectionLine.Y1 = start.Y;
            data.ConnectionLine.X2 = end.X;
            data.ConnectionLine.Y2 = end.Y;
        }

        /// <summary>
        /// Stores the full alias and the raw text of the boxes, not the parsed fields.
        /// </summary>
        public IMeta Save()
        {
            return new BLNMeta()
            {
                Type = "MCCB_BLN",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus,
            };
        }

        /// <summary>
        /// Throws if meta is not a BLNMeta. The box text is set first because initParasFromControls
        /// and initCurve read the boxes.
        /// </summary>
        public void Set(IMeta meta)
        {
            BLNMeta m = (BLNMeta)meta;
            p.boxIn.Text = m.In;
            p.boxIi.Text = m.Ii;
            data.CurrentStatus = m.CurrentStatus;
            initParasFromControls();
            initCurve();
            if (m.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
        }

        /// <summary>
        /// Formats a one-line summary: the alias left-aligned in 18 characters, In from the field
        /// and Ii from the panel text.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            // The Ii chosen in the panel, in the unit its label shows.
            var paras = string.Format("{0,-18}: In={1}A, Ii={2}{3}", alias, In, this.p.boxIi.Text, this.p.labelIis.Content);
            return new FormattedText(paras, System.Globalization.CultureInfo.GetCultureInfo(MLanguage.CurrentLang), FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }

        #region point_service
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
        /// Returns y + (x - y) * d. With d=0.6 that is 60% of the way from y toward x.
        /// </summary>
        private Point mul(Point x, Point y, double d)
        {
            Point z = sub(x, y);
            z = new Point(z.X * d, z.Y * d);
            z = add(y, z);
            return z;
        }
        #endregion
    }

    /// <summary>
    /// Holds what Save writes and Set reads back. In and Ii are kept as panel text, and Alias is
    /// the full alias.
    /// </summary>
    [Serializable]
    struct BLNMeta : IMeta
    {
        public string Type
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Alias
        {
            get;
            set;
        }
        public string In;
        public string Ii;
        public DataFormat.Status CurrentStatus;
    }
}
