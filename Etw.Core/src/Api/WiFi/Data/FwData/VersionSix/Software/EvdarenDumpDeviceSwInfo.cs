/*
 * Parses a software dump info event into an IEvdarenDumpSwInfo and pairs it with a fixed region
 * header that describes the dump itself. FillCommonProps reads the shared prefix, and the public
 * constructor then reads three zero-terminated strings. Every read advances the shared LastIndex
 * cursor, so the order of calls fixes the byte layout. The protected constructor only builds the
 * objects, which lets derived types read their own layout.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
    using General;
    using Evdaren.Data.Region;
    using Evdaren.Data.Software;

    [EventType(25, 6)]
    public class EvdarenDumpDeviceSwInfo : GenericInfo
    {
        /// <summary>
        /// Runs the parameterless constructor first so that SwInfoData exists before any field is
        /// written; each string read is followed by a step over its zero terminator.
        /// </summary>
        internal EvdarenDumpDeviceSwInfo(byte[] arr) : this()
        {
            FillCommonProps(arr);
            SwInfoData.ImageName = GetString(arr);
            LastIndex++;
            SwInfoData.InternalDebugConfigName = GetString(arr);
            LastIndex++;
            SwInfoData.ExternalDebugConfigName = GetString(arr);
            LastIndex++;
        }

        /// <summary>
        /// The region header is synthetic: id -1, type int.MinValue, one range and the name
        /// dump_info, none of them taken from the payload.
        /// </summary>
        protected EvdarenDumpDeviceSwInfo():base(Enumerable.Empty<byte>().ToArray())
        {
            SwInfoData = new EvdarenDumpSwInfo();
             RegionHeader = new EvdarenRegionHeader()
             {
                 RegionId = -1,
                 NumberOfRanges = 1,
                 RegionType = int.MinValue,
                 HeaderDescriptor = new EvdarenRegionHeaderDescriptor()
                 {
                     Version = 1,
                     RegionName = "dump_info"
                 }
             };
        }

        public IEvdarenDumpSwInfo SwInfoData { get; }
        public EvdarenRegionHeader RegionHeader { get; }

        public override int EventReason => SwInfoData.EventReason;
        /// <summary>
        /// Never assigned in this class; only derived types can set it.
        /// </summary>
        public DateTime? SystemTime { get; protected set; }

        /// <summary>
        /// Returns the bytes from LastIndex up to the first zero byte, or to the end of arr if no
        /// zero byte follows. Skip captures LastIndex at call time, the predicate moves it once per
        /// accepted byte, and ToArray forces all of this at once; the terminator itself is not
        /// consumed. Example: bytes 'A','B',0 at index 10 give "AB" and leave LastIndex at 12.
        /// </summary>
        protected string GetString(IEnumerable<byte> arr)
        {
            return
                System.Text.Encoding.Default.GetString(
                    arr.Skip(LastIndex).TakeWhile(b =>
                    {
                        // The hexadecimal text of a byte equals 00 only for the zero byte, so this
                        // is the terminator test.
                        var ret = BitConverter.ToString(new[] { b }) != "00";
                        if (ret)
                        {
                            LastIndex++;
                        }
                        return ret;
                    }).ToArray());
        }

        protected void FillCommonProps(byte[] arr)
        {
            // The build tag is the first field of the shared prefix and ends at a zero byte.
            SwInfoData.BuildTag = GetString(arr);
            //Skip null byte before next data
            LastIndex++;

            // Three single bytes follow the terminator, then a 16-bit hardware type, three RF
            // bytes and a 16-bit RF type.
            SwInfoData.uCodeBuildType = arr[LastIndex];
            LastIndex++;
            SwInfoData.uCodeBuildSubType = arr[LastIndex];
            LastIndex++;
            SwInfoData.HwStep = arr[LastIndex];
            LastIndex++;
            SwInfoData.HwType = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            SwInfoData.RfIdflavor = arr[LastIndex];
            LastIndex++;
            SwInfoData.RfIdDash = arr[LastIndex];
            LastIndex++;
            SwInfoData.RfIdStep = arr[LastIndex];
            LastIndex++;
            SwInfoData.RfIdType = BitConverter.ToInt16(arr, LastIndex);
            // Built from the two 16-bit types in uppercase hex: HwType 0x10 and RfIdType 0x2A give
            // 0x10-0x2A, and a negative short such as -1 prints as FFFF.
            SwInfoData.FwImageName = $"0x{SwInfoData.HwType:X}-0x{SwInfoData.RfIdType:X}";
            LastIndex += 2;
            // Six 32-bit values follow: four MAC version numbers, the trigger time point and the
            // trigger reason.
            SwInfoData.LowerMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SwInfoData.LowerMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SwInfoData.UpperMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SwInfoData.UpperMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SwInfoData.TriggerTimePoint = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SwInfoData.TriggerReason = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);

            var expectedCount = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // The count means one byte per region id, so it may not exceed the bytes left: with 10
            // bytes after the count, a value of 12 throws, and a negative value always throws.
            if (expectedCount < 0 || expectedCount > arr.Length - LastIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(arr), $"Expected region count {expectedCount} exceeds the available data.");
            }
            SwInfoData.ExpectedRegionIDs = new byte[expectedCount];
            for (var i = 0; i < expectedCount; i++)
            {
                SwInfoData.ExpectedRegionIDs[i] = arr[LastIndex];
                LastIndex++;
            }
            // The byte right after the ids is cast to ExternalEvdarenFileStatus and stored as its
            // name; a value with no named member becomes its number as text.
            var externalEvdarenFileStatus = (ExternalEvdarenFileStatus)arr[LastIndex];
            SwInfoData.ExternalEvdarenFile = externalEvdarenFileStatus.ToString();
            LastIndex++;
        }

        /// <summary>
        /// Returns an empty string here, and derived types may override it.
        /// </summary>
        public virtual string EvdarenDumpDeviceSwInfoToString() => string.Empty;
    }
}
