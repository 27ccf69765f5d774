/*
 * Models one adjustable time-current band on a log-log canvas. The settings start from an XML
 * file, appear in a side panel with add and reduce buttons, and can be saved to and restored from
 * a serializable struct. Each button click or curve-type change copies the panel text back into
 * the fields and recomputes the band outline in initCurve. Ir, Isd and Ii are stored as multiples.
 * initCurve turns them into amperes, traces the lower and upper edges, maps them to canvas pixels
 * and then scales them back. The constructor has to load the XML before it builds the panel,
 * because the panel's boxes are filled from those fields.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Linq;

namespace Guider
{
    /// <summary>
    /// Each instance owns one curve's settings, its panel and its drawing objects in data. Outside
    /// initCurve, Ir is a multiple of In, Isd a multiple of Ir and Ii a multiple of In.
    /// </summary>
    class ACB_BWN : ICurve
    {
        private Canvas canvas;
        private Grid grid;
        /// <summary>
        /// The unmodified alias argument, kept so that Save can hand back exactly what the
        /// constructor received.
        /// </summary>
        private string aliasOrg;
        /// <summary>
        /// Only used to place the label line in initCurve, so repeated redraws move it.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// Only InitParasFromXml assigns In; initParasFromControls and Set never parse boxIn.
        /// </summary>
        private double In;

        /// <summary>
        /// In these settings -1 means OFF for Tsd and Ii. I2t is 1 for ON and 0 for OFF.
        /// </summary>
        private double Ir;
        private double Tr;
        private double Isd;
        private double Tsd;
        private double I2t;
        private double Ii;

        /// <summary>
        /// Step lists parsed from the XML. Each one is the list that Button_Click hands to
        /// Tools.GetNext for its setting.
        /// </summary>
        private double[] IrArray;
        private double[] TrArray;
        private double[] IsdArray;
        private double[] TsdArray;
        private double[] I2tArray;
        private double[] IiArray;

        /// <summary>
        /// A floor on long-delay times. The fast edge is clamped at 0.9 times this value and the
        /// slow edge at 1.1 times, so 0.5 gives 0.45 s and 0.55 s. Curve type 2 raises it to 1.1.
        /// </summary>
        private double longLThresh = 0.5;
        /// <summary>
        /// The Tr step sets that curveCombox_SelectionChanged chooses from: oldTrs for type 2, and
        /// newTrs, whole or cut down, for the other types.
        /// </summary>
        private double[] oldTrs = { 5, 10, 20, 29, 41, 83, 125, 167, 250 };
        private double[] newTrs = { 0.5, 1, 2, 4, 8, 12, 16, 20, 24 };

        /// <summary>
        /// The index into the curve combo box. It picks the formula in longFunction, and type 5
        /// also raises the time ceiling to 10000.
        /// </summary>
        private int curveType;

        private ACB_Panel p;

        private string name;
        private string alias;
        private DataFormat.CurveData data;
        private StackPanel panel;
        /// <summary>
        /// The alias is split on '-' and needs at least five parts, and its second part may hold a
        /// '/'. For example, "a-B/C-x-D-E" gives the alias "ACB-B-D-C" and the curve name
        /// "ACB-B-D-C-E". data must exist before initCurve, because initCurve writes into data's
        /// shapes.
        /// </summary>
        public ACB_BWN(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;

            string[] aliasParts = alias.Split('-');
            string[] modelParts = aliasParts[1].Split('/');
            this.alias = "ACB-" + modelParts[0] + "-" + aliasParts[3];
            if (modelParts.Length > 1)
            {
                this.alias += "-"+ modelParts[1];
            }

            this.grid = grid;
            InitParasFromXml();
            panel = initPanel();
            string curveName = this.alias + "-" + aliasParts[4];
            data = new DataFormat.CurveData(name, curveName, canvas);
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            initCurve();
            data.Draw();
        }
        /// <summary>
        /// Removes the panel and the visuals, then lets Tools drop this curve from its own records.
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
        /// Clicking the curve toggles it. A Common curve becomes selected; a Selected curve goes
        /// back to the common brush and hides its panel.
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
                default:
                    break;
            }
        }
        /// <summary>
        /// All twelve add/reduce buttons share Button_Click. In has no buttons.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel sp = new StackPanel();
            Grid.SetRow(sp, 1);
            Grid.SetColumn(sp, 3);
            Grid.SetColumnSpan(sp, 4);
            p = new ACB_Panel();
            sp.Children.Add(p);
            sp.Height = p.Height;
            sp.Width = p.Width;
            sp.HorizontalAlignment = HorizontalAlignment.Left;
            sp.VerticalAlignment = VerticalAlignment.Top;
            sp.Margin = new Thickness(5, 5, 0, 0);

            // Fills the boxes from the XML values, showing -1 as "OFF" for Tsd and Ii and 1 as
            // "ON" for I2t.
            p.boxIn.Text = In.ToString();
            p.boxIr.Text = Ir.ToString();
            p.boxTr.Text = Tr.ToString();
            p.boxIsd.Text = Isd.ToString();
            p.boxTsd.Text = Tsd == -1 ? "OFF" : Tsd.ToString();
            p.boxI2t.Text = I2t == 1d ? "ON" : "OFF";
            p.boxIi.Text = Ii == -1 ? "OFF" : Ii.ToString();
            p.boxId.Text = alias;

            p.Ir_Add.Click += new RoutedEventHandler(Button_Click);
            p.Ir_Reduce.Click += new RoutedEventHandler(Button_Click);
            p.Tr_Add.Click += new RoutedEventHandler(Button_Click);
            p.Tr_Reduce.Click += new RoutedEventHandler(Button_Click);
            p.Isd_Add.Click += new RoutedEventHandler(Button_Click);
            p.Isd_Reduce.Click += new RoutedEventHandler(Button_Click);
            p.Tsd_Add.Click += new RoutedEventHandler(Button_Click);
            p.Tsd_Reduce.Click += new RoutedEventHandler(Button_Click);
            p.I2t_Add.Click += new RoutedEventHandler(Button_Click);
            p.I2t_Reduce.Click += new RoutedEventHandler(Button_Click);
            p.Ii_Add.Click += new RoutedEventHandler(Button_Click);
            p.Ii_Reduce.Click += new RoutedEventHandler(Button_Click);

            string[] options = { "SIT", "VIT", "EIT(250)", "EIT(24|default)", "HVF(4)", "HVF(24)", "DT" };
            p.curveCombox.Items.Clear();
            p.curveCombox.ItemsSource = options;
            // SelectedIndex is set before the handler is attached, so no SelectionChanged fires
            // here. TrArray keeps the steps read from XML until the user changes the curve.
            p.curveCombox.SelectedIndex = curveType = 3;
            p.curveCombox.SelectionChanged += new SelectionChangedEventHandler(curveCombox_SelectionChanged);
            return sp;
        }
        /// <summary>
        /// The part of the button name before '_' picks the box; "Isd_Reduce", for example, gives
        /// "boxIsd". The button's Content is passed to Tools.GetNext as the direction. After the
        /// switch, every field is re-read from the boxes and the curve is redrawn.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            string addORreduce = button.Content.ToString();

            string boxName = "box" + button.Name.Split('_')[0];

            TextBox box = p.grid.FindName(boxName) as TextBox;
            switch (boxName)
            {
                case "boxIr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IrArray, addORreduce).ToString();

                    break;
                case "boxTr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), TrArray, addORreduce).ToString();

                    // At Tr of 5 or 10 the I2t setting is forced OFF and its buttons are turned
                    // off; this text test only fires on those exact strings. With Tsd OFF they
                    // stay off.
                    p.boxI2t.Text = (box.Text == "10" || box.Text == "5") ? "OFF" : p.boxI2t.Text;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (box.Text == "10" || box.Text == "5" || p.boxTsd.Text == "OFF") ? false : true;
                    break;
                case "boxIsd":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IsdArray, addORreduce).ToString();

                    break;
                case "boxTsd":
                    // Before stepping, "OFF" is turned into -1 so it can match an entry in
                    // TsdArray. A result of -1 is shown as "OFF" again.
                    string tsdText = box.Text == "OFF" ? "-1" : box.Text;
                    string newTsd = Tools.GetNext(double.Parse(tsdText), TsdArray, addORreduce).ToString();
                    box.Text = newTsd == "-1" ? "OFF" : newTsd;

                    // When Tsd is OFF, the Isd and I2t controls are turned off because they have
                    // no effect. The I2t buttons also stay off while Tr is 5 or 10.
                    p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled = p.boxIsd.IsEnabled = p.boxI2t.IsEnabled = (newTsd == "-1") ? false : true;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (newTsd == "-1" || p.boxTr.Text == "10" || p.boxTr.Text == "5") ? false : true;
                    break;
                case "boxI2t":
                    // I2t is stepped as 0 or 1 through I2tArray and shown as OFF or ON.
                    string i2tText = box.Text == "ON" ? "1" : "0";
                    p.boxI2t.Text = Tools.GetNext(double.Parse(i2tText), I2tArray, addORreduce).ToString() == "1" ? "ON" : "OFF";

                    break;
                case "boxIi":
                    string iiText = box.Text == "OFF" ? "-1" : box.Text;
                    string newIi = Tools.GetNext(double.Parse(iiText), IiArray, addORreduce).ToString();
                    // The Ii box is disabled while instantaneous is OFF.
                    p.boxIi.IsEnabled = (newIi == "-1") ? false : true;
                    box.Text = newIi == "-1" ? "OFF" : newIi;
                    break;
                default: break;
            }
            initParasFromControls();
            initCurve();
        }
        /// <summary>
        /// longLThresh is reset to 0.5 first, so only type 2 ends up with 1.1.
        /// </summary>
        private void curveCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curveType = p.curveCombox.SelectedIndex;
            longLThresh = 0.5;
            switch (curveType)
            {
                case 2:
                    TrArray = oldTrs;
                    longLThresh = 1.1;
                    break;
                case 4:
                    // Type 4 keeps only the first four steps: 0.5, 1, 2 and 4.
                    TrArray = newTrs.Where((v, index) => index < 4).ToArray();
                    break;
                default:
                    TrArray = newTrs;
                    break;
            }
            // When the curve changes, Tr is reset to the largest step for that curve, which does
            // not lock I2t.
            Tr = TrArray[TrArray.Length - 1];
            p.boxTr.Text = Tr.ToString();
            p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = p.boxTsd.Text != "OFF";
            initCurve();
        }

        #region
        /// <summary>
        /// The cast drops any fraction of In, so 1250.7 gives 1250.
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
            get { return name; }
        }

        public string Alias
        {
            get { return this.alias; }
        }
        /// <summary>
        /// Deselects the curve and hides its panel, using the caller's brush instead of
        /// data.commonBrush. The connection line is left as it is.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }
        #endregion
        /// <summary>
        /// Reads curveName.XML from the application base directory and takes the first class5
        /// element anywhere in the document whose name child equals this curve's name. Each setting
        /// has a value child and an array child with '*'-separated steps; "0.4*0.5*0.6", for
        /// example, gives three steps. If no element matches, node is null and the first access
        /// throws.
        /// </summary>
        public void InitParasFromXml()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document's external references are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(path);
            XmlNode root = doc.DocumentElement;

            XmlNodeList nodes = root.ChildNodes;
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            //In
            In = double.Parse(node["In"]["value"].InnerText);
            //Ir
            Ir = double.Parse(node["Ir"]["value"].InnerText);
            string[] strs = node["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                IrArray[i] = double.Parse(strs[i]);
            }
            //Tr
            Tr = double.Parse(node["Tr"]["value"].InnerText);
            strs = node["Tr"]["array"].InnerText.Split('*');
            TrArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                TrArray[i] = double.Parse(strs[i]);
            }
            //Isd
            Isd = double.Parse(node["Isd"]["value"].InnerText);
            strs = node["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                IsdArray[i] = double.Parse(strs[i]);
            }
            //Tsd
            Tsd = double.Parse(node["Tsd"]["value"].InnerText);
            strs = node["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                TsdArray[i] = double.Parse(strs[i]);
            }
            //I2t
            I2t = double.Parse(node["I2t"]["value"].InnerText);
            strs = node["I2t"]["array"].InnerText.Split('*');
            I2tArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                I2tArray[i] = double.Parse(strs[i]);
            }
            //Ii
            Ii = double.Parse(node["Ii"]["value"].InnerText);
            strs = node["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                IiArray[i] = double.Parse(strs[i]);
            }
        }
        /// <summary>
        /// Calls Tools.RemovePanel before marking this curve selected, then removes and redraws its
        /// visuals and adds its panel to the grid.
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
        /// <summary>
        /// Builds the fast (lower) edge in outPoints1 and the slow (upper) edge in outPoints2. Each
        /// edge joins the long-delay, short-delay and instantaneous parts, and no point may be
        /// higher than the point before it. The two edges are then joined into one outline, mapped
        /// to pixels, and set as MainCurve's geometry along with a label line.
        /// </summary>
        public void initCurve()
        {
            PointCollection pc = new PointCollection();

            PointCollection outPoints1 = new PointCollection(), outPoints2 = new PointCollection();

            // Ir and Isd arrive as multiples (Ir of In, Isd of Ir) and are turned into amperes
            // here; the divisions after the outline undo this in reverse order, so both blocks
            // must stay paired or repeated redraws compound the scaling. Example: In=1000,
            // Ir=0.8, Isd=4 gives Ir=800 A, Isd=3200 A.
            Ir = Ir * In;
            Isd = Isd * Ir;
            Ii = Ii * In;
            PointCollection lowCurve = new PointCollection();//长延时（左半边）
            PointCollection highCurve = new PointCollection();//长延时（右半边）
            PointCollection shortCurve1 = new PointCollection();//短延时（左半边）
            PointCollection shortCurve2 = new PointCollection();//短延时（右半边）

            // Splits the decades from Ir to 100000 into 500 parts. Ir=800 gives log10(125)/500,
            // about 0.0042. Tools.getDelta turns this and the current position into each step
            // width.
            double h = Math.Log10(100000 / Ir) / 500;
            double d = Tools.getDelta(h, Ir);
            // The time ceiling in seconds: 10000 for type 5 and 7200 for the others.
            int UpperRight = curveType == 5 ? 10000 : 7200;

            // Both edges start at the ceiling. The slow edge then drops straight down at 1.2*Ir to
            // the long time at 1.08*Ir, which is capped at the ceiling.
            lowCurve.Add(new Point(1.05 * Ir, UpperRight));
            highCurve.Add(new Point(1.2 * Ir, UpperRight));
            double _t = longFunction(Ir, 1.1 * Tr, 1.08 * Ir);
            _t = _t > UpperRight ? UpperRight : _t;
            highCurve.Add(new Point(1.2 * Ir, _t));
            double ii = 1.05 * Ir;
            // The fast edge uses 0.9*Tr at 1.1*ii, and the slow edge uses 1.1*Tr at 0.9*ii. For
            // type 3 with Ir=800, Tr=24 and ii=1600: 35*800²*21.6/(1760²-800²) is about 196.9 s.
            // longFunction always sees a current above Ir here, so its denominator stays positive.
            while (ii < 100000)
            {
                d = Tools.getDelta(h, ii);
                double t = longFunction(Ir, 0.9 * Tr, 1.1 * ii);
                t = t > UpperRight ? UpperRight : (t < 0.9 * longLThresh ? 0.9 * longLThresh : t);
                lowCurve.Add(new Point(ii, t));
                if (ii > 1.2 * Ir)
                {
                    t = longFunction(Ir, 1.1 * Tr, 0.9 * ii);
                    t = t > UpperRight ? UpperRight : (t < 1.1 * longLThresh ? 1.1 * longLThresh : t);
                    highCurve.Add(new Point(ii, t));
                }
                ii += d;
            }
            PointCollection highDCurve = new PointCollection();
            PointCollection lowDCurve = new PointCollection();
            // The short-delay part is built only when Tsd is not OFF.
            if (Tsd != -1)
            {
                if (I2t == 1)
                {
                    // Samples run from 0.9*Isd up to 11*Ir, with steps sized by dividing that
                    // span's decades into 200. The slow edge only starts past 1.1*Isd.
                    double h1 = Math.Log10(11 * Ir / Isd) / 200;
                    double d1 = Tools.getDelta(h1, Isd);
                    double ii1 = 0.9 * Isd;
                    while (ii1 < 11 * Ir)
                    {
                        d1 = Tools.getDelta(h1, ii1);
                        double t1 = shortFunction(Ir, 0.9 * Tsd, 1.1 * ii1);
                        // The fast edge of the I2t curve stops at 9*Ir, and the flat part added
                        // after this loop takes over from there.
                        if (ii1 < 9 * Ir)
                            highDCurve.Add(new Point(ii1, t1));
                        if (ii1 > 1.1 * Isd)
                        {
                            t1 = shortFunction(Ir, 1.1 * Tsd, 0.9 * ii1);
                            lowDCurve.Add(new Point(ii1, t1));
                        }
                        ii1 += d1;
                    }
                }
                else
                {
                    // Without I2t, the short delay is a flat step: the corners are 0.9*Isd at
                    // 0.9*Tsd and 1.1*Isd at 1.1*Tsd.
                    highDCurve.Add(new Point(0.9 * Isd, 0.9 * Tsd));
                    lowDCurve.Add(new Point(1.1 * Isd, 1.1 * Tsd));
                }
                // Both short-delay edges then run flat, from 9*Ir and 11*Ir, out to the 100000
                // limit.
                highDCurve.Add(new Point(9 * Ir, 0.9 * Tsd));
                lowDCurve.Add(new Point(11 * Ir, 1.1 * Tsd));
                highDCurve.Add(new Point(100000, 0.9 * Tsd));
                lowDCurve.Add(new Point(100000, 1.1 * Tsd));
            }
            //line
            PointCollection lowInstantCurve = new PointCollection();//瞬动限值，左半边
            PointCollection highInstantCurve = new PointCollection();//瞬动限值，右半边
            // An OFF Ii of -1 becomes -In after scaling, so this test means instantaneous is set.
            // With In=1000, OFF gives -1000.
            if (Ii != -1 * In)
            {
                // The instantaneous band falls straight down at 0.85*Ii to 0.05 s and at 1.15*Ii
                // (at most 100000) to 0.1 s, then runs flat to 100000.
                double IiMax = 1.15 * Ii > 100000 ? 100000 : 1.15 * Ii;
                lowInstantCurve.Add(new Point(0.85 * Ii, UpperRight));
                highInstantCurve.Add(new Point(IiMax, UpperRight));
                lowInstantCurve.Add(new Point(0.85 * Ii, 0.05));
                highInstantCurve.Add(new Point(IiMax, 0.1));
                lowInstantCurve.Add(new Point(100000, 0.05));
                highInstantCurve.Add(new Point(100000, 0.1));
            }

            //end of line
            PointCollection hc = new PointCollection();
            PointCollection lc = new PointCollection();
            // Long-delay points are kept only up to the X where the matching short-delay edge
            // starts. When short delay is OFF, all of them are kept.
            foreach (Point p in lowCurve)
            {
                if (highDCurve.Count == 0 || p.X <= highDCurve[0].X)
                {
                    hc.Add(p);
                }
            }
            foreach (Point p in highCurve)
            {
                if (lowDCurve.Count == 0 || p.X <= lowDCurve[0].X)
                {
                    lc.Add(p);
                }
            }

            // Each appended point takes the lower of its own time and the previous point's time,
            // so the edge never rises where the two parts meet.
            foreach (Point p in highDCurve)
            {
                double y = hc[hc.Count - 1].Y < p.Y ? hc[hc.Count - 1].Y : p.Y;
                hc.Add(new Point(p.X, y));
            }
            foreach (Point p in lowDCurve)
            {
                double y = lc[lc.Count - 1].Y < p.Y ? lc[lc.Count - 1].Y : p.Y;
                lc.Add(new Point(p.X, y));
            }

            // Index 1 is the bottom corner of the instantaneous drop. Only points to its left and
            // above it are kept, and the vertical drop then cuts off the rest.
            foreach (Point p in hc)
            {
                if (lowInstantCurve.Count != 0 && !(p.X < lowInstantCurve[1].X && p.Y > lowInstantCurve[1].Y))
                    continue;
                outPoints1.Add(p);
            }
            foreach (Point p in lc)
            {
                if (highInstantCurve.Count != 0 && !(p.X < highInstantCurve[1].X && p.Y > highInstantCurve[1].Y))
                    continue;
                outPoints2.Add(p);
            }

            // The same no-rise rule joins the instantaneous points to what is left of each edge.
            foreach (Point p in lowInstantCurve)
            {
                double y = outPoints1.Count != 0 && outPoints1[outPoints1.Count - 1].Y < p.Y ? outPoints1[outPoints1.Count - 1].Y : p.Y;
                outPoints1.Add(new Point(p.X, y));
            }
            foreach (Point p in highInstantCurve)
            {
                double y = outPoints2.Count != 0 && outPoints2[outPoints2.Count - 1].Y < p.Y ? outPoints2[outPoints2.Count - 1].Y : p.Y;
                outPoints2.Add(new Point(p.X, y));
            }
            // The upper edge is appended in reverse, so outPoints1 traces the lower edge left to
            // right and then back along the upper edge, giving one outline for the band.
            for (int i = outPoints2.Count - 1; i >= 0; i--)
            {
                outPoints1.Add(outPoints2[i]);
            }
            // The mapping is log-log. Current from 1 to 100000 spans five decades across the
            // canvas, starting 50 px in from the left. Time from 0.01 s to 10000 s spans six
            // decades up from 20 px above the bottom. For example, t=1 maps to Y = (H-20)*4/6.
            double[] visualPara = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            for (int i = 0; i < outPoints1.Count; i++)
            {
                double dataX = Math.Log10(outPoints1[i].X) * visualPara[2] + visualPara[0];
                double dataY = visualPara[1] - (Math.Log10(outPoints1[i].Y) + 2) * visualPara[3];
                outPoints1[i] = new Point(dataX, dataY);
            }
            // Isd is divided first, while Ir is still in amperes. With In=1000, 3200/800 gives
            // back 4, and then 800/1000 gives back 0.8.
            Isd = Isd / Ir;
            Ir = Ir / In;
            Ii = Ii / In;
            // The label line starts at a random point among indexes 10 to 29, so outPoints1 must
            // hold at least 30 points or this throws.
            Point stPoint = outPoints1[rand.Next(10, 30)];
            // The label end is moved 30 to 99 px left or right at random and 10 to 79 px lower on
            // the canvas, since Y grows downward.
            Point endPoint = new Point(stPoint.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), stPoint.Y + rand.Next(10, 80));

            // The outline is one open figure: a polyline through every mapped point, starting at
            // the first.
            pc = outPoints1;
            PolyLineSegment pls = new PolyLineSegment(pc, true);
            PathGeometry pg = new PathGeometry();
            PathFigure pf1 = new PathFigure();
            pf1.StartPoint = pc[0];
            pf1.Segments.Add(pls);
            pg.Figures.Add(pf1);

            data.MainCurve.Data = pg;

            data.ConnectionLine.X1 = stPoint.X;
            data.ConnectionLine.Y1 = stPoint.Y;
            data.ConnectionLine.X2 = endPoint.X;
            data.ConnectionLine.Y2 = endPoint.Y;
        }
        #region
        /// <summary>
        /// Stores the box texts rather than the fields, together with the original alias, the curve
        /// type and the selection state.
        /// </summary>
        public IMeta Save()
        {
            ACB_BWNMeta meta = new ACB_BWNMeta();
            meta.Type = "ACB_BWN";
            meta.Name = this.name;
            meta.Alias = this.aliasOrg;
            meta.In = p.boxIn.Text;
            meta.Ir = p.boxIr.Text;
            meta.Tr = p.boxTr.Text;
            meta.Isd = p.boxIsd.Text;
            meta.Tsd = p.boxTsd.Text;
            meta.I2t = p.boxI2t.Text;
            meta.Ii = p.boxIi.Text;
            meta.CurveType = curveType;
            meta.CurrentStatus = data.CurrentStatus;
            return meta;
        }
        /// <summary>
        /// The combo index is set before boxTr, because changing the index fires SelectionChanged,
        /// which sets boxTr to the top step; writing boxTr afterwards restores the saved Tr. The
        /// fields are re-read and the curve redrawn before the selection is re-applied.
        /// </summary>
        public void Set(IMeta meta)
        {
            ACB_BWNMeta m = (ACB_BWNMeta)meta;
            p.boxIn.Text = m.In;
            p.boxIr.Text = m.Ir;
            p.boxIsd.Text = m.Isd;
            p.boxTsd.Text = m.Tsd;
            p.boxI2t.Text = m.I2t;
            p.boxIi.Text = m.Ii;
            p.curveCombox.SelectedIndex = m.CurveType;
            p.boxTr.Text = m.Tr;
            data.CurrentStatus = m.CurrentStatus;

            initParasFromControls();
            initCurve();
            if (m.CurrentStatus == DataFormat.Status.Selected)
                BeSelected();
        }
        #endregion
        /// <summary>
        /// Builds the parameter line from the fields, which hold multiples at this point. The curve
        /// name comes from the combo box, and the culture from MLang.MLanguage.CurrentLang.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            string parameters = string.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}s, Curve={8}, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}In",
                alias, In, Ir, Tr, Isd, Tsd, (I2t == 1d ? "ON" : "OFF"), Ii, p.curveCombox.SelectedValue);
            return new FormattedText(parameters, System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), FlowDirection.LeftToRight,
                                                new Typeface("Arial"), 18, Brushes.Black);
        }
        /// <summary>
        /// Returns the long-delay time for current i as k*Ir^n*Tr/(i^n - Ir^n), with k and n chosen
        /// by curveType; types 4 and 5 share one formula, and type 6 (DT) returns Tr as it is. For
        /// SIT, k is √6-1, about 1.449, and n is 0.5.
        /// </summary>
        private double longFunction(double Ir, double Tr, double i)
        {
            switch (curveType)
            {
                case 0://SIT
                    return ((Math.Pow(6, 0.5) - 1) * Math.Pow(Ir, 0.5) * Tr / (Math.Pow(i, 0.5) - Math.Pow(Ir, 0.5)));
                case 1://VIT
                    return 5 * Ir * Tr / (i - Ir);
                case 2://EIT(250)
                    return 3 * Math.Pow(Ir, 2) * Tr / (Math.Pow(i, 2) - Math.Pow(Ir, 2));
                case 3://EIT(24)
                    return 35 * Math.Pow(Ir, 2) * Tr / (Math.Pow(i, 2) - Math.Pow(Ir, 2));
                case 4://HVF(4)
                case 5://HVF(24)
                    return 1295 * Math.Pow(Ir, 4) * Tr / (Math.Pow(i, 4) - Math.Pow(Ir, 4));
                default:
                    return Tr;
            }
        }
        /// <summary>
        /// The I2t time falls with the square of the current and equals Tsd at i = 10*Ir. At 5*Ir
        /// it gives 4*Tsd.
        /// </summary>
        private double shortFunction(double Ir, double Tsd, double i)
        {
            return Math.Pow(10 * Ir, 2) * Tsd / Math.Pow(i, 2);
        }

        /// <summary>
        /// Copies the panel's texts back into the fields as multiples, turning "OFF" into -1 and
        /// "ON" into 1. In and the step arrays are left as they are.
        /// </summary>
        private void initParasFromControls()
        {
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = p.boxTsd.Text == "OFF" ? -1 : double.Parse(p.boxTsd.Text);
            I2t = p.boxI2t.Text == "ON" ? 1 : 0;
            Ii = p.boxIi.Text == "OFF" ? -1 : double.Parse(p.boxIi.Text);
            curveType = p.curveCombox.SelectedIndex;
        }
    }
    /// <summary>
    /// The serializable snapshot that Save returns and Set reads. The settings are kept as the
    /// panel's display strings, including "OFF" and "ON".
    /// </summary>
    [Serializable]
    struct ACB_BWNMeta : IMeta
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string In;
        public string Ir;
        public string Tr;
        public string Isd;
        public string Tsd;
        public string I2t;
        public string Ii;
        public int CurveType;
        public DataFormat.Status CurrentStatus;
    }
}
