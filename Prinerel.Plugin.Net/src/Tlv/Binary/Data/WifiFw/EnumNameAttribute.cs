/*
 * Attaches a text name to an enum member; only fields may carry it.
 */
using System;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.WifiFw
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class EnumNameAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
