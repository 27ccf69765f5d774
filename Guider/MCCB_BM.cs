/*
 * Draws one breaker time-current band on a WPF canvas and manages the settings panel that goes
 * with it. The constructor reads In, Ir and Ii for the curve's name from curveName.XML, builds the
 * panel, creates the CurveData shapes, wires the click handlers and draws. initCurve asks
 * getBMPoints for a point table chosen by the alias's model key, maps the points onto log-log
 * axes, smooths them with Bezier segments and stores the geometry in data.MainCurve. The panel's
 * step buttons and Set push new values through initParasFromControls and then initCurve. Save and
 * Set round-trip the panel values and selection status through a BMMeta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Globalization;
using DataFormat;

namespace Guider
{
    /// <summary>
    /// One instance exists per added curve. It holds the panel p, both the trimmed and the full
    /// alias, and the parsed In, Ir and Ii settings that getBMPoints reads each time the outline is
    /// rebuilt.
    /// </summary>
    class MCCB_BM : ICurve
    {
        /// <summary>
        /// Its Width and Height set the axis scale in initCurve, and the constructor passes it to
        /// CurveData.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Hosts the settings panel. The panel is added on selection and removed on deselection,
        /// RemovePanel, Remove and delete.
        /// </summary>
        private Grid grid;
        /// <summary>
        /// Full alias as passed in. getBMPoints takes the model key from it and Save stores it,
        /// while alias keeps only the first four dash segments.
        /// </summary>
        private string aliasOrg;
        /// <summary>
        /// Picks the connection line's position on each initCurve call, so the line moves on every
        /// redraw.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Created once per curve. initPanel wraps it, getBMPoints may write into its boxIi and
        /// labelIis, and Save reads its boxes.
        /// </summary>
        private MCCB_Panel p = new MCCB_Panel();
        /// <summary>
        /// Parsed from the XML first and later replaced by the boxIn value through
        /// initParasFromControls. Every point table scales by it.
        /// </summary>
        private double In;
        /// <summary>
        /// strIr is the Ir multiplier as text and is "1" when the XML has no Ir element. strIi
        /// stays null when there is no Ii element.
        /// </summary>
        private string strIr, strIi;
        /// <summary>
        /// Filled only from an XML element with exactly two children. Null means the setting has no
        /// step list. Ii_Click steps through whichever list initPanel stored in boxIi.Tag.
        /// </summary>
        List<string> IrArray, IiArray;

        /// <summary>
        /// name is the key that the XML lookup uses. alias is the trimmed form that the panel and
        /// GetFormattedParas show.
        /// </summary>
        private string name, alias;
        CurveData data;
        StackPanel panel;

        /// <summary>
        /// The order matters. InitParasFromXml must come before initPanel, because the panel reads
        /// In, strIr, strIi and the arrays. data must exist before initCurve writes MainCurve.Data
        /// and the connection line.
        /// </summary>
        public MCCB_BM(string name, string alias, Canvas canvas, Grid grid)
        {
            this.canvas = canvas;
            this.name = name;
            this.aliasOrg = alias;
            // Keeps at most four dash segments, so "a-b-c-d-e" becomes "a-b-c-d". A shorter alias
            // is kept whole, because Take stops at the end of the array.
            this.alias = string.Join("-", alias.Split('-').Take(4).ToArray());
            this.grid = grid;
            InitParasFromXml();
            panel = initPanel();
            data = new CurveData(name, this.alias, this.canvas);
            // Clicks on the drawn curve toggle selection through MainCurve_MouseDown.
            data.MainCurve.MouseDown += new MouseButtonEventHandler(MainCurve_MouseDown);
            data.DelButton.Click += DelButton_Click;
            // initCurve also writes to panel controls for some models, so it runs after initPanel
            // has filled them. Otherwise initPanel's values would replace its writes.
            initCurve();
            data.Draw();
        }

        /// <summary>
        /// Deleting removes both the panel and the drawn curve, then drops this curve's entry from
        /// the shared list.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Local teardown comes first: the panel and the drawn shapes go before
            // Tools.RemoveCurve receives this instance.
            this.Remove();
            Tools.RemoveCurve(this);
        }

        /// <summary>
        /// Removes this curve's panel from the grid and asks CurveData to take down its shapes. It
        /// neither changes CurrentStatus nor touches the shared list, so DelButton_Click also calls
        /// Tools.RemoveCurve.
        /// </summary>
        public void Remove()
        {
            grid.Children.Remove(panel);
            data.Remove();
        }

        /// <summary>
        /// Clicking the curve toggles selection. Common leads to BeSelected and Selected returns to
        /// Common, while any other status value is ignored.
        /// </summary>
        void MainCurve_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (data.CurrentStatus)
            {
                case Status.Common: BeSelected(); break;
                // Deselecting restores the common stroke on the curve and the line brush on the
                // connection line, then hides the panel. Unlike BeSelected, it does not redraw the
                // shapes.
                case Status.Selected:
                    data.CurrentStatus = Status.Common;
                    data.MainCurve.Stroke = data.commonBrush;
                    data.ConnectionLine.Stroke = data.lineBrush;
                    grid.Children.Remove(panel);
                    break;
            }
        }

        /// <summary>
        /// Builds the StackPanel that hosts p and loads it with the settings from the XML. It only
        /// reads fields, so InitParasFromXml must already have run. The panel is returned without
        /// being added to the grid; BeSelected adds it.
        /// </summary>
        private StackPanel initPanel()
        {
            StackPanel sp = new StackPanel();
            // Places the panel in grid row 1 and column 3, spanning four columns. It takes p's own
            // Height and Width and is pinned to the top-left of that area with a 5-pixel margin.
            Grid.SetRow(sp, 1);
            Grid.SetColumn(sp, 3);
            Grid.SetColumnSpan(sp, 4);

            sp.Children.Add(p);
            sp.Height = p.Height;
            sp.Width = p.Width;
            sp.HorizontalAlignment = HorizontalAlignment.Left;
            sp.VerticalAlignment = VerticalAlignment.Top;
            sp.Margin = new Thickness(5, 5, 0, 0);

            // In is shown with the current culture's default number format. boxId shows the
            // trimmed alias, not aliasOrg.
            p.boxIn.Text = this.In.ToString();
            p.boxId.Text = this.alias;
            // Both buttons share Ii_Click, which tells them apart by their Content.
            p.Ii_Add.Click += Ii_Click;
            p.Ii_Reduce.Click += Ii_Click;

            // There are three exclusive layouts. With an Ir list, the main box steps through Ir
            // multipliers. Otherwise, with an Ii list, it steps through Ii values. Otherwise a
            // fixed Ii is shown and this method does not enable the step buttons.
            if (IrArray != null)
            {
                // With an Ir list, the main box holds a multiple of In, which is why the unit
                // label reads In.
                p.labelIi.Content = "Ir";
                p.labelIis.Content = "In";
                p.Ii_Add.IsEnabled = p.Ii_Reduce.IsEnabled = true;
                p.boxIi.Text = strIr;
                // Tag carries the list that Ii_Click searches. The box text must match one of its
                // entries exactly for a step to start from the right place.
                p.boxIi.Tag = IrArray;
                // When a fixed Ii sits beside an Ir list, it goes into the extra box, which is
                // made visible only on this path.
                if (!string.IsNullOrEmpty(strIi))
                {
                    p.labelOther.Visibility = System.Windows.Visibility.Visible;
                    p.boxOther.Visibility = System.Windows.Visibility.Visible;
                    p.labelUnitOther.Visibility = System.Windows.Visibility.Visible;
                    p.labelOther.Content = "Ii";
                    p.boxOther.Text = strIi;
                    // This unit rule is shared by all three branches: a value up to 100 counts as
                    // a multiple of In and a larger one as an absolute current. So 10 shows In and
                    // 300 shows A. double.Parse uses the current culture and throws
                    // FormatException on text that is not a number.
                    p.labelUnitOther.Content = double.Parse(strIi) <= 100 ? "In" : "A";
                }
            }
            else if (IiArray != null)
            {
                // IiArray is filled only when an Ii element exists, and that same element sets
                // strIi, so strIi has a value here.
                p.labelIis.Content = double.Parse(strIi) <= 100 ? "In" : "A";
                p.Ii_Add.IsEnabled = p.Ii_Reduce.IsEnabled = true;
                p.boxIi.Text = strIi;
                p.boxIi.Tag = IiArray;
            }
            else if (!string.IsNullOrEmpty(strIi))
            {
                // With no step list, the value is only displayed and the unit comes from the same
                // 100 threshold.
                p.boxIi.Text = strIi;
                p.labelIis.Content = double.Parse(strIi) <= 100 ? "In" : "A";
            }

            return sp;
        }
        /// <summary>
        /// Steps the main box one entry up or down its Tag list, stopping at either end, then
        /// re-reads the controls and rebuilds the outline. With the list 0.8, 0.9, 1 and the text
        /// 0.9, "-" gives 0.8 and "+" gives 1. Pressing "+" again keeps 1.
        /// </summary>
        private void Ii_Click(object sender, RoutedEventArgs e)
        {
            // A Content of "-" steps down. Any other Content steps up.
            string btn = (sender as Button).Content.ToString();
            string setting = p.boxIi.Text;
            // The cast needs initPanel to have stored a list in Tag. The step buttons are enabled
            // only on those paths.
            List<string> settings = (List<string>)p.boxIi.Tag;
            // IndexOf compares exact text. A value typed by hand that is not in the list gives -1,
            // and "+" then moves to the first entry.
            int index = settings.IndexOf(setting);
            if (btn == "-")
            {
                // At the first entry the box stays on settings.First(), so repeated presses do not
                // move it.
                p.boxIi.Text = index == 0 ? settings.First() : settings[index - 1];
            }
            else
            {
                p.boxIi.Text = index == settings.Count - 1 ? settings.Last() : settings[index + 1];
            }

            // initParasFromControls must run first, so that initCurve sees the current In and the
            // stepped Ir or Ii.
            this.initParasFromControls();
            this.initCurve();
        }

        /// <summary>
        /// The cast truncates toward zero, so an In of 31.8 reports 31.
        /// </summary>
        public int IN { get { return (int)In; } }

        public CurveData Data { get { return data; } }

        public StackPanel Panel { get { return panel; } }

        public string Name { get { return name; } }

        public string Alias { get { return alias; } }

        /// <summary>
        /// Deselects the curve with a stroke chosen by the caller and hides the panel. Unlike the
        /// click toggle, it leaves the connection line's stroke unchanged.
        /// </summary>
        public void RemovePanel(Brush brush)
        {
            grid.Children.Remove(panel);
            data.CurrentStatus = Status.Common;
            data.MainCurve.Stroke = brush;
        }

        /// <summary>
        /// Reads curveName.XML from the application base directory on every call. It takes the
        /// first class5 element anywhere in the document whose name child equals this curve's name.
        /// XmlDocument.Load throws if the file is missing or is not well-formed XML.
        /// </summary>
        public void InitParasFromXml()
        {
            string configPath = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);
            var root = doc.DocumentElement;
            var nodes = root.ChildNodes;
            // If no element matches, sel is null and the next line throws NullReferenceException.
            XmlNode sel = root.SelectSingleNode("//class5[name='" + name + "']");

            // In, Ir and Ii each carry a value child. Ir and Ii may also carry an array child of
            // settings separated by "*", so "0.8*0.9*1" yields three entries.
            In = double.Parse(sel["In"]["value"].InnerText);

            XmlElement IrNode = sel["Ir"];
            XmlElement IiNode = sel["Ii"];
            // Without an Ir element the multiplier becomes "1", so the tables that compute Ir get
            // Ir equal to In.
            if (IrNode != null)
            {
                strIr = IrNode["value"].InnerText;
                // The array is read only when the element has exactly two child nodes. Any other
                // count leaves IrArray as it was.
                if (IrNode.ChildNodes.Count == 2)
                {
                    IrArray = IrNode["array"].InnerText.Split('*').ToList();
                }
            }
            else
                strIr = "1";
            // Without an Ii element, strIi keeps its previous value (null on the first load) and
            // initPanel skips both Ii branches.
            if (IiNode != null)
            {
                strIi = IiNode["value"].InnerText;
                if (IiNode.ChildNodes.Count == 2)
                {
                    // sel["Ii"] is the same element as IiNode. The list feeds initPanel's step box
                    // and the block selection in the 630, 800 and XN tables.
                    IiArray = sel["Ii"]["array"].InnerText.Split('*').ToList();
                }
            }
        }

        /// <summary>
        /// Marks the curve selected, restyles it, rebuilds its shapes through data.Remove followed
        /// by data.Draw, and shows the panel. Tools.RemovePanel is called before any of this
        /// curve's state changes.
        /// </summary>
        public void BeSelected()
        {
            Tools.RemovePanel();
            data.CurrentStatus = Status.Selected;
            // The curve gets the selected brush, while the connection line goes back to the plain
            // line brush, the same as on deselection.
            data.MainCurve.Stroke = data.selectedBrush;
            data.ConnectionLine.Stroke = data.lineBrush;
            data.Remove();
            data.Draw();
            grid.Children.Add(panel);
        }

        /// <summary>
        /// 有几种情况： 
        ///  a) 额定电流 16
        ///  b) 额定电流和动作电流
        ///  c) 额定电流，动作电流和电流电流   （暂时有断流参数的没用，实现多个 的曲线）
        ///  d) 额定电流和长延时限流分断能力倍数
        ///  e) 额定电流和短延时限流分断能力倍数
        ///  f) 额定电流和瞬时脱扣电流倍数
        ///  g) 额定电流和长延时上下限比值上下限比值
        /// 有几种塑壳  ：
        /// BM-100-XXD，  
        /// BM-100-FTD，  
        /// BM-100-LTD，  
        /// BM-125-XXD，  
        /// BMA-125-XXA， 
        /// BM-125-XXA(new)，   
        /// BMA-160-XXA，  
        /// BM-250-XXA(new)，   
        /// BM-160-XX(new)，  
        /// BM-160-HS，   
        /// NF-250-HS，   
        /// NF-225-XN，   
        /// NF-250HT，  
        /// NF-400XN，   
        /// BM-400-XXA，  
        /// BM-400-XXD，  
        /// NF-400RN，   
        /// NF-630HT，  
        /// NF-800XN，  
        /// BM-630-XXD，  
        /// BM-800-XXD，  
        /// BM-630S-XXX，  
        /// NV-225-XN，  
        /// NV-400-XN，   
        /// NV-400UN
        /// </summary>
        public void initCurve()
        {
            // These become the two ends of the connection line, set at the end of the method.
            Point p1, p2;
            List<Point> vertices = new List<Point>();
            // Default radii of the two block arcs, measured in decades of the time axis: log10(2)
            // ≈ 0.301 and log10(3) ≈ 0.477. getBMPoints can override either through ref. Because
            // they are locals, the defaults come back on every call.
            double arc1 = Math.Log10(2), arc2 = Math.Log10(3);
            // The point list always runs the same way: the upper band edge goes from low to high
            // current, then a fixed block for the instantaneous region, then the lower edge goes
            // from high current back to low. The result is a single closed outline. DivIndex is
            // the position of the first point in that block. An alias that no case matches leaves
            // the list empty and returns 0, and vertices[0] below then throws.
            int DivIndex = getBMPoints(ref vertices, ref arc1, ref arc2);

            // The scale values are: left margin 50, baseline y = Height − 20, pixels per current
            // decade = (Width − 50) / 5, and pixels per time decade = (Height − 20) / 6. A 550 ×
            // 620 canvas gives 50, 600, 100 and 100.
            double[] reference = new double[]{
                50,
                this.canvas.Height - 20,
                (this.canvas.Width - 50) / 5,
                (this.canvas.Height - 20) / 6
            };
            // Maps each raw point to pixels on log-log axes, with five current decades from 1 to
            // 100000 across and six time decades from 0.01 to 10000 up. On the 550 × 620 example,
            // (100, 0.01) maps to x = 2·100 + 50 = 250 and y = 600. A current of 100000 lands at x
            // = 550, the right edge.
            for (int i = 0; i < vertices.Count; i++)
            {
                // This local p hides the panel field p inside the loop body.
                Point p = vertices[i];
                // Math.Log10 returns negative infinity for 0 and NaN for negative input, so In
                // must be positive for the mapped points to be finite.
                double x = Math.Log10(p.X) * reference[2] + reference[0];

                // Screen y grows downward, so the time term is subtracted from the baseline. The
                // +2 puts 0.01 (log −2) on the baseline and 10000 at y = 0.
                double y = reference[1] - (Math.Log10(vertices[i].Y) + 2) * reference[3];
                vertices[i] = new Point(x, y);
            }
            // points holds two handles per vertex, the incoming one at 2i and the outgoing one at
            // 2i+1, so it always has twice as many entries as vertices.
            List<Point> points = new List<Point>();
            for (int i = 0; i < vertices.Count; i++)
            {
                Point point1 = new Point(), point2 = new Point();

                // Each vertex gets two handles. These are the midpoints to its neighbours, shifted
                // together so the chord between them passes through the vertex, then
                // pulled 60% of the way toward the vertex. The first and last vertices use
                // themselves in place of the missing neighbour.
                point1 = (i == 0 ? vertices[0] : average(vertices[i - 1], vertices[i]));
                point2 = (i == vertices.Count - 1 ? vertices[vertices.Count - 1] : average(vertices[i], vertices[i + 1]));
                var point0 = average(point1, point2);
                var direction = sub(vertices[i], point0);
                point1 = mul(add(point1, direction), vertices[i], 0.6);
                point2 = mul(add(point2, direction), vertices[i], 0.6);
                points.Add(point1);
                points.Add(point2);
            }
            PathFigure pf = new PathFigure();

            pf.StartPoint = vertices[0];
            for (int i = 1; i < vertices.Count; i++)
            {
                // Vertices outside the window DivIndex to DivIndex+6 are joined by cubic Beziers.
                // The segment into vertex i uses vertex i−1's outgoing handle points[2i−1] and
                // vertex i's incoming handle points[2i]. Each vertex's two handles lie on one line
                // through it, which keeps the joins smooth.
                if (i < DivIndex || i > DivIndex + 6)
                {
                    var bezier = new BezierSegment(points[2 * i - 1], points[2 * i], vertices[i], true);
                    bezier.IsSmoothJoin = true;
                    pf.Segments.Add(bezier);
                }
                // Inside the window, every vertex except two is reached by a straight line. For
                // the six-point blocks, DivIndex is the block's first point, DivIndex+2 and +3 are
                // the two points at current 100000, and DivIndex+6 is the first lower-edge point.
                // Contains compares the int i as a double, so whole numbers match exactly.
                double[] lineIndex = new double[] { DivIndex, DivIndex + 2, DivIndex + 3, DivIndex + 4, DivIndex + 6 };
                if (lineIndex.Contains(i))
                {
                    pf.Segments.Add(new LineSegment(vertices[i], true));
                }
                // The arcs end on DivIndex+1 and DivIndex+5, with radius arc1 for the first and
                // arc2 for the second.
                double[] arcIndex = new double[] { DivIndex + 1, DivIndex + 5 };
                if (arcIndex.Contains(i))
                {
                    var arc = new ArcSegment();
                    arc.Point = vertices[i];
                    // The radius is chosen per arc: arc1 for the first arc and arc2 for the
                    // second.
                    double size = (i == DivIndex + 1 ? arc1 : arc2);
                    // The radius is the arc value in decades times the pixels per time decade.
                    // arc2 = log10(5) ≈ 0.699 on a 100-pixel decade gives about 70 pixels, and
                    // log10(1) gives 0.
                    arc.Size = new Size(size * reference[3], size * reference[3]);
                    // The two arcs bend opposite ways in screen coordinates. IsLargeArc false
                    // picks the shorter of the two possible arcs.
                    arc.SweepDirection = (i == DivIndex + 1 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise);
                    arc.IsLargeArc = false;
                    pf.Segments.Add(arc);
                }
            }
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pf);
            // rand.Next(1, 5) returns 1 to 4 because the upper bound is exclusive, so the line
            // never starts at the first vertex.
            p1 = vertices[rand.Next(1, 5)];
            // The far end lies 30 to 99 pixels left or right, depending on the parity of a random
            // integer, and 10 to 79 pixels lower on screen.
            p2 = new Point(p1.X + rand.Next(30, 100) * (rand.Next() % 2 == 0 ? 1 : -1), p1.Y + rand.Next(10, 80));
            // Assigning Data replaces the previous geometry, so each call redraws the outline in
            // full.
            data.MainCurve.Data = pathGeometry;
            data.ConnectionLine.X1 = p1.X;
            data.ConnectionLine.Y1 = p1.Y;
            data.ConnectionLine.X2 = p2.X;
            data.ConnectionLine.Y2 = p2.Y;
        }

        /// <summary>
        /// Chooses the point table for the model, fills points and returns the block start index
        /// that initCurve calls DivIndex. It may also change arc1 and arc2. For some models it
        /// overwrites p.boxIi.Text and p.labelIis.Content on every redraw, which replaces what
        /// initPanel or the step buttons put there.
        /// </summary>
        private int getBMPoints(ref List<Point> points, ref double arc1, ref double arc2)
        {
            // The key is dash segments 1 to 3 of the full alias, dropping the first, so
            // "a-b-c-d-e" gives "b-c-d". An alias with fewer than four segments makes string.Join
            // throw ArgumentOutOfRangeException. Matching is case-sensitive, so a segment such as
            // "630s" must match exactly, including any "(new)" suffix.
            string modelKey = string.Join("-", aliasOrg.Split('-'), 1, 3);
            switch (modelKey)
            {
                case "BM-100-STD":
                case "BM-100-BTD":
                    // An In of 32 or less takes the small table, whose tail currents are clamped
                    // to fixed values. Larger values take a table scaled entirely by In.
                    if (In <= 32)
                    {
                        p.labelIis.Content = "A";
                        p.boxIi.Text = "300";
                        // Small tables narrow the second arc to log10(1.5) ≈ 0.176, while arc1
                        // keeps its default.
                        arc2 = Math.Log10(1.5);
                        return getBM100XXDSmall(ref points);
                    }
                    else
                    {
                        // The box text is forced on each redraw. If no Ir list exists,
                        // initParasFromControls will later read it back into strIi.
                        p.boxIi.Text = "10";
                        return getBM100XXDLarge(ref points);
                    }
                case "BM-100-FTD":
                    if (In <= 32)
                    {
                        p.labelIis.Content = "A";
                        p.boxIi.Text = "400";
                        arc2 = Math.Log10(1.5);
                        return getBM100FTDSmall(ref points);
                    }
                    else
                    {
                        p.boxIi.Text = "10";
                        return getBM100FTDLarge(ref points);
                    }
                case "BM-125-LTD":
                case "BM-100-LTD":
                    if (In <= 32)
                    {
                        p.labelIis.Content = "A";
                        p.boxIi.Text = "400";
                        arc2 = Math.Log10(1.5);
                        return getBM125XXDSmall(ref points);
                    }
                    else
                    {
                        p.boxIi.Text = "10";
                        return getBM125XXDLarge(ref points);
                    }
                case "BM-125-HTA":
                case "BM-125-RTA":
                case "BMA-125-STA":
                case "BMA-125-LTA":
                case "BMA-125-HTA":
                case "NF-125-HT":
                    // log10(1) is 0, so the first block arc gets a zero radius in this family.
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    // There are three tiers: In up to 32, up to 100, and above. Only the small
                    // tier receives In as the table's extra argument.
                    if (In <= 32)
                    {
                        return getBM125XXASmall(ref points, In);
                    }
                    else if (In <= 100)
                    {
                        // The medium tier narrows the second arc to log10(3.5) ≈ 0.544.
                        arc2 = Math.Log10(3.5);
                        return getBM125XXAMedium(ref points);
                    }
                    else
                    {
                        return getBM125XXALarge(ref points);
                    }
                case "BM-125-HTA(new)":
                case "BM-125-RTA(new)":
                case "BMA-125-STA(new)":
                case "BMA-125-LTA(new)":
                case "BMA-125-HTA(new)":
                case "BMA-125-SAL(new)":
                case "BMA-125-LAL(new)":
                case "BMA-125-HAL(new)":
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    // This family splits at In 40 rather than 32, and the large side narrows the
                    // second arc to log10(3.5).
                    if (In <= 40)
                    {
                        return getBM125XXANewSmall(ref points, In);
                    }
                    else
                    {
                        arc2 = Math.Log10(3.5);
                        return getBM125XXANewLarge(ref points);
                    }
                case "BM-160-HTA":
                case "BM-160-RTA":
                case "BMA-160-STA":
                case "BMA-160-LTA":
                case "BMA-160-HTA":
                    // arc1 is log10(3.2) ≈ 0.505 here, with tiers at In 63 and 100.
                    arc1 = Math.Log10(3.2);
                    arc2 = Math.Log10(5);
                    if (In <= 63)
                    {
                        return getBM160XXASmall(ref points);
                    }
                    else if (In <= 100)
                    {
                        return getBM160XXAMedium(ref points);
                    }
                    else
                    {
                        return getBM160XXALargeOr250XXA(ref points);
                    }
                case "BM-160-HTA(new)":
                case "BM-160-RTA(new)":
                case "BMA-160-STA(new)":
                case "BMA-160-LTA(new)":
                case "BMA-160-HTA(new)":
                case "BMA-160-SAL(new)":
                case "BMA-160-LAL(new)":
                case "BMA-160-HAL(new)":
                case "BM-250-HTA(new)":
                case "BM-250-RTA(new)":
                case "BMA-250-STA(new)":
                case "BMA-250-LTA(new)":
                case "BMA-250-HTA(new)":
                case "BMA-250-SAL(new)":
                case "BMA-250-LAL(new)":
                case "BMA-250-HAL(new)":
                case "BM-160-SN(new)":
                case "BM-160-HN(new)":
                case "BL-160-SN(new)":
                case "BM-250-SN(new)":
                case "BM-250-HN(new)":
                case "BL-250-SN(new)":
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    // A single key list covers two frame sizes, and the only split is In at 80.
                    if (In <= 80)
                    {
                        return getBM160XXANewSmall(ref points);
                    }
                    else
                    {
                        return getBM160XXALargeOr250XXANew(ref points);
                    }
                case "BM-160-HS(new)":
                case "BM-250-HS(new)":
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    // This family has no In split, and its table ignores the Ir multiplier.
                    return getBM160Or250HSNew(ref points);
                case "NF-225-CN":
                case "NF-225-SN":
                case "NF-250-CN":
                case "NF-250-SN":
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    return getBM225or250CNorSN(ref points);
                case "BM-250-HTA":
                case "BM-250-RTA":
                case "BMA-250-STA":
                case "BMA-250-LTA":
                case "BMA-250-HTA":
                case "NF-250-HT":
                    // Both arcs are log10(3) here. The family reuses the large-tier table from
                    // above with no In split.
                    arc1 = Math.Log10(3);
                    arc2 = Math.Log10(3);
                    return getBM160XXALargeOr250XXA(ref points);
                case "NF-250-HS":
                    // Only arc2 changes, so arc1 keeps log10(2). The tiers split at In 50 and 100.
                    arc2 = Math.Log10(5);
                    if (In <= 50)
                    {
                        return getBM250HSSmall(ref points);
                    }
                    else if (In <= 100)
                    {
                        return getBM250HSMedium(ref points);
                    }
                    else
                    {
                        return getBM250HSLarge(ref points);
                    }
                case "NF-400-CN":
                case "NF-400-SN":
                case "NF-400-HN":
                    arc2 = Math.Log10(5);
                    // arc1 keeps its default and arc2 becomes log10(5). The table is scaled by In
                    // alone.
                    return getBM400CNorSNorHN(ref points);
                case "BM-400-CN(new)":
                case "BM-400-SN(new)":
                case "BM-400-HN(new)":
                case "BL-400-SN(new)":
                case "BL-400-HN(new)":
                    arc1 = Math.Log10(1);
                    arc2 = Math.Log10(5);
                    return getBM400XNNew(ref points);
                case "NF-400-RN":
                case "NF-400-UN":
                case "NF-630-HT":
                case "NF-630-LT":
                case "NF-630-ST":
                    arc2 = Math.Log10(5);
                    return getBM400RNorUN(ref points);
                case "NF-630-CN":
                case "NF-630-SN":
                case "NF-630-HN":
                case "NF-800-CN":
                case "NF-800-SN":
                case "NF-800-HN":
                case "NF-800-RN":
                case "NV-800-RN":
                    arc2 = Math.Log10(5);
                    // The comparison is strict, so an In of exactly 700 takes the large table,
                    // whose Ii blocks use fixed currents.
                    if (In < 700)
                    {
                        return getBM800XNSmall(ref points);
                    }
                    else
                    {
                        return getBM800XNLarge(ref points);
                    }
                case "BMA-400-LTA":
                case "BMA-400-HTA":
                case "BMA-400-RTA":
                    // These families set the second arc to log10(2), the same value as the default
                    // first arc.
                    arc2 = Math.Log10(2);
                    return getBM400XXA(ref points);
                case "BMA-400-STD":
                    arc2 = Math.Log10(2);
                    return getBM400XXD(ref points);
                case "BMA-630-HTD":
                case "BMA-630-RTD":
                    arc2 = Math.Log10(2);
                    return getBM630XXD(ref points);
                case "BMA-800-HTD":
                case "BMA-800-RTD":
                    arc2 = Math.Log10(2);
                    return getBM800XXD(ref points);
                case "BM-630s-STD":
                case "BM-630s-STA":
                case "BM-630s-LTD":
                case "BM-630s-LTA":
                case "BM-630s-HTD":
                case "BM-630s-HTA":
                case "BM-630s-RTD":
                case "BM-630s-RTA":
                case "BMA-630s-STD":
                case "BMA-630s-STA":
                case "BMA-630s-LTD":
                case "BMA-630s-LTA":
                case "BMA-630s-HTD":
                case "BMA-630s-HTA":
                case "BMA-630s-RTD":
                case "BMA-630s-RTA":
                    arc2 = Math.Log10(2);
                    // All sixteen keys share one Ir-scaled table.
                    return getBM630sXTX(ref points);
                case "NV-225-CN":
                case "NV-225-SN":
                case "NV-250-CN":
                case "NV-250-SN":
                    arc2 = Math.Log10(5);
                    // This table has the same shape as getBM225or250CNorSN, with a shorter upper
                    // tail and slightly different lower-edge and block currents.
                    return getBL160to250XN(ref points);
                case "NV-400-CN":
                case "NV-400-SN":
                case "NV-400-HN":
                    arc2 = Math.Log10(5);
                    return getBL400XN(ref points);
                case "NV-400-UN":
                    arc2 = Math.Log10(5);
                    return getBL400UN(ref points);
            }

            // An unmatched key leaves points as the empty list initCurve passed in, and the method
            // returns 0.
            return 0;
        }
        /// <summary>
        /// Builds the small-tier outline from an upper edge, a six-point block and a lower edge.
        /// Upper-edge points up to 240 are kept, and the first one beyond 240 is pulled back to 240
        /// and ends the edge. Lower-edge points are walked from high to low current, and any beyond
        /// 360 are pulled to 360 rather than dropped.
        /// </summary>
        private int getBM100XXDSmall(ref List<Point> points)
        {
            // Assigning through ref replaces the caller's list reference, so initCurve receives
            // this new list, not the one it created.
            points = new List<Point>();
            // Currents scale with In, but the last point sits at a fixed 240 with a time of
            // 0.15·In/30. In = 32 gives (240, 0.16), and every point stays within 240, so all
            // eight are kept.
            List<Point> top = new List<Point>() {
                                new Point(1.05*In,7200),
                                new Point(1.05*In,1800),
                                new Point(1.06*In,600),
                                new Point(1.11*In,240),
                                new Point(1.48*In,60),
                                new Point(2.21*In,20),
                                new Point(5.8*In,1),
                                new Point(240,0.15*In/30)};
            // Worked for In = 32: currents from 1.22·32 = 39.04 up to 5.98·32 = 191.36 stay as
            // they are. 11.66·32 = 373.12 and every larger entry are drawn at 360, which stacks
            // five points on that x at different times.
            List<Point> bottom = new List<Point>() {
                                new Point(1.22*In,7200),
                                new Point(1.32*In,1800),
                                new Point(1.49*In,600),
                                new Point(2.23*In,120),
                                new Point(5.98*In,10),
                                new Point(11.66*In,2),
                                new Point(15.79*In,1),
                                new Point(19.34*In,0.5),
                                new Point(22.74*In,0.2),
                                new Point(24.18*In,0.1)};
            // initCurve depends on this order. Point 0 is reached by a line, 1 by the arc1 arc, 2
            // and 3 by lines at current 100000 (the plot's right edge), 4 by a line and 5 by the
            // arc2 arc. The first lower-edge point follows by a line.
            List<Point> block = new List<Point>() {
                                new Point(240,0.01),
                                new Point(240,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(400,0.02),
                                new Point(360,0.025)};
            // index ends equal to the number of upper points added: i+1 when a point was pulled
            // back, and top.Count otherwise.
            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 240)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(240, top[i].Y));
                    index = i + 1;
                    break;
                }
                // This runs only after a kept point. The break path skips it, so the i+1 set just
                // before survives.
                index = top.Count;
            }
            // The block starts at position index, which is why the same number is returned.
            points.AddRange(block);


            // Iterating backward reverses the lower edge, so the outline comes back from high
            // current to low.
            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 360)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(360, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// In the large tier every current is a multiple of In, so nothing is clamped. The lower
        /// edge is reversed in place and the block starts at top.Count.
        /// </summary>
        private int getBM100XXDLarge(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.04*In,7200),
                                new Point(1.05*In,1800),
                                new Point(1.29*In,240),
                                new Point(4.39*In,10),
                                new Point(8*In,1)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.22*In,7200),
                                new Point(1.26*In,3600),
                                new Point(1.97*In,360),
                                new Point(3*In,100.97),
                                new Point(4.9*In,30),
                                new Point(6*In,20),
                                new Point(8.48*In,10),
                                new Point(10*In,6.84),
                                new Point(12.42*In,1.6)};
            // Reversing before concatenation makes the lower edge run from high current back to
            // low.
            bottom.Reverse();
            // The block's first two points coincide at the upper edge's last current, 8·In, and
            // its last point sits at the lower edge's last current, 12.42·In, so the block meets
            // both edges.
            List<Point> block = new List<Point>() {
                                new Point(8*In,0.01),
                                new Point(8*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(16.21*In,0.02),
                                new Point(12.42*In,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Same layout as getBM100XXDLarge, with seven upper points. The lower edge's last two
        /// entries share 12.42·In, so after reversal it climbs straight up that current from 0.2 to
        /// 3 before curving back.
        /// </summary>
        private int getBM100FTDLarge(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.04*In,7200),
                                new Point(1.05*In,1800),
                                new Point(1.29*In,240),
                                new Point(2*In,60),
                                new Point(4.1*In,10),
                                new Point(6*In,4.6),
                                new Point(8*In,1)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.21*In,7200),
                                new Point(1.24*In,3600),
                                new Point(2*In,380),
                                new Point(6*In,25),
                                new Point(10*In,6.84),
                                new Point(12.42*In,3),
                                new Point(12.42*In,0.2)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                new Point(8*In,0.01),
                                new Point(8*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(16.14*In,0.02),
                                new Point(12.42*In,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Small-tier variant with clamp limits of 320 for the upper edge and 480 for the lower
        /// edge. For In = 32, 7.15·32 = 228.8 stays and all six upper points are kept, so it
        /// returns 6. The lower entry 22.41·32 = 717.12 is pulled to 480.
        /// </summary>
        private int getBM100FTDSmall(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.04*In,7200),
                                new Point(1.04*In,1800),
                                new Point(1.18*In,240),
                                new Point(3*In,10),
                                new Point(7.15*In,1),
                                new Point(320,0.2)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.2*In,7200),
                                new Point(1.3*In,1800),
                                new Point(2*In,240),
                                new Point(3*In,60),
                                new Point(6.2*In,10),
                                new Point(9.9*In,3.3),
                                new Point(12.2*In,2),
                                new Point(22.41*In,0.5),
                                new Point(480,0.2),
                                new Point(480,0.1),
                                new Point(480,0.04)};
            // The block runs from the 320 clamp current out to 100000 and returns to the 480 lower
            // clamp through 650 and 500.
            List<Point> block = new List<Point>() {
                                new Point(320,0.01),
                                new Point(320,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(650,0.02),
                                new Point(500,0.03)};
            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 320)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(320, top[i].Y));
                    index = i + 1;
                    break;
                }
                index = top.Count;
            }
            points.AddRange(block);


            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 480)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(480, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// Small-tier variant with clamp limits of 400 and 600. For In = 32, 11.72·32 = 375.04
        /// stays and the fixed tail (400, 0.16) ends the edge. On the lower edge, 22·32 = 704 and
        /// 30·32 = 960 are pulled to 600.
        /// </summary>
        private int getBM125XXDSmall(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*In,7200),
                                new Point(1.06*In,3600),
                                new Point(1.13*In,240),
                                new Point(2.3*In,20),
                                new Point(6.54*In,2),
                                new Point(10*In,0.75),
                                new Point(11.72*In,0.5),
                                new Point(400,0.15*In/30)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.23*In,7200),
                                new Point(1.3*In,1800),
                                new Point(1.46*In,600),
                                new Point(2.25*In,120),
                                new Point(4.87*In,20),
                                new Point(13.24*In,2),
                                new Point(18.24*In,1),
                                new Point(22*In,0.64),
                                new Point(30*In,0.3),
                                new Point(600,0.1)};
            List<Point> block = new List<Point>() {
                                new Point(400,0.01),
                                new Point(400,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(800,0.02),
                                new Point(600,0.03)};

            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 400)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(400, top[i].Y));
                    index = i + 1;
                    break;
                }
                index = top.Count;
            }
            points.AddRange(block);


            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 600)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(600, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// Large-tier layout scaled by In. The block meets the upper edge at 8.83·In and the lower
        /// edge at 14.18·In.
        /// </summary>
        private int getBM125XXDLarge(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.03*In,7200),
                                new Point(1.04*In,1800),
                                new Point(1.09*In,600),
                                new Point(2*In,60),
                                new Point(4.74*In,10),
                                new Point(8.83*In,1)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.2*In,7200),
                                new Point(1.27*In,3600),
                                new Point(1.74*In,600),
                                new Point(2.93*In,120),
                                new Point(5.33*In,30),
                                new Point(12.31*In,5),
                                new Point(14.18*In,1.7)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                new Point(8.83*In,0.01),
                                new Point(8.83*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(18.77*In,0.02),
                                new Point(14.18*In,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Ir is In times the multiplier in strIr, so In 20 with strIr 0.8 gives Ir 16. The tail
        /// times scale by Ir/In, which equals the multiplier, and the clamp limits are 400 and 600.
        /// double.Parse throws FormatException if strIr is not a number.
        /// </summary>
        private int getBM125XXASmall(ref List<Point> points, double inA)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,600),
                                new Point(1.57*Ir,60),
                                new Point(3*Ir,10),         //  10s
                                new Point(6*Ir,2),
                                new Point(10*Ir,0.7),
                                new Point(400,0.15*Ir/In)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),    //  2h
                                new Point(1.43*Ir,1800),    //  30min
                                new Point(1.66*Ir,360),     //  6min
                                new Point(2.64*Ir,60),      //  60s
                                new Point(5.57*Ir,10),      //  10s
                                new Point(10*Ir,3),
                                new Point(15*Ir,1.4),
                                new Point(600,0.2*Ir/In)};
            // The block's first two points differ (400, then 1000), so the first arc spans two
            // currents at time 0.01 instead of joining a point to itself.
            List<Point> block = new List<Point>() {
                                new Point(400,0.01),
                                new Point(1000,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(1600,0.02),
                                new Point(600,0.05)};
            // An inA of 15 or less shortens the upper tail to 0.1·Ir/In. Otherwise the lower tail
            // time becomes 0.3·Ir/In below 30 or 0.4·Ir/In from 30 up. With inA 20 and multiplier
            // 0.8, the lower tail is (600, 0.24).
            if (inA <= 15)
                top[top.Count - 1] = new Point(400, 0.1 * Ir / In);
            else
            {
                double endTime = inA < 30 ? 0.3 : 0.4;
                bottom[bottom.Count - 1] = new Point(600, endTime * Ir / In);
            }
            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 400)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(400, top[i].Y));
                    index = i + 1;
                    break;
                }
                index = top.Count;
            }
            points.AddRange(block);


            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 600)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(600, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// The edges are scaled by Ir, but the tail currents and the block use In directly. The
        /// multiplier therefore moves the curved part and scales the tail times (1× and 1.5×),
        /// while the block stays at fixed multiples of In. Worked for In 63 and multiplier 0.8: Ir
        /// is 50.4 and the upper tail is (705.6, 0.8).
        /// </summary>
        private int getBM125XXAMedium(ref List<Point> points)
        {
            double IrMultiplier = double.Parse(strIr);
            double Ir = In * IrMultiplier;
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,1800),
                                new Point(1.3*Ir,240),
                                new Point(1.95*Ir,60),
                                new Point(3.03*Ir,20),
                                new Point(4.54*Ir,10),
                                new Point(6.88*Ir,5),
                                new Point(11.2*In,1*IrMultiplier)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),
                                new Point(1.43*Ir,1800),
                                new Point(2.01*Ir,360),
                                new Point(2.87*Ir,120),
                                new Point(9.86*Ir,10),
                                new Point(14.52*Ir,5),
                                new Point(16.8*In,1.5*IrMultiplier)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                new Point(11.2*In,0.01),
                                new Point(15.61*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(22.47*In,0.02),
                                new Point(16.8*In,0.05)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Same structure as the medium table, with tails at 9.6·In and 14.4·In and tail times of
        /// 1× and 2× the multiplier. The block runs from 9.6·In to 19.28·In.
        /// </summary>
        private int getBM125XXALarge(ref List<Point> points)
        {
            double IrMultiplier = double.Parse(strIr);
            double Ir = In * IrMultiplier;
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,1800),
                                new Point(1.3*Ir,240),
                                new Point(1.95*Ir,60),
                                new Point(3.03*Ir,20),
                                new Point(4.54*Ir,10),
                                new Point(6.88*Ir,5),
                                new Point(9.6*In,1*IrMultiplier)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),
                                new Point(1.43*Ir,1800),
                                new Point(2.01*Ir,360),
                                new Point(2.87*Ir,120),
                                new Point(6.77*Ir,20),
                                new Point(9.87*Ir,10),
                                new Point(13.36*Ir,5),
                                new Point(14.4*In,2*IrMultiplier)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                new Point(9.6*In,0.01),
                                new Point(12.56*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(19.28*In,0.02),
                                new Point(14.4*In,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Same points, threshold rules and clamp limits as getBM125XXASmall. getBMPoints sends In
        /// up to 40 here, where that family stops at 32.
        /// </summary>
        private int getBM125XXANewSmall(ref List<Point> points, double inA)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,600),
                                new Point(1.57*Ir,60),
                                new Point(3*Ir,10),         //  10s
                                new Point(6*Ir,2),
                                new Point(10*Ir,0.7),
                                new Point(400,0.15*Ir/In)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),    //  2h
                                new Point(1.43*Ir,1800),    //  30min
                                new Point(1.66*Ir,360),     //  6min
                                new Point(2.64*Ir,60),      //  60s
                                new Point(5.57*Ir,10),      //  10s
                                new Point(10*Ir,3),
                                new Point(15*Ir,1.4),
                                new Point(600,0.2*Ir/In)};
            List<Point> block = new List<Point>() {
                                new Point(400,0.01),
                                new Point(1000,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(1600,0.02),
                                new Point(600,0.05)};
            if (inA <= 15)
                top[top.Count - 1] = new Point(400, 0.1 * Ir / In);
            else
            {
                double endTime = inA < 30 ? 0.3 : 0.4;
                bottom[bottom.Count - 1] = new Point(600, endTime * Ir / In);
            }
            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 400)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(400, top[i].Y));
                    index = i + 1;
                    break;
                }
                index = top.Count;
            }
            points.AddRange(block);


            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 600)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(600, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// The tails sit at 8·In with time 2× the multiplier and at 12·In with time 4× the
        /// multiplier. The block is In-based and spans 8·In to 16·In before returning to 12·In.
        /// </summary>
        private int getBM125XXANewLarge(ref List<Point> points)
        {
            double IrMultiplier = double.Parse(strIr);
            double Ir = In * IrMultiplier;
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,1800),
                                new Point(1.3*Ir,240),
                                new Point(1.95*Ir,60),
                                new Point(3.03*Ir,20),
                                new Point(4.54*Ir,10),
                                new Point(6.88*Ir,5),
                                new Point(8*In,2*IrMultiplier)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),
                                new Point(1.43*Ir,1800),
                                new Point(2.01*Ir,360),
                                new Point(2.87*Ir,120),
                                new Point(9.86*Ir,10),
                                new Point(12*In,4*IrMultiplier)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                new Point(8*In,0.01),
                                new Point(15.61*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(16*In,0.02),
                                new Point(12*In,0.05)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Clamp limits are 800 and 1200. For In 63 and multiplier 1, the upper edge fits (11.01·63
        /// = 693.63) and returns 7. On the lower edge, 20·63 = 1260 and 23.79·63 = 1498.77 are
        /// pulled to 1200.
        /// </summary>
        private int getBM160XXASmall(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.05*Ir,7200),
                                new Point(1.1*Ir,1800),
                                new Point(1.26*Ir,600),
                                new Point(1.95*Ir,60),
                                new Point(4.3*Ir,10),
                                new Point(11.01*Ir,2),
                                new Point(800,0.7*Ir/In)};
            List<Point> bottom = new List<Point>() {
                                new Point(1.26*Ir,7200),    //  2h
                                new Point(1.43*Ir,1800),    //  30min
                                new Point(2.01*Ir,360),     //  6min
                                new Point(3.81*Ir,60),      //  60s
                                new Point(9.88*Ir,10),      //  10s
                                new Point(15*Ir,4.65),
                                new Point(20*Ir,2.75),
                                new Point(23.79*Ir,2),      //  2s
                                new Point(1200,1*Ir/In)};
            // The block reaches from the 800 clamp to 100000 and returns to the 1200 lower clamp,
            // so it matches the limits used in the loops below.
            List<Point> block = new List<Point>() {
                                new Point(800,0.01),
                                new Point(1000,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(1600,0.02),
                                new Point(1200,0.05)};

            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 800)
                {
                    points.Add(top[i]);
                }
                else
                {
                    points.Add(new Point(800, top[i].Y));
                    index = i + 1;
                    break;
                }
                index = top.Count;
            }
            points.AddRange(block);


            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 1200)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(1200, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// Everything is scaled by Ir, including the block, so the whole shape shifts with the
        /// multiplier. The block meets the edges at 12.13·Ir and 18.54·Ir.
        /// </summary>
        private int getBM160XXAMedium(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                    new Point(1.05*Ir,7200),
                                    new Point(1.1*Ir,1800),
                                    new Point(1.26*Ir,600),
                                    new Point(1.95*Ir,60),
                                    new Point(3.03*Ir,20),
                                    new Point(6.42*Ir,5),
                                    new Point(10.35*Ir,2),
                                    new Point(12.13*Ir,1)};
            List<Point> bottom = new List<Point>() {
                                    new Point(1.26*Ir,7200),    //  2h
                                    new Point(1.43*Ir,1800),    //  30min
                                    new Point(2.01*Ir,360),     //  6min
                                    new Point(2.87*Ir,120),     //  2min
                                    new Point(9.86*Ir,10),      //  10s
                                    new Point(14.52*Ir,5),
                                    new Point(18.54*Ir,1.5)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                    new Point(12.13*Ir,0.01),
                                    new Point(15.61*Ir,0.01),
                                    new Point(100000,0.01),
                                    new Point(100000,0.02),
                                    new Point(22.47*Ir,0.02),
                                    new Point(18.54*Ir,0.05)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Shared by the large tier of one family and a whole second family. Every point, block
        /// included, scales with Ir.
        /// </summary>
        private int getBM160XXALargeOr250XXA(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                    new Point(1.05*Ir,7200),
                                    new Point(1.1*Ir,1800),
                                    new Point(1.26*Ir,600),
                                    new Point(1.95*Ir,60),
                                    new Point(3.03*Ir,20),
                                    new Point(6.43*Ir,5),
                                    new Point(9.51*Ir,1)};
            List<Point> bottom = new List<Point>() {
                                    new Point(1.26*Ir,7200),    //  2h
                                    new Point(1.44*Ir,1800),    //  30min
                                    new Point(2.01*Ir,360),     //  6min
                                    new Point(2.87*Ir,120),     //  2min
                                    new Point(6.77*Ir,20),      //  20s
                                    new Point(9.87*Ir,10),      //  10s
                                    new Point(13.36*Ir,5),      //  5s
                                    new Point(14.53*Ir,2)};     //  2s
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                    new Point(9.51*Ir,0.01),
                                    new Point(12.56*Ir,0.01),
                                    new Point(100000,0.01),
                                    new Point(100000,0.02),
                                    new Point(19.28*Ir,0.02),
                                    new Point(14.53*Ir,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// The upper tail time is 0.5·Ir/In for In up to 40 and 0.7·Ir/In above, appended as a
        /// ninth upper point at 800. The clamp limits are 800 and 1200. For In 63 and multiplier 1,
        /// 10.67·63 = 672.21 stays, all nine points are kept and the method returns 9.
        /// </summary>
        private int getBM160XXANewSmall(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                    new Point(1.05*Ir,7200),
                                    new Point(1.1*Ir,1800),
                                    new Point(1.22*Ir,600),
                                    new Point(1.42*Ir,240),
                                    new Point(1.94*Ir,60),
                                    new Point(3.03*Ir,20),
                                    new Point(6.4*Ir,5),
                                    new Point(10.67*Ir,2)};
            double endTime = In <= 40 ? 0.5 : 0.7;
            top.Add(new Point(800, endTime * Ir / In));
            List<Point> bottom = new List<Point>() {
                                    new Point(1.18*Ir,7200),
                                    new Point(1.33*Ir,1800),
                                    new Point(1.65*Ir,600),
                                    new Point(2.06*Ir,240),
                                    new Point(3.49*Ir,60),
                                    new Point(6.18*Ir,20),
                                    new Point(13.24*Ir,5),
                                    new Point(22.11*Ir,2),
                                    new Point(1200,1*Ir/In)};
            List<Point> block = new List<Point>() {
                                    new Point(800,0.01),
                                    new Point(1000,0.01),
                                    new Point(100000,0.01),
                                    new Point(100000,0.02),
                                    new Point(1600,0.02),
                                    new Point(1200,0.05)
            };
            int index = 0;
            for (int i = 0; i < top.Count; i++)
            {
                if (top[i].X <= 800)
                {
                    points.Add(top[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(800, top[i].Y));
                    break;
                }
            }
            // points started empty, so its count here equals the upper points added and is the
            // block's start index.
            index = points.Count;
            points.AddRange(block);
            for (int i = bottom.Count - 1; i >= 0; i--)
            {
                if (bottom[i].X <= 1200)
                {
                    points.Add(bottom[i]);
                    continue;
                }
                else
                {
                    points.Add(new Point(1200, bottom[i].Y));
                    continue;
                }
            }
            return index;
        }
        /// <summary>
        /// The edges scale by Ir, but the tails and block use In. The upper tail (8·In) has time 2×
        /// the multiplier and the lower tail (12·In) has time 5× the multiplier, while the block
        /// spans 8·In to 15.5·In.
        /// </summary>
        private int getBM160XXALargeOr250XXANew(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() { new Point(1.05 * Ir, 7200), 
                                        new Point(1.1 * Ir, 1800), 
                                        new Point(1.22 * Ir, 600), 
                                        new Point(1.42 * Ir, 240), 
                                        new Point(1.95 * Ir, 60),
                                        new Point(3.03 * Ir, 20), 
                                        new Point(4.3 * Ir, 10), 
                                        new Point(6.53 * Ir, 5), 
                                        new Point(8*In, 2*Ir/In)};
            List<Point> bottom = new List<Point>() {new Point(1.26 * Ir, 7200), 
                                        new Point(1.44 * Ir, 1800), 
                                        new Point(1.79 * Ir, 600), 
                                        new Point(2.23 * Ir, 240), 
                                        new Point(3.81 * Ir, 60), 
                                        new Point(6.77 * Ir, 20),  
                                        new Point(12 * In, 5 * Ir / In)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                        new Point(8 * In, 0.01),  
                                        new Point(12.56 * In, 0.01), 
                                        new Point(100000, 0.01),  
                                        new Point(100000, 0.02),  
                                        new Point(15.5 * In, 0.02), 
                                        new Point(12 * In, 0.04)  
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Every point is a multiple of In and strIr is not read, so changing an Ir setting does
        /// not reshape this curve.
        /// </summary>
        private int getBM160Or250HSNew(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                    new Point(1.05*In,7200),
                                    new Point(1.11*In,1800),
                                    new Point(1.26*In,600),
                                    new Point(1.53*In,240),
                                    new Point(2.48*In,60),
                                    new Point(4.33*In,20),
                                    new Point(6.64*In,10),
                                    new Point(8*In,4)
            };
            List<Point> bottom = new List<Point>() {
                                    new Point(1.24*In,7200),
                                    new Point(1.43*In,1800),
                                    new Point(1.82*In,600),
                                    new Point(2.46*In,240),
                                    new Point(4.49*In,60),
                                    new Point(9.19*In,20),
                                    new Point(12*In,7)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                    new Point(8 * In, 0.01), 
                                    new Point(12.56 * In, 0.01), 
                                    new Point(100000, 0.01), 
                                    new Point(100000, 0.02), 
                                    new Point(15.5 * In, 0.02), 
                                    new Point(12 * In, 0.04)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// In-based table with the same block currents as getBM160XXALargeOr250XXANew. The upper
        /// tail ends at (8·In, 1.3) and the lower tail at (12·In, 2.5).
        /// </summary>
        private int getBM400XNNew(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                    new Point(1.06*In,7200),    //  2h
                                    new Point(1.1*In,1800),      //  30min
                                    new Point(1.19*In,600),
                                    new Point(1.35*In,240),     //  4min
                                    new Point(1.94*In,60),      //  60s
                                    new Point(3.06*In,20),      //  20S
                                    new Point(5.99*In,5),       //   5s
                                    new Point(8*In,1.3)};
            List<Point> bottom = new List<Point>() {
                                    new Point(1.23*In,7200),    //  2h
                                    new Point(1.47*In,1800),    //  30min
                                    new Point(1.9*In,600),      //  10min
                                    new Point(2.45*In,240),     //  4min
                                    new Point(4.07*In,60),      //  1min
                                    new Point(6.83*In,20),      //  20s
                                    new Point(9.24*In,10),       //  10s
                                    new Point(12*In,2.5)};
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                    new Point(8*In,0.01),
                                    new Point(12.56*In,0.01),
                                    new Point(100000,0.01),
                                    new Point(100000,0.02),
                                    new Point(15.5*In,0.02),
                                    new Point(12*In,0.04)};
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Ir-based table with a dense upper edge. The block meets the upper edge at 10.96·Ir, with
        /// its first two points coinciding, and the lower edge at 16.74·Ir.
        /// </summary>
        private int getBM225or250CNorSN(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                        new Point(1.05*Ir,7200),    //  2h
                                        new Point(1.14*Ir,1200),    //  20min
                                        new Point(1.33*Ir,360),     //  6min
                                        new Point(1.61*Ir,120),      //  2min
                                        new Point(1.95*Ir,60),      //  60s
                                        new Point(2.54*Ir,30),      //  30s
                                        new Point(4.3*Ir,10),
                                        new Point(6.43*Ir,5),
                                        new Point(10*Ir,2),
                                        new Point(10.96*Ir,1)};    // 1s
            List<Point> bottom = new List<Point>() 
            {
                                        new Point(1.26*Ir,7200),    //  2h
                                        new Point(1.43*Ir,1800),    //  30min
                                        new Point(1.54*Ir,1200),    //  20min
                                        new Point(2*Ir,360),//  6min
                                        new Point(2.87*Ir,120),     //  2min
                                        new Point(3.81*Ir,60),      //  1min
                                        new Point(5.44*Ir,30),      //  30s
                                        new Point(9.8*Ir,10),       //  10s
                                        new Point(13.87*Ir,5),      //  5s
                                        new Point(16.57*Ir,2),
                                        new Point(16.74*Ir,1)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                        new Point(10.96*Ir,0.01),
                                        new Point(10.96*Ir,0.01),
                                        new Point(100000,0.01),
                                        new Point(100000,0.02),
                                        new Point(22.02*Ir,0.02),
                                        new Point(16.74*Ir,0.05)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Shares its upper edge with getBM250HSMedium. The two differ only in four lower-edge
        /// points between 14 min and 60 s. The block runs from 20·In out and back through 40·In to
        /// 30·In.
        /// </summary>
        private int getBM250HSSmall(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                        new Point(1.06*In,7200),    //  2h
                                        new Point(1.12*In,1800),    //  30min
                                        new Point(1.2*In,840),      //  14min
                                        new Point(1.36*In,360),     //  6min
                                        new Point(1.77*In,120),     //  2min
                                        new Point(2.16*In,60),      //  1min
                                        new Point(3.43*In,20),      //  20s
                                        new Point(8.6*In,5),        //  5s
                                        new Point(16.44*In,2),
                                        new Point(20*In,0.8)            //  0.8s
            };
            List<Point> bottom = new List<Point>() {new Point(1.2 * In, 7200),
                                        new Point(1.35 * In, 1800),  //  30min
                                        new Point(1.51 * In, 840),   //  14min
                                        new Point(1.83 * In, 360),   //  6min
                                        new Point(2.53 * In, 120),   //  2min
                                        new Point(3.38 * In, 60),    //  60s
                                        new Point(5.99 * In, 20),    //  20s
                                        new Point(16 * In, 5),     //  5s
                                        new Point(30 * In, 1.7)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {
                                        new Point(20*In,0.01),
                                        new Point(20*In,0.01),
                                        new Point(100000,0.01),
                                        new Point(100000,0.02),
                                        new Point(40*In,0.02),
                                        new Point(30*In,0.05)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Same upper edge and block as getBM250HSSmall, with the lower edge shifted to higher
        /// currents at the 14 min to 60 s points.
        /// </summary>
        private int getBM250HSMedium(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>()
            {
                                    new Point(1.06*In,7200),    //  2h
                                    new Point(1.12*In,1800),    //  30min
                                    new Point(1.2*In,840),      //  14min
                                    new Point(1.36*In,360),     //  6min
                                    new Point(1.77*In,120),     //  2min
                                    new Point(2.16*In,60),      //  1min
                                    new Point(3.43*In,20),      //  20s
                                    new Point(8.6*In,5),        //  5s
                                    new Point(16.44*In,2),
                                    new Point(20*In,0.8)            //  0.8s
            };
            List<Point> bottom = new List<Point>()
            {
                                    new Point(1.2*In,7200),
                                    new Point(1.35*In,1800),  //  30min
                                    new Point(1.57 * In,840),  //  14min
                                    new Point(1.91 * In,360),  //  6min
                                    new Point(2.72 * In,120),  //  2min
                                    new Point(3.61 * In,60),   //  60s
                                    new Point(5.99 * In,20),   //  20s
                                    new Point(16 * In,5),    //  5s
                                    new Point(30 * In,1.7)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>()
            {
                                    new Point(20*In,0.01),
                                    new Point(20*In,0.01),
                                    new Point(100000,0.01),
                                    new Point(100000,0.02),
                                    new Point(40*In,0.02),
                                    new Point(30*In,0.05)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// The large tier ends earlier. The upper tail is at 7.87·In and the lower one at 11.73·In,
        /// and the block rejoins at those currents.
        /// </summary>
        private int getBM250HSLarge(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>()
            {
                                new Point(1.06*In,7200),    //  2h
                                new Point(1.12*In,1800),    //  30min
                                new Point(1.26*In,600),
                                new Point(1.53*In,240),     //  4min
                                new Point(2.48*In,60),      //  1min
                                new Point(4.33*In,20),      //  20s
                                new Point(7.87*In,4)
            };
            List<Point> bottom = new List<Point>()
            {
                                new Point(1.23*In,7200),
                                new Point(1.43*In,1800),  //  30min
                                new Point(1.82*In,600),
                                new Point(2.46*In,240),  //  4min
                                new Point(4.51*In,60),   //  60s
                                new Point(9.4*In,20),   //  20s
                                new Point(11.73*In,8)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>()
            {
                                new Point(7.87*In,0.01),
                                new Point(7.87*In,0.01),
                                new Point(100000,0.01),
                                new Point(100000,0.02),
                                new Point(15*In,0.02),
                                new Point(11.73*In,0.05)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Here the block's first point is at time 0.034, its base line is at 0.02 rather than
        /// 0.01, and its two points at current 100000 coincide, so the line between them has zero
        /// length.
        /// </summary>
        private int getBM400XXA(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                        new Point(1.04*Ir,7200),
                                        new Point(1.08*Ir,1800),
                                        new Point(1.18*Ir,600),
                                        new Point(1.33*Ir,240),
                                        new Point(1.9*Ir,60),
                                        new Point(4.15*Ir,10),
                                        new Point(5.91*Ir,5),
                                        new Point(7.6*Ir,2),
                                        new Point(7.93*Ir,0.5)};
            List<Point> bottom = new List<Point>() {
                                        new Point(1.22*Ir,7200),    //  2h
                                        new Point(1.47*Ir,1800),    //  30min
                                        new Point(1.88*Ir,600),
                                        new Point(2.38*Ir,240),     //  4min
                                        new Point(4.07*Ir,60),
                                        new Point(8.93*Ir,10),      //  10s
                                        new Point(10.47*Ir,5),      //  5s
                                        new Point(11.67*Ir,2),      //  2s
                                        new Point(11.82*Ir,1)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>()
            {
                                        new Point(7.93*Ir,0.034),
                                        new Point(9.42*Ir,0.02),
                                        new Point(100000,0.02),
                                        new Point(100000,0.02),
                                        new Point(14.12*Ir,0.02), 
                                        new Point(11.82*Ir,0.034)
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// The In-based counterpart of getBM400XXA, with an extra 20 s lower point and a 1.24 s
        /// lower tail. The block is the same shape, at 9.69·In and 14.49·In.
        /// </summary>
        private int getBM400XXD(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.04 * In, 7200), 
                                                new Point(1.08 * In, 1800), 
                                                new Point(1.18 * In, 600), 
                                                new Point(1.33 * In, 240), 
                                                new Point(1.9 * In, 60), 
                                                new Point(3.01 * In, 20), 
                                                new Point(5.91 * In, 5), 
                                                new Point(7.6 * In, 2),  
                                                new Point(7.93 * In, 1)
            };
            List<Point> bottom = new List<Point>() {new Point(1.22 * In, 7200), 
                                                new Point(1.47 * In, 1800), 
                                                new Point(1.88 * In, 600), 
                                                new Point(2.38 * In, 240), 
                                                new Point(4.07 * In, 60), 
                                                new Point(6.83 * In, 20), 
                                                new Point(8.93 * In, 10), 
                                                new Point(10.47 * In, 5), 
                                                new Point(11.67 * In, 2),  
                                                new Point(11.82 * In, 1.24)
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(7.93 * In, 0.034), 
                                                  new Point(9.69 * In, 0.02),  
                                                  new Point(100000, 0.02), 
                                                  new Point(100000, 0.02), 
                                                  new Point(14.49 * In, 0.02), 
                                                  new Point(11.82 * In, 0.034)  
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// In-based table whose block meets the upper edge at 9.3·In and the lower edge at
        /// 14.31·In. getBL400XN uses the same lower edge and block with a different upper tail.
        /// </summary>
        private int getBM400CNorSNorHN(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.06 * In, 7200),   
                                        new Point(1.1 * In, 1800),  
                                        new Point(1.19 * In, 600),  
                                        new Point(1.35 * In, 240),  
                                        new Point(1.94 * In, 60),  
                                        new Point(3.06 * In, 20), 
                                        new Point(5.99 * In, 5),   
                                        new Point(9.3 * In, 1)    
            };
            List<Point> bottom = new List<Point>() {new Point(1.3 * In, 7200),  
                                        new Point(1.48 * In, 1800),  
                                        new Point(1.9 * In, 600), 
                                        new Point(2.45 * In, 240),
                                        new Point(4.07 * In, 60), 
                                        new Point(6.83 * In, 20), 
                                        new Point(9.24 * In, 10),  
                                        new Point(12.14 * In, 5),  
                                        new Point(14.31 * In, 2)    
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(9.3 * In, 0.01),
                                      new Point(9.3 * In, 0.01),
                                      new Point(100000, 0.01),
                                      new Point(100000, 0.02),
                                      new Point(20 * In, 0.02),  
                                      new Point(14.31 * In, 0.05)    
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// In-based table whose upper tail ends at 8.53·In and lower tail at 11.5·In. getBL400UN
        /// uses identical points.
        /// </summary>
        private int getBM400RNorUN(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.06 * In, 7200),  
                                        new Point(1.1 * In, 1800),  
                                        new Point(1.19 * In, 600),  
                                        new Point(1.35 * In, 240),  
                                        new Point(1.94 * In, 60),  
                                        new Point(3.06 * In, 20), 
                                        new Point(5.99 * In, 5),  
                                        new Point(8.53 * In, 1.4)    
            };
            List<Point> bottom = new List<Point>() {new Point(1.3 * In, 7200),  
                                        new Point(1.48 * In, 1800),  
                                        new Point(1.9 * In, 600), 
                                        new Point(2.45 * In, 240),
                                        new Point(4.07 * In, 60), 
                                        new Point(6.83 * In, 20), 
                                        new Point(9.24 * In, 10),  
                                        new Point(11.5 * In, 3)    
            };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(8.53 * In, 0.01),
                                      new Point(8.53 * In, 0.01),
                                      new Point(100000, 0.01),
                                      new Point(100000, 0.02),
                                      new Point(15 * In, 0.02),  
                                      new Point(11.5 * In, 0.05)    
            };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Selects one of four eight-point blocks by the position of strIi in IiArray, then trims
        /// both edges to fit around it. Each block begins with a vertical drop at its left current
        /// and ends with a vertical rise at its right current, so it splices into the band at the
        /// chosen Ii.
        /// </summary>
        private int getBM630XXD(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                        new Point(1.07 * In, 7200),   
                                        new Point(1.14 * In, 1800), 
                                        new Point(1.25 * In, 600), 
                                        new Point(1.45 * In, 240), 
                                        new Point(2.09 * In, 60), 
                                        new Point(2.74 * In, 30), 
                                        new Point(5 * In, 6.47),   
                                        new Point(7 * In, 2.74),  
                                        new Point(8.4 * In, 1.72)    
            };
            List<Point> bottom = new List<Point>() {
                                        new Point(1.24 * In, 7200),  
                                        new Point(1.52 * In, 1800),    
                                        new Point(1.96 * In, 600), 
                                        new Point(2.49 * In, 240), 
                                        new Point(4 * In, 60), 
                                        new Point(6.48 * In, 20),  
                                        new Point(8.98 * In, 10),  
                                        new Point(12 * In, 5)
            };
            bottom.Reverse();
            // Blocks 0 to 3 start at 3.2, 5.6, 8 and 10.4 times In and end at 4.8, 8.4, 12 and
            // 15.6 times In.
            List<Point>[] blocks = new List<Point>[]
            {
                new List<Point>(){
                                        new Point(3.2 * In, 10),   
                                        new Point(3.2 * In, 0.03),   
                                        new Point(3.84 * In, 0.02),   
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(5.99 * In, 0.02),  
                                        new Point(4.8 * In, 0.03),
                                        new Point(4.8 * In, 15)    
                },
                new List<Point>()
                {
                                        new Point(5.6 * In, 2.5),   
                                        new Point(5.6 * In, 0.03),
                                        new Point(6.71 * In, 0.02),   
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(10.48 * In, 0.02),  
                                        new Point(8.4 * In, 0.03), 
                                        new Point(8.4 * In, 5.63)    
                },
                new List<Point>()
                {
                                        new Point(8 * In, 1), 
                                        new Point(8 * In, 0.03),  
                                        new Point(9.6 * In, 0.02), 
                                        new Point(100000, 0.02), 
                                        new Point(100000, 0.02),  
                                        new Point(14.98 * In, 0.02), 
                                        new Point(12 * In, 0.03), 
                                        new Point(12 * In, 2.56)    
                },
                new List<Point>()
                {
                                        new Point(10.4 * In, 0.77), 
                                        new Point(10.4 * In, 0.03), 
                                        new Point(12.05 * In, 0.02), 
                                        new Point(100000, 0.02), 
                                        new Point(100000, 0.02),  
                                        new Point(19.46 * In, 0.02),  
                                        new Point(15.6 * In, 0.03), 
                                        new Point(15.6 * In, 1.37)    
                }
            };
            // strIi must be one of the first four entries of IiArray. IndexOf returns −1 for a
            // missing value, which is outside the array.
            List<Point> bottoms = blocks[IiArray.IndexOf(strIi)];
            // Removes the points at or beyond each block end. For block 0 the upper points at 5, 7
            // and 8.4·In go, leaving six, and the lower points at 6.48, 8.98 and 12·In go, leaving
            // five. For block 2 only 8.4·In and 12·In are removed.
            top.RemoveAll(b => b.X >= bottoms.First().X);
            bottom.RemoveAll(a => a.X >= bottoms.Last().X);
            points.AddRange(top);
            points.AddRange(bottoms);
            points.AddRange(bottom);
            // +1 because the block has eight points. Its first point, the top of the left
            // vertical, is reached by a Bezier, and the seven-vertex window of lines and arcs
            // starts at the second.
            return top.Count + 1;
        }
        /// <summary>
        /// Same selection and trimming as getBM630XXD with its own tables. For block 0 at 3.2·In,
        /// the upper points at 4, 5 and 7·In are removed, leaving six, and the lower ones at 6,
        /// 7.68 and 10·In are removed, leaving five.
        /// </summary>
        private int getBM800XXD(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.07 * In, 7200),  
                                                 new Point(1.16 * In, 1800),   
                                                 new Point(1.3 * In, 600),  
                                                 new Point(1.5 * In, 240),  
                                                 new Point(2.09 * In, 60), 
                                                 new Point(2.66 * In, 30), 
                                                 new Point(4 * In, 12.31),  
                                                 new Point(5 * In, 7.63), 
                                                 new Point(7 * In, 3.73)    
            };
            List<Point> bottom = new List<Point>() {new Point(1.25 * In, 7200),   
                                                    new Point(1.49 * In, 1800),  
                                                    new Point(1.78 * In, 600),  
                                                    new Point(2.24 * In, 240), 
                                                    new Point(3.64 * In, 60), 
                                                    new Point(6 * In, 17.81),  
                                                    new Point(7.68 * In, 10),   
                                                    new Point(10 * In, 5.39)  
            };
            bottom.Reverse();
            List<Point>[] blocks = new List<Point>[]
            {
                new List<Point>(){ new Point(3.2 * In, 10),  
                                        new Point(3.2 * In, 0.03),  
                                        new Point(3.75 * In, 0.02), 
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(5.63 * In, 0.02),  
                                        new Point(4.8 * In, 0.03), 
                                        new Point(4.8 * In, 15)    
                },
                new List<Point>()
                {                           new Point(4.8 * In, 5), 
                                        new Point(4.8 * In, 0.03),  
                                        new Point(5.63 * In, 0.02),
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(8.44 * In, 0.02),  
                                        new Point(7.2 * In, 0.03),  
                                        new Point(7.2 * In, 5)    
                },
                new List<Point>()
                {                           new Point(6.4 * In, 2.82),  
                                        new Point(6.4 * In, 0.03),  
                                        new Point(7.51 * In, 0.02), 
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(11.24 * In, 0.02),  
                                        new Point(9.6 * In, 0.03),  
                                        new Point(9.6 * In, 3.82)    
                },
                new List<Point>()
                {                           new Point(8 * In, 1.76),  
                                        new Point(8 * In, 0.03),  
                                        new Point(9.39 * In, 0.02),  
                                        new Point(100000, 0.02),  
                                        new Point(100000, 0.02), 
                                        new Point(14.07 * In, 0.02),  
                                        new Point(12 * In, 0.03), 
                                        new Point(12 * In, 2.27)    
                }
            };
            // strIi must match one of IiArray's first four entries, as in getBM630XXD.
            List<Point> bottoms = blocks[IiArray.IndexOf(strIi)];
            top.RemoveAll(b => b.X >= bottoms.First().X);
            bottom.RemoveAll(a => a.X >= bottoms.Last().X);
            points.AddRange(top);
            points.AddRange(bottoms);
            points.AddRange(bottom);
            // As in getBM630XXD, the window starts at the block's second point, hence the +1.
            return top.Count + 1;
        }
        private int getBM630sXTX(ref List<Point> points)
        {
            double Ir = In * double.Parse(strIr);
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.05 * Ir, 7200),  
                                              new Point(1.08 * Ir, 1800), 
                                              new Point(1.19 * Ir, 600),   
                                              new Point(1.35 * Ir, 240),  
                                              new Point(1.94 * Ir, 60), 
                                              new Point(3 * Ir, 20),   
                                              new Point(4.21 * Ir, 10), 
                                              new Point(5.96 * Ir, 5), 
                                              new Point(8 * Ir, 1.5)    };
            List<Point> bottom = new List<Point>() {new Point(1.22 * Ir, 7200), 
                                                new Point(1.47 * Ir, 1800), 
                                                new Point(1.88 * Ir, 600), 
                                                new Point(2.38 * Ir, 240),
                                                new Point(4 * Ir, 60), 
                                                new Point(9.24 * Ir, 10), 
                                                new Point(12 * Ir, 3.5)    };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(8 * Ir, 0.01),  new Point(9.42 * Ir, 0.01),  new Point(100000, 0.01),    new Point(100000, 0.02),  new Point(14.12 * Ir, 0.02) ,new Point(12 * Ir, 0.035)    };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Block selection uses a switch. An index outside 0 to 3 leaves bottoms empty, and
        /// bottoms[0] then throws ArgumentOutOfRangeException. Each block repeats its second point,
        /// so the first arc joins two coinciding points.
        /// </summary>
        private int getBM800XNSmall(ref List<Point> points)
        {
            int IiIndex = IiArray.IndexOf(strIi);
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                                new Point(1.07 * In, 7200), 
                                                new Point(1.14 * In, 1800),    
                                                new Point(1.3 * In, 600),  
                                                new Point(1.45 * In, 240), 
                                                new Point(2.13 * In, 60), 
                                                new Point(3.23 * In, 20), 
                                                new Point(4.22 * In, 10), 
                                                new Point(5.5 * In, 5),   
                                                new Point(7.81 * In, 2),    
                                                new Point(10.18 * In, 1)    };
            List<Point> bottom = new List<Point>() {
                                                new Point(1.24 * In, 7200), 
                                                new Point(1.52 * In, 1800),   
                                                new Point(1.94 * In, 600),  
                                                new Point(2.49 * In, 240), 
                                                new Point(4.02 * In, 60), 
                                                new Point(6.49 * In, 20), 
                                                new Point(8.91 * In, 10), 
                                                new Point(12.44 * In, 5)    };
            bottom.Reverse();
            List<Point> bottoms = new List<Point>();
            switch (IiIndex)
            {
                case 0: bottoms = new List<Point>() {
                                                new Point(3.2 * In, 7),
                                                new Point(3.2 * In, 0.01),
                                                new Point(3.2 * In, 0.01),
                                                new Point(100000, 0.01),
                                                new Point(100000, 0.02),  
                                                new Point(6.5 * In, 0.02), 
                                                new Point(4.8 * In, 0.05), 
                                                new Point(4.8 * In, 20)    };
                    break;
                case 1: bottoms = new List<Point>() {
                                                new Point(5.6 * In, 3),
                                                new Point(5.6 * In, 0.01),
                                                new Point(5.6 * In, 0.01),
                                                new Point(100000, 0.01),
                                                new Point(100000, 0.02), 
                                                new Point(12.5 * In, 0.02), 
                                                new Point(8.4 * In, 0.05), 
                                                new Point(8.4 * In, 5)    };
                    break;
                case 2: bottoms = new List<Point>() {
                                                new Point(8 * In, 1), 
                                                new Point(8 * In, 0.01),
                                                new Point(8 * In, 0.01),  
                                                new Point(100000, 0.01), 
                                                new Point(100000, 0.02), 
                                                new Point(16 * In, 0.02),  
                                                new Point(12 * In, 0.05), 
                                                new Point(12 * In, 3)    };
                    break;
                case 3: bottoms = new List<Point>() {
                                                new Point(10.4 * In, 0.5),
                                                new Point(10.4 * In, 0.01),
                                                new Point(10.4 * In, 0.01),   
                                                new Point(100000, 0.01),  
                                                new Point(100000, 0.02), 
                                                new Point(20 * In, 0.02),  
                                                new Point(15.6 * In, 0.05), 
                                                new Point(15.6 * In, 2)    };
                    break;
            }
            // For block 1 at 5.6·In, the upper points at 7.81 and 10.18·In are removed, leaving
            // eight. The lower edge loses 8.91 and 12.44·In against the 8.4·In block end, leaving
            // six.
            top.RemoveAll(point => point.X >= bottoms[0].X);
            bottom.RemoveAll(point => point.X >= bottoms.Last().X);
            points.AddRange(top);
            points.AddRange(bottoms);
            points.AddRange(bottom);
            return top.Count + 1;
        }
        /// <summary>
        /// Unlike the small table, these blocks use fixed currents, so their position does not move
        /// with In. After trimming, one more point is dropped from each edge where it meets the
        /// block.
        /// </summary>
        private int getBM800XNLarge(ref List<Point> points)
        {
            int IiIndex = IiArray.IndexOf(strIi);
            points = new List<Point>();
            List<Point> top = new List<Point>() {new Point(1.07 * In, 7200),   
                                            new Point(1.16 * In, 1800),  
                                            new Point(1.3 * In, 600),  
                                            new Point(1.5 * In, 240),  
                                            new Point(2.0 * In, 70), 
                                            new Point(2.09 * In, 60), 
                                            new Point(2.66 * In, 30), 
                                            new Point(3 * In, 22.7), 
                                            new Point(4 * In, 12.23),  
                                            new Point(4.39 * In, 10), 
                                            new Point(5 * In, 7.54), 
                                            new Point(6 * In, 5.1), 
                                            new Point(7 * In, 3.65)    };
            List<Point> bottom = new List<Point>() {new Point(1.3 * In, 7200),  
                                                new Point(1.49 * In, 1800), 
                                                new Point(1.78 * In, 600), 
                                                new Point(2 * In, 360),    
                                                new Point(2.25 * In, 240),   
                                                new Point(3 * In, 99),    
                                                new Point(3.64 * In, 60), 
                                                new Point(4 * In, 47.3),    
                                                new Point(4.8 * In, 30),   
                                                new Point(5 * In, 27.2),   
                                                new Point(5.69 * In, 20), 
                                                new Point(6 * In, 17.6),  
                                                new Point(7 * In, 12.3),   
                                                new Point(7.66 * In, 10),  
                                                new Point(10 * In, 5.4), 
                                                new Point(10.32 * In, 5)    };
            bottom.Reverse();
            List<Point> bottoms = new List<Point>();
            switch (IiIndex)
            {
                case 0: bottoms = new List<Point>() {
                                            new Point(2080, 12),
                                            new Point(2080, 0.01),
                                            new Point(2080, 0.01),
                                            new Point(100000, 0.01), 
                                            new Point(100000, 0.02),  
                                            new Point(4800, 0.02), 
                                            new Point(3120, 0.05), 
                                            new Point(3120, 20)    };
                    break;
                case 1: bottoms = new List<Point>() {
                                            new Point(3520, 3),   
                                            new Point(3520, 0.01),
                                            new Point(3520, 0.01), 
                                            new Point(100000, 0.01), 
                                            new Point(100000, 0.02),  
                                            new Point(7200, 0.02),  
                                            new Point(5280, 0.05), 
                                            new Point(5280, 5)    };
                    break;
                case 2: bottoms = new List<Point>() {
                                            new Point(4960, 2),  
                                            new Point(4960, 0.01), 
                                            new Point(4960, 0.01), 
                                            new Point(100000, 0.01), 
                                            new Point(100000, 0.02), 
                                            new Point(9600, 0.02),  
                                            new Point(7440, 0.05),  
                                            new Point(7440, 3)    };
                    break;
                case 3: bottoms = new List<Point>() {
                                            new Point(6400, 1.6), 
                                            new Point(6400, 0.01), 
                                            new Point(6400, 0.01), 
                                            new Point(100000, 0.01), 
                                            new Point(100000, 0.02), 
                                            new Point(12000, 0.02), 
                                            new Point(9600, 0.05), 
                                            new Point(9600, 2)    };
                    break;
            }
            // For In 800 and block 0, the block starts at 2080, so the upper points from 2.66·800
            // = 2128 onward go and six remain. The lower edge keeps points below 3120, from
            // 3.64·800 = 2912 down, which leaves seven.
            top.RemoveAll(point => point.X >= bottoms[0].X);
            bottom.RemoveAll(point => point.X >= bottoms.Last().X);
            // Continuing that example, 1672 leaves the upper edge, so five remain and the method
            // returns 6. 2912, which is first after the reversal, leaves the lower edge, so six
            // remain.
            top.RemoveAt(top.Count - 1);
            bottom.RemoveAt(0);
            points.AddRange(top);
            points.AddRange(bottoms);
            points.AddRange(bottom);
            return top.Count + 1;
        }
        /// <summary>
        /// Ir-based table. The block meets the upper edge at 10.96·Ir, with its first two points
        /// coinciding, and the lower edge at 16.74·Ir, reaching out through 22.22·Ir.
        /// </summary>
        private int getBL160to250XN(ref List<Point> points)
        {
            points = new List<Point>();
            double Ir = double.Parse(strIr) * In;
            List<Point> top = new List<Point>() {new Point(1.05 * Ir, 7200), 
                                        new Point(1.14 * Ir, 1200), 
                                        new Point(1.33 * Ir, 360), 
                                        new Point(1.61 * Ir, 120), 
                                        new Point(1.95 * Ir, 60), 
                                        new Point(2.54 * Ir, 30), 
                                        new Point(4.3 * Ir, 10), 
                                        new Point(6.43 * Ir, 5),  
                                        new Point(10 * Ir, 2), 
                                        new Point(10.96 * Ir, 0.7)   };
            List<Point> bottom = new List<Point>() { new Point(1.26 * Ir, 7200), 
                                        new Point(1.43 * Ir, 1800), 
                                        new Point(1.54 * Ir, 1200), 
                                        new Point(2 * Ir, 360),    
                                        new Point(2.87 * Ir, 120), 
                                        new Point(3.81 * Ir, 60),
                                        new Point(5.44 * Ir, 30), 
                                        new Point(9.88 * Ir, 10), 
                                        new Point(13.87 * Ir, 5),   
                                        new Point(16.57 * Ir, 2),  
                                        new Point(16.74 * Ir, 1)  };
            bottom.Reverse();

            List<Point> block = new List<Point>() { new Point(10.96 * Ir, 0.01), 
                                        new Point(10.96 * Ir, 0.01),  
                                        new Point(100000, 0.01),  
                                        new Point(100000, 0.02),  
                                        new Point(22.22 * Ir, 0.02),  
                                        new Point(16.74 * Ir, 0.05) };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// In-based table with the same lower edge and block as getBM400CNorSNorHN and an extra 2 s
        /// upper point before a 0.7 s tail.
        /// </summary>
        private int getBL400XN(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>() {
                                new Point(1.06*In,7200),
                                new Point(1.1*In,1800),
                                new Point(1.19*In,600),
                                new Point(1.35*In,240),
                                new Point(1.94*In,60),
                                new Point(3.06*In,20),
                                new Point(5.99*In,5),
                                new Point(8.67*In,2),
                                new Point(9.3*In,0.7)};
            List<Point> bottom = new List<Point>() {new Point(1.3 * In, 7200), 
                                        new Point(1.48 * In, 1800), 
                                        new Point(1.9 * In, 600), 
                                        new Point(2.46 * In, 240),
                                        new Point(4.07 * In, 60), 
                                        new Point(6.83 * In, 20), 
                                        new Point(9.24 * In, 10), 
                                        new Point(12.14 * In, 5),  
                                        new Point(14.31 * In, 2) };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(9.3 * In, 0.01),
                                      new Point(9.3 * In, 0.01),
                                      new Point(100000, 0.01),
                                      new Point(100000, 0.02),
                                      new Point(20 * In, 0.02), 
                                      new Point(14.31 * In, 0.05) };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }
        /// <summary>
        /// Same points as getBM400RNorUN, written in a compact layout.
        /// </summary>
        private int getBL400UN(ref List<Point> points)
        {
            points = new List<Point>();
            List<Point> top = new List<Point>()
            {
                new Point(1.06*In,7200), new Point(1.1*In,1800), new Point(1.19*In,600), new Point(1.35*In,240),
                new Point(1.94*In,60), new Point(3.06*In,20), new Point(5.99*In,5), new Point(8.53*In,1.4)
            };
            List<Point> bottom = new List<Point>() { new Point(1.3 * In, 7200), new Point(1.48 * In, 1800), new Point(1.9 * In, 600), new Point(2.46 * In, 240),
                                        new Point(4.07 * In, 60), new Point(6.83 * In, 20), new Point(9.24 * In, 10),  
                                        new Point(11.5 * In, 3) };
            bottom.Reverse();
            List<Point> block = new List<Point>() {new Point(8.53 * In, 0.01), new Point(8.53 * In, 0.01),new Point(100000, 0.01),
                new Point(100000, 0.02), new Point(15 * In, 0.02),new Point(11.5 * In, 0.05) };
            points.AddRange(top);
            points.AddRange(block);
            points.AddRange(bottom);
            return top.Count;
        }

        /// <summary>
        /// Ii saves boxIi.Text. That is the Ir setting when an Ir list exists, and otherwise the Ii
        /// value or whatever getBMPoints last wrote. Alias saves the full alias, not the trimmed
        /// one. A new object is built on each call.
        /// </summary>
        public IMeta Save()
        {
            return new BMMeta()
            {
                Type = "MCCB_BM",
                Name = name,
                Alias = aliasOrg,
                In = p.boxIn.Text,
                Ii = p.boxIi.Text,
                CurrentStatus=data.CurrentStatus,
            };
        }
        public void Set(IMeta meta)
        {
            // The cast throws InvalidCastException for any other IMeta type.
            BMMeta _meta = (BMMeta)meta;

            // The boxes are written first because initParasFromControls reads them. initCurve then
            // rebuilds from the restored In and settings.
            p.boxIn.Text = _meta.In;
            p.boxIi.Text = _meta.Ii;
            data.CurrentStatus = _meta.CurrentStatus;
            initParasFromControls();
            initCurve();
            // BeSelected re-adds the panel. It runs only for a saved Selected state, and it removes
            // any other curve's panel first.
            if (_meta.CurrentStatus == Status.Selected)
                BeSelected();
        }

        /// <summary>
        /// Reads boxIn through Tools.GetNumber, passing the current In as the second argument. The
        /// box text goes to strIr when an Ir list exists and to strIi otherwise, matching what
        /// initPanel put in the box.
        /// </summary>
        private void initParasFromControls()
        {
            In = Tools.GetNumber(p.boxIn, In);
            if (IrArray != null)
                strIr = p.boxIi.Text;
            else
                strIi = p.boxIi.Text;
        }
        /// <summary>
        /// {0,-18} left-aligns the alias in an 18-character field padded on the right. A
        /// 10-character alias gets eight spaces, followed by ": In=32A" when In is 32. In uses the
        /// current culture's number format. The text is set in 18-point black Arial under
        /// MLang.MLanguage.CurrentLang.
        /// </summary>
        public FormattedText GetFormattedParas()
        {
            string paras = string.Format("{0,-18}: In={1}A", alias, In);
            return new FormattedText(
                paras,
                CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                18,
                Brushes.Black);
        }

        /// <summary>
        /// Component-wise midpoint. initCurve uses it to form both handles and their centre.
        /// </summary>
        private Point average(Point x, Point y)
        {
            return new Point((x.X + y.X) / 2, (x.Y + y.Y) / 2);
        }
        private Point add(Point x, Point y)
        {
            return new Point(x.X + y.X, x.Y + y.Y);
        }
        /// <summary>
        /// Gives the vector from y to x. initCurve uses it to find how far the handle midpoint is
        /// from its vertex.
        /// </summary>
        private Point sub(Point x, Point y)
        {
            return new Point(x.X - y.X, x.Y - y.Y);
        }
        /// <summary>
        /// Returns y moved toward x by the fraction d, computed as y + (x − y)·d. With d = 0.6 the
        /// result keeps 60% of x's offset from y, so x = (10, 0) and y = (0, 0) give (6, 0).
        /// </summary>
        private Point mul(Point x, Point y, double d)
        {
            Point temp = sub(x, y);
            temp = new Point(temp.X * d, temp.Y * d);
            temp = add(y, temp);
            return temp;
        }
    }
}
