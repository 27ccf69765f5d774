using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Guider
{
    class Tools
    {

        /// <summary>
        /// Steps to the neighbouring entry of array: "+" moves forward, any other signal moves
        /// back, and both ends clamp so the first or last value is returned again. A value not
        /// found exactly is treated as index 0.
        /// </summary>
        public static double GetNext(double value, double[] array, string signal)
        {
            var index = array.ToList().IndexOf(value);
            index = index == -1 ? 0 : index;
            var length = array.Length;
            if (signal == "+")
            {
                index = index < length - 1 ? index + 1 : index;
            }
            else
            {
                index = index == 0 ? index : index - 1;
            }
            return array[index];
        }
        static Brush[] CurvePalette = new Brush[] { 
            Brushes.LightSeaGreen,
            Brushes.Orange ,
            Brushes.Purple,
            Brushes.DarkBlue,
            Brushes.SlateGray 
        };
        public static Dictionary<string, ICurve> CurveList = new Dictionary<string,ICurve>();
        /// <summary>
        /// Drops the entry that holds curve: a second copy of a breaker is kept under its key plus
        /// "_" and a Guid, so the curve's name alone does not find it.
        /// </summary>
        public static void RemoveCurve(ICurve curve)
        {
            CurveList.Remove(CurveList.First(item => item.Value == curve).Key);
        }
        public static void RemovePanel( )
        {
            var i = 0;
            foreach (var curve in CurveList.Values)
            {
                // Colours cycle by position in the dictionary, so a sixth curve reuses the first
                // brush; i++ % 5 gives 0..4 repeatedly.
                curve.RemovePanel(CurvePalette[( i ++ )% CurvePalette.Length]);
            }
        }
      
        public static XmlNode getXmlNode(string xmlName, string pattern)
        {
            XmlDocument xDoc = new XmlDocument();
            // Clearing the resolver keeps Load from fetching external DTDs or entities.
            xDoc.XmlResolver = null;
            xDoc.Load(xmlName);

            XmlNode root = xDoc.DocumentElement;
            return root.SelectSingleNode(pattern);
        }

        /// <summary>
        /// Walks from node up through its ancestors and returns the first non-empty value of the
        /// attribute, or null on reaching the document.
        /// </summary>
        public static string getAttribute(XmlNode node, string attribute)
        {
            while (node != null)
            {
                if (node.NodeType == XmlNodeType.Document)
                    return null;
                XmlAttribute attr = node.Attributes[attribute];
                node = node.ParentNode;
                if (attr != null)
                {
                    string value = attr.Value;
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }
            }
            return null;
        }

        public static ImageBrush GetImageSource(string path)
        {
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var uri = new Uri(string.Format("pack://application:,,,/{0};component/{1}", assemblyName, path));
            BitmapImage image = new BitmapImage(uri);
            return new ImageBrush(image);
        }

        /// <summary>
        /// The number in box, or held when box holds none, such as the empty text of a cleared In
        /// box saved in a set; held then goes back into box, so box, curve and the next save agree.
        /// </summary>
        public static double GetNumber(System.Windows.Controls.TextBox box, double held)
        {
            double value;
            if (double.TryParse(box.Text, out value))
                return value;
            box.Text = held.ToString();
            return held;
        }

        public static double getDelta(double del, double x)
        {
            // Gives the step for a log scale of del decades at x: del 1, x 2 gives (10 - 1) * 2 =
            // 18.
            return (Math.Pow(10d, del) - 1d) * x;
        }
    }
}
