/*
 * Draws a band-shaped time-current outline for one named device on a log-log WPF canvas and
 * attaches a step-button parameter panel to it. The constructor reads the current settings and
 * their allowed values from curveName.XML, fills the panel from them, creates the CurveData and
 * draws. Every button click moves one text box to the next allowed value, copies all boxes back
 * into the fields through initParasFromControls, and redraws with initCurve. Save and Set move the
 * panel text and selection state through MCCB_BMEMeta. In the panel, "OFF" stands for -1 in Tsd
 * and Ii, and "ON"/"OFF" stand for I2t values 1 and 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Xml;
using DataFormat;
using MLang;

namespace Guider
{
    /// <summary>
    /// Snapshot of one curve. The setting fields hold the panel text as shown, including "ON" and
    /// "OFF", so Set can write it straight back into the boxes.
    /// </summary>
    [Serializable]
    struct MCCB_BMEMeta : IMeta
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
        public Status CurrentStatus;
    }
    class MCCB_BME : ICurve
    {
        /// <summary>
        /// The alias exactly as passed in; Save stores this one, while the alias field keeps at
        /// most the first four dash-separated groups.
        /// </summary>
        private String aliasOrg;
        private DataFormat.CurveData data;
        private StackPanel panel;
        private Canvas canvas;
        private Grid grid;
        private Params_Panel p;
        private Random rand = new Random();
        #region Paras
        /// <summary>
        /// Between initCurve calls these hold panel settings: Ir is a multiple of In unless
        /// customizedIrA is set, Isd is a multiple of Ir, Ii is a multiple of In, Tsd of -1 means
        /// off and I2t of 1 means on.
        /// </summary>
        private double In;
        private double Ir;
        private double Tr;
        private double Isd;
        private double Tsd;
        private double I2t;
        private double Ii;
        /// <summary>
        /// Allowed values for each setting, parsed from '*'-separated XML text; Button_Click steps
        /// through them with Tools.GetNext.
        /// </summary>
        private double[] IrArray;
        private double[] TrArray;
        private double[] IsdArray;
        private double[] TsdArray;
        private double[] I2tArray;
        private double[] IiArray;
        /// <summary>
        /// True when every allowed Ir value is above 1; Ir is then taken as amperes, is never
        /// scaled by In, and the panel shows the unit "A".
        /// </summary>
        private bool customizedIrA;
        #endregion 

        private String name;
        private String alias;
        /// <summary>
        /// The order matters: the fields and arrays must be loaded before initPanel reads them, and
        /// data must exist before initCurve writes its shapes.
        /// </summary>
        public MCCB_BME(String name, String alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            string[] groups = alias.Split('-');
            // For example "A-B-C-D-E" becomes "A-B-C-D"; an alias with four or fewer groups is
            // kept whole. CurveData still receives the full alias.
            this.alias = string.Join("-", groups.Take(4));
            this.grid = grid;

            InitParasFromXml();
            panel = initPanel();

            data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();
        }

        /// <summary>
        /// Clears this curve's panel and drawing, then has Tools drop the curve.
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
        /// <summary>
        /// A click toggles selection. Going from Selected to Common restores both brushes and takes
        /// the panel off the grid; any other status is ignored.
        /// </summary>
        void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {            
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
        /// <summary>
        /// Puts the panel in grid row 1, column 3, spanning four columns. In has no step buttons,
        /// so it keeps its XML value.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel sp = new StackPanel();
            Grid.SetRow(sp, 1);
            Grid.SetColumn(sp, 3);
            Grid.SetColumnSpan(sp, 4);
            p = new Params_Panel();
            sp.Children.Add(p);
            sp.Height = p.Height;
            sp.Width = p.Width;
            sp.HorizontalAlignment = HorizontalAlignment.Left;
            sp.VerticalAlignment = VerticalAlignment.Top;
            sp.Margin = new Thickness(5, 5, 0, 0);
            p.boxIn.Text = In.ToString();
            p.boxIr.Text = Ir.ToString();
            p.boxTr.Text = Tr.ToString();
            p.boxIsd.Text = Isd.ToString();
            // A Tsd of -1 shows as OFF and also disables every Isd and I2t control below; the Tsd
            // buttons are disabled when only one Tsd value exists.
            p.boxTsd.Text = Tsd == -1 ? "OFF" : Tsd.ToString();
            p.Ir_Unit.Content = customizedIrA ? "A" : "In";

            p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled =
            p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = p.boxIsd.IsEnabled =
            p.boxI2t.IsEnabled = Tsd == -1 ? false : true;
            p.Tsd_Add.IsEnabled = p.Tsd_Reduce.IsEnabled = TsdArray.Length == 1 ? false : true;
            p.boxI2t.Text = I2t == 1 ? "ON" : "OFF";
            p.boxIi.Text = Ii.ToString();
            p.boxId.Text = alias;
            p.Ir_Add.Click += Button_Click;
            p.Ir_Reduce.Click += Button_Click;
            p.Tr_Add.Click += Button_Click;
            p.Tr_Reduce.Click += Button_Click;
            p.Isd_Add.Click += Button_Click;
            p.Isd_Reduce.Click += Button_Click;
            p.Tsd_Add.Click += Button_Click;
            p.Tsd_Reduce.Click += Button_Click;
            p.I2t_Add.Click += Button_Click;
            p.I2t_Reduce.Click += Button_Click;
            p.Ii_Add.Click += Button_Click;
            p.Ii_Reduce.Click += Button_Click;
            return sp;
        }
        /// <summary>
        /// Depends on a naming rule: a button named like "Tr_Add" maps to the text box "boxTr" in
        /// p.grid, and its Content is passed to Tools.GetNext as the direction. After the step,
        /// every setting is re-read and the outline is redrawn.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            string Op = b.Content.ToString();
            string textBoxName = "box" + b.Name.Split('_')[0];
            TextBox box=p.grid.FindName(textBoxName) as TextBox;
            switch(textBoxName)
            {
                case "boxIr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IrArray, Op).ToString();
                    break;
                case "boxTr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), TrArray, Op).ToString();
                    break;
                case "boxIsd":                    
                    box.Text = Tools.GetNext(double.Parse(box.Text), IsdArray, Op).ToString();          
                    break;
                case "boxTsd":
                    // "OFF" is mapped to -1 before the lookup, so -1 can appear in TsdArray as the
                    // off position; a result of -1 is shown as OFF again and disables the Isd and
                    // I2t controls.
                    string nextTsd = Tools.GetNext(double.Parse(box.Text == "OFF" ? "-1" : box.Text), TsdArray, Op).ToString();
                    box.Text = nextTsd == "-1" ? "OFF" : nextTsd;
                    p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled =
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = p.boxIsd.IsEnabled =
                    p.boxI2t.IsEnabled = nextTsd == "-1" ? false : true;
                    break;
                case "boxI2t":             
                    // ON and OFF are turned into 1 and 0 for the lookup, and the result is turned
                    // back into text.
                    p.boxI2t.Text = Tools.GetNext(double.Parse(p.boxI2t.Text == "ON" ? "1" : "0"), I2tArray, Op).ToString() == "1" ? "ON" : "OFF";
                    break;
                case "boxIi":
                    string next = Tools.GetNext(double.Parse(box.Text == "OFF" ? "-1" : box.Text), IiArray, Op).ToString();
                    // When Ii steps to -1, only its text box is disabled; its buttons stay active.
                    this.p.boxIi.IsEnabled = next == "-1" ? false : true;
                    box.Text = next == "-1" ? "OFF" : next;                    
                    break;
            }
            initParasFromControls();
            initCurve();
        }


        /// <summary>
        /// Truncates In to an integer.
        /// </summary>
        public int IN
        {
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

        public string Name
        {
            get { return name; }
        }
        public string Alias
        {
            get { return alias; }
        }

        /// <summary>
        /// Deselects using a brush chosen by the caller. Unlike a second click on the curve, it
        /// leaves the connection line's stroke unchanged.
        /// </summary>
        public void RemovePanel(System.Windows.Media.Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// The XPath takes the first class5 element anywhere whose name child equals this curve's
        /// name. If none matches, node is null and the next line throws. Each setting element needs
        /// value and array children, and double.Parse uses the current culture.
        /// </summary>
        public void InitParasFromXml()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + @"curveName.XML";
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode root = doc.DocumentElement;
            XmlNodeList elements = root.ChildNodes;
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            In = double.Parse(node["In"]["value"].InnerText);
            Ir = double.Parse(node["Ir"]["value"].InnerText);
            // For example "0.4*0.5*1" gives {0.4, 0.5, 1}.
            String[] groups = node["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                IrArray[i] = double.Parse(groups[i]);
            }
            // For example {0.4, ..., 1} gives false, while {100, 125, 160} gives true.
            customizedIrA = IrArray.Min() > 1;


            Tr = double.Parse(node["Tr"]["value"].InnerText);
            groups = node["Tr"]["array"].InnerText.Split('*');
            TrArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                TrArray[i] = double.Parse(groups[i]);
            }

            Isd = double.Parse(node["Isd"]["value"].InnerText);
            groups = node["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                IsdArray[i] = double.Parse(groups[i]);
            }

            Tsd = double.Parse(node["Tsd"]["value"].InnerText);
            groups = node["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                TsdArray[i] = double.Parse(groups[i]);
            }

            I2t = double.Parse(node["I2t"]["value"].InnerText);  
            groups = node["I2t"]["array"].InnerText.Split('*');
            I2tArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                I2tArray[i] = double.Parse(groups[i]);
            }

            Ii = double.Parse(node["Ii"]["value"].InnerText);
            groups = node["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                IiArray[i] = double.Parse(groups[i]);
            }
        }


        /// <summary>
        /// Calls Tools.RemovePanel before showing this panel, then removes and redraws this curve's
        /// visuals in the selected brush.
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
        /// <summary>
        /// Fills pc1 with the lower edge and pc2 with the upper edge in amperes and seconds, joins
        /// them into one outline and maps it to canvas pixels. Example: In=100, Ir=0.8, Isd=10 and
        /// Ii=12 become 80 A, 800 A and 1200 A.
        /// </summary>
        public void initCurve()
        {
            PointCollection pc = new PointCollection();
            Point connectionStart, connectionEnd;
            connectionStart = new Point();
            connectionEnd = new Point();
            // initCurve converts the multiples into amperes and restores them at the end, so the
            // fields hold the panel's settings between calls.
            Ir = customizedIrA ? Ir : Ir * In; // All Unit in A
            // Isd is scaled after Ir has been turned into amperes, so it is Isd times Ir in
            // amperes.
            Isd = Isd * Ir;
            Ii = Ii * In;
            PointCollection pc1 = new PointCollection();
            PointCollection pc2 = new PointCollection();
            pc1.Add(new Point(1.05 * Ir, 7200));
            pc2.Add(new Point(1.3 * Ir, 7200));
            // With Tsd on and Isd at or below Ii, the corner is Isd capped at 8·Ir; otherwise it
            // is Ii. Example: Ir=80, Isd=800, Ii=1200 gives corner=min(800, 640)=640 and an
            // overlap of 0.15.
            double corner = (Isd <= Ii) && (Tsd != -1) ? (Isd > 8 * Ir ? 8 * Ir : Isd) : Ii; // maxBorder
            double overlap = corner == Ii ? 0.2 : 0.15;
            // Splits the decades from Ir to the corner into 200 log steps; Tools.getDelta turns a
            // step into an increment at the current point, and dx is recomputed on every pass.
            double logStep = Math.Log10(corner / Ir) / 200;
            double dx = Tools.getDelta(logStep, Ir);
            // pc1 holds the lower (no-trip) edge and pc2 the upper (trip) edge. The loop runs past
            // the corner up to 1.5 times it so the upper edge can reach (1+overlap)*corner.
            for (double i = 1.05 * Ir; i < 1.5 * corner; i += dx)
            {
                dx = Tools.getDelta(logStep, i);
                // The lower edge evaluates longFunction at 1.1·i with factor 0.8, stops at
                // (1−overlap)·corner and never goes below 0.88 s.
                if (i <= (1 - overlap) * corner && longFunction(Ir, Tr, i * 1.1, 0.8) < 7200)
                {
                    double val = longFunction(Ir, Tr, i * 1.1, 0.8) < 0.88 ? 0.88 : longFunction(Ir, Tr, i * 1.1, 0.8);
                    pc1.Add(new Point(i, val));
                }
                // The upper edge starts at 1.3·Ir, evaluates at 0.9·i with factor 1.2, runs to
                // (1+overlap)·corner and never goes below 1.32 s.
                if (i >= 1.3 * Ir && i <= (1 + overlap) * corner && longFunction(Ir, Tr, i * 0.9, 1.2) < 7200)
                {
                    double val = longFunction(Ir, Tr, i * 0.9, 1.2) < 1.32 ? 1.32 : longFunction(Ir, Tr, i * 0.9, 1.2);
                    pc2.Add(new Point(i, val));
                }
            }
            // The plateau band is Tsd·(0.7…1.3) when Tsd is exactly 0.1, and Tsd·(0.8…1.2)
            // otherwise.
            double tsdTolerance = Tsd == 0.1 ? 0.3 : 0.2;

            // The Tsd section is built only when Isd is strictly below Ii and Tsd is on.
            if (Isd < Ii && Tsd != -1)
            {
                if (I2t == 1)  // Isd-t curve flat
                {
                    logStep = Math.Log10((8 * Ir + 1) / Isd) / 100;
                    dx = Tools.getDelta(logStep, Isd);
                    // Sloped part from 0.85·Isd to 15·Ir using shortFunction; if Isd is above 8·Ir
                    // the loop exits at once and adds nothing.
                    for (double i = 0.85 * Isd; i <= 15 * Ir; i += dx)
                    {
                        dx = Tools.getDelta(logStep, i);
                        if (Isd > 8 * Ir) break;
                        // validValue caps the lower slope at the lower edge's time at 0.85·corner,
                        // so the slope never rises above the first section.
                        double validValue = longFunction(Ir, Tr, 0.85 * corner * 1.1, 0.8) > 0.88 ? longFunction(Ir, Tr, 0.85 * corner * 1.1, 0.8) : 0.88;
                        if (i <= 6.8 * Ir && i < 0.8 * Ii && shortFunction(Ir, Tsd, i * 1.15, 1 - tsdTolerance) <= validValue)
                        {
                            pc1.Add(new Point(i, shortFunction(Ir, Tsd, i * 1.15, 1 - tsdTolerance)));
                        }
                        // The same cap for the upper slope, taken at 1.15·corner, with points kept
                        // from 1.15·corner up to 9.2·Ir and below 1.2·Ii.
                        validValue = longFunction(Ir, Tr, 1.15 * corner * 0.9, 1.2) > 1.32 ? longFunction(Ir, Tr, 1.15 * corner * 0.9, 1.2) : 1.32;
                        if (i >= 1.15 * corner && i <= 9.2 * Ir && shortFunction(Ir, Tsd, i * 0.85, 1 + tsdTolerance) <= validValue
                            && i < 1.2 * Ii)
                        {
                            pc2.Add(new Point(i, shortFunction(Ir, Tsd, i * 0.85, 1 + tsdTolerance)));
                        }
                    }
                    // The flat Tsd plateau is added only when 8·Ir does not exceed Ii. Its lower
                    // start is min(6.8·Ir, 0.8·Ii) and it ends at 0.8·Ii and 1.2·Ii.
                    if (8 * Ir <= Ii && Tsd != -1)
                    {
                        double plateauStart = 6.8 * Ir < 0.8 * Ii ? 6.8 * Ir : 0.8 * Ii;
                        pc1.Add(new Point(plateauStart, Tsd * (1 - tsdTolerance)));
                        pc2.Add(new Point(9.2 * Ir, Tsd * (1 + tsdTolerance)));
                        pc1.Add(new Point(0.8 * Ii, Tsd * (1 - tsdTolerance)));
                        pc2.Add(new Point(1.2 * Ii, Tsd * (1 + tsdTolerance)));
                    }
                }
                else  // Isd-t curve not flat
                {
                    // With I2t off, the plateau begins directly at 0.85·Isd (lower) and 1.15·Isd
                    // (upper).
                    pc1.Add(new Point(0.85 * Isd, Tsd * (1 - tsdTolerance)));
                    pc2.Add(new Point(1.15 * Isd, Tsd * (1 + tsdTolerance)));
                    pc1.Add(new Point(0.8 * Ii, Tsd * (1 - tsdTolerance)));
                    pc2.Add(new Point(1.2 * Ii, Tsd * (1 + tsdTolerance)));
                }
            }
            else if (8 * Ir < Ii && Tsd != -1)
            {
                // Reached with Tsd on only when Isd is at least Ii; a plateau is drawn only if
                // 8·Ir is strictly below Ii.
                double plateauStart = 6.8 * Ir < 0.8 * Ii ? 6.8 * Ir : 0.8 * Ii;
                pc1.Add(new Point(plateauStart, Tsd * (1 - tsdTolerance)));
                pc2.Add(new Point(9.2 * Ir, Tsd * (1 + tsdTolerance)));
                pc1.Add(new Point(0.8 * Ii, Tsd * (1 - tsdTolerance)));
                pc2.Add(new Point(1.2 * Ii, Tsd * (1 + tsdTolerance)));
            }
            // Final drop: the lower edge falls to 0.05 s at 0.8·Ii and the upper edge to 0.1 s at
            // 1.2·Ii, both running out to 100000 A.
            pc1.Add(new Point(0.8 * Ii, 0.05));
            pc1.Add(new Point(100000, 0.05));
            pc2.Add(new Point(1.2 * Ii, 0.1));
            pc2.Add(new Point(100000, 0.1));
            // Appending pc2 in reverse makes pc1 trace the lower edge left to right and then the
            // upper edge back, forming one outline.
            for (int i = pc2.Count - 1; i >= 0; i--)
            {
                pc1.Add(pc2[i]);
            }

            //坐标系原点，y轴, xy轴粒度
            double[] CoordSys = { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            // x = 50 + log10(I)·(width−50)/5 puts 1 A at x=50 across five decades; y = (height−20)
            // − (log10(t)+2)·(height−20)/6 puts 0.01 s at the bottom and 10000 s at the top.
            // Example: 100 A maps to 50 + 2·(width−50)/5.
            for (int i = 0; i < pc1.Count; i++)
            {
                Point p1 = pc1[i];
                double x = (Math.Log10(p1.X) * CoordSys[2]) + CoordSys[0];
                double y = CoordSys[1] - (Math.Log10(pc1[i].Y) + 2) * CoordSys[3];
                pc1[i] = new Point(x, y);
            }

            // Turns the values back into multiples (Isd per Ir, Ir and Ii per In) so the panel and
            // GetFormattedParas show settings, not amperes. An Ir set in amperes stays in amperes.
            Isd = Isd / Ir;
            Ir = customizedIrA ? Ir : Ir / In;
            Ii = Ii / In;
            // Takes a random outline point at index 10 to 29, so the outline needs at least 30
            // points; the end is 30–99 px left or right and 10–79 px lower.
            connectionStart = pc1[rand.Next(10, 30)];
            connectionEnd = new Point(connectionStart.X + rand.Next(30, 100) * ((rand.Next() % 2 == 0) ? 1 : -1), connectionStart.Y + rand.Next(10, 80));//生成斜率

            // The outline becomes one PolyLineSegment starting at its first point and replaces the
            // geometry of MainCurve.
            pc = pc1;
            var polyLineSegment = new PolyLineSegment(pc, true); // pc 是 PointCollection
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure();
            pathFigure.StartPoint = pc[0];
            pathFigure.Segments.Add(polyLineSegment);
            pathGeometry.Figures.Add(pathFigure);
            data.MainCurve.Data = pathGeometry;

            //引导线
            data.ConnectionLine.X1 = connectionStart.X;
            data.ConnectionLine.Y1 = connectionStart.Y;
            data.ConnectionLine.X2 = connectionEnd.X;
            data.ConnectionLine.Y2 = connectionEnd.Y;
        }


        /// <summary>
        /// Stores the panel text rather than the fields, and the full original alias rather than
        /// the shortened one.
        /// </summary>
        public IMeta Save()
        {
            return new MCCB_BMEMeta()
            {
                Type = "MCCB_BME",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ir = p.boxIr.Text,
                Tr = p.boxTr.Text,
                Isd = p.boxIsd.Text,
                Tsd = p.boxTsd.Text,
                I2t = p.boxI2t.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }

        /// <summary>
        /// The cast throws if meta is not a boxed MCCB_BMEMeta. boxIn is restored, but In is never
        /// re-read, so it keeps its XML value.
        /// </summary>
        public void Set(IMeta meta)
        {
            MCCB_BMEMeta thisMeta = (MCCB_BMEMeta)meta;
            p.boxIn.Text = thisMeta.In;
            p.boxIr.Text = thisMeta.Ir;
            p.boxTr.Text = thisMeta.Tr;
            p.boxIsd.Text = thisMeta.Isd;
            p.boxTsd.Text = thisMeta.Tsd;
            p.boxI2t.Text = thisMeta.I2t;
            p.boxIi.Text = thisMeta.Ii;
            // As in initPanel, a restored Tsd of OFF disables the Isd and I2t controls.
            p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled =
            p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = p.boxIsd.IsEnabled =
            p.boxI2t.IsEnabled = thisMeta.Tsd != "OFF";

            data.CurrentStatus = thisMeta.CurrentStatus;
            initParasFromControls();
            initCurve();
            // The outline is redrawn first; a saved Selected state then shows the panel through
            // BeSelected.
            if (thisMeta.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }

        /// <summary>
        /// Reads the fields, which initCurve has turned back into multiples; {8} is the Ir unit
        /// label "A" or "In", and the alias is left-aligned and padded to 18 characters.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            string text = string.Format("{0,-18}: In={1}A, Ir={2}{8}, Tr={3}s, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}In", alias, In, Ir, Tr, Isd, Tsd,
                I2t == 1 ? "ON" : "OFF", Ii, p.Ir_Unit.Content);
            return new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), FlowDirection.LeftToRight,
                new Typeface("Arial"), 18, Brushes.Black);
        }

        /// <summary>
        /// Computes 3·Ir²·kt·Tr/(i²−Ir²), where kt is 0.8 for the lower edge and 1.2 for the upper
        /// one. At i=2·Ir this gives kt·Tr, e.g. Ir=80, Tr=8, kt=1, i=160 gives 153600/19200 = 8 s.
        /// Callers pass i of at least about 1.16·Ir, so the denominator stays positive.
        /// </summary>
        private double longFunction(double Ir, double Tr, double i, double kt)
        {
            return 3 * Ir * Ir * kt * Tr / (i * i - (Ir * Ir));
        }

        /// <summary>
        /// Computes 64·Ir²·kt·Tsd/i², which equals kt·Tsd at i=8·Ir, where the slope meets the
        /// plateau.
        /// </summary>
        private double shortFunction(double Ir, double Tsd, double i, double kt)
        {

            return 64 * Ir * Ir * kt * Tsd / (i) / (i);
        }

        /// <summary>
        /// Copies the panel text back into the fields as multiples; Tsd "OFF" becomes -1, and I2t
        /// becomes 1 for "ON" and 0 for anything else.
        /// </summary>
        private void initParasFromControls()
        {
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = p.boxTsd.Text == "OFF" ? -1 : double.Parse(p.boxTsd.Text);
            I2t = p.boxI2t.Text == "ON" ? 1 : 0;
            Ii = double.Parse(p.boxIi.Text);
        }
    }
}
