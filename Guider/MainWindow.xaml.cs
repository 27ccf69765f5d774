/*
 * Runs the main window of a curve tool: curves are picked from five linked combo boxes, drawn on a
 * canvas that can be panned and zoomed, and can be saved, loaded, printed or dropped in as files.
 * On load it sizes the window to the screen, builds the picker from curveName.XML, applies the
 * configured language, creates the axis, imports a start-up file if one was given and starts the
 * update check. All five combo boxes read one DataTable (curveTable); each selection handler
 * narrows its DefaultView.RowFilter, refills the next box and selects its first entry, so one
 * choice flows down to the fifth box. Curves live in the shared Tools.CurveList dictionary, which
 * add, import, export, print and zoom all walk. Changing language writes the choice to config,
 * starts a new process and exits this one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;

namespace Guider
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Mouse position relative to scrollViewer1 at the last press or drag step; each drag move
        /// shifts the canvas margin by the distance from this point.
        /// </summary>
        private Point last = new Point();

        /// <summary>
        /// Created in MainWindow_Loaded, so the mouse and checkbox handlers that use it depend on
        /// Loaded having run first.
        /// </summary>
        private Axis axis;

        //界面高度
        private double sHeight = 750;

        //图表类型
        DataTable curveTable = new DataTable();

        //控件是否选中界面更新
        bool class2Update;
        /// <summary>
        /// These flags and class2Update are set false while a box's ItemsSource is replaced, so the
        /// SelectionChanged raised by the rebind is ignored. They are set true again just before
        /// SelectedIndex = 0, so that one selection does pass down to the next level.
        /// </summary>
        bool class3Update;
        bool class4Update;

        /// <summary>
        /// Setup that needs the XAML controls is deferred to the Loaded event.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// 窗口加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Default background; setWindowSize runs next and replaces it on small screens, so
            // this order matters.
            grid1.Background = Tools.GetImageSource("Images/background.png");

            //设置窗口大小
            setWindowSize();

            //初始化选择控件
            initCombo();

            settingLanguage();

            //设置坐标轴
            axis = new Axis(canvas1);

            // First call builds the axis for the starting canvas size; canvas1_MouseWheel calls it
            // again after each resize.
            axis.GetPoints();

            //如果有启动参数 则导入
            if (!string.IsNullOrEmpty(StartUrl.LoadPath))
            {
                // Import runs only after the axis exists, because imported curves are built on
                // canvas1.
                importCurve(StartUrl.LoadPath);
            }

            // Runs after settingLanguage because it appends the version to the title that
            // settingLanguage sets.
            checkUpdate();
        }

        /// <summary>
        /// 设置窗口大小 根据电脑屏幕大小调整
        /// </summary>
        private void setWindowSize()
        {
            // Primary screen height in device-independent units, used only to choose between the
            // normal and compact layouts.
            double height = System.Windows.SystemParameters.PrimaryScreenHeight;

            // Compact layout for screens under 1000 units tall. The canvas base size sHeight
            // becomes 580 instead of 750, and the window becomes 830×730. The combo boxes shrink
            // to 75 wide and are placed 85 apart (10, 95, 180, 265, 350). The zoom limits in
            // canvas1_MouseWheel are computed from sHeight.
            if (height < 1000)
            {
                sHeight = 580;

                Height = 730;
                Width = 830;

                scrollViewer1.Width = 580;
                scrollViewer1.Height = 580;

                canvas1.Width = 580;
                canvas1.Height = 580;

                comboBox1.Width = 75;
                comboBox2.Width = 75;
                comboBox3.Width = 75;
                comboBox4.Width = 75;
                comboBox5.Width = 75;

                comboBox1.Margin = new Thickness(10, 8, 0, 0);
                comboBox2.Margin = new Thickness(95, 8, 0, 0);
                comboBox3.Margin = new Thickness(180, 8, 0, 0);
                comboBox4.Margin = new Thickness(265, 8, 0, 0);
                comboBox5.Margin = new Thickness(350, 8, 0, 0);

                buttonAdd.Margin = new Thickness(430, 3, 0, 0);

                grid1.Background = Tools.GetImageSource("Images/background_700.png");
            }
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        private void settingLanguage()
        {
            bool autoLang;
            // A missing or unreadable AutoLang, or a missing DefaultLang, keeps the automatic language.
            if (!bool.TryParse(Xseec.Tools.GetConfig("AutoLang"), out autoLang))
                autoLang = true;
            //如果是自动获取语言
            var lang = autoLang ? MLang.MLanguage.CurrentLang : Xseec.Tools.GetConfig("DefaultLang") ?? MLang.MLanguage.CurrentLang;
            //设置当前语言
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);

            // The font follows MLanguage.CurrentLang, not the lang value resolved above, so the
            // two can differ when a DefaultLang is configured.
            var fontFamilly = MLang.MLanguage.CurrentLang == "en-US" ? "Arial" : "Microsoft YaHei";
            // Loads the font from the FontLibrary assembly's resources through a pack URI; the
            // text after '#' is the family name to select.
            FontFamily = new FontFamily(new Uri("pack://application:,,,/FontLibrary;Component/#" + fontFamilly, UriKind.Absolute), fontFamilly);

            //语言列表选项
            Dictionary<string, string> LangDict = new Dictionary<string, string>();
            // The keys must cover every culture name that lang can hold, because the lookup
            // LangDict[lang] below needs an exact match.
            LangDict.Add("zh-CN", "简体");
            LangDict.Add("zh-TW", "繁體");
            LangDict.Add("en-US", "English");
            cbox_lan.ItemsSource = LangDict.Values;
            cbox_lan.SelectedValue = LangDict[lang];
            // Subscribed only after SelectedValue is set, so the initial selection does not run
            // the restart handler.
            cbox_lan.SelectionChanged += new SelectionChangedEventHandler(cbox_lan_SelectionChanged);

            //工具栏设置
            buttonImport.ToolTip = MLang.MLanguage.GetString("s0002");
            buttonExport.ToolTip = MLang.MLanguage.GetString("s0003");
            buttonPrint.ToolTip = MLang.MLanguage.GetString("s0004");
            buttonExit.ToolTip = MLang.MLanguage.GetString("s0005");

            buttonAdd.ToolTip = MLang.MLanguage.GetString("s0006");
            buttonMin.ToolTip = MLang.MLanguage.GetString("s0007");
            buttonHelp.ToolTip = MLang.MLanguage.GetString("s0009");



            cbox_mark.Content = MLang.MLanguage.GetString("s0017");


            // checkUpdate later appends the version to this title.
            var title = MLang.MLanguage.GetString("s0001");
            lbl_title.Content = title;
        }

        #region 拖动窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a system move of the window and returns when the left button is released.
            this.DragMove();
        }
        #endregion

        #region 整个Canvas重绘

        /// <summary>
        /// 缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvas1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //缩小 或者放大 界面尺寸
            double oldScaleSize = canvas1.Width / sHeight;

            // Up scrolls multiply by 1.25 and down scrolls by 0.80, its inverse, so one step up
            // followed by one step down restores the size.
            double scaleSize = (e.Delta > 0) ? 1.25 : 0.80;
            canvas1.Height *= scaleSize;
            canvas1.Width *= scaleSize;

            // Size is kept between sHeight and sHeight × 1.25⁴. With sHeight 750 that range is 750
            // to about 1831.05; with 580 it is 580 to about 1416.02.
            if (canvas1.Height < sHeight)
                canvas1.Height = sHeight;
            if (canvas1.Width < sHeight)
                canvas1.Width = sHeight;

            if (canvas1.Height > sHeight * Math.Pow(1.25, 4))
                canvas1.Height = sHeight * Math.Pow(1.25, 4);
            if (canvas1.Width > sHeight * Math.Pow(1.25, 4))
                canvas1.Width = sHeight * Math.Pow(1.25, 4);

            //参考DrawingVisual -> Translation 与 Scale 之间的不同，故障排除。
            double scale = canvas1.Width / sHeight;
            Point mousePoint = Mouse.GetPosition(canvas1);
            // Shifts the margin by (growth − 1) × mouse position so the point under the cursor
            // stays in place. Example: growth 1.25, margin 0, mouse x 200 gives h = −50; that
            // content point moves to 250 and is pulled back to 200.
            double h = this.canvas1.Margin.Left - (scale / oldScaleSize - 1) * mousePoint.X;
            double v = this.canvas1.Margin.Top - (scale / oldScaleSize - 1) * mousePoint.Y;
            Point newPoint = new Point(h, v);
            // Margin must be ≤ 0 and ≥ viewport − canvas size, so the canvas never leaves an empty
            // strip inside the viewport. Example: viewport 750 and canvas 937.5 allow a range of
            // −187.5 to 0.
            newPoint.X = newPoint.X <= 0 ? newPoint.X : 0;
            newPoint.Y = newPoint.Y <= 0 ? newPoint.Y : 0;

            double viewPortWidth = this.scrollViewer1.ViewportWidth - canvas1.Width;
            double viewPortHeight = this.scrollViewer1.ViewportHeight - canvas1.Height;
            newPoint.X = newPoint.X >= viewPortWidth ? newPoint.X : viewPortWidth;
            newPoint.Y = newPoint.Y >= viewPortHeight ? newPoint.Y : viewPortHeight;

            this.canvas1.Margin = new Thickness(newPoint.X, newPoint.Y, 0, 0);

            // After the size change, the axis, the cursor label and every curve in CurveList are
            // refreshed.
            axis.GetPoints();
            axis.ReSetLabel(e.GetPosition(canvas1));

            foreach (var item in Tools.CurveList.Values)
            {
                item.initCurve();
            }
        }

        /// <summary>
        /// 改变语言环境 保存到配置文件并重启程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbox_lan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reverse of the dictionary in settingLanguage (display text to culture name); the two
            // must stay in step.
            var LangDict = new Dictionary<string, string>()
            {
                {"简体","zh-CN"},
                {"繁體","zh-TW"},
                {"English","en-US"}
            };

            var lan = LangDict[(sender as ComboBox).SelectedValue.ToString()];

            MLang.MLanguage.CurrentLang = lan;

            // AutoLang false makes the next start use DefaultLang instead of the automatic
            // language.
            Xseec.Tools.SetConfig("AutoLang", "false");
            Xseec.Tools.SetConfig("DefaultLang", lan);

            // Starts a new instance of this executable, then exits the current one so the new
            // language takes effect.
            System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location);

            buttonExit_Click(this, null);
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Ends the process even if other windows or threads remain after Close.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// 打印控制台
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            // With no curves, nothing is printed. Each curve's Data gets PrePrint before the page
            // is built and EndPrint afterwards, whether or not the print dialog is confirmed.
            if (Tools.CurveList.Count > 0)
            {
                foreach (var item in Tools.CurveList)
                {
                    item.Value.Data.PrePrint();
                }

                print();

                foreach (var item in Tools.CurveList)
                {
                    item.Value.Data.EndPrint();
                }
            }
        }

        /// <summary>
        /// 在Canvas上移动移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvas1_MouseMove(object sender, MouseEventArgs e)
        {
            //计算画笔在Canvas上的坐标
            Point p = e.GetPosition(scrollViewer1);

            // 当鼠标左键被按下时,允许图片拖动,拖动轨迹是鼠标在图片上的原始坐标
            // 每一次拖动后释放鼠标左键时,图片所在的Canvas的Margin属性值会发生变化
            // 只有每次都按照上一次释放鼠标后的Margin值进行位移运算才能使图片拖动流畅
            // 当释放鼠标后,Canvas的Margin属性要重新赋值,即把当前鼠标的坐标值赋值给Canvas的Margin
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Assumes the handler is attached to a Canvas; the margin of sender is what gets
                // moved.
                Canvas c = sender as Canvas;
                //通过新的鼠标坐标相对原始坐标的变动值,求得Margin的左偏移和上偏移
                double left = c.Margin.Left + p.X - last.X;
                double top = c.Margin.Top + p.Y - last.Y;
                Point newPoint = new Point(left, top);

                // Same clamping as in canvas1_MouseWheel: the margin stays between viewport −
                // canvas size and 0.
                newPoint.X = newPoint.X <= 0 ? newPoint.X : 0;
                newPoint.Y = newPoint.Y <= 0 ? newPoint.Y : 0;

                double viewPortWidth = scrollViewer1.ViewportWidth - canvas1.Width;
                double viewPortHeight = scrollViewer1.ViewportHeight - canvas1.Height;

                newPoint.X = newPoint.X >= viewPortWidth ? newPoint.X : viewPortWidth;
                newPoint.Y = newPoint.Y >= viewPortHeight ? newPoint.Y : viewPortHeight;

                //此时Canvas得到偏移值
                c.Margin = new Thickness(newPoint.X, newPoint.Y, 0, 0);

                //下一次的偏移值
                last = p;
            }

            // The label follows the cursor on every move, not only while dragging, using canvas
            // coordinates.
            axis.ReSetLabel(e.GetPosition(canvas1));
        }

        /// <summary>
        /// 左键单击对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvas1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stored relative to scrollViewer1, not the canvas, because the canvas itself moves
            // while dragging; canvas-relative points would shift with every margin change.
            last = e.GetPosition(scrollViewer1);
        }
        #endregion

        #region 选择类型对比曲线
        /// <summary>
        /// 初始化选择曲线类型控件
        /// </summary>
        private void initCombo()
        {
            //读取配置文件
            var cs = new string[] { "class1Name", "class1Alias", "class2Name", "class2Alias", "class3Name", "class3Alias", "class4Name", "class4Alias", "class5Name", "class5Alias" };

            // Ten string columns, a Name and an Alias for each of the five levels, in the order
            // the index-based code in ToExcel relies on.
            foreach (var item in cs)
            {
                var c = new DataColumn();
                c.ColumnName = item;
                c.DataType = System.Type.GetType("System.String");
                curveTable.Columns.Add(c);
            }

            string pathStr = AppDomain.CurrentDomain.BaseDirectory + "curveName.XML";
            string item1Name, item2Name, item3Name, item4Name, item5Name,
                   item1Alias, item2Alias, item3Alias, item4Alias, item5Alias;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;//忽略文档里面的注释

            XmlAttribute XA = null;

            DataRow row = null;

            DataTable filterTb;
            using (XmlReader reader = XmlReader.Create(pathStr, settings))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);//加载XML文档

                // Skips the document's first node, expected to be the XML declaration (comments
                // are ignored by the reader settings), and walks the children of the node after
                // it.
                XmlNodeList l1 = doc.FirstChild.NextSibling.ChildNodes;
                // Five nested levels are read, and one row is added per level-five node, carrying
                // the name and alias of each ancestor. Example: A > B > C > D with children E1 and
                // E2 yields two rows that differ only in the class5 columns.
                foreach (XmlNode n1 in l1)
                {

                    XA = n1.Attributes["name"];
                    // A node missing name or alias ends the loop for its whole level, so its later
                    // siblings are skipped too.
                    if (XA == null) break;
                    item1Name = XA.Value;

                    XA = n1.Attributes["alias"];
                    if (XA == null) break;
                    item1Alias = XA.Value;


                    foreach (XmlNode n2 in n1)
                    {
                        XA = n2.Attributes["name"];
                        if (XA == null) break;
                        item2Name = XA.Value;

                        XA = n2.Attributes["alias"];
                        if (XA == null) break;
                        item2Alias = XA.Value;

                        foreach (XmlNode n3 in n2)
                        {
                            XA = n3.Attributes["name"];
                            if (XA == null) break;
                            item3Name = XA.Value;

                            XA = n3.Attributes["alias"];
                            if (XA == null) break;
                            item3Alias = XA.Value;

                            foreach (XmlNode n4 in n3)
                            {
                                XA = n4.Attributes["name"];
                                if (XA == null) break;
                                item4Name = XA.Value;

                                XA = n4.Attributes["alias"];
                                if (XA == null) break;
                                item4Alias = XA.Value;

                                foreach (XmlNode n5 in n4)
                                {
                                    XA = n5.Attributes["name"];
                                    if (XA == null) break;
                                    item5Name = XA.Value;

                                    XA = n5.Attributes["alias"];
                                    if (XA == null) break;
                                    item5Alias = XA.Value;

                                    row = curveTable.NewRow();

                                    row["class1Alias"] = item1Alias;
                                    row["class1Name"] = item1Name;

                                    row["class2Alias"] = item2Alias;
                                    row["class2Name"] = item2Name;

                                    row["class3Alias"] = item3Alias;
                                    row["class3Name"] = item3Name;

                                    row["class4Alias"] = item4Alias;
                                    row["class4Name"] = item4Name;

                                    row["class5Alias"] = item5Alias;
                                    row["class5Name"] = item5Name;

                                    curveTable.Rows.Add(row);

                                }
                            }
                        }
                    }
                }

                // Distinct level-one pairs taken while the view is still unfiltered.
                filterTb = curveTable.DefaultView.ToTable(true, new string[] { "class1Name", "class1Alias" });
                //一级菜单
                comboBox1.ItemsSource = filterTb.DefaultView;
                comboBox1.DisplayMemberPath = "class1Alias";
                // Selecting index 0 raises comboBox1_SelectionChanged, which starts the cascade
                // down to comboBox5.
                comboBox1.SelectedIndex = 0;
            }
        }
        //将表格导出为EXCEL
        public void ToExcel(string excelSavePath, DataTable sourceTable)
        {
            // Reads the table as Name/Alias pairs and writes only the alias columns (odd indexes),
            // so 10 columns give 5 output columns. Adjacent rows whose level 1–4 aliases (indexes
            // 1, 3, 5, 7) match are merged into one output row, their level-5 aliases joined with
            // "-". Example: (a,b,c,d,x) then (a,b,c,d,y) give one row a,b,c,d,"x-y".
            int allCols = sourceTable.Columns.Count;
            int allRows = sourceTable.Rows.Count;
            Table2Excel.ExcelWriter ewriter = new Table2Excel.ExcelWriter(excelSavePath);
            ewriter.BeginWrite();
            // Rows are compared only with the current group's first row, so only neighbouring rows
            // merge and the table order decides the grouping.
            DataRow lastRow = sourceTable.Rows[0];
            int mergeCount = 0;
            for (int k = 1; k < allRows; k++)
            {
                DataRow currentRow = sourceTable.Rows[k];
                if (currentRow[7].ToString() == lastRow[7].ToString()
                    && currentRow[5].ToString() == lastRow[5].ToString()
                    && currentRow[3].ToString() == lastRow[3].ToString()
                    && currentRow[1].ToString() == lastRow[1].ToString()
                    )
                {
                    // Writes the joined text back into the source table's row, so sourceTable is
                    // changed by this call.
                    lastRow[9] = lastRow[9].ToString() + "-" + currentRow[9].ToString();
                }
                else
                {
                    for (int h = 0; h < allCols / 2; h++)
                    {
                        ewriter.WriteString((short)mergeCount, (short)h, lastRow[2 * h + 1].ToString());
                    }
                    // mergeCount is the output row index; it advances only when a group is
                    // written.
                    mergeCount++;
                    lastRow = currentRow;
                }
            }
            // Writes the last group, which the loop never flushes.
            for (int h = 0; h < allCols / 2; h++)
            {
                ewriter.WriteString((short)mergeCount, (short)h, lastRow[2 * h + 1].ToString());
            }
            ewriter.EndWrite();
        }
        //选择一级菜单
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //筛选2级菜单 且选中第一个 并在引发comboBox2_SelectionChanged 事件
            curveTable.DefaultView.RowFilter = string.Format("class1Name='{0}'", ((DataRowView)comboBox1.SelectedValue)["class1Name"]);
            // The filter now keeps only rows under the chosen level-one name, so the distinct
            // level-two pairs below come from those rows.
            class2Update = false;
            comboBox2.ItemsSource = curveTable.DefaultView.ToTable(true, new string[] { "class2Name", "class2Alias" }).DefaultView;
            comboBox2.DisplayMemberPath = "class2Alias";
            class2Update = true;
            comboBox2.SelectedIndex = 0;
        }
        //选择二级菜单
        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (class2Update)
            {
                //筛选3级菜单 且选中第一个 并在引发comboBox3_SelectionChanged 事件
                curveTable.DefaultView.RowFilter = string.Format("class1Name='{0}' And class2Name='{1}'"
                    , ((DataRowView)comboBox1.SelectedValue)["class1Name"],
                    ((DataRowView)comboBox2.SelectedValue)["class2Name"]);
                class3Update = false;
                comboBox3.ItemsSource = curveTable.DefaultView.ToTable(true, new string[] { "class3Name", "class3Alias" }).DefaultView;
                comboBox3.DisplayMemberPath = "class3Alias";
                class3Update = true;
                comboBox3.SelectedIndex = 0;
            }
        }
        //选择三级菜单
        private void comboBox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (class3Update)
            {
                //筛选4级菜单 且选中第一个 并在引发comboBox4_SelectionChanged 事件
                curveTable.DefaultView.RowFilter = string.Format("class1Name='{0}' And class2Name='{1}' And class3Name='{2}'"
                     , ((DataRowView)comboBox1.SelectedValue)["class1Name"],
                       ((DataRowView)comboBox2.SelectedValue)["class2Name"],
                       ((DataRowView)comboBox3.SelectedValue)["class3Name"]);
                class4Update = false;
                comboBox4.ItemsSource = curveTable.DefaultView.ToTable(true, new string[] { "class4Name", "class4Alias" }).DefaultView;
                comboBox4.DisplayMemberPath = "class4Alias";
                class4Update = true;
                comboBox4.SelectedIndex = 0;
            }
        }
        //选择四级菜单
        private void comboBox4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // comboBox5 has no update flag; its selection is just reset to the first entry.
            if (class4Update)
            {
                //筛选5级菜单 且选中第一个
                curveTable.DefaultView.RowFilter = string.Format("class1Name='{0}' And class2Name='{1}' And class3Name='{2}' And class4Name='{3}'"
                    , ((DataRowView)comboBox1.SelectedValue)["class1Name"],
                       ((DataRowView)comboBox2.SelectedValue)["class2Name"],
                       ((DataRowView)comboBox3.SelectedValue)["class3Name"],
                        ((DataRowView)comboBox4.SelectedValue)["class4Name"]);
                comboBox5.ItemsSource = curveTable.DefaultView.ToTable(true, new string[] { "class5Name", "class5Alias" }).DefaultView;
                comboBox5.DisplayMemberPath = "class5Alias";
                comboBox5.SelectedIndex = 0;
            }
        }
        //添加按钮被的押下
        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selection in all five boxes; each box's selected row is read for the column
            // matching its own level.
            var boxes = new ComboBox[] { comboBox1, comboBox2, comboBox3, comboBox4, comboBox5 };
            //开始生成KEY
            string[] nameArr = Enumerable.Range(0, 5).Select(index => (string)((DataRowView)boxes[index].SelectedValue)[string.Format("class{0}Name", index + 1)]).ToArray();
            string[] aliasArr = Enumerable.Range(0, 5).Select(index => (string)((DataRowView)boxes[index].SelectedValue)[string.Format("class{0}Alias", index + 1)]).ToArray();
            //日期替换
            aliasArr[1] = aliasArr[1].Replace('-', '/').Replace(' ', '/');

            //生成KEY比如说RC-RC-DateTime-RC-RC
            string key = string.Format("{0}{1}{2}{3}{4}", nameArr);
            string alias = string.Format("{0}-{1}-{2}-{3}-{4}", aliasArr);

            // Finds the class5 entry for this key in curveName.XML and reads its curve attribute,
            // a type name that Type.GetType then resolves.
            XmlNode node = Tools.getXmlNode(AppDomain.CurrentDomain.BaseDirectory + "curveName.XML", string.Format("//class5[name='{0}']", key));

            string curveStr = Tools.getAttribute(node, "curve");
            Type curveType = Type.GetType(curveStr);

            //字典里没有相同名字的类型
            if (!Tools.CurveList.ContainsKey(key))
            {
                //创建对象添加
                var curve = Activator.CreateInstance(curveType, new object[] { key, alias, canvas1, grid1 }) as ICurve;
                Tools.CurveList.Add(key, curve);
            }
            else
            {
                //询问是否添加
                var r = Xseec.MsgBox.Show(MLang.MLanguage.GetString("s0019"), MLang.MLanguage.GetString("s0020"), Xseec.MsgBox.Buttons.OKCancel, Xseec.MsgBox.Icons.Question, MLang.MLanguage.CurrentLang);
                if (r == System.Windows.Forms.DialogResult.OK)
                {
                    var curve = Activator.CreateInstance(curveType, new object[] { key, alias, canvas1, grid1 }) as ICurve;

                    Guid newKey = Guid.NewGuid();
                    key = key + "_" + newKey.ToString();
                    Tools.CurveList.Add(key, curve);
                }
            }

            //选择对象
            Tools.CurveList[key].BeSelected();
        }
        #endregion

        #region 读取参数 保存参数
        /// <summary>
        /// 导出 - 保存参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            //初始化参数
            Dictionary<string, Object> df = new Dictionary<string, object>();

            //获得参数
            foreach (var item in Tools.CurveList)
            {
                // Each curve's Save result is stored under its dictionary key, GUID suffix
                // included, so a later import restores the same keys.
                var Meta = item.Value.Save();
                df.Add(item.Key, Meta);
            }

            // The Save folder is created first so the dialog can open in it.
            string pathStr = AppDomain.CurrentDomain.BaseDirectory + "Save\\";

            if (!Directory.Exists(pathStr))
                Directory.CreateDirectory(pathStr);

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Synorel Document(*.sh)|*.sh";
            sfd.InitialDirectory = pathStr;
            sfd.FileName = "default.sh";

            if (sfd.ShowDialog(this) == true)
            {
                IO.Export(df, sfd.FileName);
            }
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            //窗口初始化
            string pathStr = AppDomain.CurrentDomain.BaseDirectory + "Save\\";

            if (!Directory.Exists(pathStr))
                Directory.CreateDirectory(pathStr);

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Synorel Document(*.sh)|*.sh|All Files|*.*";
            ofd.InitialDirectory = pathStr;
            ofd.FileName = "default.sh";

            if (ofd.ShowDialog(this) == true)
            {
                //加载
                importCurve(ofd.FileName);
            }
        }

        /// <summary>
        /// 导入参数
        /// </summary>
        /// <param name="path"></param>
        private void importCurve(string path)
        {
            // A null result means the file could not be read: a message is shown and the current
            // curves stay as they are.
            var dict = (Dictionary<string, Object>)IO.Import(path);

            if (dict == null)
            {
                MessageBox.Show(MLang.MLanguage.GetString("s0008"), "Error", MessageBoxButton.OK);
                return;
            }

            //清除
            foreach (var item in Tools.CurveList)
            {
                // Remove is called on each curve before the dictionary is cleared.
                item.Value.Remove();
            }

            Tools.CurveList.Clear();

            //添加
            foreach (var item in dict)
            {
                string t = (item.Value as IMeta).Type;
                // The saved type name is resolved inside the Guider namespace, while
                // buttonAdd_Click uses the full type name from the XML.
                Type curveType = Type.GetType("Guider." + t);

                IMeta iMeta = item.Value as IMeta;

                var curve = Activator.CreateInstance(curveType, new object[] { iMeta.Name, iMeta.Alias, canvas1, grid1 }) as ICurve;
                // Each curve is built from the saved name and alias, then Set restores the rest of
                // the saved state.
                curve.Set(iMeta);
                Tools.CurveList.Add(item.Key, curve);
            }
        }

        #endregion

        /// <summary>
        /// 窗口最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        #region 打印

        //实际打印
        private void print()
        {
            // The captured area is 1000×900 on tall screens and 830×730 otherwise; the smaller
            // size matches the compact window set in setWindowSize.
            var size = (System.Windows.SystemParameters.PrimaryScreenHeight >= 1000) ? new Size(1000, 900) : new Size(830, 730);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                //图片
                VisualBrush vb = new VisualBrush(this);
                // Paints the whole window into the top of the page through a VisualBrush.
                dc.DrawRectangle(vb, null, new Rect(new Point(), size));
                var fontFamilly = MLang.MLanguage.CurrentLang == "en-US" ? "Arial" : "Microsoft YaHei";
                dc.DrawText(new FormattedText(MLang.MLanguage.GetString("s0010"), System.Globalization.CultureInfo.GetCultureInfo(MLang.MLanguage.CurrentLang),
                    FlowDirection.LeftToRight, new Typeface(fontFamilly), 24, Brushes.Black), new Point(10, size.Height + 12));
                // A 24-point heading goes 12 units below the captured area, then one parameter
                // line per curve, 25 units apart, starting 40 units below it. Example: compact
                // size with three curves puts the lines at y 770, 795 and 820.
                int j = 0;
                foreach (var item in Tools.CurveList)
                {
                    //参数
                    dc.DrawText(item.Value.GetFormattedParas(), new Point(10, size.Height + 40 + 25 * j));
                    j++;

                }
            }

            // The extra 600 units hold the parameter text. Line starts stay inside the bitmap only
            // while 40 + 25j < 600, which allows j up to 22.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.Width, (int)size.Height + 600, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(dv);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));

            MemoryStream ms = new MemoryStream();
            BitmapImage image = new BitmapImage();

            // The render is encoded as PNG into memory and then loaded as a BitmapImage. Position
            // is reset to 0 so the image is read from the start of the stream.
            encoder.Save(ms);
            ms.Position = 0;

            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();

            PrintDialog pd = new PrintDialog();

            if (pd.ShowDialog() == true)
            {
                DrawingVisual dv2 = new DrawingVisual();
                DrawingContext dc2 = dv2.RenderOpen();
                double width = 700;
                // Printed 700 units wide at offset (50, 50), with the height scaled to keep the
                // aspect ratio. Example: an 830×1330 image prints 700 wide and about 1121.7 tall.
                dc2.DrawImage(image, new Rect(new Point(50, 50), new Size(width, image.Height / image.Width * width)));
                dc2.Close();

                // A printing failure is shown in a message box instead of being thrown.
                try { pd.PrintVisual(dv2, "curve"); }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK); }

                ms.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(System.AppDomain.CurrentDomain.BaseDirectory + "Guider.PPS");
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        private void checkUpdate()
        {
            var localVersion = Assembly.GetExecutingAssembly().GetName().Version;
            lbl_title.Content = string.Format("{0} (V{1})", lbl_title.Content, localVersion.ToString());

            var update = Xseec.Tools.GetConfig("Update");
            var lang = MLang.MLanguage.CurrentLang;

            // Subscribed before CheckUpdate so a StartUpdate raised during the check already
            // closes the application.
            Xseec.Tools.StartUpdate += new EventHandler<EventArgs>(Tools_StartUpdate);
            Xseec.Tools.CheckUpdate(this, localVersion, update, lang);
        }

        void Tools_StartUpdate(object sender, EventArgs e)
        {
            // Exits the whole application when the update check signals that an update is
            // starting.
            buttonExit_Click(this, null);
        }

        /// <summary>
        /// 显示或隐藏标记线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            //显示隐藏标记线
            var checkBox = sender as CheckBox;
            // Passes the checkbox's current state to the axis to show or hide the mark lines.
            axis.SetMarkVisual((bool)checkBox.IsChecked);
        }

        /// <summary>
        /// 拖放加载文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_DragEnter_1(object sender, System.Windows.DragEventArgs e)
        {
            // Runs on DragEnter, so a file is imported as soon as it is dragged over the window,
            // without waiting for a drop. Data that is not a file list is ignored.
            var paths = e.Data.GetData(System.Windows.DataFormats.FileDrop, false) as string[];
            if (paths == null)
                return;

            List<string> list = new List<string>();
            foreach (var path in paths)
            {
                // A dropped folder adds only the files directly inside it; subfolders are not
                // searched.
                if (Directory.Exists(path))    //是一个文件夹
                {
                    list.AddRange(Directory.GetFiles(path));
                }
                else
                {
                    list.Add(path);
                }
            }

            //仅限.sh文件
            list = list.FindAll(f => f.Split('.').Last().ToLower() == "sh");

            if (list.Count > 0)
            {
                // Only the first matching file is imported, and it replaces all current curves.
                importCurve(list.First());
            }
        }

    }
}
