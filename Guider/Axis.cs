/*
 * Draws a log-log grid on a Canvas, labels its decades, and shows a probe label with the axis
 * values under a point. The constructor adds two polylines and fourteen labels to the canvas and
 * places the labels. GetPoints fills the polylines from the canvas size. ReSetLabel moves the
 * labels, keeping the axis text at the visible edge when the canvas margin shifts it, and converts
 * a pixel point back to axis values. Both methods recompute the same spacing from the canvas size,
 * so either can run after a resize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;

namespace Guider {
    class Axis {
        //坐标轴的网格点集
        private PointCollection finePoints, thickPoints;
        //主坐标轴
        private Polyline thickLine = new Polyline();
        //网格细线
        private Polyline fineLine = new Polyline();
        //Canvas
        private Canvas canvas;
        //Canvas的高,宽
        private double height, width;
        //坐标原点位置
        private double zeroY;
        //坐标间距
        private double deltaX, deltaY;
        //[0]~[6]:Y坐标文本；[7]~[12]:X坐标文本；[13]鼠标光标指向探针
        private Label[] blocks = new Label[14];
        //屏幕高度
        private double sHeight = 750;
      
        public Axis(Canvas cvs) {
            canvas = cvs;
            //To initial canvas height
            sHeight = canvas.Height;
            for (int i = 0; i < blocks.Length; i++) {
                blocks[i] = new Label();
                blocks[i].FontSize = 16;
            }
            // The last label is the probe: ZIndex 100 keeps it above the grid and the other
            // labels, and it stays hidden until SetMarkVisual shows it.
            blocks.Last().SetValue(Panel.ZIndexProperty, 100);
            blocks.Last().Foreground = Brushes.White;
            blocks.Last().Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#aaff0000");
            blocks.Last().Visibility = Visibility.Hidden;
            // The polylines stay empty until GetPoints runs. Placing labels for point (0,0) gives
            // the probe x = 10^(-50/deltaX), which is below 1, so the probe is parked off-canvas
            // at -1000.
            Initial();
            ReSetLabel(new Point(0, 0));
        }

        //初始化
        private void Initial() {
            thickLine.Stroke = fineLine.Stroke = Brushes.LightSlateGray;
            thickLine.StrokeThickness = 2.0;
            fineLine.StrokeThickness = 1.0;
            // The lines are added before the labels, so at equal ZIndex the labels draw over the
            // grid.
            canvas.Children.Add(thickLine);
            canvas.Children.Add(fineLine);           
            for (int i = 0; i < blocks.Length; i++) {
                canvas.Children.Add(blocks[i]);
            }
        }

        //画坐标轴
        public void GetPoints() {
            height = canvas.Height;
            width = canvas.Width;
            zeroY = height - 20;
            // The plot area starts 50 px from the left for the Y labels and ends 20 px above the
            // bottom for the X labels, with five X decades and six Y decades filling it. For
            // example, a 550×620 canvas gives deltaX=100, deltaY=100 and zeroY=600.
            deltaX = (width - 50) / 5;
            deltaY = (height - 20) / 6;
            finePoints = new PointCollection();
            thickPoints = new PointCollection();

            Point p = new Point(50, zeroY);
            thickPoints.Add(p);
            // Each polyline is one continuous path. Alternating the side (x=50 or x=width) makes
            // consecutive points draw a horizontal line across and then a step up along the edge.
            for (int j = 0; j < 6; j++) {//竖线
                //跳跃式画线
                double fromX = j % 2 == 0 ? width : 50;
                //主刻度
                p = new Point(fromX, zeroY - j * deltaY);
                thickPoints.Add(p);
                p = new Point(fromX, zeroY - (j + 1) * deltaY);
                thickPoints.Add(p);
                //子刻度
                for (int i = 1; i < 10; i++) {
                    fromX = i % 2 == 0 ? width : 50;
                    // Minor lines sit at log10(i) within a decade, so i=2 is 0.301*deltaY above
                    // the decade line. The step for i=9 ends at log10(10)=1, the next decade,
                    // where the next j carries on.
                    finePoints.Add(new Point(fromX, zeroY - j * deltaY - Math.Log10(i) * deltaY));
                    finePoints.Add(new Point(fromX, zeroY - j * deltaY - Math.Log10(i + 1) * deltaY));
                }
            }

           
          
            // This pass continues from the top-left corner (50,0), where the previous pass ends
            // because zeroY-6*deltaY is 0, and zigzags between the bottom and the top the same
            // way.
            for (int j = 0; j < 5; j++) {//横线
                //跳跃式画线
                double fromY = (j % 2 == 0) ? zeroY : 0;
                //主刻度 
                p = new Point(50 + j * deltaX, fromY);
                thickPoints.Add(p);
                p = new Point(50 + (j + 1) * deltaX, fromY);
                thickPoints.Add(p);
                //子刻度
                for (int i = 1; i < 10; i++) {
                    fromY = (i % 2 == 0) ? zeroY : 0;
                    finePoints.Add(new Point(50 + j * deltaX + Math.Log10(i) * deltaX, fromY));
                    finePoints.Add(new Point(50 + j * deltaX + Math.Log10(i + 1) * deltaX, fromY));
                }
            }
            // Closes the frame: up the right edge at 50+5*deltaX, which equals width, then along
            // the top back to the left.
            thickPoints.Add(new Point(50 + 5 * deltaX, 0));
            thickPoints.Add(new Point(50, 0));
         
            thickLine.Points = thickPoints;
            fineLine.Points = finePoints;
        }

        public void ReSetLabel(Point point) {
            height = canvas.Height;
            width = canvas.Width;
            zeroY = height - 20;
            deltaX = (width - 50) / 5;
            deltaY = (height - 20) / 6;
            // When the canvas is shifted more than 50 px left, the Y labels move to -xOffset, the
            // visible left edge; otherwise they sit at x=5. d2t does the same for the bottom,
            // using the height recorded at construction as the visible bottom.
            double xOffset = canvas.Margin.Left,
                yOffset = canvas.Margin.Top,
                l2t = xOffset < -50 ? -xOffset : 5,
                d2t = yOffset > sHeight + 15 - height ? sHeight - 20 - yOffset : zeroY;
            //Y标记的位置
            for (int j = 0; j < 6; j++) {
                blocks[j].Content = (0.01 * Math.Pow(10, j)).ToString();
                // The background is chosen by comparing against the default position, so it
                // appears only when the labels are pinned to an edge.
                blocks[j].Background = l2t == 5 ? null : Brushes.LightCyan;
                blocks[j].Margin = new Thickness(l2t, zeroY - j * deltaY - 15, 0, 0);
            }
            //坐标标记X `Y
            blocks[6].Content = "t(s)";
            blocks[6].Background = l2t == 5 ? null : Brushes.LightCyan;
            blocks[6].Margin = new Thickness(l2t, 5, 0, 0);
            //X标记的位置
            for (int i = 0; i < 5; i++) {
                blocks[i + 7].Content = Math.Pow(10, i).ToString();
                blocks[i + 7].Background = d2t == zeroY ? null : Brushes.LightCyan;
                // Each X label is pulled 7 px further left per decade, so the label for 10000 sits
                // 28 px left of its gridline.
                blocks[i + 7].Margin = new Thickness(50 + i * deltaX - 7 * i, d2t - 5, 0, 0);
            }
            blocks[12].Content = "I(A)";
            blocks[12].Background = d2t == zeroY ? null : Brushes.LightCyan;
            blocks[12].Margin = new Thickness(width - 35, d2t - 5, 0, 0);

            // Inverts the grid mapping. With deltaX=100, X=250 gives 10^2 = 100.
            double x = autoDouble(Math.Pow(10, (point.X - 50) / deltaX)), y = autoDouble(0.01 * Math.Pow(10, (height - point.Y - 20) / deltaY));
            // A value out of range on either axis moves the probe to -1000 on that axis, off the
            // canvas.
            point.X = x < 1.0 || x > 50000 ? -1000 : point.X;
            point.Y = y < 0.01 || y > 10000 ? -1000 : point.Y;
            blocks[13].Content = String.Format("  ({0},{1})", x, y);
            blocks[13].Margin = new Thickness(point.X, point.Y, 0, 0);
        }

        public void SetMarkVisual(bool isVisual) {
            blocks.Last().Visibility = isVisual ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Truncates a positive value to two significant digits. For 234.7 the order is 2, 23.47
        /// becomes 23, and times 10 gives 230. For 0.0347 the order is -2, giving 0.034, rounded to
        /// 3 places.
        /// </summary>
        private double autoDouble(double source) {
            int order = (int)Math.Floor(Math.Log10(source));

            // Two significant digits are kept. The rounding to 9 places drops the error of the
            // division before the cut, so 0.29 stays 0.29 and does not become 0.28, and the last
            // rounding drops the error of the product, so no 0.35000000000000003 is shown.
            return Math.Round((int)Math.Round(source / Math.Pow(10, order - 1), 9) * Math.Pow(10, order - 1), Math.Max(0, 1 - order));
        }
    }
}
