/*
 * Models one adjustable curve of current in amps against time in seconds, loaded from
 * curveName.XML, edited in a Params_Panel of step buttons and drawn on a log-log canvas as a band
 * between a lower and an upper limit. The constructor must run InitParasFromXml before initPanel,
 * because the panel's text boxes are filled from the loaded fields. Each button click steps one
 * text box through its allowed values, copies every box back into the fields through
 * initParasFromControls and rebuilds the path in initCurve. Clicking the curve toggles selection,
 * which shows or hides the panel in the grid, and Save and Set move the box texts to and from a
 * serializable meta struct.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DataFormat;
using MLang;
using System.Xml;

namespace Guider
{
    /// <summary>
    /// Holds the panel's text box strings as displayed, so Tsd and Ii may hold OFF and I2t holds ON
    /// or OFF; Set writes these strings straight back into the boxes.
    /// </summary>
    [System.Serializable]
    struct MCCB_BMA_ED_1250_PLUSMeta : IMeta
    {

        public string In;
        public string Ir;
        public string Tr;
        public string Isd;
        public string Tsd;
        public string I2t;
        public string Ii;
        public Status CurrentStatus;

        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
    }
    class MCCB_BMA_ED_1250_PLUS : ICurve
    {

        /// <summary>
        /// canvas receives the drawing and its size sets the pixel scale in initCurve; grid is
        /// where the parameter panel is shown.
        /// </summary>
        Canvas canvas;
        Grid grid;
        /// <summary>
        /// Picks where the connection line attaches each time initCurve runs, so the line moves on
        /// every redraw.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// 初始参数值
        /// </summary>
        string aliasOrg;
        /// <summary>
        /// In is in amps; Ir and Ii are multiples of In and Isd a multiple of Ir, as
        /// GetFormattedParas labels them. Tsd and Ii use -1 for OFF, and I2t uses 1 for ON and 0
        /// for OFF.
        /// </summary>
        double In;
        double Ir;
        double Tr;
        double Isd;
        double Tsd;
        double I2t;
        double Ii;
        /// <summary>
        /// Allowed step values for each setting, read from the XML and walked by Tools.GetNext;
        /// TsdArray is replaced at run time when I2t or Tr changes.
        /// </summary>
        double[] IrArray;
        double[] TrArray;
        double[] IsdArray;
        double[] TsdArray;
        double[] I2tArray;
        double[] IiArray;

        /// <summary>
        /// 曲线参数面板
        /// </summary>
        Params_Panel p;

        /// <summary>
        /// 曲线名称
        /// </summary>
        string name;

        /// <summary>
        /// 曲线别名
        /// </summary>
        string alias;

        // 曲线属性
        CurveData data;

        /// <summary>
        /// 记录面板
        /// </summary>
        StackPanel panel;
        /// <summary>
        /// 曲线类型
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <param name="canvas">绘制canvas</param>
        /// <param name="grid">面板grid</param>
        public MCCB_BMA_ED_1250_PLUS(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            this.alias = alias;
            this.grid = grid;
            // InitParasFromXml has to come before initPanel, which copies the loaded fields into
            // the boxes; the panel is built here but only enters the grid in BeSelected.
            InitParasFromXml();                           //根据xml初始化参数
            panel = initPanel();                                //新建参数显示面板

            // The event handlers are wired before initCurve fills the shapes' geometry and Draw is
            // called on them.
            this.data = new CurveData(name, alias, this.canvas);
            data.MainCurve.MouseDown += MainCurve_MouseDown;
            data.DelButton.Click += DelButton_Click;
            initCurve();
            data.Draw();                                        //绘制曲线
        }

        /// <summary>
        /// 添加到curveList中的项使用的按键
        /// </summary>
        public int IN { get { return (int)In; } }
        public CurveData Data { get { return data; } }
        public StackPanel Panel { get { return panel; } }
        public string Name { get { return name; } }
        public string Alias { get { return alias; } }

        /// <summary>
        /// Takes the panel and shapes off screen first, then hands the curve to Tools.RemoveCurve.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Remove();
            Tools.RemoveCurve(this);
        }
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }
        /// <summary>
        /// Deselects outside the mouse toggle: the caller chooses the stroke brush, and the
        /// connection line stroke is left as it was.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);                  //将该UI面板从显示的容器中清除
            data.CurrentStatus = Status.Common;       //修改控件状态
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// 使curve成为选择状态
        /// 1.将整体图表样式修改为选中状态
        /// 2.参数显示框架到右走界面中
        /// </summary>
        public void BeSelected()
        {
            Tools.RemovePanel();
            data.CurrentStatus = Status.Selected;
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;

            // The shapes are removed and drawn again after the stroke change; the panel is added
            // last, and adding it while it is still in the grid would throw, as a WPF element can
            // have only one parent.
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        private void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // An unselected curve goes through BeSelected; a selected one returns to the common
            // brush and loses its panel without a redraw. Any other status does nothing.
            switch (data.CurrentStatus)
            {
                case Status.Common:                                                                     //未被选中
                    BeSelected();
                    break;
                case Status.Selected:                                                                       //已经被选中
                    data.CurrentStatus = Status.Common;                                                 //恢复状态
                    data.MainCurve.Stroke = data.commonBrush;
                    data.ConnectionLine.Stroke = data.lineBrush;
                    grid.Children.Remove(panel);                                                            //界面删除
                    break;
            }
        }
        StackPanel initPanel()
        {
            StackPanel stack_panel = new StackPanel();
            // Placed at row 1, columns 3 to 6 of the host grid, sized to the Params_Panel it
            // wraps.
            Grid.SetRow(stack_panel, 1);
            Grid.SetColumn(stack_panel, 3);
            Grid.SetColumnSpan(stack_panel, 4);
            p = new Params_Panel();
            stack_panel.Children.Add(p);
            stack_panel.Height = p.Height;
            stack_panel.Width = p.Width;
            stack_panel.HorizontalAlignment = HorizontalAlignment.Left;
            stack_panel.VerticalAlignment = VerticalAlignment.Top;
            stack_panel.Margin = new Thickness(5, 5, 0, 0);

            // Shows the fields in panel form: -1 for Tsd or Ii becomes OFF and an I2t of 1 becomes
            // ON; initParasFromControls reverses this mapping, so both must change together.
            p.boxIn.Text  = In . ToString( ) ;
            p.boxIr.Text  = Ir . ToString( ) ;
            p.boxTr.Text  = Tr . ToString( ) ;
            p.boxIsd.Text = Isd . ToString( ) ;
            p.boxTsd.Text = Tsd == -1 ? "OFF" : Tsd . ToString( ) ;
            p.boxI2t.Text = I2t == 1 ? "ON" : "OFF" ;
            p.boxIi.Text  = Ii == -1 ? "OFF" : Ii.ToString( );
            p.boxId.Text=alias;

            // All twelve step buttons share Button_Click. boxIn has no buttons and
            // initParasFromControls never reads it, so the In field only comes from the XML.
            p.Ir_Add.Click       +=  Button_Click;
            p.Ir_Reduce.Click    +=  Button_Click;
            p.Tr_Add.Click       +=  Button_Click;
            p.Tr_Reduce.Click    +=  Button_Click;
            p.Isd_Add.Click      +=  Button_Click;
            p.Isd_Reduce.Click   +=  Button_Click;
            p.Tsd_Add.Click      +=  Button_Click;
            p.Tsd_Reduce.Click   +=  Button_Click;
            p.I2t_Add.Click      +=  Button_Click;
            p.I2t_Reduce.Click   +=  Button_Click;
            p.Ii_Add.Click       +=  Button_Click;
            p.Ii_Reduce.Click    +=  Button_Click;
            return stack_panel;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The part of the button name before '_' picks the text box, e.g. Isd_Add gives
            // boxIsd; the button Content is passed unchanged as the flag to Tools.GetNext.
            Button btn = sender as Button;
            string flag = btn.Content.ToString();
            string textBoxName = "box" + btn.Name.Split('_')[0];
            TextBox box = p.grid.FindName(textBoxName) as TextBox;
            switch (textBoxName)
            {
                case "boxIr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IrArray, flag).ToString();
                    break;
                case "boxTr":
                    box.Text = Tools.GetNext(double.Parse(box.Text), TrArray, flag).ToString();
                    // When Tr steps to 10 or 5, I2t is forced OFF and its buttons are disabled; as
                    // when I2t is stepped OFF, Tsd 0 comes back. Other Tr values unlock the
                    // buttons unless Tsd is OFF.
                    if ((box.Text == "10" || box.Text == "5") && p.boxI2t.Text == "ON")
                        TsdArray = new double[] { 0, 0.1, 0.2, 0.3, 0.4, -1 };
                    p.boxI2t.Text = (box.Text == "10" || box.Text == "5" ? "OFF" : p.boxI2t.Text);
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = !(box.Text == "10" || box.Text == "5" || p.boxTsd.Text == "OFF");
                    break;
                case "boxIsd":
                    box.Text = Tools.GetNext(double.Parse(box.Text), IsdArray, flag).ToString();
                    break;
                case "boxTsd":
                    // OFF is fed to GetNext as -1 and a result of -1 is shown as OFF again; OFF is
                    // one of the steps whenever TsdArray contains -1, as both arrays set in the
                    // I2t and Tr cases do.
                    string next = Tools.GetNext(double.Parse(box.Text == "OFF" ? "-1" : box.Text), TsdArray, flag).ToString();
                    box.Text = next == "-1" ? "OFF" : next;
                    // With Tsd OFF, the Isd and I2t buttons are disabled along with boxIsd, since
                    // initCurve draws no short-time part when Tsd is -1. The I2t buttons also stay
                    // locked while Tr is 10 or 5.
                    p.Isd_Add.IsEnabled = p.Isd_Reduce.IsEnabled = p.boxIsd.IsEnabled = next != "-1";
                    p.I2t_Add.IsEnabled = p.I2t_Reduce.IsEnabled = next != "-1" && p.boxTr.Text != "10" && p.boxTr.Text != "5";
                    p.boxI2t.IsEnabled = next == "-1" ? false : true;
                    break;
                case "boxI2t":                                                                                                                 //无法选为10，5A
                    // ON and OFF go through GetNext as 1 and 0. Turning I2t ON drops 0 from
                    // TsdArray and moves a Tsd of 0 up to 0.1, because the I2t slope in initCurve
                    // is scaled by Tsd and would collapse to zero; turning it OFF puts 0 back.
                    p.boxI2t.Text = Tools.GetNext(double.Parse(box.Text == "ON" ? "1" : "0"), I2tArray, flag).ToString() == "1" ? "ON" : "OFF";
                    if (box.Text == "ON")
                    {
                        TsdArray = new double[] { 0.1, 0.2, 0.3, 0.4, -1 };
                        if (p.boxTsd.Text == "0")
                            p.boxTsd.Text = "0.1";
                    }
                    else
                    {
                        TsdArray = new double[] { 0, 0.1, 0.2, 0.3, 0.4, -1 };
                    }
                    break;
                case "boxIi":
                    // Same -1 and OFF mapping as Tsd; the Ii box is greyed out while OFF.
                    string nextIi = Tools.GetNext(double.Parse(box.Text == "OFF" ? "-1" : box.Text), IiArray, flag).ToString();
                    p.boxIi.IsEnabled = (nextIi == "-1" ? false : true);
                    box.Text = nextIi == "-1" ? "OFF" : nextIi;
                    break;
            }
            // Every field is re-read, not only the changed one, so the changes that the Tr and I2t
            // cases make to other boxes are picked up before the redraw.
            initParasFromControls();
            initCurve();
        }
        /// <summary>
        /// 读取XML文件初始化各控制值
        /// </summary>
        public void InitParasFromXml()
        {
            // Reads curveName.XML from the application base directory on every construction.
            string xmlResource = @System.AppDomain.CurrentDomain.BaseDirectory + @"curveName.XML";
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlResource);
            XmlNode xmlNode = xmlDoc.DocumentElement;
            // Takes the first class5 element anywhere in the file whose name child equals this
            // curve's name; if none matches, node is null and the first lookup throws. Each
            // setting needs value and array children, the array being a '*'-separated list such as
            // 0.4*0.5*1.
            XmlNode node = xmlNode.SelectSingleNode("//class5[name='" + name + "']");
            In = double.Parse(node["In"]["value"].InnerText);
            Ir = double.Parse(node["Ir"]["value"].InnerText);
            string[] steps = node["Ir"]["array"].InnerText.Split('*');
            IrArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化Ir数组
                IrArray[i] = double.Parse(steps[i]);
            Tr = double.Parse(node["Tr"]["value"].InnerText);
            steps = node["Tr"]["array"].InnerText.Split('*');
            TrArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化Tr数组
                TrArray[i] = double.Parse(steps[i]);
            Isd = double.Parse(node["Isd"]["value"].InnerText);
            steps = node["Isd"]["array"].InnerText.Split('*');
            IsdArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化Isd数组
                IsdArray[i] = double.Parse(steps[i]);
            Tsd = double.Parse(node["Tsd"]["value"].InnerText);
            steps = node["Tsd"]["array"].InnerText.Split('*');
            TsdArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化Tsd数组
                TsdArray[i] = double.Parse(steps[i]);
            I2t = double.Parse(node["I2t"]["value"].InnerText);
            steps = node["I2t"]["array"].InnerText.Split('*');
            I2tArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化I2t数组
                I2tArray[i] = double.Parse(steps[i]);
            Ii = double.Parse(node["Ii"]["value"].InnerText);
            steps = node["Ii"]["array"].InnerText.Split('*');
            IiArray = new double[steps.Length];
            for (int i = 0; i < steps.Length; i++)                    //初始化Ii数组
                IiArray[i] = double.Parse(steps[i]);
        }


        /// <summary>
        /// Rebuilds the geometry from the fields: lower and upper point sets for the long-time,
        /// short-time and instantaneous parts are clipped into one lower and one upper line, joined
        /// into one outline, mapped to canvas pixels, and the connection line is placed on it.
        /// </summary>
        public void initCurve()
        {

            PointCollection points = new PointCollection();
            Point connectionStart, connectionEnd;                                                               //连接点
            // Turns the multiples into amps for the rest of the method; Isd must follow Ir because
            // it is a multiple of Ir. An Ii of -1 (OFF) becomes -In, hence the Ii != -In test
            // below. All three are undone near the end.
            Ir *= In;
            Isd *= Ir;
            Ii *= In;

            PointCollection longPoints = new PointCollection();                                                //右上角点集
            PointCollection rise_longPoints = new PointCollection();                                            //右上角点集下降趋势
            PointCollection temp_longPoints = new PointCollection();                                            //左上角趋势点集
            PointCollection temp_shortPoints = new PointCollection();
            PointCollection rise_shortPoints = new PointCollection();

            // delta is a 500th of the log10 span from Ir up to 100000, the right edge of the
            // current axis; Tools.getDelta turns it into the step at the current i.
            double delta = (Math.Log10(100000 / Ir) ) / 500;                                           // 1e5 100000
            double dx = Tools.getDelta(delta, Ir);
            // The lower long-time line starts at 1.05 Ir and the upper at 1.3 Ir, both at 7200 s,
            // the cap on every long-time time; the upper one then drops straight to its curve
            // value at 1.3 Ir.
            temp_longPoints.Add(new Point(1.05 * Ir, 7200));
            rise_longPoints.Add(new Point(1.3 * Ir, 7200));
            double y1 = longFunction(1.15 * Ir, 1.2 * Tr, 1.3 * Ir);
            y1 = y1 > 7200 ? 7200 : y1;
            rise_longPoints.Add(new Point(1.3 * Ir, y1));
            for (double i = 1.05 * Ir; i < 100000; i += dx)
            {
                dx = Tools.getDelta(delta, i);
                // The lower limit uses 0.85 Ir and 0.8 Tr, the upper 1.15 Ir and 1.2 Tr.
                // longFunction gives Tr at six times its current: Ir=100, Tr=10 and i=600 give
                // 36*10000*10/360000 = 10 s.
                double lowerTime = longFunction(0.85 * Ir, 0.8 * Tr, i);
                lowerTime = lowerTime > 7200 ? 7200 : lowerTime;
                temp_longPoints.Add(new Point(i, lowerTime));
                if (i > 1.3 * Ir)
                {
                    double upperTime = longFunction(1.15 * Ir, 1.2 * Tr, i);
                    upperTime = upperTime > 7200 ? 7200 : upperTime;
                    rise_longPoints.Add(new Point(i, upperTime));
                }
            }

            // Flat short-time times are 0.8 and 1.2 times Tsd, or 0.05 and 0.1 s when Tsd is 0.
            // With Tsd at -1 (OFF) the whole short-time part is skipped, and the long-time lines
            // then run on to 100000.
            double t1 = Tsd == 0 ? 0.05 : 0.8 * Tsd;
            double t2 = Tsd == 0 ? 0.1 : 1.2 * Tsd;
            if (Tsd != -1)
            {
                if (I2t == 1)
                {
                    // I2t ON: sloped parts from 0.85 Isd, about 200 steps up to 11.5 Ir. The lower
                    // slope equals 0.8 Tsd, which is t1, at i = 8.5 Ir and the upper equals t2 at
                    // 11.5 Ir, so each slope meets the flat points added below.
                    delta = (Math.Log10(11.5 * Ir / Isd)) / 200;
                    dx = Tools.getDelta(delta, Isd);
                    for (double i = 0.85 * Isd; i < 11.5 * Ir; i += dx)
                    {
                        dx = Tools.getDelta(delta, i);
                        double yia = shortFunction(0.85 * Ir, 0.8 * Tsd, i);
                        if (i < 8.5 * Ir)
                            temp_shortPoints.Add(new Point(i, yia));
                        if (i > 1.15 * Isd)
                        {
                            double yib = shortFunction(1.15 * Ir, 1.2 * Tsd, i);
                            rise_shortPoints.Add(new Point(i, yib));
                        }
                    }

                }
                else
                {
                    // I2t OFF: each line drops straight to its flat time at 0.85 or 1.15 Isd.
                    temp_shortPoints.Add(new Point(0.85 * Isd, t1));
                    rise_shortPoints.Add(new Point(1.15 * Isd, t2));
                }
                // Both short-time lines carry on flat to 100000.
                temp_shortPoints.Add(new Point(8.5 * Ir, t1));
                rise_shortPoints.Add(new Point(11.5 * Ir, t2));
                temp_shortPoints.Add(new Point(100000, t1));
                rise_shortPoints.Add(new Point(100000, t2));
            }

            PointCollection temp_instantP = new PointCollection();
            PointCollection temp_rise_instantP = new PointCollection();
            double y2, y3, y4, y5;
            // Ii ON: the lower line drops vertically at 0.85 Ii to 0.05 s and the upper at 1.15
            // Ii, capped at 100000, to 0.1 s; index 1 of each set is the foot of that drop, which
            // the Temp2 clipping uses.
            if (Ii != -In)
            {
                y2 = 1.15 * Ii > 100000 ? 100000 : 1.15 * Ii;
                temp_instantP.Add(new Point(0.85 * Ii, 7200));
                temp_rise_instantP.Add(new Point(y2, 7200));
                temp_instantP.Add(new Point(0.85 * Ii, 0.05));
                temp_rise_instantP.Add(new Point(y2, 0.1));
                temp_instantP.Add(new Point(100000, 0.05));
                temp_rise_instantP.Add(new Point(100000, 0.1));
            }

            #region Temp1
            PointCollection temp1_longPoints = new PointCollection();
            PointCollection temp1_rise_longPoints = new PointCollection();
            // Keeps long-time points up to the first short-time point's current, then appends the
            // short-time points with times capped at the last appended time, so the short-time
            // part never rises above the curve. With no short-time part, the long-time points pass
            // unchanged.
            foreach (var p in temp_longPoints)
            {
                if (temp_shortPoints.Count != 0 && p.X > temp_shortPoints[0].X)
                    continue;
                temp1_longPoints.Add(p);
            }
            foreach (var p in rise_longPoints)
            {
                if (rise_shortPoints.Count != 0 && p.X > rise_shortPoints[0].X)
                    continue;
                temp1_rise_longPoints.Add(p);
            }
            foreach (var p in temp_shortPoints)
            {
                y2 = temp1_longPoints[temp1_longPoints.Count - 1].Y < p.Y ? temp1_longPoints[temp1_longPoints.Count - 1].Y : p.Y;
                temp1_longPoints.Add(new Point(p.X, y2));
            }
            foreach (var p in rise_shortPoints)
            {
                y3 = temp1_rise_longPoints[temp1_rise_longPoints.Count - 1].Y < p.Y ? temp1_rise_longPoints[temp1_rise_longPoints.Count - 1].Y : p.Y;
                temp1_rise_longPoints.Add(new Point(p.X, y3));
            }
            #endregion
            #region Temp2
            PointCollection temp2_longPoints = new PointCollection();
            PointCollection temp2_rise_longPoints = new PointCollection();
            // Keeps only points left of the instantaneous drop and not below its foot, then
            // appends the drop with times capped the same way: a last kept time of 0.3 s turns the
            // (0.85 Ii, 7200) point into (0.85 Ii, 0.3), so the vertical falls from the curve, not
            // from the top.
            foreach (var p in temp1_longPoints)
            {
                if (temp_instantP.Count != 0
                    && !(p.X < temp_instantP[1].X && p.Y >= temp_instantP[1].Y))
                    continue;
                temp2_longPoints.Add(p);
            }
            foreach (var p in temp1_rise_longPoints)
            {
                if (temp_rise_instantP.Count != 0
                    && !(p.X < temp_rise_instantP[1].X && p.Y >= temp_rise_instantP[1].Y))
                    continue;
                temp2_rise_longPoints.Add(p);
            }
            foreach (var item in temp_instantP)
            {
                if (temp2_longPoints.Count != 0 && temp2_longPoints[temp2_longPoints.Count - 1].Y < item.Y)
                    y4 = temp2_longPoints[temp2_longPoints.Count - 1].Y;
                else y4 = item.Y;
                temp2_longPoints.Add(new Point(item.X, y4));
            }
            foreach (var item in temp_rise_instantP)
            {
                if (temp2_rise_longPoints.Count != 0 && temp2_rise_longPoints[temp2_rise_longPoints.Count - 1].Y < item.Y)
                    y5 = temp2_rise_longPoints[temp2_rise_longPoints.Count - 1].Y;
                else y5 = item.Y;
                temp2_rise_longPoints.Add(new Point(item.X, y5));
            }
            #endregion
            #region Final
            // Lower points in order and then upper points in reverse give one outline that runs
            // out along the lower limit and back along the upper.
            foreach (var p in temp2_longPoints)
                longPoints.Add(p);
            for (int i = temp2_rise_longPoints.Count - 1; i >= 0; --i)
                longPoints.Add(temp2_rise_longPoints[i]);
            #endregion

            #region 坐标变换
            // x = 50 + log10(A)·(W-50)/5 spreads five decades, 1 to 100000 A, right of a 50 px
            // margin; y = (H-20) - (log10(s)+2)·(H-20)/6 spreads 0.01 to 10000 s from bottom to
            // top, so 1 s lands two thirds of H-20 down from the top.
            double[] zoom = {50, canvas.Height - 20, (canvas.Width - 50) / 5, (canvas.Height - 20) / 6};
            for (int i = 0; i < longPoints.Count; i++)
            {
                double x = Math.Log10(longPoints[i].X) * zoom[2] + zoom[0];
                double y = zoom[1] - (Math.Log10(longPoints[i].Y) + 2) * zoom[3];
                longPoints[i] = new Point(x, y);
            }

            // Undoes the scaling in reverse order: Isd is divided by Ir while Ir is still in amps.
            Isd /= Ir;                                                 //恢复数值
            Ir /= In;
            Ii /= In;

            // Next(10, 30) picks an index from 10 to 29, so the outline needs at least 30 points;
            // the end lies 30 to 99 px left or right and 10 to 79 px lower on the canvas.
            connectionStart = longPoints[rand.Next(10, 30)];
            connectionEnd = new Point(connectionStart.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), connectionStart.Y + rand.Next(10, 80));
            points = longPoints;
            #endregion

            // The outline becomes one stroked PolyLineSegment, assigned to the existing MainCurve
            // together with the new connection line ends.
            PolyLineSegment polySegment = new PolyLineSegment(points, true);
            PathGeometry geo = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.StartPoint = points[0];
            figure.Segments.Add(polySegment);
            geo.Figures.Add(figure);
            data.MainCurve.Data = geo;
            data.ConnectionLine.X1 = connectionStart.X;
            data.ConnectionLine.Y1 = connectionStart.Y;
            data.ConnectionLine.X2 = connectionEnd.X;
            data.ConnectionLine.Y2 = connectionEnd.Y;
        }

        /// <summary>
        /// 获取保存信息需要的Meta
        /// </summary>
        /// <returns></returns>
        public IMeta Save()
        {
            // Saves the box texts rather than the fields, with the alias given at construction.
            return new MCCB_BMA_ED_1250_PLUSMeta()
            {
                Type = "MCCB_BMA_ED_1250_PLUS",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ir = p.boxIr.Text,
                Tr = p.boxTr.Text,
                Isd = p.boxIsd.Text,
                Tsd = p.boxTsd.Text,
                I2t = p.boxI2t.Text,
                Ii = p.boxIi.Text,
                CurrentStatus = data.CurrentStatus,
            };
        }

        /// <summary>
        /// 通过meta设置当前控件各参数
        /// </summary>
        /// <param name="meta"></param>
        public void Set(IMeta meta)
        {
            // The cast throws for any other IMeta type. The texts are written before
            // initParasFromControls parses them, so they must be in panel form; In is not re-read,
            // so the field keeps its XML value.
            MCCB_BMA_ED_1250_PLUSMeta thisMeta = (MCCB_BMA_ED_1250_PLUSMeta)meta;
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
            // Selection is reapplied after the geometry is rebuilt, so the selected brush and the
            // panel show.
            if (thisMeta.CurrentStatus == Status.Selected)
                BeSelected();
        }
        #region curve功能函数
        /// <summary>
        /// 获取格式化完成的参数
        /// </summary>
        /// <returns></returns>
        public FormattedText GetFormattedParas()
        {
            // The alias is padded left-aligned to 18 characters; the values are the stored
            // multiples, and only I2t is turned into ON or OFF.
            string text = string.Format("{0,-18}: In={1}A, Ir={2}In, Tr={3}s, Isd={4}Ir, Tsd={5}s, I2t={6}, Ii={7}In", alias,
                In, Ir, Tr, Isd, Tsd, I2t == 1 ? "ON" : "OFF", Ii);
            return new FormattedText(
                text,
                System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                18,
                Brushes.Black);
        }
        /// <summary>
        /// 36*Ir^2*Tr/i^2
        /// </summary>
        /// <param name="Ir"></param>
        /// <param name="Tr"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private double longFunction(double Ir, double Tr, double i)
        {
            // At i = 6·Ir the result is Tr; times below 0.01 s are raised to 0.01, the bottom of
            // the time axis.
            double y = 36 * Math.Pow(Ir, 2) * Tr / Math.Pow(i, 2);
            return y < 0.01 ? 0.01 : y;
        }
        /// <summary>
        /// (10Ir)^2 * Tsd / i^2
        /// </summary>
        /// <param name="Ir"></param>
        /// <param name="Tsd"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private double shortFunction(double Ir, double Tsd, double i)
        {
            // Equals Tsd at i = 10·Ir and, unlike longFunction, has no lower bound.
            return Math.Pow((10 * Ir), 2) * Tsd / Math.Pow(i, 2);
        }

        /// <summary>
        /// Reverses the display mapping of initPanel: OFF gives -1, ON gives 1, and any other I2t
        /// text gives 0. double.Parse throws on other non-numeric text.
        /// </summary>
        void initParasFromControls()
        {
            Ir = double.Parse(p.boxIr.Text);
            Tr = double.Parse(p.boxTr.Text);
            Isd = double.Parse(p.boxIsd.Text);
            Tsd = p.boxTsd.Text == "OFF" ? -1 : double.Parse(p.boxTsd.Text);
            I2t = p.boxI2t.Text == "ON" ? 1 : 0;
            Ii = p.boxIi.Text == "OFF" ? -1 : double.Parse(p.boxIi.Text);
        }
        #endregion
    }
}
