/*
 * Declares the contracts for a curve and its saved form. ICurve exposes its data, panel and names,
 * turns itself into an IMeta with Save, and is restored from one with Set. IMeta carries the Name,
 * Alias and Type.
 */
namespace Guider {
    interface ICurve {
        int IN {
            get;
        }

        DataFormat.CurveData Data {
            get;
        }

        System.Windows.Controls.StackPanel Panel {
            get;
        }

        string Name {
            get;
        }

        string Alias {
            get;
        }

        void initCurve();

        void RemovePanel(System.Windows.Media.Brush brush);

        void BeSelected();

        void InitParasFromXml();

        IMeta Save();

        void Set(IMeta meta);

        void Remove();

        System.Windows.Media.FormattedText GetFormattedParas();
    }

    interface IMeta {
        string Name {
            get;
            set;
        }

        string Alias {
            get;
            set;
        }

        string Type {
            get;
            set;
        }
    }
}
