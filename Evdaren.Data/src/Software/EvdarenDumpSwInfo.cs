/*
 * Holds the software, hardware, RF and trigger identification of a dump, together with debug
 * configuration names and an ordered list pairing debug image types with names. Equals compares
 * every stored property, walking the byte array and the list element by element. GetHashCode folds
 * the same set of properties, so equal instances hash alike. ToString renders only the debug
 * buffer location and the named debug images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evdaren.Data.Region;
using Evdaren.Data.Software.Attributes;

namespace Evdaren.Data.Software
{
    public class EvdarenDumpSwInfo: IEvdarenDumpSwInfo, IFwRegionData, IEquatable<EvdarenDumpSwInfo>
    {
        /// <summary>
        /// This is a read-only alias: the interface value comes straight from TriggerReason, so
        /// setting TriggerReason changes it too.
        /// </summary>
        public int EventReason => this.TriggerReason;

        /// <summary>
        /// The list is getter-only and created empty with the object, so callers fill it in place
        /// rather than replacing it. Entry order matters because Equals and GetHashCode walk it in
        /// sequence.
        /// </summary>
        public List<Tuple<FwTlvDebugImageType, string>> ImageTypesToImageNamesMap { get; } = new List<Tuple<FwTlvDebugImageType, string>>();


        /// <summary>
        /// Each Format attribute pairs a four-slot composite format with a second string, either
        /// empty or "0x". The X8 specifier formats an integer as eight upper-case hex digits, e.g.
        /// 26 as 0000001A.
        /// </summary>
        [Format("{0}={1}{2}{3}", "")]
        public string FwImageName { get; set; }

        [Format("{0}={1}{2:X8}{3}", "")]
        public String BuildTag { get; set; }

        [Format("{0}={1}{2:X8}{3}", "0x")]
        public Byte uCodeBuildType { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public Byte uCodeBuildSubType { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int HwStep { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int HwType { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int RfIdflavor { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int RfIdDash { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int RfIdStep { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int RfIdType { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int LowerMacMajorVersion { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int LowerMacMinorVersion { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int UpperMacMajorVersion { get; set; }
        [Format("{0}={1}{2:X8}{3}", "0x")]
        public int UpperMacMinorVersion { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public int TriggerTimePoint { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public int TriggerReason { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public Byte[] ExpectedRegionIDs { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public String ExternalEvdarenFile { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public String ImageName { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public String InternalDebugConfigName { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public String ExternalDebugConfigName { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public Boolean PhyJacket { get; set; }
        [Format("{0}={1}{2}{3}", "")]
        public Boolean PhyCdb { get; set; }

        /// <summary>
        /// This property has no Format attribute; ToString prints it upper-cased instead.
        /// </summary>
        public DebugBufferLocation DebugMonitorMode { get; set; }

        public Boolean Equals(EvdarenDumpSwInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two null ExpectedRegionIDs match through ReferenceEquals, and one null with one
            // non-null never matches; otherwise the bytes are compared in order. The list is
            // compared element by element with Tuple's structural equality, so the same pairs in
            // another order make the objects unequal.
            return string.Equals(this.BuildTag, other.BuildTag) &&
                   this.DebugMonitorMode == other.DebugMonitorMode &&
                   (ReferenceEquals(this.ExpectedRegionIDs, other.ExpectedRegionIDs) ||
                    (this.ExpectedRegionIDs != null && other.ExpectedRegionIDs != null &&
                     Enumerable.SequenceEqual(this.ExpectedRegionIDs, other.ExpectedRegionIDs))) &&
                   string.Equals(this.ExternalDebugConfigName, other.ExternalDebugConfigName) &&
                   string.Equals(this.ExternalEvdarenFile, other.ExternalEvdarenFile) &&
                   string.Equals(this.FwImageName, other.FwImageName) && this.HwStep == other.HwStep &&
                   this.HwType == other.HwType && string.Equals(this.ImageName, other.ImageName) &&
                   Enumerable.SequenceEqual(this.ImageTypesToImageNamesMap, other.ImageTypesToImageNamesMap) &&
                   string.Equals(this.InternalDebugConfigName, other.InternalDebugConfigName) &&
                   this.LowerMacMajorVersion == other.LowerMacMajorVersion &&
                   this.LowerMacMinorVersion == other.LowerMacMinorVersion && this.PhyCdb == other.PhyCdb &&
                   this.PhyJacket == other.PhyJacket && this.RfIdDash == other.RfIdDash &&
                   this.RfIdflavor == other.RfIdflavor && this.RfIdStep == other.RfIdStep &&
                   this.RfIdType == other.RfIdType && this.TriggerReason == other.TriggerReason &&
                   this.TriggerTimePoint == other.TriggerTimePoint && this.uCodeBuildSubType == other.uCodeBuildSubType &&
                   this.uCodeBuildType == other.uCodeBuildType && this.UpperMacMajorVersion == other.UpperMacMajorVersion && this.UpperMacMinorVersion == other.UpperMacMinorVersion;
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a derived instance never equals a base one and the
            // comparison stays symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((EvdarenDumpSwInfo) obj);
        }

        public override int GetHashCode()
        {
            // Uses the same multiply-by-397-and-XOR fold as the region types, over the same
            // properties Equals compares, so equal objects hash alike. Unchecked lets the products
            // wrap.
            unchecked
            {
                int hashCode = (this.BuildTag != null ? this.BuildTag.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int) this.DebugMonitorMode;
                // The byte array is folded from its own seed of 0; for {1, 2} that gives (0*397)^1
                // = 1, then (1*397)^2 = 399. Null and an empty array both contribute 0.
                hashCode = (hashCode * 397) ^ (this.ExpectedRegionIDs != null ? this.ExpectedRegionIDs.Aggregate(0, (hash, id) => (hash * 397) ^ id) : 0);
                hashCode = (hashCode * 397) ^
                           (this.ExternalDebugConfigName != null ? this.ExternalDebugConfigName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (this.ExternalEvdarenFile != null ? this.ExternalEvdarenFile.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.FwImageName != null ? this.FwImageName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.HwStep;
                hashCode = (hashCode * 397) ^ this.HwType;
                hashCode = (hashCode * 397) ^ (this.ImageName != null ? this.ImageName.GetHashCode() : 0);
                // Each tuple's hash depends on both its image type and its name. The fold is
                // order-sensitive, matching the sequence comparison in Equals.
                hashCode = (hashCode * 397) ^
                           (this.ImageTypesToImageNamesMap != null ? this.ImageTypesToImageNamesMap.Aggregate(0, (hash, tuple) => (hash * 397) ^ tuple.GetHashCode()) : 0);
                hashCode = (hashCode * 397) ^
                           (this.InternalDebugConfigName != null ? this.InternalDebugConfigName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.LowerMacMajorVersion;
                hashCode = (hashCode * 397) ^ this.LowerMacMinorVersion;
                hashCode = (hashCode * 397) ^ this.PhyCdb.GetHashCode();
                hashCode = (hashCode * 397) ^ this.PhyJacket.GetHashCode();
                hashCode = (hashCode * 397) ^ this.RfIdDash;
                hashCode = (hashCode * 397) ^ this.RfIdflavor;
                hashCode = (hashCode * 397) ^ this.RfIdStep;
                hashCode = (hashCode * 397) ^ this.RfIdType;
                hashCode = (hashCode * 397) ^ this.TriggerReason;
                hashCode = (hashCode * 397) ^ this.TriggerTimePoint;
                hashCode = (hashCode * 397) ^ this.uCodeBuildSubType.GetHashCode();
                hashCode = (hashCode * 397) ^ this.uCodeBuildType.GetHashCode();
                hashCode = (hashCode * 397) ^ this.UpperMacMajorVersion;
                hashCode = (hashCode * 397) ^ this.UpperMacMinorVersion;
                return hashCode;
            }
        }

        /// <summary>
        /// Calls the static object.Equals, which handles nulls and then dispatches to the Equals
        /// override above.
        /// </summary>
        public static Boolean operator ==(EvdarenDumpSwInfo left, EvdarenDumpSwInfo right)
        {
            return Equals(left, right);
        }

        public static Boolean operator !=(EvdarenDumpSwInfo left, EvdarenDumpSwInfo right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Only DebugMonitorMode and the image list reach the output; every other property is left
        /// out.
        /// </summary>
        public override String ToString()
        {
            var str = new StringBuilder();
            str.AppendLine("DebugMonitorMode=" + this.DebugMonitorMode.ToString().ToUpperInvariant());
            // Entries whose type is None are skipped; an entry with type T and name n yields the
            // line "TDebugConfigName=n".
            foreach (var debugImageTypeToImageName in this.ImageTypesToImageNamesMap.Where(t => t.Item1 != FwTlvDebugImageType.None))
            {
                str.AppendLine($"{debugImageTypeToImageName.Item1}DebugConfigName={debugImageTypeToImageName.Item2}");
            }
 
            return str.ToString();
        }

    }
}
