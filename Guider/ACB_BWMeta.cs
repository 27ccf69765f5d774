/*
 * Holds one curve's settings as the panel's own text, with OFF and ON as words, plus the curve
 * type index and selection status for ACB_BW.Set.
 */
using System;
using DataFormat;
namespace Guider
{
    [Serializable]
    struct ACB_BWMeta: IMeta
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string In;
        public string Ir;
        public string Tr;
        public string Isd;
        public string Tsd;
        public string I2t;
        public string Ii;
        public int CurveType;
        public Status CurrentStatus;
    }
}
