using System.Globalization;

namespace Core.Utility {
    public static class Parsing {
        /// <summary>The culture numbers and dates in save files are written and read with.</summary>
        public static CultureInfo Culture { get { return CultureInfo.InvariantCulture; } }
    }
}
