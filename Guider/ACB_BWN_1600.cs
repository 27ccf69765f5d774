/*
 * Models one air circuit breaker trip curve. It reads default settings and their allowed steps
 * from an XML file, shows them in an ACB_Panel placed in the host grid, and draws the tripping
 * band as a path on a log-log canvas. A step button or Set writes the panel text boxes, reads them
 * back into the fields through initParasFromControls, and then calls initCurve to rebuild the
 * geometry. A curve-type change instead sets TrArray and Tr directly before redrawing. Clicking
 * the drawn curve toggles selection, which adds or removes the panel. Save and Set carry the panel
 * text through ACB_BWN_1600Meta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataFormat;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;

namespace Guider
{
    /// <summary>
    /// Implements ICurve. The constructor must load the XML, build the panel and create CurveData
    /// before the first initCurve, because initCurve reads curveType, which initPanel sets, and
    /// writes into data.
    /// </summary>
    class ACB_BWN_1600 : ICurve
    {
        Canvas canvas;
        Grid grid;
        /// <summary>
        /// Used only for the random anchor point and offset of the connection line in initCurve.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// The alias exactly as passed to the constructor, kept for Save; the alias field holds the
        /// shortened form.
        /// </summary>
        string aliasOrg;
        // current values
        private double In, Ir, Tr, Isd, Tsd, I2t, Ii;
        /// <summary>
        /// Ir is a multiple of In, Isd a multiple of Ir and Ii a multiple of In, except while
        /// initCurve runs. The arrays are the allowed steps from the XML that Button_Click moves
        /// through.
        /// </summary>
        private double[] IrArray, TrArray, IsdArray, TsdArray, I2tArray, IiArray;
        // curve type
        int curveType;
        /// <summary>
        /// Floor for the long-delay band times, 0.5 for every curve type.
        /// </summary>
        double longLThresh = 0.5;
        /// <summary>
        /// Tr steps that curveCombox_SelectionChanged installs in place of the Tr array loaded from
        /// XML.
        /// </summary>
        double[] newTrs = new double[]{0.5, 1,2,4,8,12,16,20,24};

        ACB_Panel p;
        string name;
		string alias;
        /// <summary>
        /// Holds the curve path, the connection line, the delete button and the selection status.
        /// </summary>
        CurveData data;
        StackPanel panel;
        // constructor
        public ACB_BWN_1600(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // The alias needs at least five '-' parts. For "A-M/N-B-C-D" the field becomes
            // "ACB-M-C-N" and CurveData gets "ACB-M-C-N-D".
            string[] aliasParts = alias.Split('-');
            string[] modelParts = aliasParts[1].Split('/');
            this.alias = "ACB-" + modelParts[0] + "-" + aliasParts[3];
            if (modelParts.Length > 1)
            {
                this.alias += "-" + modelParts[1];
            }
            this.grid = grid;
            // init parameters from XML file
            InitParasFromXml();

            // Must follow the XML load, because the boxes are filled from the loaded fields. Must
            // precede initCurve, because it sets curveType to 2.
            panel = initPanel();

            // This assigns the constructor parameter, which shadows the field. So the panel's Id
            // box, the Alias property and the tooltip keep the four-part form, and only the
            // CurveData label gets the last part.
            alias = this.alias + "-" + aliasParts[4];
            data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += this.MainCurve_MouseDown;
            data.DelButton.Click += this.DelButton_Click;
            initCurve();
            data.Draw();
        }
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove takes the panel out of the grid and clears the drawing before this instance
            // is handed to Tools.RemoveCurve.
            this.Remove();
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }
        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // An unselected curve becomes selected and shows its panel. A selected one gets its
            // common strokes back and its panel is hidden. Other statuses are ignored.
            switch(data.CurrentStatus)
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
                default:
                    break;
            }
        }
        private StackPanel initPanel()
        {
            StackPanel sPanel = new StackPanel();
            // row 1, col 3, colspan=4
            Grid.SetRow(sPanel, 1);
            Grid.SetColumn(sPanel, 3);
            Grid.SetColumnSpan(sPanel, 4);
            // The single panel for this curve. Its boxes hold the settings as display text and are
            // what initParasFromControls reads back.
            p = new ACB_Panel();
            sPanel.Children.Add(p);
            sPanel.Height = p.Height;
            sPanel.Width = p.Width;
            // set margin
            sPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            sPanel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            sPanel.Margin = new Thickness(5, 5, 0, 0);

            // Sentinels become display text here: Tsd -1 and Ii -1 show OFF, and I2t 1 shows ON
            // while any other I2t value shows OFF.
            p.boxIn.Text = In.ToString();
            p.boxIr.Text = Ir.ToString();
            p.boxTr.Text = Tr.ToString();
            p.boxIsd.Text = Isd.ToString();
            p.boxTsd.Text = (Tsd == -1) ? "OFF" : Tsd.ToString();
            p.boxI2t.Text = (I2t == 1) ? "ON" : "OFF";
            p.boxIi.Text = (Ii == -1) ? "OFF" : Ii.ToString();
            p.boxId.Text = alias;
            // All twelve step buttons share Button_Click, which finds the target box from the part
            // of the button name before '_'.
            p.Ir_Add.Click += this.Button_Click;
            p.Ir_Reduce.Click += this.Button_Click;
            p.Tr_Add.Click += this.Button_Click;
            p.Tr_Reduce.Click += this.Button_Click;
            p.Isd_Add.Click += this.Button_Click;
            p.Isd_Reduce.Click += this.Button_Click;
            p.Tsd_Add.Click += this.Button_Click;
            p.Tsd_Reduce.Click += this.Button_Click;
            p.I2t_Add.Click += this.Button_Click;
            p.I2t_Reduce.Click += this.Button_Click;
            p.Ii_Add.Click += this.Button_Click;
            p.Ii_Reduce.Click += this.Button_Click;
            // combox panel
            string[] cTypes = { "SIT", "VIT", "EIT(default)", "HVF(4)", "HVF(24)", "DT" };
            /* tricks here, remove the first item */
            p.curveCombox.Items.Clear();
            // WPF refuses ItemsSource while Items still holds entries, so the Clear above must
            // come first.
            p.curveCombox.ItemsSource = cTypes;
            p.curveCombox.SelectedIndex = curveType = 2;
            // The handler is attached after the initial selection of index 2, so building the
            // panel does not reset TrArray and Tr through curveCombox_SelectionChanged.
            p.curveCombox.SelectionChanged += this.curveCombox_SelectionChanged;

            return sPanel;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // The button content is passed to Tools.GetNext as the step direction. A name such as
            // "Tsd_Add" maps to "boxTsd".
            string operate = b.Content.ToString();
            string boxName = "box" + b.Name.Split('_')[0];
            TextBox box = p.grid.FindName(boxName) as TextBox;
            switch (boxName)
            {
                case "boxIr":
                    // Tools.GetNext receives the box's current value, the allowed array and the
                    // button content, and its result is written back as text.
                    box.Text = (Tools.GetNext(Double.Parse(box.Text), IrArray, operate)).ToString();
                    break;
                case "boxTr":
                    box.Text = (Tools.GetNext(Double.Parse(box.Text), TrArray, operate)).ToString();
                    // With Tr at 0.5 or 1, I2t is forced OFF and its buttons are disabled. The
                    // comparison is on text, so it depends on how the double formats. With Tsd OFF
                    // the buttons stay disabled.
                    p.boxI2t.Text = (box.Text == "0.5" || box.Text == "1") ? "OFF" : p.boxI2t.Text;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (box.Text == "0.5" || box.Text == "1" || p.boxTsd.Text == "OFF") ? false : true;
                    break;
                case "boxIsd":
                    box.Text = (Tools.GetNext(Double.Parse(box.Text), IsdArray, operate)).ToString();
                    break;
                case "boxTsd":
                    // OFF is carried as -1 into the lookup and back, so the box shows OFF only
                    // when Tools.GetNext returns -1.
                    string tsdStr = (box.Text == "OFF") ? "-1" : box.Text;
                    string newTsd = Tools.GetNext(Double.Parse(tsdStr), TsdArray, operate).ToString();
                    box.Text = (newTsd == "-1") ? "OFF": newTsd;
                    // If Tsd is OFF, set all its following box to disabled; the I2t
                    // buttons also stay disabled while Tr is 0.5 or 1.
                    p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled = p.boxIsd.IsEnabled = p.boxI2t.IsEnabled = (newTsd == "-1") ? false : true;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (newTsd == "-1" || p.boxTr.Text == "0.5" || p.boxTr.Text == "1") ? false : true;
                    break;
                case "boxI2t":
                    // I2t is looked up as 0 or 1, and only a result that formats as "1" shows ON.
                    string i2tStr = (box.Text == "ON") ? "1" : "0";
                    box.Text = (Tools.GetNext(Double.Parse(i2tStr), I2tArray, operate).ToString()=="1") ? "ON" : "OFF";
                    break;
                case "boxIi":
                    string iiStr = (box.Text == "OFF") ? "-1" : box.Text;
                    double newIi = Tools.GetNext(Double.Parse(iiStr), IiArray, operate);
                    // The Ii box is disabled while Ii is OFF and enabled again for any other
                    // value.
                    p.boxIi.IsEnabled = (newIi == -1) ? false : true;
                    box.Text = (newIi == -1) ? "OFF" : newIi.ToString();
                    break;
                default:
                    break;
            }
            // Every field is reread from the boxes before redrawing, so initCurve sees this change
            // together with all the other current settings.
            initParasFromControls();
            // redraw curve
            initCurve();
        }
        private void curveCombox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Unlike Button_Click, this handler does not reread the fields from the boxes; only
            // curveType, TrArray and Tr change before the redraw.
            curveType = p.curveCombox.SelectedIndex;
            // The long-delay floor is 0.5 s for every type.
            longLThresh = 0.5;
            switch (curveType)
            {
                case 3:
                    // HVF(4), at index 3, is limited to the first four steps: 0.5, 1, 2 and 4.
                    // Every other type gets all nine steps up to 24.
                    TrArray = newTrs.Where((v, index) => { return index < 4; }).ToArray();
                    break;
                default:
                    TrArray = newTrs;
                    break;
            }            
            // Tr jumps to the largest allowed step, 4 for HVF(4) and 24 otherwise, so a 0.5 or 1
            // that locked I2t is always left behind.
            Tr = TrArray[TrArray.Length - 1];
            p.boxTr.Text = Tr.ToString();
            // Tr 4 or 24 does not lock I2t.
            p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = p.boxTsd.Text != "OFF";
            initCurve();
        }
        public int IN
        {
            // In is truncated to an int, so 1600.0 gives 1600.
            get { return (int)this.In; }
        }
        public CurveData Data
        {
            get { return this.data; }
        }
        public StackPanel Panel
        {
            get { return this.panel; }
        }
        public string Name
        {
            get { return this.name; }
        }
		public string Alias
		{
			get {return this.alias;}
		}

        /// <summary>
        /// Deselects without a mouse click: the panel leaves the grid and the curve takes the given
        /// brush. The connection line stroke is left unchanged.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }
        public void InitParasFromXml()
        {
            // Reads curveName.XML from the application base directory and takes the first class5
            // element whose name child equals this curve's name. With no match, class5 is null and
            // the next line throws.
            string XMLPath = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            //전체 설정 XML 파일 열기
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(XMLPath);
            XmlNode xNode = xDoc.DocumentElement;// root node
            XmlNode class5 = xNode.SelectSingleNode("//class5[name='" + name + "']");
            this.In = double.Parse(class5["In"]["value"].InnerText);
            this.Ir = double.Parse(class5["Ir"]["value"].InnerText);
            // Steps are stored as '*'-separated text, so "0.4*0.5*1" gives {0.4, 0.5, 1}. Each
            // part is parsed with the current culture.
            string[] tempStrs = class5["Ir"]["array"].InnerText.Split('*');
            this.IrArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.IrArray[i] = double.Parse(tempStrs[i]);
            }
            this.Tr = double.Parse(class5["Tr"]["value"].InnerText);
            tempStrs = class5["Tr"]["array"].InnerText.Split('*');
            this.TrArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.TrArray[i] = double.Parse(tempStrs[i]);
            }
            this.Isd = double.Parse(class5["Isd"]["value"].InnerText);
            tempStrs = class5["Isd"]["array"].InnerText.Split('*');
            this.IsdArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.IsdArray[i] = double.Parse(tempStrs[i]);
            }
            // Tsd and Ii use -1 for OFF and I2t uses 1 for ON, the same codes the panel and
            // initParasFromControls translate.
            this.Tsd = double.Parse(class5["Tsd"]["value"].InnerText);
            tempStrs = class5["Tsd"]["array"].InnerText.Split('*');
            this.TsdArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.TsdArray[i] = double.Parse(tempStrs[i]);
            }
            this.I2t = double.Parse(class5["I2t"]["value"].InnerText);
            tempStrs = class5["I2t"]["array"].InnerText.Split('*');
            this.I2tArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.I2tArray[i] = double.Parse(tempStrs[i]);
            }
            this.Ii = double.Parse(class5["Ii"]["value"].InnerText);
            tempStrs = class5["Ii"]["array"].InnerText.Split('*');
            this.IiArray = new double[tempStrs.Length];
            for (int i = 0; i < tempStrs.Length; i++)
            {
                this.IiArray[i] = double.Parse(tempStrs[i]);
            }
        }
        public void BeSelected()
        {
            Tools.RemovePanel(); //remove old panel
            // Tools.RemovePanel runs first, then the drawing is removed and drawn again with the
            // selected stroke, and only after that is this panel added to the grid.
            data.CurrentStatus = Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            // delete previous curve and panel
            data.Remove();
            //redraw
            data.Draw();
            grid.Children.Add(panel);
        }
        public void initCurve()
        {
            Point p1 = new Point();
            Point p2 = new Point();
            // first modify the actual value
            Ir = Ir * In;
            // Isd is scaled after Ir is already in amps. With In 1600, Ir 0.5, Isd 4 and Ii 8,
            // this gives 800 A, 3200 A and 12800 A. An OFF Ii of -1 becomes -In, which the instant
            // check tests for.
            Isd = Isd * Ir;
            Ii = Ii * In;

            PointCollection pcBreakLLArea = new PointCollection(); // left boundary of the tripping band
            PointCollection pcBreakLRArea = new PointCollection(); // long delay upper boundary
            PointCollection pcBreakSArea = new PointCollection(); // right boundary of the tripping band
            PointCollection pcBreakIArea = new PointCollection(); // long delay lower boundary
            // Splits the decades from Ir up to 100000 A into 500 parts. Tools.getDelta turns that
            // share and the current x into the step added to x.
            double delta = Math.Log10(100000.0 / Ir) / 500; //try to get range 
            double DL = Tools.getDelta(delta, Ir);
            // Plot mapping: an x origin of 50 px, a y baseline at Height-20, then pixels per
            // decade for five current decades (1 to 100000 A) and six time decades (0.01 to 10000
            // s).
            double[] canvasPara = new double[] { 50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };
            /* ACB special breaker curve */
            int lgTvalue = (curveType == 4) ? 10000 : 7200;
            // The time ceiling lgTvalue is 10000 s, the top of the plot, for HVF(24) and 7200 s
            // otherwise. The lower edge starts down from it at 1.05 Ir and the upper edge at 1.2
            // Ir.
            pcBreakIArea.Add(new Point(1.05 * Ir, lgTvalue));
            pcBreakLRArea.Add(new Point(1.2 * Ir, lgTvalue));
            // Evaluated at 1.08 Ir, which is 0.9 times 1.2 Ir, so this corner matches where the
            // loop's upper edge starts.
            double lgT = longFunction(Ir, 1.1 * Tr, 1.08 * Ir);
            lgT = (lgT > lgTvalue) ? lgTvalue : lgT;
            pcBreakLRArea.Add(new Point(1.2 * Ir, lgT));
            for (double x = 1.05 * Ir; x < 100000; x += DL)
            {
                DL = Tools.getDelta(delta, x);
                // The lower edge uses 0.9 Tr at 1.1x and the upper edge uses 1.1 Tr at 0.9x,
                // widening the band both ways. Times are clamped between the ceiling and 0.45 s
                // (lower) or 0.55 s (upper). Every current passed in is above Ir, so
                // longFunction's denominator stays positive.
                lgT = longFunction(Ir, 0.9 * Tr, 1.1 * x);
                lgT = (lgT > lgTvalue) ? lgTvalue : ( (lgT < 0.9 * longLThresh) ? 0.9 * longLThresh : lgT);
                pcBreakIArea.Add(new Point(x, lgT));
                if (x > 1.2 * Ir)
                {
                    lgT = longFunction(Ir, 1.1 * Tr, 0.9 * x);
                    lgT = (lgT > lgTvalue) ? lgTvalue : ((lgT < 1.1 * longLThresh) ? 1.1 * longLThresh : lgT);
                    pcBreakLRArea.Add(new Point(x, lgT));
                }
            }   
            /* 添加短路限制线 */
            PointCollection pcShortMore = new PointCollection();
            PointCollection pcShortLess = new PointCollection();
            if(Tsd != -1)
            {
                // Tsd 0 gives a fixed band from 0.03 to 0.09 s. Any other setting spans 0.8 to 1.2
                // times Tsd, so Tsd 0.2 gives 0.16 to 0.24 s.
                double upper = (Tsd == 0) ? 0.09 : 1.2 * Tsd;
                double lower = (Tsd == 0) ? 0.03 : 0.8 * Tsd;
                if(I2t == 1)
                {
                    // With I2t ON the edges follow shortFunction in 200 log steps. The lower edge
                    // runs from 0.9 Isd up to 9 Ir, and the upper edge from above 1.1 Isd up to 11
                    // Ir.
                    delta = Math.Log10(11 * Ir / Isd) / 200;
                    DL = Tools.getDelta(delta, Isd);
                    for (double x = 0.9 * Isd; x < 11 * Ir; x += DL)
                    {
                        DL = Tools.getDelta(delta, x);
                        double shortT = shortFunction(Ir, lower, 1.1 * x);                  
                        if (x < 9 * Ir)
                        { 
                            pcShortLess.Add(new Point(x, shortT));
                        }
                        if (x > 1.1 * Isd)
                        {
                            shortT = shortFunction(Ir, upper, 0.9 * x);
                            pcShortMore.Add(new Point(x, shortT));
                        }
                    }
                }
                else
                {
                    // With I2t OFF each edge is a plain step: the lower edge starts at 0.9 Isd and
                    // the upper edge at 1.1 Isd.
                    pcShortLess.Add(new Point(0.9 * Isd, lower));
                    pcShortMore.Add(new Point(1.1 * Isd, upper));
                }
                // Both branches end with flat runs at the band times out to 100000 A, starting at
                // 9 Ir for the lower edge and 11 Ir for the upper.
                pcShortLess.Add(new Point(9 * Ir, lower));
                pcShortMore.Add(new Point(11 * Ir, upper));
                pcShortLess.Add(new Point(100000.0, lower));
                pcShortMore.Add(new Point(100000.0, upper));
            }
            /* 添加瞬间短路动作曲线 */
            PointCollection pcInstantLess = new PointCollection();
            PointCollection pcInstantMore = new PointCollection();
            // Runs unless Ii is OFF. The band has vertical edges from the ceiling at 0.85 Ii and
            // 1.15 Ii (capped at 100000 A), dropping to 0.01 s and 0.06 s and then running flat to
            // 100000 A. Index 1 of each list is that bottom corner.
            if (Ii != -In)
            {
                double upperI = (1.15 * Ii > 100000) ? 100000 : 1.15 * Ii;
                pcInstantLess.Add(new Point(0.85 * Ii, lgTvalue));
                pcInstantMore.Add(new Point(upperI, lgTvalue));
                pcInstantLess.Add(new Point(0.85 * Ii, 0.01));
                pcInstantMore.Add(new Point(upperI, 0.06));
                pcInstantLess.Add(new Point(100000.0, 0.01));
                pcInstantMore.Add(new Point(100000.0, 0.06));
            }
            /* ACB Breaker main Curve */
            PointCollection pcShortLLsArea = new PointCollection();
            PointCollection pcShortLRsArea = new PointCollection();
            double ruleY1, ruleY2, ruleY3, ruleY4;

            /* (short delay time-current start) and instant curve start */
            foreach(Point p0 in pcBreakIArea)
            {
                // Keeps the long-delay lower edge up to where the short-delay lower edge begins.
                // With short delay OFF, the whole edge is kept.
                if(pcShortLess.Count == 0 || p0.X <= pcShortLess[0].X)
                {
                    pcShortLLsArea.Add(p0);
                }
            }
            /* (short delay time-current stop) and instant curve stop */
            foreach (Point p0 in pcBreakLRArea)
            {
                if (pcShortMore.Count == 0 || p0.X <= pcShortMore[0].X)
                {
                    pcShortLRsArea.Add(p0);
                }
            }
            /* Add short delay symmetrical Right and Left area  */
            foreach (Point p0 in pcShortLess)
            {
                // Each appended point takes the smaller of its own time and the last kept time, so
                // the edge never climbs as current rises. A last time of 0.3 s and a short time of
                // 0.4 s gives 0.3 s.
                ruleY1 = (pcShortLLsArea[pcShortLLsArea.Count-1].Y < p0.Y) ? pcShortLLsArea[pcShortLLsArea.Count-1].Y : p0.Y;
                pcShortLLsArea.Add(new Point(p0.X, ruleY1));
            }
            foreach (Point p0 in pcShortMore)
            {
                ruleY2 = (pcShortLRsArea[pcShortLRsArea.Count - 1].Y < p0.Y) ? pcShortLRsArea[pcShortLRsArea.Count - 1].Y : p0.Y;
                pcShortLRsArea.Add(new Point(p0.X, ruleY2));
            }

            /* Cut off unwanted part of LL area */
            foreach (Point p0 in pcShortLLsArea)
            {
                // With an instant band, only points left of its bottom corner and above its bottom
                // time stay. Without one, every point passes.
                if (pcInstantLess.Count != 0 && !(p0.X < pcInstantLess[1].X && p0.Y > pcInstantLess[1].Y))
                {
                    continue;
                }
                pcBreakLLArea.Add(p0);                
            }
            /* Cut off unwanted part of LR area */
            foreach (Point p0 in pcShortLRsArea)
            {
                if (pcInstantMore.Count != 0 && !(p0.X < pcInstantMore[1].X && p0.Y > pcInstantMore[1].Y)) 
                {
                    continue;
                }
                pcBreakSArea.Add(p0);
            } 
            /* Add instant curve value first in instant LL Area */
            foreach (Point p0 in pcInstantLess)
            {
                // Instant points also take the smaller time. The Count check covers an edge that
                // was cut away completely.
                ruleY3 = (pcBreakLLArea.Count != 0 && pcBreakLLArea[pcBreakLLArea.Count-1].Y < p0.Y) ? pcBreakLLArea[pcBreakLLArea.Count-1].Y : p0.Y;
                pcBreakLLArea.Add(new Point(p0.X, ruleY3));
            }
            /* Add instant curve value first in instant LR Area */
            foreach (Point p0 in pcInstantMore)
            {
                ruleY4 = (pcBreakSArea.Count != 0 && pcBreakSArea[pcBreakSArea.Count - 1].Y < p0.Y) ? pcBreakSArea[pcBreakSArea.Count - 1].Y : p0.Y;
                pcBreakSArea.Add(new Point(p0.X, ruleY4));
            }
            /* Merger two area*/
            for (int i = pcBreakSArea.Count - 1; i >= 0; i--)
            {
                // Appending the upper edge in reverse makes one outline: out along the lower edge,
                // then back along the upper edge from high current to low.
                pcBreakLLArea.Add(pcBreakSArea[i]);
            }
            for (int i = 0; i < pcBreakLLArea.Count; i++)
            {
                p1 = pcBreakLLArea[i];
                // X = 50 + log10(I) times pixels per decade, and Y = baseline - (log10(t) + 2)
                // times pixels per decade. So 1 A sits at x 50, 0.01 s sits on the baseline and 1
                // s sits two decades above it.
                p1.X = Math.Log10(p1.X) * canvasPara[2] + canvasPara[0];
                p1.Y = canvasPara[1] - (Math.Log10(p1.Y) + 2) * canvasPara[3];
                pcBreakLLArea[i] = p1;
            }
            // Converts back to multiples, with Isd first while Ir is still in amps. Without this,
            // the next redraw would scale the already-converted amps again.
            this.Isd = Isd / Ir;
            this.Ir = Ir / In;
            this.Ii = Ii / In;

            // The connection line starts at a random outline point with index 10 to 29, so the
            // outline needs at least 30 points. It ends 30 to 99 px left or right and 10 to 79 px
            // lower.
            p1 = pcBreakLLArea[rand.Next(10, 30)];
            p2 = new Point(p1.X + rand.Next(30, 100) * (((rand.Next() % 2) == 0) ? 1 : -1), p1.Y + rand.Next(10, 80));
            {
                // add points to PathFigure object
                PointCollection Points = pcBreakLLArea;
                PolyLineSegment pls = new PolyLineSegment(Points, true);
                PathGeometry pg = new PathGeometry();
                PathFigure pf1 = new PathFigure();
                pf1.StartPoint = Points[0];
                pf1.Segments.Add(pls);
                pg.Figures.Add(pf1);
                // render in canvas
                data.MainCurve.Data = pg;
                data.ConnectionLine.X1 = p1.X;
                data.ConnectionLine.Y1 = p1.Y;
                data.ConnectionLine.X2 = p2.X;
                data.ConnectionLine.Y2 = p2.Y;
            }
        }
        public IMeta Save()
        {
            // The alias is saved as the constructor's original string, and the settings as the
            // panel's display text, so OFF and ON stay as words.
            return new ACB_BWN_1600Meta()
            {
                Type = "ACB_BWN_1600",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ir = p.boxIr.Text,
                Tr = p.boxTr.Text,
                Isd = p.boxIsd.Text,
                Tsd = p.boxTsd.Text,
                I2t = p.boxI2t.Text,
                Ii = p.boxIi.Text,
                CurveType = curveType,
                CurrentStatus = data.CurrentStatus
            };
        }
        public void Set(IMeta meta)
        {
            // Unboxing throws InvalidCastException if meta is any other type.
            ACB_BWN_1600Meta acb = (ACB_BWN_1600Meta)meta;
            p.boxIn.Text = acb.In;
            p.boxIr.Text = acb.Ir;
            p.boxIsd.Text = acb.Isd;
            p.boxTsd.Text = acb.Tsd;
            p.boxI2t.Text = acb.I2t;
            p.boxIi.Text = acb.Ii;
            // Changing the index can raise curveCombox_SelectionChanged, which overwrites boxTr
            // with the largest step. boxTr is written afterwards so the saved Tr survives.
            p.curveCombox.SelectedIndex = acb.CurveType;
            p.boxTr.Text = acb.Tr;
            data.CurrentStatus = acb.CurrentStatus;
            // In is not read back from its box; it keeps the value loaded from XML.
            initParasFromControls();
            // redraw curve
            initCurve();
            // A curve saved as selected is selected again, which also shows its panel.
            if (acb.CurrentStatus == Status.Selected)
            {
                BeSelected();
            }
        }
        public FormattedText GetFormattedParas()
        {
            // Values are printed as the fields hold them, so an OFF Tsd or Ii appears as -1. Curve
            // is the combo box's selected string, and the alias is left-aligned in 18 characters.
            string tips = string.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}s, Curve={8}, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}In",
                alias, In, Ir, Tr, Isd, Tsd, (I2t == 1) ? "ON" : "OFF", Ii, p.curveCombox.SelectedValue);
            return new FormattedText(tips,
                                System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                                System.Windows.FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                18, Brushes.Black);
        }
        /* private method */
        private double longFunction(double Ir, double Tr, double i)
        {
            // Each inverse-time type is scaled so the result is Tr at i = 6 Ir. EIT gives 35 Tr /
            // (36 - 1) = Tr, VIT gives 5 Tr / 5, SIT gives 1.45 Tr / (2.449 - 1) ≈ Tr, and both
            // HVF types give 1295 Tr / 1295. DT, at index 5, returns Tr at any current.
            switch ( this.curveType )
            {
                case 0:
                    return 1.45 * Math.Pow(Ir, 0.5) * Tr / (Math.Pow(i, 0.5) - Math.Pow(Ir, 0.5));
                case 1:
                    return 5 * Ir * Tr / (i - Ir);
                case 2:
                    return 35 * Math.Pow(Ir,2) * Tr / (Math.Pow(i, 2) - Math.Pow(Ir, 2));
                case 3:
                case 4:
                    return 1295 * Math.Pow(Ir, 4) * Tr / (Math.Pow(i, 4) - Math.Pow(Ir, 4));                    
                default:
                    return Tr;
            }
        }

        private double shortFunction(double Ir, double Tsd, double i)
        {
            // An inverse-square curve through (10 Ir, Tsd): at 5 Ir it gives 4 Tsd, and at 20 Ir a
            // quarter of Tsd.
            return Math.Pow(10 * Ir, 2) * Tsd / Math.Pow(i, 2);
        }
        private void initParasFromControls()
        {
            // Reverses the display mapping: OFF becomes -1 for Tsd and Ii, and ON becomes 1 for
            // I2t with anything else 0. A non-numeric box makes double.Parse throw, and In is not
            // read.
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = (p.boxTsd.Text == "OFF") ? -1 : double.Parse(p.boxTsd.Text);
            I2t = (p.boxI2t.Text == "ON") ? 1 : 0;
            Ii = (p.boxIi.Text == "OFF") ? -1 : double.Parse(p.boxIi.Text);
            curveType = p.curveCombox.SelectedIndex;
        }
    }
    /// <summary>
    /// Holds the settings as panel text rather than numbers; Set writes them straight back into the
    /// boxes.
    /// </summary>
    [Serializable]
    struct ACB_BWN_1600Meta : IMeta
    {
        // 标准属性
        public string Type { get; set; }
        public string Name { get; set; }
		public string Alias { get; set; }
        // 自定义元数据
        public string In;
        public string Ir;
        public string Tr;
        public string Isd;
        public string Tsd;
        public string I2t;
        public string Ii;
        public int CurveType;
        /// <summary>
        /// Restored by Set, which selects the curve again when this is Selected.
        /// </summary>
        public Status CurrentStatus;
    }
}
