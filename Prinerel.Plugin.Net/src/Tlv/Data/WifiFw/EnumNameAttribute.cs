/*
 * Attribute that attaches a Name string, usable on fields only.
 */
using System;

namespace Prinerel.Plugin.Net.Tlv.Data.WifiFw
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class EnumNameAttribute : Attribute
    {
        public string Name { get; set; } 
    }
}
