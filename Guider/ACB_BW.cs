/*
 * Draws and edits one breaker trip curve on a log-log canvas. Settings are read from curveName.XML
 * for the device name, shown in an ACB_Panel, and turned into a closed band that runs between a
 * lower and an upper tolerance edge. Every control change goes back through initParasFromControls
 * and then initCurve, which rebuilds the path geometry. Ir, Isd and Ii are held as multiples
 * between redraws and are in amperes only while initCurve runs, so other readers of these fields
 * see multiples. Save and Set move the panel text through ACB_BWMeta, and clicks on the curve
 * toggle selection and the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Xml;
using System.Globalization;

using DataFormat;

namespace Guider
{
    /// <summary>
    /// Implements ICurve. Each instance owns one CurveData drawing and one settings StackPanel,
    /// which sits in grid row 1, column 3 only while the curve is selected.
    /// </summary>
    class ACB_BW : ICurve
    {
        Canvas canvas;
        readonly Random rand = new Random();
        Grid grid;
        /// <summary>
        /// The unmodified alias is kept so Save can store it and the constructor can rebuild the
        /// short form from it.
        /// </summary>
        string aliasOrg;
        /// <summary>
        /// Rated current in amperes; GetFormattedParas prints it with "A".
        /// </summary>
        double In; //For  In select function
        /// <summary>
        /// A multiple of In between redraws, and amperes only inside initCurve.
        /// </summary>
        double Ir;  //For  Ir select function

        /// <summary>
        /// Scales the long-time formula; its choices come from the trList row of the current curve
        /// type.
        /// </summary>
        double Tr;  //For  Tr select function
        /// <summary>
        /// A multiple of Ir between redraws.
        /// </summary>
        double Isd;  
        /// <summary>
        /// Seconds, or -1 for OFF, which leaves out the short-time section.
        /// </summary>
        double Tsd;  

        

        /// <summary>
        /// 1 for ON, 0 for OFF; ON makes the short-time section follow formula instead of a flat
        /// step.
        /// </summary>
        double I2t;  
        /// <summary>
        /// A multiple of In, or kA when above 15, or -1 for OFF.
        /// </summary>
        double Ii;  

        /// <summary>
        /// IrArray, IsdArray, TsdArray, I2tArray and IiArray come from the XML node; TrArray is one
        /// row of trList. All of them are the steps Button_Click walks through.
        /// </summary>
        double[] IrArray;   //Point to IrArray of the node
        double[] TrArray;  //point to TrArray of Node
        double[] IsdArray;
        double[] TsdArray;
        double[] I2tArray;
        double[] IiArray;

        /// <summary>
        /// Indexes trList, the combo list and formula cases 0 to 5; 2 is EIT.
        /// </summary>
        int curveType = 2;
        /// <summary>
        /// Each row holds the Tr steps for one curve type, in combo order SIT, VIT, EIT,
        /// EIT(motor), HVF, EIT2. Picking a type takes the fifth entry as the default Tr.
        /// </summary>
        List<double[]> trList = new List<double[]>(){
            new double[]{0.36,0.58,0.86,1.42,2.14,2.86,3.58,5.36,6.44,10.02,14.32,21.48,28.64,35.8,42.98,50.14},  //Ie for SIT
            new double[]{1.0,1.6,2.4,4.0,6.0,8.0,10,13.5,18,28,40,60,80,100,120,140},  //Ie for VIT
            new double[]{3.32,5.32,8.0,13.32,20,26.66,33.3,45,60,93.32,133,200,266,333,400,433},  //Ie for EIT
            new double[]{2.94,4.72,7.06,11.78,17.68,23.58,29.46,39.78,53.04,82.52,117,176,235,294,353,383},  
            new double[]{0.66,1.06,1.6,2.66,4,5.32,6.66,9.0,12,18.66,26.66,40,53.32,66.66,80,86.66},  
            new double[]{15,20,25,30,40,50,60,80,100,120,160,200,240,320,400,480}  
        };

        /// <summary>
        /// Its text boxes are the source that initParasFromControls and Save read back.
        /// </summary>
        ACB_Panel p;  
        string name;
        string alias;

        DataFormat.CurveData data;  

        StackPanel panel; //For Set control Panel


        //-------------Interface Function-------------\\

        public ACB_BW(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Example: alias "X-M1/M2-X-P3-P4" gives alias "ACB-M1-P3-M2" and curve name
            // "ACB-M1-P3-M2-P4".
            string[] aliasParts = alias.Split('-');
            string[] modelParts = aliasParts[1].Split('/');
            // This assumes at least five '-' parts in the alias. Fewer parts throw here or at
            // aliasParts[4].
            this.alias = "ACB-" + modelParts[0] + "-" + aliasParts[3];
            if (modelParts.Length > 1)
            {
                this.alias = this.alias + "-" + modelParts[1];
            }
            
            this.grid = grid;
            InitParasFromXml(); //initial value must be set followd by the initPanel function

            panel = initPanel();   //Must be initialized after border 
            // Matches the curveType of 2 that initPanel has just set, so the Tr steps agree with
            // the selected EIT entry.
            TrArray = trList[2];

            string curveName = this.alias + "-" + aliasParts[4];
            data = new CurveData(name, curveName, this.canvas); //initial value must be set followd by the initCurve function
            data.MainCurve.MouseDown += this.MainCurve_MouseDown;
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            // initCurve fills the MainCurve geometry and the ConnectionLine before Draw shows
            // them.
            initCurve();    
            data.Draw();
        }

        void DelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Remove();
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }
        void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click toggles the curve: Common selects it, and Selected returns it to the common
            // brush and hides the panel without redrawing.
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

        StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);
            p = new ACB_Panel();
            panel.Children.Add(p);
            // The StackPanel is sized to the ACB_Panel it wraps.
            panel.Height = p.Height; panel.Width = p.Width;

            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);

            //initial Value
            p.boxIn.Text = In.ToString();
            p.boxIr.Text = Ir.ToString();
            p.boxTr.Text = Tr.ToString();
      
            p.boxIsd.Text = Isd.ToString();
            // Sentinels become words here: Tsd and Ii of -1 show as OFF, and I2t of 1 shows as ON.
            p.boxTsd.Text = Tsd == -1 ? "OFF" : Tsd.ToString();

            p.boxI2t.Text = I2t == 1 ? "ON" : "OFF";
            p.boxIi.Text = Ii == -1 ? "OFF" : Ii.ToString();
            p.boxId.Text = this.alias;

            p.boxIr.IsReadOnly = false;
            // Example: In=1000 gives the tooltip "400≤Ir≤1000", the same range boxIr_TextChanged
            // checks.
            p.boxIr.ToolTip = string.Format("{0}≤Ir≤{1}",0.4*this.In,this.In);

            //------------event handler---------------\\ 
            p.boxIr.TextChanged += new TextChangedEventHandler(boxIr_TextChanged);

            // All twelve buttons share Button_Click, which finds its box from the button name.
            // TextChanged is wired only after the initial texts, so those assignments do not
            // trigger a recalculation before data exists.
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

            //------------event handler---------------\\ 
            List<string> list = new List<string>() { "SIT", "VIT", "EIT", "EIT(motor)", "HVF","EIT2" };
            // Items must be empty before ItemsSource can be set on a WPF ItemsControl.
            p.curveCombox.Items.Clear();
            p.curveCombox.ItemsSource = list;
            // Set before SelectionChanged is subscribed, so no handler runs here; curveType is
            // reset to 2 to match.
            p.curveCombox.SelectedIndex = curveType = 2;
            p.curveCombox.SelectionChanged += new SelectionChangedEventHandler(curveCombox_SelectionChanged);

            return panel;
        }
        void boxIr_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value;
            // Text that cannot be parsed, such as an empty or half-typed number, is ignored and
            // the last curve stays.
            if (!double.TryParse(p.boxIr.Text, out value))
            {
                return;
            }
            else
            {
                // The check is in amperes. Example with In=1000: 400 to 1000 is accepted. A
                // multiple such as 0.8, set by the arrow buttons, falls outside for any In above
                // 2.5, so the label shows In and Button_Click redraws instead.
                if (value < 0.4 * this.In || value > this.In)
                {
                    p.label2.Content = "In";
                    return;
                }
                p.label2.Content = "A";

                initParasFromControls();
                initCurve();
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string arrowDirection = btn.Content.ToString();
            //Get relevant TextBox
            string boxName = "box" + btn.Name.Split('_')[0];

            // The name prefix before '_' picks the box, so "Tsd_Add" gives "boxTsd"; the button
            // Content is passed to Tools.GetNext as the direction.
            TextBox box = p.grid.FindName(boxName) as TextBox;
            switch (boxName)
            {
                case "boxIr":
                    // An empty Ir is stepped from 1.
                    if (box.Text == string.Empty)
                        box.Text = "1";
                    // A typed Ir in amperes is stepped as its multiple of In, as
                    // initParasFromControls reads it.
                    double ir = double.Parse(box.Text);
                    box.Text = Tools.GetNext(ir > 1 ? ir / In : ir, IrArray, arrowDirection).ToString();
                    break;
                case "boxTr":
                    // Tr is stepped over the TrArray of the current curve type.
                    box.Text = Tools.GetNext(double.Parse(box.Text), TrArray, arrowDirection).ToString();
                    break;
                case "boxIsd":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IsdArray, arrowDirection).ToString();
                    break;
                case "boxTsd":
                    string tsdText;
                    // OFF is mapped to -1 so GetNext can step through it, and a -1 result is shown
                    // as OFF again.
                    if (box.Text == "OFF")
                        tsdText = "-1";
                    else
                        tsdText = box.Text;
                    tsdText = Tools.GetNext(double.Parse(tsdText), TsdArray, arrowDirection).ToString();
                    box.Text = tsdText == "-1" ? "OFF" : tsdText;
                    break;
                case "boxI2t":
                    // ON and OFF are stepped as 1 and 0 over I2tArray.
                    box.Text = Tools.GetNext(box.Text == "ON" ? 1 : 0, I2tArray, arrowDirection).ToString() == "1" ? "ON" : "OFF";
                    break;
                case "boxIi":
                    string iiText;
                    if (box.Text == "OFF")
                        iiText = "-1";
                    else
                        iiText = box.Text;
                    iiText = Tools.GetNext(double.Parse(iiText), IiArray, arrowDirection).ToString();
                    // Above 15 the value is read as kA, the same threshold initCurve uses.
                    p.label4.Content = double.Parse(iiText) > 15 ? "kA" : "In";
                    box.Text = iiText == "-1" ? "OFF" : iiText;
                    break;
            }

            // All boxes are read back and the whole curve is rebuilt.
            initParasFromControls();
            initCurve();
        }

        void curveCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Example: choosing EIT takes row 2, whose fifth entry sets Tr to 20. Only curveType
            // and Tr change here; the other fields keep their values.
            curveType = p.curveCombox.SelectedIndex;
            TrArray = trList[curveType];
            p.boxTr.Text = TrArray[4].ToString();
            Tr = TrArray[4];
            initCurve();
        }
          
        public int IN
        {
            // The cast truncates toward zero.
            get { return (int)In;}
        }
       public DataFormat.CurveData Data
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
        

        public void RemovePanel(Brush brush)
        {
            // Deselects with the caller's brush; the ConnectionLine stroke is left unchanged.
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }

        
        //------------------Additional Function--------------\\

        public void InitParasFromXml()
        {
            // The file is looked up beside the program's base directory.
            string XmlFileAddress = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(XmlFileAddress);
            XmlNode root = xmlDoc.DocumentElement;
            XmlNodeList nodeList = root.ChildNodes;

            // Takes the first class5 element anywhere whose name child equals this.name. If there
            // is none, selectedNode is null and the next line throws.
            XmlNode selectedNode = root.SelectSingleNode("//class5[name='" + name + "']");

            // double.Parse uses the current culture.
            In = double.Parse(selectedNode["In"]["value"].InnerText);

            // Get Ir value and IrArray
            Ir = double.Parse(selectedNode["Ir"]["value"].InnerText);
            // Steps are '*'-separated, so "0.4*0.5*1" gives three entries.
            string[] strArray = selectedNode["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                IrArray[i] = double.Parse(strArray[i]);
            }

            // Get Tr value
            Tr = double.Parse(selectedNode["Tr"]["value"].InnerText);
            strArray = selectedNode["Tr"]["array"].InnerText.Split('*');

            // Get Isd value and IsdArray
            Isd = double.Parse(selectedNode["Isd"]["value"].InnerText);
            strArray = selectedNode["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                IsdArray[i] = double.Parse(strArray[i]);
            }

            // Get Tsd value and TsdArray
            Tsd = double.Parse(selectedNode["Tsd"]["value"].InnerText);
            strArray = selectedNode["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                TsdArray[i] = double.Parse(strArray[i]);
            }

            // Get I2t value and I2tArray
            I2t = double.Parse(selectedNode["I2t"]["value"].InnerText);
            strArray = selectedNode["I2t"]["array"].InnerText.Split('*');
            I2tArray = new double[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                I2tArray[i] = double.Parse(strArray[i]);
            }

            // Get Ii value and IiArray
            Ii = double.Parse(selectedNode["Ii"]["value"].InnerText);
            strArray = selectedNode["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                IiArray[i] = double.Parse(strArray[i]);
            }
        }
        public void BeSelected()  //Recalculate the curve coordination and -Refresh the curve-Add Panel
        {
            Tools.RemovePanel();
            data.CurrentStatus = DataFormat.Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            // The drawing is removed and drawn again after the selected stroke is set, and only
            // then is the panel added to the grid.
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }
        public void initCurve()
        {
            Point pointA = new Point();
            Point pointRD = new Point();

            // Converts to amperes. Example with In=1000: Ir 0.8 gives 800 A, Isd 5 gives 4000 A,
            // Ii 10 gives 10000 A, Ii 50 gives 50000 A, and an Ii of -1 (OFF) gives -1000, which
            // the Inst test below reads as OFF.
            Ir = Ir * In;
            Isd = Isd * Ir;
            Ii = Ii > 15 ? Ii * 1000 : Ii * In;

            PointCollection outPoints1 = new PointCollection();
            PointCollection outPoints2 = new PointCollection();
            PointCollection LTPoints1 = new PointCollection();
            PointCollection LTPoints2 = new PointCollection();

            // LTPoints process
            double logStep = Math.Log10(100000 / Ir) / 500;
            double DeltaI = Tools.getDelta(logStep, Ir);
            // The lower edge starts at 1.05×Ir and the upper edge at 1.3×Ir, both at 7200 s near
            // the top of the axis.
            LTPoints1.Add(new Point(1.05 * Ir, 7200));
            LTPoints2.Add(new Point(1.3 * Ir, 7200));
            LTPoints2.Add(new Point(1.3 * Ir, formula(curveType, 1, 0.9 * 1.3 * Ir, Ir, 1.1 * Tr)));
            for (double i = 1.05 * Ir; i < 100000; i += DeltaI)
            {
               
                DeltaI = Tools.getDelta(logStep, i);
                // The lower edge raises the current by 10% and cuts Tr by 10%, and the upper edge
                // does the reverse. Example for EIT with Tr=1 at i=2×Ir: lower 2.7/(2.2²−1)=0.703
                // s, upper 3.3/(1.8²−1)=1.473 s.
                double y = formula(curveType, 1, (1.1 * i), Ir, 0.9 * Tr);
                // Only times inside the plotted 0.01–10000 s range are kept.
                if (y > 0.01 && y < 10000)
                {
                    LTPoints1.Add(new Point(i, y));
                }

                y = formula(curveType, 1, 0.9 * i, Ir, 1.1 * Tr);
                if (y > 0.01 && y < 10000 && i > 1.3 * Ir)
                {
                    LTPoints2.Add(new Point(i, y));
                }
            }

            // STPoints process
            PointCollection STPoints1 = new PointCollection();
            PointCollection STPoints2 = new PointCollection();
            // The short-time section ends at 15×Ir.
            double maxPointOfX = 15 * Ir;
            if (Tsd != -1)
            {
                if (I2t == 1)
                {
                    // EIT2 (5) uses case 6 for the I2t ramp and is restored after the loop, so
                    // curveType is unchanged outside.
                    curveType = curveType == 5 ? 6 : curveType;
                    logStep = Math.Log10((maxPointOfX + 1) / Isd) / 500;
                    DeltaI = Tools.getDelta(logStep, Isd);
                    // The ramp is sampled from 0.9×Isd to 1.1×max and floored at 0.9×Tsd and
                    // 1.1×Tsd, so it never drops below the flat part.
                    for (double i = 0.9 * Isd; i <= 1.1 * maxPointOfX; i += DeltaI)
                    {
                        DeltaI = Tools.getDelta(logStep, i);
                        double y = formula(curveType, 0.1, 1.1 * i, Ir, 0.9 * Tr);
                        y = y < 0.9 * Tsd ? 0.9 * Tsd : y;

                        // The lower edge stops at 0.9×max and the upper edge starts at 1.1×Isd,
                        // the same ±10% tolerance.
                        if (i <= 0.9 * maxPointOfX)
                        {
                            STPoints1.Add(new Point(i, y));
                        }

                        y = formula(curveType, 0.1, 0.9 * i, Ir, 1.1 * Tr);
                        y = y < 1.1 * Tsd ? 1.1 * Tsd : y;

                        if (i >= 1.1 * Isd)
                        {
                            STPoints2.Add(new Point(i, y));
                        }
                    }
                    curveType = curveType == 6 ? 5 : curveType;
                }
                else
                {
                    // Without I2t, each edge starts with a corner at its tolerance.
                    STPoints1.Add(new Point(0.9 * Isd, 0.9 * Tsd));
                    STPoints2.Add(new Point(1.1 * Isd, 1.1 * Tsd));
                }

                STPoints1.Add(new Point(0.9 * maxPointOfX, 0.9 * Tsd));
                STPoints2.Add(new Point(1.1 * maxPointOfX, 1.1 * Tsd));

                STPoints1.Add(new Point(100000, 0.9 * Tsd));
                STPoints2.Add(new Point(100000, 1.1 * Tsd));
            }

            // Inst process
            PointCollection Inst1 = new PointCollection();
            PointCollection Inst2 = new PointCollection();
            // -In is the converted OFF value.
            if (Ii != -In)
            {
                // Capped at the right end of the axis.
                double maxIi = 1.15 * Ii > 100000 ? 100000 : 1.15 * Ii;

                // Index 1 of each Inst list is the bottom corner of the vertical drop, which the
                // merge below uses.
                Inst1.Add(new Point(0.85 * Ii, 7200));
                Inst2.Add(new Point(maxIi, 7200));

                Inst1.Add(new Point(0.85 * Ii, 0.05));
                Inst2.Add(new Point(maxIi, 0.1));

                Inst1.Add(new Point(100000, 0.05));
                Inst2.Add(new Point(100000, 0.1));
            }

            // Merge LT, ST and Inst points
            PointCollection LTSTPoints1 = new PointCollection();
            PointCollection LTSTPoints2 = new PointCollection();
            foreach (Point item in LTPoints1)
            {
                // Long-time points are kept only left of and above the first short-time point;
                // past it the short-time points take over.
                if (STPoints1.Count != 0 && !(item.X <= STPoints1[0].X && item.Y >= STPoints1[0].Y))
                {
                    continue;
                }
                LTSTPoints1.Add(item);
            }
            foreach (Point item in LTPoints2)
            {
                if (STPoints2.Count != 0 && !(item.X <= STPoints2[0].X && item.Y >= STPoints2[0].Y))
                {
                    continue;
                }
                LTSTPoints2.Add(item);
            }
            foreach (Point item in STPoints1)
            {
                LTSTPoints1.Add(item);
            }
            foreach (Point item in STPoints2)
            {
                LTSTPoints2.Add(item);
            }
            foreach (Point item in LTSTPoints1)
            {
                // Points are kept only strictly left of and above the bottom corner of the
                // instantaneous drop.
                if (Inst1.Count != 0 && !(item.X < Inst1[1].X && item.Y > Inst1[1].Y))
                {
                    continue;
                }
                outPoints1.Add(item);
            }
            foreach (Point item in LTSTPoints2)
            {
                if (Inst2.Count != 0 && !(item.X < Inst2[1].X && item.Y > Inst2[1].Y))
                {
                    continue;
                }
                outPoints2.Add(item);
            }
            foreach (Point item in Inst1)
            {
                // Y becomes the smaller of the last kept Y and the item's Y, so the drop starts
                // where the curve has reached. Example: last (x, 0.36) and Inst (0.85Ii, 7200)
                // give (0.85Ii, 0.36).
                double lastY = (outPoints1.Count != 0 && outPoints1[outPoints1.Count - 1].Y < item.Y) ? outPoints1[outPoints1.Count - 1].Y : item.Y;
                outPoints1.Add(new Point(item.X, lastY));
            }
            foreach (Point item in Inst2)
            {
                double lastY = (outPoints2.Count != 0 && outPoints2[outPoints2.Count - 1].Y < item.Y) ? outPoints2[outPoints2.Count - 1].Y : item.Y;
                outPoints2.Add(new Point(item.X, lastY));
            }
            // The upper edge is appended in reverse, so the outline runs right along the lower
            // edge and back along the upper edge as one band.
            for (int i = outPoints2.Count - 1; i >= 0; i--)
            {
                outPoints1.Add(outPoints2[i]);
            }
            // Equal neighbouring points are collapsed.
            for (int i = 0; i < outPoints1.Count - 1; i++)
            {
                if (outPoints1[i] == outPoints1[i + 1])
                {
                    outPoints1.RemoveAt(i + 1);
                }
            }

            //--------------------------Coordinate-----------------------\\
            double[] zuobiao = new double[4]{
                    50,
                    canvas.Height-20,  //y轴的位置
                   
                  (canvas.Width - 50)/5,   //x轴的值，跨越5个decade
                  (canvas.Height - 20)/6,  //y轴的值，跨越6个decade
                                        };

            //Canvert ACB Value into PIXEL based on the above coordinate
            for (int i = 0; i < outPoints1.Count; i++)
            {
                // x = 50 + log10(A)×(W−50)/5, so 1 A sits at x=50 and 100000 A at W. y = (H−20) −
                // (log10(s)+2)×(H−20)/6, so 0.01 s sits at the bottom and 10000 s at the top.
                // Example with W=550: 1000 A maps to x=350.
                Point p = outPoints1[i];

                double resultX = Math.Log10(p.X) * zuobiao[2] + zuobiao[0];
                double resultY = zuobiao[1] - (Math.Log10(p.Y) + 2) * zuobiao[3];

                outPoints1[i] = new Point(resultX, resultY);
            }

            //Convert Isd and In
            Isd = Isd / Ir;
            Ir = Ir / In;
            Ii = Ii / In > 15 ? Ii / 1000 : Ii / In;


            // rand.Next(1,3) picks index 1 or 2. pointA is shifted 30–99 px left or right and
            // 10–79 px down, and the connection line runs from the curve to it.
            pointRD = outPoints1[rand.Next(1, 3)];
            pointA = new Point(pointRD.X +(rand.Next(30,100)*((rand.Next()%2==0) ? 1:-1)), pointRD.Y + rand.Next(10,80));

            PointCollection points = outPoints1;
            PolyLineSegment segment = new PolyLineSegment(points, true);
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.StartPoint = points[0];
            figure.Segments.Add(segment);
            geometry.Figures.Add(figure);
            data.MainCurve.Data = geometry;

            data.ConnectionLine.X1 = pointRD.X;
            data.ConnectionLine.Y1 = pointRD.Y;
            data.ConnectionLine.X2 = pointA.X;
            data.ConnectionLine.Y2 = pointA.Y;
        }
        public IMeta Save()
        {
            // Box text is stored as shown, with OFF and ON kept as words; Alias uses aliasOrg so
            // the constructor can rebuild the short alias.
            ACB_BWMeta meta = new ACB_BWMeta();
            meta.Type = "ACB_BW";
            meta.Name = name;
            meta.Alias = aliasOrg;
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
        public void Set(IMeta meta)
        {
            // The cast throws for any other IMeta type.
            ACB_BWMeta tempMeta = (ACB_BWMeta)meta;

            p.boxIn.Text = tempMeta.In;
            p.boxIr.Text = tempMeta.Ir;
            p.boxIsd.Text = tempMeta.Isd;
            p.boxTsd.Text = tempMeta.Tsd;
            p.boxI2t.Text = tempMeta.I2t;
            p.boxIi.Text = tempMeta.Ii;
            // The combo is set before boxTr because a changed index fires
            // curveCombox_SelectionChanged, which overwrites boxTr with the default Tr. The final
            // reread and redraw then use every restored value.
            p.curveCombox.SelectedIndex = tempMeta.CurveType;
            p.boxTr.Text = tempMeta.Tr;
            data.CurrentStatus = tempMeta.CurrentStatus;

            initParasFromControls();
            initCurve();

            // Selection is restored after the redraw.
            if (tempMeta.CurrentStatus == Status.Selected)
                BeSelected();
        }

        /// <summary>
        /// Reads Ir, Isd and Ii as the multiples initCurve leaves behind.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            // Ii above 15 is in kA, as initCurve reads it; -1 is OFF.
            string text = string.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}s, Curve={8}, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}",
                        this.alias, this.In, this.Ir, this.Tr, this.Isd, this.Tsd, (this.I2t == 1)?"ON":"OFF",
                        this.Ii == -1 ? "OFF" : this.Ii + (this.Ii > 15 ? "kA" : "In"), p.curveCombox.SelectedValue);
            // The culture comes from MLang.MLanguage.CurrentLang; the text is Arial, size 18,
            // black.
            return new FormattedText(text, CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang), System.Windows.FlowDirection.LeftToRight,
                                        new Typeface("Arial"), 18,Brushes.Black);
        }
        //------------------Private Function--------------\\
        double formula(int type, double k, double I, double Ir, double Tr)
        {
            // A type outside 0 to 6 returns 0, which the long-time range test drops.
            double result = 0;
            switch (type)
            {
                case 0:
                    result = k * 0.01396 * Tr / (Math.Pow(I / Ir, 0.02) - 1);
                    break;
                case 1:
                    result = k * Tr / (I / Ir - 1);
                    break;
                case 2:
                    result = k * 3 * Tr / (Math.Pow(I / Ir, 2) - 1);
                    break;
                case 3:
                    result = k * 2.95 * Tr * Math.Log(Math.Pow(I / Ir, 2) / (Math.Pow(I / Ir, 2) - 1.15));
                    break;
                case 4:
                    result = k * 15 * Tr / (Math.Pow(I / Ir, 4) - 1);
                    break;
                case 5:
                    // Plain inverse square with no −1, so the result stays finite at I=Ir.
                    result = k * 2.25 * Tr / (Math.Pow(I / Ir, 2));
                    break;
                case 6:
                    result = Tsd * Math.Pow((8* Ir/I),2);
                    break;
            }

            return result;
        }
        /// <summary>
        /// An empty Ir is written back as "1". An Ir above 1 is read as amperes, so 800 with
        /// In=1000 becomes 0.8, while values up to 1 are taken as multiples. Boxes other than
        /// OFF/ON must parse or double.Parse throws.
        /// </summary>
        private void initParasFromControls()
        {
            p.boxIr.Text = p.boxIr.Text == string.Empty ? "1" : p.boxIr.Text;
            Ir = double.Parse(p.boxIr.Text);            
            Ir = Ir > 1 ? Ir / In : Ir;

            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = p.boxTsd.Text == "OFF" ? -1 : double.Parse(p.boxTsd.Text);
            I2t = p.boxI2t.Text == "ON" ? 1 : 0;
            Ii = p.boxIi.Text == "OFF" ? -1 : double.Parse(p.boxIi.Text);
            curveType = p.curveCombox.SelectedIndex;
        }
    }
}
