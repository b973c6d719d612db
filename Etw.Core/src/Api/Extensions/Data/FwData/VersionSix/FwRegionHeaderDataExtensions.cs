using System;
using System.Reflection;
using System.Text;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    /// <summary>
    /// Provides extension methods for region header six.
    /// </summary>
    public static class FwRegionHeaderDataExtensions
    {
        /// <summary>
        /// Converts to Evdaren format string.
        /// </summary>
        /// <param name="regionHeader">Region header data.</param>
        /// <returns>Region header in Evdaren format string.</returns>
        public static string ToStringEvdarenFormat(this FwRegionHeaderData regionHeader)
        {
            // Writes one "Key=Value" line per field, read from the Evdaren header rather than from
            // the region header itself.
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(string.Format("RegionID={0}", regionHeader.EvdarenHeader.RegionId));
            builder.AppendLine(string.Format("RegionType={0}", regionHeader.EvdarenHeader.RegionType));

            return builder.ToString();
        }

        /// <summary>
        /// True only when the runtime type of the header is tagged with EventTypeAttribute version
        /// 6.
        /// </summary>
        public static bool IsVersionSix(this FwRegionHeaderData regionHeader)
        {
            return HeaderEqualsToVersion(regionHeader, 6);
        }

        public static bool IsVersionSeven(this FwRegionHeaderData regionHeader)
        {
            return HeaderEqualsToVersion(regionHeader, 7);
        }

        /// <summary>
        /// Reads the attribute from the runtime type, not the declared type. A header type without
        /// EventTypeAttribute makes GetCustomAttribute return null, so the Version access throws
        /// NullReferenceException.
        /// </summary>
        private static bool HeaderEqualsToVersion(FwRegionHeaderData regionHeader, int version)
        {
            return regionHeader.GetType().GetCustomAttribute<EventTypeAttribute>().Version == version;
        }
    }
}
