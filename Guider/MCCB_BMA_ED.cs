/*
 * Models one circuit-breaker trip curve on a WPF canvas, along with the parameter panel that edits
 * it. Settings and their allowed steps are read from curveName.XML and copied into the panel's
 * text boxes. They change only through the +/- buttons, whose handler parses the boxes back into
 * fields and calls initCurve to rebuild the drawn band. initCurve builds a lower and an upper edge
 * from long-time, short-time and instantaneous sections on log-log axes, then joins them into one
 * closed outline. Clicking the curve toggles selection, which shows or hides the panel in the
 * grid; Save and Set move the panel's text through the serializable meta struct.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace Guider
{
    class MCCB_BMA_ED : ICurve
    {
        /// <summary>
        /// Used only to place the connection line at a random outline point and offset on each
        /// redraw.
        /// </summary>
        private Random rand = new Random();
        private Canvas canvas;
        private Grid grid;

        /// <summary>
        /// Kept for Save, which stores this value rather than alias.
        /// </summary>
        private string aliasOrg;
        /// <summary>
        /// Ir and Ii are multiples of In and Isd is a multiple of Ir, except inside initCurve where
        /// they briefly hold amperes; a Tsd or Ii of -1 means OFF, and I2t is 1 for ON and 0 for
        /// OFF.
        /// </summary>
        private double In, Ir, Tr, Isd, Tsd, I2t, Ii;
        /// <summary>
        /// Allowed steps for each setting as read from the XML; a -1 step in TsdArray or IiArray is
        /// shown as OFF, and TsdArray is replaced when I2t is toggled on a "/E" device of 400 A or
        /// more.
        /// </summary>
        private double[] IrArray, TrArray, IsdArray, TsdArray, I2tArray, IiArray;
        /// <summary>
        /// Its text boxes hold the current settings; initParasFromControls reads them back into the
        /// fields.
        /// </summary>
        private Params_Panel p;
        private String name, alias;
        private DataFormat.CurveData data;

        private StackPanel panel;

        public MCCB_BMA_ED(String name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            this.alias = alias;
            this.grid = grid;
            // Must run before initPanel, which copies the loaded values into the text boxes.
            InitParasFromXml();
            panel = initPanel();
            // Created before initCurve, which writes its geometry into data.MainCurve and
            // data.ConnectionLine; the geometry is built before Draw puts it on the canvas.
            data = new DataFormat.CurveData(name, alias, this.canvas);

            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();
        }

        void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Deleting detaches this curve's panel and drawing, then asks Tools to drop the
            // instance.
            Remove();
            Tools.RemoveCurve(this);
        }

        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }

        //the behavior of mouse click on the curve
        private void MainCurve_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A common curve becomes selected through BeSelected; a selected one goes back to the
            // common brushes and loses its panel; other states ignore the click.
            switch (data.CurrentStatus)
            {
                case DataFormat.Status.Common:
                    {
                        BeSelected();
                        break;
                    }
                case DataFormat.Status.Selected:
                    {
                        data.CurrentStatus = DataFormat.Status.Common;
                        data.MainCurve.Stroke = data.commonBrush;
                        data.ConnectionLine.Stroke = data.lineBrush;
                        grid.Children.Remove(panel);
                        break;
                    }
                default:
                    break;
            }
        }

        //initiate the panel which contains the main parameters and buttons
        private StackPanel initPanel()
        {
            StackPanel panel = new StackPanel();
            // Places the panel in row 1, columns 3 to 6 of the host grid, sized to the
            // Params_Panel it wraps.
            Grid.SetRow(panel, 1);
            Grid.SetColumn(panel, 3);
            Grid.SetColumnSpan(panel, 4);
            p = new Params_Panel();
            panel.Children.Add(p);
            panel.Height = p.Height;
            panel.Width = p.Width;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            panel.Margin = new Thickness(5, 5, 0, 0);
            p.boxIn.Text = In+"";
            p.boxIr.Text = Ir+"";
            p.boxTr.Text = Tr+"";
            p.boxIsd.Text = Isd+"";
            // The fields hold -1 for OFF and 1 for I2t ON, so they are turned into the labels that
            // Button_Click and initParasFromControls expect.
            p.boxTsd.Text = (Tsd == -1) ? "OFF" : Tsd + "";
            p.boxI2t.Text = (I2t == 1) ? "ON" : "OFF";
            p.boxIi.Text = (Ii == -1) ? "OFF" : Ii + "";
            p.boxId.Text = alias;
            
            // All twelve +/- buttons share Button_Click, which finds its target box from the
            // button name.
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
            return panel;
        }

        //the RoutedEventHandler for every buttons
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button clicked = sender as Button;
            string op = clicked.Content.ToString();  //+ or -
            // A button named "Isd_Reduce" maps to the text box "boxIsd", looked up in the panel's
            // grid; the button's Content gives the op passed to Tools.GetNext.
            string textBoxName = "box" + clicked.Name.Split('_')[0];
            TextBox box = p.grid.FindName(textBoxName) as TextBox;
            String setting;
            switch(textBoxName)
            {
                case "boxIr":
                    // Every case ends with goto default so the new text is parsed back into the
                    // fields and the curve is rebuilt.
                    box.Text = Tools.GetNext(Double.Parse(box.Text), IrArray, op) + "";
                    goto default;
                case "boxTr":
                    box.Text = Tools.GetNext(Double.Parse(box.Text), TrArray, op) + "";
                    // A Tr of 5 or 10 forces I2t OFF and locks its buttons; any other Tr unlocks
                    // them, unless Tsd is OFF.
                    p.boxI2t.Text = (box.Text == "10" || box.Text == "5") ? "OFF" : p.boxI2t.Text;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (box.Text == "10" || box.Text == "5" || p.boxTsd.Text == "OFF") ? false : true;
                    goto default;
                case "boxIsd":
                    box.Text = Tools.GetNext(Double.Parse(box.Text), IsdArray,op) +"";
                    goto default;
                case "boxTsd":
                    // OFF is turned into -1 so it can be stepped through TsdArray like any number,
                    // and a -1 result is shown as OFF again.
                    setting = box.Text == "OFF" ? "-1" : box.Text;
                    setting =  Tools.GetNext(Double.Parse(setting), TsdArray, op) + "";
                    box.Text = (setting == "-1") ? "OFF" : setting;
                    // With Tsd OFF there is no short-time band, so the Isd and I2t controls are
                    // disabled; the I2t buttons also stay locked while Tr is 5 or 10.
                    p.boxIsd.IsEnabled = p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled = p.boxI2t.IsEnabled = (setting== "-1") ? false : true;
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = (setting == "-1" || p.boxTr.Text == "10" || p.boxTr.Text == "5") ? false : true;
                    goto default;
                case "boxI2t":
                    // ON/OFF is mapped to 1/0 for stepping through I2tArray; a result of "1" is
                    // shown as ON, anything else as OFF.
                    box.Text = Tools.GetNext(Double.Parse(box.Text == "ON" ? "1" : "0"), I2tArray, op) + "" == "1" ? "ON" : "OFF";
                    // For an alias ending in "/E" with In of at least 400, I2t ON drops the 0 step
                    // from TsdArray and moves a Tsd of 0 up to 0.1; I2t OFF restores the 0 step.
                    if (alias.EndsWith("/E") && In >=400)
                    {
                        if (box.Text == "ON")
                        {
                            TsdArray = new double[]{0.1,0.2,0.3,0.4,-1};
                            if (p.boxTsd.Text=="0")
                            {
                                p.boxTsd.Text = "0.1";
                            }
                        }
                        else
                        {
                            TsdArray = new double[]{0,0.1,0.2,0.3,0.4,-1};
                        }
                    }
                    goto default;
                case "boxIi":
                    // Same OFF-as-minus-one mapping as Tsd; with Ii OFF the box itself is
                    // disabled.
                    setting = box.Text == "OFF" ? "-1" : box.Text;
                    setting = Tools.GetNext(Double.Parse(setting), IiArray, op)+"";
                    p.boxIi.IsEnabled = (setting == "-1") ? false : true;
                    box.Text = (setting == "-1") ? "OFF" : setting; ;
                    goto default;
                default:
                    {
                        // Reads every box back into the fields before initCurve, which expects Ir,
                        // Isd and Ii as multiples, not amperes.
                        initParasFromControls();
                        initCurve();
                        break;
                    }
            }


        }

        #region methods

        public int IN
        {
            // Truncates In to a whole number.
            get { return (int)In; }
        }
        public DataFormat.CurveData Data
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
        /// Deselects without touching the connection line brush; the caller picks the curve's
        /// stroke.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }
        //load the ranges and default parameters form xml file
        public void InitParasFromXml()
        {
            // Resolved against the application's base directory, so the XML must sit beside the
            // executable.
            string curveTypeXmlPath = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument doc = new XmlDocument();
            doc.Load(curveTypeXmlPath);
            XmlNode root = doc.DocumentElement;
            XmlNodeList curveList = root.ChildNodes;
            // Finds the class5 element whose name child equals this curve's name; if none matches,
            // node is null and the next line throws NullReferenceException.
            XmlNode node = root.SelectSingleNode("//class5[name='" + name + "']");
            // Each setting element has a value child with the default and an array child with the
            // allowed steps separated by '*', so "0.4*0.5*0.6" gives three steps.
            In = Double.Parse(node["In"]["value"].InnerText);

            Ir = Double.Parse(node["Ir"]["value"].InnerText);
            string[] steps = node["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                IrArray[i] = Double.Parse(steps[i]);
            }

            Tr = Double.Parse(node["Tr"]["value"].InnerText);
            steps = node["Tr"]["array"].InnerText.Split('*');
            TrArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                TrArray[i] = Double.Parse(steps[i]);
            }

            Isd = Double.Parse(node["Isd"]["value"].InnerText);
            steps = node["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                IsdArray[i] = Double.Parse(steps[i]);
            }

            Tsd = Double.Parse(node["Tsd"]["value"].InnerText);
            steps = node["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                TsdArray[i] = Double.Parse(steps[i]);
            }

            I2t = Double.Parse(node["I2t"]["value"].InnerText);
            steps = node["I2t"]["array"].InnerText.Split('*');
            I2tArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                I2tArray[i] = Double.Parse(steps[i]);
            }

            Ii = Double.Parse(node["Ii"]["value"].InnerText);
            steps = node["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                IiArray[i] = Double.Parse(steps[i]);
            }
        }
        //change the personality of the curve when it's been selected
        public void BeSelected()
        {
            // Called first so that another curve's panel is taken down before this one is shown.
            Tools.RemovePanel();
            data.CurrentStatus = DataFormat.Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;


            // Removes and redraws the curve's visuals after the brush change, then adds this panel
            // to the grid.
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        public void initCurve()
        {
            PointCollection curve = new PointCollection();
            Point connectionStart = new Point();
            Point connectionEnd = new Point();
            // From here until the divisions near the end, Ir, Isd and Ii hold amperes: with
            // In=100, Ir=0.8, Isd=10 and Ii=10 they become 80, 800 and 1000 A, while an Ii of -1
            // (OFF) becomes -In.
            Ir = Ir * In;
            Isd = Isd * Ir;
            Ii = Ii * In;
            PointCollection lowerEdge = new PointCollection();
            PointCollection upperEdge = new PointCollection();
            PointCollection longRange1 = new PointCollection();
            PointCollection longRange2 = new PointCollection();
            // logStep splits the decades from Ir up to 100000 A into 500 parts and is passed to
            // Tools.getDelta to size each step dx; the loop runs until i reaches 100000 A.
            double logStep = Math.Log10(100000 / Ir) / 500;
            double dx = Tools.getDelta(logStep, Ir);

            // Both long-time edges start at the 7200 s ceiling, the lower one at 1.05*Ir and the
            // upper one at 1.3*Ir.
            longRange1.Add(new Point(1.05 * Ir, 7200));
            longRange2.Add(new Point(1.3 * Ir, 7200));

            // The upper edge uses 1.2*Tr at 0.9 times the current, and the lower edge uses 0.8*Tr
            // at 1.1 times the current, so the lower edge trips earlier; every time is capped at
            // 7200 s.
            double time = longFunction(Ir, 1.2 * Tr, 0.9 * 1.3 * Ir);
            time = time > 7200 ? 7200 : time;
            longRange2.Add(new Point(1.3 * Ir, time));
            for (double i = 1.05 * Ir; i < 100000; i += dx)
            {
                dx = Tools.getDelta(logStep, i);
                time =longFunction(Ir, 0.8 * Tr, 1.1 * i);
                time = time > 7200 ? 7200 : time;
                longRange1.Add(new Point(i, time));

                if (i > 1.3 * Ir)
                {
                    time = longFunction(Ir, 1.2 * Tr, 0.9 * i);
                    time = time > 7200 ? 7200 : time;
                    longRange2.Add(new Point(i, time));

                }
            }
            PointCollection shortRange1 = new PointCollection();
            PointCollection shortRange2 = new PointCollection();
            double t1,t2;
            // The short-time section is built only when Tsd is not OFF (-1); a Tsd of 0 uses a
            // fixed 0.05 to 0.1 s band, otherwise the band is 0.8 to 1.2 times Tsd.
            if (Tsd != -1)
            {
                t1 = (Tsd == 0) ? 0.05 : 0.8 * Tsd;
                t2 = (Tsd == 0) ? 0.1 : 1.2 * Tsd;
                // With I2t ON both edges follow shortFunction, starting at 0.85*Isd (lower) and
                // 1.15*Isd (upper) and ending before 8.5*Ir and 11.5*Ir; with I2t OFF each edge
                // starts with a single point at that current.
                if (I2t == 1)
                {
                    logStep = Math.Log10(11.5 * Ir / Isd) / 200;
                    dx = Tools.getDelta(logStep, Isd);
                    for (double i = 0.85 * Isd; i < 11.5 * Ir; i += dx)
                    {
                        dx = Tools.getDelta(logStep, i);
                        time = shortFunction(Ir, 0.8 * Tsd, 1.15 * i);
                        if (i < 8.5 * Ir)
                        {
                            shortRange1.Add(new Point(i, time));
                        }
                        if (i > 1.15 * Isd)
                        {
                            time = shortFunction(Ir, 1.2 * Tsd, 0.85 * i);
                            shortRange2.Add(new Point(i, time));
                        }
                    }
                }
                else
                {
                    shortRange1.Add(new Point(0.85 * Isd, t1));
                    shortRange2.Add(new Point(1.15 * Isd, t2));                    
                }
                // Each edge then runs flat at t1 or t2 out to the 100000 A limit.
                shortRange1.Add(new Point(8.5 * Ir, t1));
                shortRange2.Add(new Point(11.5 * Ir, t2));


                shortRange1.Add(new Point(100000, t1));
                shortRange2.Add(new Point(100000, t2));   

            }

            PointCollection instantRange1 = new PointCollection();
            PointCollection instantRange2 = new PointCollection();
            // Ii OFF was stored as -1, so after scaling by In it equals -In; only an active Ii
            // adds the instantaneous section.
            if (Ii != -In)
            {
                double upperIi;
                // The upper instantaneous current is capped at the 100000 A plot limit.
                if (1.15 * Ii > 100000)
                {
                    upperIi = 100000;
                }
                else
                {
                    upperIi = 1.15 * Ii;
                }    
                // Each instantaneous edge drops vertically from 7200 s at 0.85*Ii or the upper
                // current down to 0.05 or 0.1 s, then runs flat to 100000 A.
                instantRange1.Add(new Point(0.85 * Ii, 7200));
                instantRange2.Add(new Point(upperIi, 7200));

                instantRange1.Add(new Point(0.85 * Ii, 0.05));
                instantRange2.Add(new Point(upperIi, 0.1));
               
                instantRange1.Add(new Point(100000, 0.05));
                instantRange2.Add(new Point(100000, 0.1));

            }

            PointCollection Range1 = new PointCollection();
            PointCollection Range2 = new PointCollection();
            // Long-time points are kept only up to the first short-time point's current, and
            // short-time points are then appended with their time capped at the last point, so an
            // edge never steps upward.
            foreach (Point p in longRange1)
            {
                if(shortRange1.Count!=0 && p.X>shortRange1[0].X)
                {
                    continue;
                }
                Range1.Add(p);
            }
            foreach (Point p in longRange2)
            {
                if (shortRange2.Count != 0 && p.X > shortRange2[0].X)
                {
                    continue;
                }
                Range2.Add(p);
            }
            foreach (Point p in shortRange1)
            {
                double t = (Range1[Range1.Count-1].Y < p.Y) ? Range1[Range1.Count-1].Y : p.Y;
                Range1.Add(new Point(p.X,t));
            }
            foreach (Point p in shortRange2)
            {
                double t = (Range2[Range2.Count-1].Y < p.Y) ? Range2[Range2.Count-1].Y : p.Y;
                Range2.Add(new Point(p.X, t));
            }
            // Merges in the instantaneous section the same way: index 1 is the bottom of its
            // vertical drop, so points at or beyond that current, or below that time, are dropped
            // before its points are appended with the same cap.
            foreach (Point p in Range1)
            {
                if(instantRange1.Count!=0 && (p.X>=instantRange1[1].X || p.Y < instantRange1[1].Y))
                {
                    continue;
                }
                lowerEdge.Add(p);
            }
            foreach (Point p in Range2)
            {
                if (instantRange2.Count != 0 && (p.X >= instantRange2[1].X || p.Y < instantRange2[1].Y))
                {
                    continue;
                }
                upperEdge.Add(p);
            }
            foreach (Point p in instantRange1)
            {
                double t = (lowerEdge.Count != 0 && lowerEdge[lowerEdge.Count - 1].Y < p.Y) ? lowerEdge[lowerEdge.Count - 1].Y : p.Y;
                lowerEdge.Add(new Point(p.X,t));
            }
            foreach (Point p in instantRange2)
            {
                double t = (upperEdge.Count!=0 && upperEdge[upperEdge.Count - 1].Y < p.Y) ? upperEdge[upperEdge.Count - 1].Y : p.Y;
                upperEdge.Add(new Point(p.X,t));
            }
            // The upper edge is appended in reverse, so lowerEdge becomes one closed outline
            // around the band.
            for(int i=upperEdge.Count-1; i>=0;i--)
            {
                lowerEdge.Add(upperEdge[i]);
            }
            // Maps current from 1 to 100000 A over five decades from x=50 to the canvas width, and
            // time from 0.01 to 10000 s over six decades from y=Height-20 up to 0; 0.01 s lands on
            // Height-20, and 100 s lands 4/6 of that height higher.
            double[] zoom = new double[] { 50, canvas.Height-20, (canvas.Width - 50) / 5, (canvas.Height-20) / 6 };
            for(int i=0; i<lowerEdge.Count; i++)
            {
                Point p = lowerEdge[i];
                double x = Math.Log10(p.X) * zoom[2] + zoom[0];
                double y = zoom[1] - (Math.Log10(p.Y) + 2) * zoom[3];
                lowerEdge[i] = new Point(x, y);
            }
            // Restores Ir, Isd and Ii to multiples; Isd is divided first, while Ir still holds
            // amperes.
            Isd /= Ir;
            Ir /= In;
            Ii /= In;
            // Picks an outline point at index 10 to 29, so the outline needs at least 30 points;
            // the line ends 30 to 99 px left or right and 10 to 79 px lower.
            connectionStart = lowerEdge[rand.Next(10, 30)];
            connectionEnd = new Point(connectionStart.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), connectionStart.Y+rand.Next(10,80));
            curve = lowerEdge;
            PolyLineSegment segment = new PolyLineSegment(curve, true);
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.StartPoint = curve[0];
            figure.Segments.Add(segment);
            geometry.Figures.Add(figure);
            data.MainCurve.Data = geometry;
            data.ConnectionLine.X1 = connectionStart.X;
            data.ConnectionLine.Y1 = connectionStart.Y;
            data.ConnectionLine.X2 = connectionEnd.X;
            data.ConnectionLine.Y2 = connectionEnd.Y;
        }

        public IMeta Save()
        {
            // Stores the text as shown in the boxes, so OFF and ON are saved as words, together
            // with the original alias and the selection state.
            MCCB_BMA_EDMeta meta = new MCCB_BMA_EDMeta();
            meta.Type = "MCCB_BMA_ED";
            meta.Name = name;
            meta.Alias = aliasOrg;
            meta.In = p.boxIn.Text;
            meta.Ir = p.boxIr.Text;
            meta.Tr = p.boxTr.Text;
            meta.Isd = p.boxIsd.Text;
            meta.Tsd = p.boxTsd.Text;
            meta.I2t = p.boxI2t.Text;
            meta.Ii = p.boxIi.Text;
            meta.CurrentStatus = data.CurrentStatus;
            return meta;
        }

        public void Set(IMeta meta)
        {
            // Throws InvalidCastException if meta is not an MCCB_BMA_EDMeta.
            MCCB_BMA_EDMeta thisMeta = (MCCB_BMA_EDMeta)meta;
            // In is written to its box but not parsed back by initParasFromControls, so the field
            // keeps its XML value.
            p.boxIn.Text = thisMeta.In;
            p.boxIr.Text = thisMeta.Ir;
            p.boxTr.Text = thisMeta.Tr;
            p.boxIsd.Text = thisMeta.Isd;
            p.boxTsd.Text = thisMeta.Tsd;
            p.boxI2t.Text = thisMeta.I2t;
            p.boxIi.Text = thisMeta.Ii;
            data.CurrentStatus = thisMeta.CurrentStatus;
            initParasFromControls();
            initCurve();
            // Re-selects after the redraw so a curve saved as selected shows its panel again.
            if (thisMeta.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
        }


        public FormattedText GetFormattedParas()
        {

            // The alias is left-aligned in 18 characters, and the values come from the fields,
            // with I2t shown as ON or OFF.
            string text = String.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}s, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}In",
                alias, In, Ir, Tr, Isd, Tsd, (I2t == 1) ? "ON" : "OFF", Ii);

            return new FormattedText(text,
            System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
            System.Windows.FlowDirection.LeftToRight,
            new Typeface("Arial"),
            18,
            Brushes.Black);
        }

        #endregion 

        #region private methods
        private double longFunction(double Ir, double Tr, double i)
        {
            // At twice Ir the result is exactly Tr: 3*Ir^2*Tr/(4*Ir^2-Ir^2) = Tr. Below Ir the
            // value is negative, and it is raised to 0.01, like any result under 0.01 s, which is
            // the bottom of the plot.
            double result = 3 * Math.Pow(Ir,2) * Tr / (Math.Pow(i, 2) - Math.Pow(Ir, 2));
            return (result < 0.01) ? 0.01 : result;
        }
        private double shortFunction(double Ir, double Tsd, double i)
        {
            // Follows a constant I²t through Tsd at ten times Ir: with i=10*Ir it returns Tsd, and
            // doubling i divides the time by four.
            return Math.Pow(10 * Ir, 2) * Tsd / Math.Pow(i, 2);
        }
        

        private void initParasFromControls()
        {
            // OFF maps to -1 for Tsd and Ii, and ON maps to 1 for I2t, mirroring the labels set in
            // initPanel and Button_Click; In is not read here.
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = (p.boxTsd.Text == "OFF") ? -1 : double.Parse(p.boxTsd.Text);
            I2t = (p.boxI2t.Text == "ON") ? 1 : 0;
            Ii = (p.boxIi.Text == "OFF") ? -1 : double.Parse(p.boxIi.Text);
        }
        #endregion 
        
    }
    

    //meta-data for serialize and deserialize
    //all parameters are displayed in UI
    [Serializable]
    struct MCCB_BMA_EDMeta : IMeta
    {
        public String Type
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
        /// <summary>
        /// Each field holds the box text as displayed, including ON and OFF, and Set writes it back
        /// unchanged.
        /// </summary>
        public string In;
        public string Ir;
        public string Tr;
        public string Isd;
        public string Tsd;
        public string I2t;
        public string Ii;
        public DataFormat.Status CurrentStatus;
    }
}
