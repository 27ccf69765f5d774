/*
 * Serializable record of a curve's saved In and Ii values as text, its status, type, name and
 * alias.
 */
using DataFormat;

namespace Guider
{
    [System.Serializable]
    struct BMHMeta : IMeta
    {
        public string In;
        public string Ii;
        public Status CurrentStatus;

        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
    }
}
