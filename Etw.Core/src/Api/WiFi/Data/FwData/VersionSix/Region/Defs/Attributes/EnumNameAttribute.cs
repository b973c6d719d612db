/*
 * Attribute for enum types or enum fields that attaches one string, given to the constructor and
 * read back through EnumName.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Defs.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Field| AttributeTargets.Enum)]
    internal class EnumNameAttribute:Attribute
    {
        internal EnumNameAttribute(string enumName)
        {
            EnumName = enumName;
        }
        public string EnumName { get; }
    }
}
