/*
 * Builds and maintains one circuit-breaker trip-time curve on a shared WPF canvas, drawn as a
 * closed band between a lower and an upper time-current edge. The constructor loads the rated
 * current and the allowed settings for each parameter from curveName.XML, builds a settings panel,
 * creates the CurveData visuals and draws them. Clicking the curve toggles between the common and
 * selected states; the selected state places the settings panel in the shared grid. Each panel
 * button steps one setting, re-reads the boxes and redraws through initCurve. Save and Set carry
 * the box texts and the selection state to and from an MCCB_BMA_EMMeta.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Windows.Input;

namespace Guider
{
    internal class MCCB_BMA_EM : ICurve
    {
        /// <summary>
        /// Used only to place the label connection line at a random point and offset, so redraws
        /// move it.
        /// </summary>
        private Random rand = new Random();
        private Canvas canvas;//系统绘图区对象
        private Grid grid;//系统grid区

        /// <summary>
        /// Save writes this value, not the alias field.
        /// </summary>
        private string aliasOrg;//保存别称的原始值
        //参数
        private double In;
        /// <summary>
        /// Between calls these hold multiples: Ir of In, Isd of Ir, Ii of In. Only inside initCurve
        /// are they in amperes. A Tsd or Ii of -1 means the stage is OFF.
        /// </summary>
        private double Ir;
        private double Tr;
        private double Isd;
        private double Tsd;
        private double Ii;

        /// <summary>
        /// Allowed steps for each setting, read from the XML; Button_Click moves a box value along
        /// these with Tools.GetNext.
        /// </summary>
        private double[] IrArray;
        private double[] TrArray;
        /// <summary>
        /// Four fixed values; initCurve picks one with the index (int)Tr/10.
        /// </summary>
        private double[] TrRealArray;
        private double[] IsdArray;
        private double[] TsdArray;
        private double[] IiArray;

        /// <summary>
        /// Holds the text boxes that Save, Set and initParasFromControls use as the source of the
        /// settings.
        /// </summary>
        private MCCB_BMA_EMPanel p;

        private string name;
        private string alias;
        private DataFormat.CurveData data;
        private StackPanel panel;//改曲线的参数设置窗体

        /// <summary>
        /// The order matters: the XML must fill the fields before initPanel copies them into the
        /// boxes. CurveData must exist before initCurve writes its geometry.
        /// </summary>
        public MCCB_BMA_EM(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;

            aliasOrg = alias;
            this.alias = alias;

            this.grid = grid;

            InitParasFromXml();
            panel = initPanel();
            data = new DataFormat.CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += new RoutedEventHandler(DelButton_Click);
            initCurve();
            data.Draw();
        }

        /// <summary>
        /// Clears this curve's own visuals and panel first, then hands the curve to
        /// Tools.RemoveCurve.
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
        /// Acts as a toggle. A common curve becomes selected. A selected one returns to the common
        /// brushes and loses its panel. Any other status is ignored.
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
        /// Places the panel in grid row 1, column 3, spanning 4 columns, and sizes it to the
        /// MCCB_BMA_EMPanel it wraps. The panel is not added to the grid here; BeSelected adds it.
        /// </summary>
        StackPanel initPanel()
        {
            StackPanel stackPanel = new StackPanel();
            Grid.SetRow(stackPanel, 1);
            Grid.SetColumn(stackPanel, 3);
            Grid.SetColumnSpan(stackPanel, 4);
            p = new MCCB_BMA_EMPanel();
            stackPanel.Children.Add(p);
            stackPanel.Height = p.Height;
            stackPanel.Width = p.Width;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            stackPanel.VerticalAlignment = VerticalAlignment.Top;
            stackPanel.Margin = new Thickness(5, 5, 0, 0);

            p.boxIn.Text = In.ToString();
            p.boxIr.Text = Ir.ToString();
            p.boxTr.Text = Tr.ToString();
            p.boxIsd.Text = Isd.ToString();
            // The -1 sentinel is shown as "OFF". Button_Click and initParasFromControls turn it
            // back into -1.
            p.boxTsd.Text = Tsd == -1 ? "OFF" : Tsd.ToString();
            p.boxIi.Text = Ii == -1 ? "OFF" : Ii.ToString();
            p.boxId.Text = alias;

            // Every step button shares one handler, which finds its box from the button's name.
            p.Ir_Add.Click += Button_Click;
            p.Ir_Reduce.Click += Button_Click;
            p.Tr_Add.Click += Button_Click;
            p.Tr_Reduce.Click += Button_Click;
            p.Isd_Add.Click += Button_Click;
            p.Isd_Reduce.Click += Button_Click;
            p.Tsd_Add.Click += Button_Click;
            p.Tsd_Reduce.Click += Button_Click;
            p.Ii_Add.Click += Button_Click;
            p.Ii_Reduce.Click += Button_Click;

            return stackPanel;
        }

        /// <summary>
        /// The box is found from the button name's prefix: for example "Tsd_Add" gives "boxTsd".
        /// The button's caption is passed to Tools.GetNext as the step direction.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string op = btn.Content.ToString();
            string id = "box" + btn.Name.Split('_')[0];
            TextBox tb = p.grid.FindName(id) as TextBox;
            switch (id)
            {
                case "boxIr":
                    tb.Text = Tools.GetNext(double.Parse(tb.Text), IrArray, op).ToString();
                    break;
                case "boxTr":
                    tb.Text = Tools.GetNext(double.Parse(tb.Text), TrArray, op).ToString();
                    break;
                case "boxIsd":
                    tb.Text = Tools.GetNext(double.Parse(tb.Text), IsdArray, op).ToString();
                    break;
                case "boxTsd":
                    // "OFF" is parsed as -1 so the sentinel can take part in the step list. A -1
                    // result is shown as "OFF" again.
                    string next = Tools.GetNext(double.Parse(tb.Text == "OFF" ? "-1" : tb.Text), TsdArray, op).ToString();
                    tb.Text = next == "-1" ? "OFF" : next;
                    // When Tsd is OFF, the Isd box and its two buttons are disabled. Stepping Tsd
                    // back to a value enables them again.
                    p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled = p.boxIsd.IsEnabled = next != "-1";
                    break;
                case "boxIi":
                    tb.Text = Tools.GetNext(double.Parse(tb.Text == "OFF" ? "-1" : tb.Text), IiArray, op).ToString();
                    // The check runs while the text is still "-1", before it is replaced with
                    // "OFF". The box is disabled only when Ii becomes OFF.
                    p.boxIi.IsEnabled = tb.Text != "-1";
                    tb.Text = tb.Text == "-1" ? "OFF" : tb.Text;
                    break;
                default:
                    break;
            }

            // The boxes are re-read first, so initCurve draws the new setting. In is not re-read
            // here.
            initParasFromControls();
            initCurve();
        }

        #region ICurve 成员
        /// <summary>
        /// Truncates the rated current toward zero.
        /// </summary>
        public int IN
        {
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

        public string Name
        {
            get { return name; }
        }

        public string Alias
        {
            get { return alias; }
        }

        /// <summary>
        /// Deselects without touching the connection line stroke. The caller chooses the main curve
        /// brush.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = DataFormat.Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Expects a class5 element whose name child equals this curve's name. If none matches,
        /// curNode is null and the first lookup throws. Each array is a '*'-separated list; for
        /// example "0.4*0.5*1" becomes {0.4, 0.5, 1}. double.Parse uses the current culture.
        /// </summary>
        public void InitParasFromXml()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(path);
            XmlNode rootNode = doc.DocumentElement;
            XmlNode curNode = rootNode.SelectSingleNode("//class5[name='" + name + "']");
            In = double.Parse(curNode["In"]["value"].InnerText);

            Ir = double.Parse(curNode["Ir"]["value"].InnerText);
            string[] numbers = curNode["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                IrArray[i] = double.Parse(numbers[i]);
            }

            Tr = double.Parse(curNode["Tr"]["value"].InnerText);
            numbers = curNode["Tr"]["array"].InnerText.Split('*');
            TrArray = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                TrArray[i] = double.Parse(numbers[i]);
            }

            TrRealArray = new double[4] { 154, 270, 541, 890 };

            Isd = double.Parse(curNode["Isd"]["value"].InnerText);
            numbers = curNode["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                IsdArray[i] = double.Parse(numbers[i]);
            }

            Tsd = double.Parse(curNode["Tsd"]["value"].InnerText);
            numbers = curNode["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                TsdArray[i] = double.Parse(numbers[i]);
            }

            Ii = double.Parse(curNode["Ii"]["value"].InnerText);
            numbers = curNode["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                IiArray[i] = double.Parse(numbers[i]);
            }
        }

        /// <summary>
        /// Tools.RemovePanel runs before this curve's panel is added to the grid. The visuals are
        /// removed and then drawn again.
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
        /// 绘制
        /// </summary>
        public void initCurve()
        {
            // Converts Ir, Isd and Ii to amperes first; for example In=100, Ir=0.8, Isd=10 and
            // Ii=12 give 80, 800 and 1200 A. It then builds the long-time, short-time and
            // instantaneous bands and clips them into one outline. The outline is mapped to
            // log-log canvas coordinates, and the fields are converted back at the end.
            PointCollection lowerEdge = new PointCollection();
            Point textBinding = new Point();
            Point textShown = new Point();
            //单位换算
            Ir *= In; Isd *= Ir; Ii *= In;
            PointCollection upperEdge = new PointCollection();
            PointCollection longRange1 = new PointCollection();
            PointCollection longRange2 = new PointCollection();
          
            // The current sweep runs from 1.05·Ir up to 100000 A. Tools.getDelta recomputes the
            // step at each current.
            double deltaRate = Math.Log10(100000 / Ir) / 500;
            double dx = Tools.getDelta(deltaRate, Ir);
            // Both edges start at the 7200 s ceiling. While the computed time stays at 7200, the
            // first point is moved right instead of adding points. This gives one flat top
            // segment.
            longRange1.Add(new Point(1.05 * Ir, 7200));
            longRange2.Add(new Point(1.2 * Ir, 7200));
            // (int)Tr/10 must be 0 to 3; for example Tr=20 picks index 2. A Tr of 40 or more would
            // index past the array.
            double realTr = TrRealArray[(int)Tr/10];
            for (double i = 1.05 * Ir; i < 100000; i += dx)
            {
                dx = Tools.getDelta(deltaRate, i);
                // The lower edge uses 0.8·realTr at 1.1 times the current. Up to 1.15·Ir it is
                // held at 7200.
                double longTime = (i > Ir * 1.15) ? longFunction(Ir, 0.8 * realTr, 1.1 * i) : 7200;
                if (longTime == 7200)
                {
                    longRange1[0] = new Point(i, longTime);
                }
                else
                {
                    longRange1.Add(new Point(i, longTime));
                }
                // The upper edge starts only above 1.2·Ir and uses 1.2·realTr at 0.9 times the
                // current.
                if (i > Ir * 1.2)
                {
                    longTime = longFunction(Ir, 1.2 * realTr, 0.9 * i);
                    if (longTime == 7200)
                    {
                        longRange2[0] = new Point(i, longTime);
                    }
                    else
                    {
                        longRange2.Add(new Point(i, longTime));
                    }
                }
            }
            PointCollection IsdTempList = new PointCollection();
            PointCollection IsdTempList2 = new PointCollection();
            // When Tsd is on, each edge gets a flat step out to 100000 A. The lower step is at
            // 0.8·Tsd from 0.85·Isd, the upper at 1.2·Tsd from 1.15·Isd.
            if (Tsd != -1)
            {
                IsdTempList.Add(new Point(0.85 * Isd, 0.8 * Tsd));
                IsdTempList2.Add(new Point(1.15 * Isd, 1.2 * Tsd));
                IsdTempList.Add(new Point(100000, 0.8 * Tsd));
                IsdTempList2.Add(new Point(100000, 1.2 * Tsd));
            }
            PointCollection IiTempList = new PointCollection();
            PointCollection IiTempList2 = new PointCollection();
            // Ii is now in amperes, so an OFF value of -1 has become -In.
            if (Ii != -1 * In)
            {
                // The upper vertical line is capped at the 100000 A right edge of the chart.
                double upperIi = 1.15 * Ii > 100000 ? 100000 : 1.15 * Ii;
                IiTempList.Add(new Point(0.85 * Ii, 7200));
                IiTempList2.Add(new Point(upperIi, 7200));
                IiTempList.Add(new Point(0.85 * Ii, 0.05));
                IiTempList2.Add(new Point(upperIi, 0.1));
                IiTempList.Add(new Point(100000, 0.05));
                IiTempList2.Add(new Point(100000, 0.1));
            }
            PointCollection pc1 = new PointCollection();
            PointCollection pc2 = new PointCollection();
            #region 补充坐标点

            // Long-time points past the start of the short-time step are dropped. The step is then
            // appended with each Y capped at the previous Y, so the edge never rises.
            foreach (Point point in longRange1)
            {
                if (IsdTempList.Count != 0 && point.X > IsdTempList[0].X)
                {
                    continue;
                }
                pc1.Add(point);
            }
            foreach (Point point in longRange2)
            {
                if (IsdTempList2.Count != 0 && point.X > IsdTempList2[0].X)
                {
                    continue;
                }
                pc2.Add(point);
            }
            foreach (Point point in IsdTempList)
            {
                double t = pc1[pc1.Count - 1].Y < point.Y ? pc1[pc1.Count - 1].Y : point.Y;
                pc1.Add(new Point(point.X, t));
            }
            foreach (Point point in IsdTempList2)
            {
                double t = pc2[pc2.Count - 1].Y < point.Y ? pc2[pc2.Count - 1].Y : point.Y;
                pc2.Add(new Point(point.X, t));
            }
            // Points at or beyond the instantaneous vertical line, or at or below its floor time,
            // are dropped. The line's points are then appended with the same non-rising cap.
            foreach (Point point in pc1)
            {
                if (IiTempList.Count != 0 && (point.X >= IiTempList[1].X || point.Y <= IiTempList[1].Y))
                {
                    continue;
                }
                lowerEdge.Add(point);
            }
            foreach (Point point in pc2)
            {
                if (IiTempList2.Count != 0 && (point.X >= IiTempList2[1].X || point.Y <= IiTempList2[1].Y))
                {
                    continue;
                }
                upperEdge.Add(point);
            }
            foreach (Point point in IiTempList)
            {
                double t = lowerEdge.Count != 0 ? (lowerEdge[lowerEdge.Count - 1].Y < point.Y ? lowerEdge[lowerEdge.Count - 1].Y : point.Y) : point.Y;
                lowerEdge.Add(new Point(point.X, t));
            }
            foreach (Point point in IiTempList2)
            {
                double t = upperEdge.Count != 0 ? (upperEdge[upperEdge.Count - 1].Y < point.Y ? upperEdge[upperEdge.Count - 1].Y : point.Y) : point.Y;
                upperEdge.Add(new Point(point.X, t));
            }
            // The upper edge is appended in reverse, so the single polyline runs out along the
            // lower edge and back along the upper one.
            for (int n = upperEdge.Count - 1; n >= 0; n--)
            {
                lowerEdge.Add(upperEdge[n]);
            }
            #endregion

            // zoom holds the x offset, the y baseline, the pixels per current decade and the
            // pixels per time decade.
            double[] zoom = new double[4] { 50, (canvas.Height - 20), (canvas.Width - 50) / 5, (canvas.Height - 20) / 6 };

            for (int i = 0; i < lowerEdge.Count; i++)
            {
                textBinding = lowerEdge[i];
                // Five decades fill the width: 1 A maps to x=50 and 100000 A to the canvas width.
                double canvasXPoint = Math.Log10(textBinding.X) * zoom[2] + zoom[0];
                // Six decades fill the height: 0.01 s maps to the baseline and 10000 s to y=0.
                double canvasYPoint = zoom[1] - (Math.Log10(textBinding.Y) + 2) * zoom[3];
                lowerEdge[i] = new Point(canvasXPoint, canvasYPoint);
            }
            // Isd is divided back while Ir is still in amperes, so this order restores all three
            // multiples correctly.
            Isd /= Ir; Ir /= In; Ii /= In;

            // rand.Next(10, 30) picks index 10 to 29, so the outline needs at least 30 points. The
            // line's free end is 30 to 99 px to either side and 10 to 79 px lower.
            textBinding = lowerEdge[rand.Next(10, 30)];
            textShown = new Point(textBinding.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1),
                textBinding.Y + rand.Next(10, 80));
            PointCollection _points = lowerEdge;
            PolyLineSegment polyLineSegment = new PolyLineSegment(_points, true);
            PathGeometry myPathGeometry = new PathGeometry();
            PathFigure pf = new PathFigure();
            pf.StartPoint = _points[0];
            pf.Segments.Add(polyLineSegment);
            myPathGeometry.Figures.Add(pf);
            data.MainCurve.Data = myPathGeometry;
            data.ConnectionLine.X1 = textBinding.X;
            data.ConnectionLine.Y1 = textBinding.Y;
            data.ConnectionLine.X2 = textShown.X;
            data.ConnectionLine.Y2 = textShown.Y;
        }

        /// <summary>
        /// Stores the box texts, including "OFF", as they appear. The original alias and the
        /// current status are stored with them.
        /// </summary>
        public IMeta Save()
        {
            return new MCCB_BMA_EMMeta()
            {
                Type = "MCCB_BMA_EM",
                Name = this.name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ir = p.boxIr.Text,
                Tr = p.boxTr.Text,
                Isd = p.boxIsd.Text,
                Tsd = p.boxTsd.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus
            };
        }

        /// <summary>
        /// The cast throws if meta is not an MCCB_BMA_EMMeta. The boxes are filled, re-read and
        /// redrawn before a saved selection is restored through BeSelected.
        /// </summary>
        public void Set(IMeta meta)
        {
            MCCB_BMA_EMMeta thisMeta = (MCCB_BMA_EMMeta)meta;
            p.boxIn.Text = thisMeta.In;
            p.boxIr.Text = thisMeta.Ir;
            p.boxTr.Text = thisMeta.Tr;
            p.boxIsd.Text = thisMeta.Isd;
            p.boxTsd.Text = thisMeta.Tsd;
            p.boxIi.Text = thisMeta.Ii;
            data.CurrentStatus = thisMeta.CurrentStatus;
            initParasFromControls();
            initCurve();
            if (thisMeta.CurrentStatus == DataFormat.Status.Selected)
            {
                BeSelected();
            }
        }

        /// <summary>
        /// The alias is left-aligned in 18 characters. OFF stages appear as -1 here. The text uses
        /// the culture from MLang.MLanguage.CurrentLang.
        /// </summary>
        public System.Windows.Media.FormattedText GetFormattedParas()
        {
            string parasString = string.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}E, Isd={4}Ir, Tsd={5}s, Ii={6}In",
                alias, In, Ir, Tr, Isd, Tsd, Ii);
            return new FormattedText(parasString,
                System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
        }

        #endregion

        /// <summary>
        /// For example, Ir=100 A and i=230 A: (115/230)²=0.25, and -ln(0.75)≈0.288 times Tr. At or
        /// below 1.15·Ir the log argument is zero or negative, so the result is infinity or NaN and
        /// becomes 7200.
        /// </summary>
        private double longFunction(double Ir, double Tr, double i)
        {
            double result = -(Math.Log(1 - Math.Pow((1.15 * Ir / i), 2))) * Tr;
            // The result is clamped to 0.01 to 7200 s, the time range that initCurve's y mapping
            // covers.
            if (double.IsNaN(result) || result > 7200)
            {
                return 7200;
            }
            else if (result < 0.01)
            {
                return 0.01;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Reads every setting except In from the boxes; "OFF" becomes -1.
        /// </summary>
        void initParasFromControls()
        {
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = p.boxTsd.Text == "OFF" ? -1 : double.Parse(p.boxTsd.Text);
            Ii = p.boxIi.Text == "OFF" ? -1 : double.Parse(p.boxIi.Text);
        }
    }
}
