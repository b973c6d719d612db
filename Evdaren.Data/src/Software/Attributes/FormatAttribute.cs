/*
 * Attribute that holds a format string and an optional prefix, both set once by the constructor
 * and read-only afterwards.
 */
using System;

namespace Evdaren.Data.Software.Attributes
{
    public class FormatAttribute : Attribute
    {
        public FormatAttribute(string format, string prefix = "")
        {
            this.Format = format;
            this.Prefix = prefix;
        }
        public string Format { get; }
        public string Prefix { get; }
    }
}
