/*
 * Builds and manages one named curve on a WPF canvas: a stroked path, a connector line, a
 * draggable name label and a small delete button at the label's right edge. The constructor styles
 * these parts and wires their mouse events. Draw places the label at the connector's end point and
 * adds all four to the canvas, and Remove takes them off again. Hovering the label or button
 * brightens them, and dragging the label moves the connector's end point. PrePrint and EndPrint
 * swap colors and opacity around printing and must be called as a pair.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace DataFormat
{
    public class CurveData
    {
        private string name;
        //Name and canvas

        public string Name { get { return name; } }
        private Canvas canvas;
        //Opacity related
        private double lowOpacity = 0.2;
        private double highOpacity = 0.8;
        private double fullOpacity = 1;
        /// <summary>
        /// Curve thickness at rest; mouseEnterWidth replaces it while the pointer is over the
        /// curve.
        /// </summary>
        private int strokeWidth = 2;
        private int mouseEnterWidth = 3;

        private Path mainCurve = new Path();
        public Path MainCurve { get { return mainCurve; } set { mainCurve = value; } }

        private Line connectionLine = new Line();
        public Line ConnectionLine { get { return connectionLine; } set { connectionLine = value; } }
        /// <summary>
        /// Set to Common in the constructor and not changed elsewhere in this class.
        /// </summary>
        public Status CurrentStatus;

        //last mouse position while dragging the label
        private Point last = new Point();
        //color
        public SolidColorBrush commonBrush = Brushes.Purple;
        public SolidColorBrush lineBrush = Brushes.Black;
        public SolidColorBrush selectedBrush = Brushes.Red;

        /// <summary>
        /// Holds the stroke brush and opacity saved by PrePrint so that EndPrint can put them back.
        /// </summary>
        private PrintMeta pMeta = new PrintMeta();
        public Button DelButton = new Button();
        public Label NameLabel = new Label();
        
        public CurveData(string curveName, string alias, Canvas canvas) 
        {
            name = curveName;
            this.canvas = canvas;
            NameLabel.Content = alias;
            NameLabel.Height = 30;
            NameLabel.FontSize = 16;
            // Width fits the alias text plus 25 units of padding, leaving room for the 16-wide
            // delete button that setPosition places inside the label's right edge.
            NameLabel.Width = MeasureTextWidth(alias, NameLabel.FontSize, NameLabel.FontFamily.Source) + 25;
            NameLabel.HorizontalAlignment = HorizontalAlignment.Left;
            NameLabel.VerticalAlignment = VerticalAlignment.Top;
            NameLabel.Opacity = lowOpacity;
            NameLabel.Background = Brushes.LightPink;

            DelButton.Height = 16;
            DelButton.Width = 16;
            DelButton.HorizontalAlignment = HorizontalAlignment.Left;
            DelButton.VerticalAlignment = VerticalAlignment.Top;
            DelButton.Opacity = lowOpacity;
            BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/Guider;component/Images/close.png"));
            DelButton.Background = new ImageBrush(bitmap);

            CurrentStatus = Status.Common;

            MainCurve.Stroke = commonBrush;
            MainCurve.StrokeThickness = strokeWidth;
            // Binds the path's Fill to its own Stroke through BrushToOpacityBrush, so any change
            // of stroke brush, such as the swap in PrePrint, also recolors the fill.
            Binding binder = new Binding(".Stroke");
            binder.Source = MainCurve;
            binder.Converter = new BrushToOpacityBrush();
            MainCurve.SetBinding(Path.FillProperty, binder);

            ConnectionLine.Stroke = lineBrush;
            connectionLine.Opacity = lowOpacity;

            pMeta.Brush = commonBrush;
            pMeta.Opacity = lowOpacity;

            // The connector's size changes when its end points move, so this keeps the label and
            // button attached to its end.
            ConnectionLine.SizeChanged += new SizeChangedEventHandler(ConnectionLine_SizeChanged);
            MainCurve.MouseEnter += new MouseEventHandler(MainCurve_MouseEnter);
            MainCurve.MouseLeave += new MouseEventHandler(MainCurve_MouseLeave);
            NameLabel.MouseEnter += new MouseEventHandler(nameLabel_MouseEnter);
            NameLabel.MouseLeave += new MouseEventHandler(nameLabel_MouseLeave);
            NameLabel.MouseMove += new MouseEventHandler(NameLabel_MouseMove);
            NameLabel.MouseDown += new MouseButtonEventHandler(NameLabel_MouseDown);
            NameLabel.MouseUp += new MouseButtonEventHandler(NameLabel_MouseUp);
            // The delete button shares the label's hover handlers, so both highlight together.
            DelButton.MouseEnter += new MouseEventHandler(nameLabel_MouseEnter);
            DelButton.MouseLeave += new MouseEventHandler(nameLabel_MouseLeave);
        }
        public void Draw()
        {
            // Positions the label and button before adding them. Children added later draw on top
            // at equal z-index, so the label and button sit above the curve and line.
            setPosition();
            canvas.Children.Add(MainCurve);
            canvas.Children.Add(ConnectionLine);
            canvas.Children.Add(NameLabel);
            canvas.Children.Add(DelButton);
        }
        public void Remove()
        {
            canvas.Children.Remove(MainCurve);
            canvas.Children.Remove(ConnectionLine);
            canvas.Children.Remove(NameLabel);
            canvas.Children.Remove(DelButton);
        }
        //For printing
        public void PrePrint()
        {
            // Saves the current stroke and the label's opacity; the cast requires the stroke to be
            // a SolidColorBrush. Call this once before each EndPrint: a second call would save
            // lineBrush and lose the earlier stroke.
            pMeta.Brush = (SolidColorBrush)mainCurve.Stroke;
            pMeta.Opacity = NameLabel.Opacity;
            mainCurve.Stroke = lineBrush;
            connectionLine.Opacity = fullOpacity;
            NameLabel.Opacity = fullOpacity;
            DelButton.Opacity = fullOpacity;
        }
        public void EndPrint()
        {
            // The connector, label and button all get the label's saved opacity, because every
            // path that sets their opacity sets all three to the same value.
            mainCurve.Stroke = pMeta.Brush;
            connectionLine.Opacity = pMeta.Opacity;
            NameLabel.Opacity = pMeta.Opacity;
            DelButton.Opacity = pMeta.Opacity;
        }
        //set label position
        private void setPosition()
        {
            // The label's left edge sits at the connector's end point, centered vertically on it,
            // and the button is inset one unit inside the label's top-right corner. Example: X2 =
            // 100, Y2 = 50 and a label width of 80 put the label at (100, 35) and the button at
            // (163, 36).
            double labelX = ConnectionLine.X2;
            double labelY = ConnectionLine.Y2 - NameLabel.Height / 2;
            NameLabel.Margin = new Thickness(labelX, labelY, 0, 0);

            labelX = ConnectionLine.X2 + NameLabel.Width - DelButton.Width - 1;
            labelY = ConnectionLine.Y2 - NameLabel.Height / 2+1;
            DelButton.Margin = new Thickness(labelX, labelY, 0, 0);
        }
        private void ConnectionLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            setPosition();
        }
        //Opacity related
        private void MainCurve_MouseEnter(object sender, MouseEventArgs e)
        {
            MainCurve.StrokeThickness = mouseEnterWidth;
        }
        private void MainCurve_MouseLeave(object sender, MouseEventArgs e)
        {
            MainCurve.StrokeThickness = strokeWidth;
        }
        private void nameLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            NameLabel.Opacity = highOpacity;
            // Z-index 100 lifts the label and button above canvas children left at the default
            // z-index while hovered; leaving resets it to 0.
            Panel.SetZIndex(NameLabel, 100);

            DelButton.Opacity = highOpacity;
            Panel.SetZIndex(DelButton, 100);

            connectionLine.Opacity = highOpacity;
        }
        private void nameLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            NameLabel.Opacity = lowOpacity;
            Panel.SetZIndex(NameLabel, 0);

            DelButton.Opacity = lowOpacity;
            Panel.SetZIndex(DelButton, 0);

            connectionLine.Opacity = lowOpacity;
        }
        //Drag label
        private void NameLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NameLabel.Cursor = Cursors.Arrow;
        }
        private void NameLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point in canvas coordinates so that the first move measures its
            // offset from here.
            last = e.GetPosition(canvas);
            NameLabel.Cursor = Cursors.Hand;
        }
        private void NameLabel_MouseMove(object sender, MouseEventArgs e)
        {
            Point newPoint = e.GetPosition(canvas);
            // Dragging happens only while the left button is held: the connector's end point
            // shifts by the pointer movement since the last event. Example: last (10, 10) and new
            // (14, 7) move X2 by 4 and Y2 by -3.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                connectionLine.X2 += newPoint.X - last.X;
                connectionLine.Y2 += newPoint.Y - last.Y;
                setPosition();
            }
            // Updated on every move, pressed or not, so each offset covers a single step.
            last = newPoint;
            e.Handled = true;
        }
        private double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            // Invariant culture and left-to-right flow make the width depend only on the text,
            // font and size, with trailing spaces counted.
            FormattedText formattedText = new FormattedText(text,System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily),fontSize, Brushes.Black);
            return formattedText.WidthIncludingTrailingWhitespace;
        }
    }
    /// <summary>
    /// One-way converter for the curve's fill; ConvertBack throws because the fill is never written
    /// back to the stroke.
    /// </summary>
    class BrushToOpacityBrush : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush sourceBrush = (SolidColorBrush)value;
            string sourceText = sourceBrush.ToString();
            // Brush strings have the #AARRGGBB form. A fully opaque FF alpha becomes AA, which
            // keeps the color but makes it partly transparent, and any other alpha passes through
            // unchanged. Example: #FF112233 becomes #AA112233.
            string opacityBrush = sourceText.StartsWith("#FF") ? "#AA" + sourceText.Substring(3) : sourceText;
            return new BrushConverter().ConvertFrom(opacityBrush);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    struct PrintMeta
    {
        public SolidColorBrush Brush;
        public double Opacity;
    }
   
}
