/*
 * Groups a stream of firmware ETW buffers into debug events. Each event is keyed by a
 * GenericDebugEventInfo and maps type IDs, read from EventTypeAttribute, to lists of TLV items,
 * region entries, software info and shared-memory configuration. A TLV buffer either joins the
 * current event or opens a new one, based on a countdown of TLV sources per event and on whether
 * its source repeats. Region headers become entries that later data chunks attach to by trigger
 * and region ID. Software info can override the event time.
 */
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;
using Etw.Core.WiFi.TypeFinder;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Etw.Core.WiFi.DataCollector.DataProvider
{
    internal class RegionsEtwDataProvider<TFwTlvType, TRegionEntryType, TFwRegionHeaderType, TFwDataChunkType> : EtwDataProvider
        where TFwTlvType : FwTlvData
        where TRegionEntryType : RegionEntry, new()
        where TFwRegionHeaderType : FwRegionHeaderData
        where TFwDataChunkType : FwDataChunk
    {
        /// <summary>
        /// Number of distinct TLV sources expected per event. It is read once per closed generic
        /// type from the app settings, and defaults to 2 when the key is missing or not an int.
        /// </summary>
        private static readonly int TlvSourcesCount;
        /// <summary>
        /// Countdown of TLV sources still allowed in the event being built. At zero, the next TLV
        /// starts a new event.
        /// </summary>
        private int m_TlvSourcesCount;
        private const string TlvSourceCountName = "TlvSourcesCount";

        static RegionsEtwDataProvider()
        {
            TlvSourcesCount = 2;
            // Opens the .config file belonging to the executing assembly's location, not
            // necessarily the host executable's.
            Configuration config =
              ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            KeyValueConfigurationCollection settings = config.AppSettings.Settings;

            if (!settings.AllKeys.Contains(TlvSourceCountName))
                return;

            if (!int.TryParse(settings[TlvSourceCountName].Value, out int tlvSourcesCount))
                return;

            TlvSourcesCount = tlvSourcesCount;
        }

        internal RegionsEtwDataProvider(IEnumerable<IEtwBuffer> buffers, IGenericInfoTypeFinder typeFinder) : base(buffers, typeFinder)
        {
            m_TlvSourcesCount = TlvSourcesCount;
        }

        public override IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents()
        {
            GenericDebugEventInfo lastGenericDebugEventInfo = null;

            Dictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> dictionary = new Dictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>>();

            // Each of these types must carry EventTypeAttribute. The IDs identify buffer kinds and
            // also serve as keys in the per-event dictionaries.
            int regionHeaderId = typeof(TFwRegionHeaderType).GetCustomAttribute<EventTypeAttribute>().Id;

            int chunkDataId = typeof(TFwDataChunkType).GetCustomAttribute<EventTypeAttribute>().Id;

            int tlvDataId = typeof(TFwTlvType).GetCustomAttribute<EventTypeAttribute>().Id;

            int swInfoId = typeof(EvdarenDumpDeviceSwInfo).GetCustomAttribute<EventTypeAttribute>().Id;

            int sharedMemConfigId = typeof(Api.WiFi.Data.FwData.VersionSix.DeviceMemory.SharedMemVersionSixConfigurationInfo).GetCustomAttribute<EventTypeAttribute>().Id;

            int regionEntryId = typeof(RegionEntry).GetCustomAttribute<EventTypeAttribute>().Id;

            // Buffers before the first TLV are skipped, so an event exists before any other buffer
            // kind indexes lastGenericDebugEventInfo.
            foreach (IEtwBuffer etwBuffer in Buffers.SkipWhile(buffer => buffer.Id != tlvDataId).ToList())
            {
                Type genericInfoType = TypeFinder.GetGenericInfoType(GenericInfoTypes, etwBuffer);
                // Buffers with no matching type or no created instance are skipped and do not
                // affect grouping.
                if (genericInfoType == null)
                    continue;

                GenericInfo eventInfo = CreateInstanceSafe(genericInfoType, etwBuffer);
                if (eventInfo == null)
                    continue;

                if (etwBuffer.Id == tlvDataId)
                {
                    if (lastGenericDebugEventInfo != null)
                    {
                        // Zero means the current event already holds all its sources, so this TLV
                        // opens a new event.
                        if (m_TlvSourcesCount == 0)
                        {
                            m_TlvSourcesCount = TlvSourcesCount;

                            CreateGenericInfoDictionary();
                        }
                        else
                        {
                            TFwTlvType currentFwTlvType = eventInfo as TFwTlvType;
                            TFwTlvType lastElementInDictionaryFwTlvData = dictionary[lastGenericDebugEventInfo][tlvDataId].Last() as TFwTlvType;

                            // A different source joins the current event and uses up one slot,
                            // while a repeated source opens a new event. For example, with a count
                            // of 2, TLV A opens an event and leaves the count at 1. TLV B then
                            // joins it and leaves 0, so TLV C opens the next event. A second TLV A
                            // after A also opens a new event.
                            if (currentFwTlvType?.TlvSource != lastElementInDictionaryFwTlvData?.TlvSource)
                            {
                                m_TlvSourcesCount--;

                                ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][tlvDataId]).Add(eventInfo);
                            }
                            else
                            {
                                CreateGenericInfoDictionary();
                            }
                        }
                    }
                    else
                    {
                        CreateGenericInfoDictionary();
                    }

                    void CreateGenericInfoDictionary()
                    {
                        // The event key is stamped with the buffer's time. All four lists are
                        // created up front so the later casts to List and Add calls always find
                        // their key.
                        lastGenericDebugEventInfo = new GenericDebugEventInfo(etwBuffer.SysDateTime);
                        
                        dictionary[lastGenericDebugEventInfo] = new Dictionary<int, IEnumerable<GenericInfo>>
                        {
                            { tlvDataId, new List<GenericInfo> { eventInfo } },
                            { regionEntryId, new List<GenericInfo>() },
                            { swInfoId, new List<GenericInfo>() },
                            { sharedMemConfigId, new List<GenericInfo>() }
                        };

                        // The TLV that opens the event uses up one source slot of a fresh count.
                        m_TlvSourcesCount = TlvSourcesCount - 1;
                    }
                }
                else if (etwBuffer.Id == regionHeaderId)
                {
                    // Each region header becomes a new entry in the current event. RegionHeader is
                    // null if the info is not the expected header type.
                    TRegionEntryType regionEntry = new TRegionEntryType { RegionHeader = eventInfo as TFwRegionHeaderType };

                    ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][regionEntryId]).Add(regionEntry);
                    
                    if (dictionary[lastGenericDebugEventInfo].ContainsKey(tlvDataId))
                    {
                        // Set Tlv EventReason
                        dictionary[lastGenericDebugEventInfo][tlvDataId].Cast<TFwTlvType>().ToList().ForEach(fwTlvData => fwTlvData.EventReason = regionEntry.EventReason);
                        // The latest region entry's EventReason is copied onto every TLV in the
                        // event and onto the event key, so a later header overwrites the reason
                        // set by an earlier one.
                        lastGenericDebugEventInfo.EventReason = regionEntry.EventReason;
                    }
                }
                else if (etwBuffer.Id == chunkDataId)
                {
                    TFwDataChunkType chunkData = eventInfo as TFwDataChunkType;

                    // The first entry matching both TriggerId and RegionId wins. A chunk whose
                    // header has not yet appeared in this event finds no entry and is dropped.
                    RegionEntry entry = dictionary[lastGenericDebugEventInfo][regionEntryId].Cast<TRegionEntryType>()
                        .FirstOrDefault(candidate => candidate.RegionHeader.TriggerId == chunkData.TriggerId && candidate.RegionHeader.EvdarenHeader.RegionId == chunkData.RegionId);

                    if (entry == null)
                        continue;

                    entry.InternalChunks.Add(chunkData);
                }
                else if (etwBuffer.Id == swInfoId)
                {
                    EvdarenDumpDeviceSwInfo swInformation = eventInfo as EvdarenDumpDeviceSwInfo;
                    // When the software info carries a system time, it replaces the time taken
                    // from the opening TLV's buffer.
                    if (swInformation.SystemTime != null) 
                        lastGenericDebugEventInfo.SystemDateTime = swInformation.SystemTime.Value;

                    ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][swInfoId]).Add(eventInfo);
                }
                else if (etwBuffer.Id == sharedMemConfigId)
                {
                    ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][sharedMemConfigId]).Add(eventInfo);
                }
            }

            PrintDictionary(dictionary);

            return dictionary;
        }
    }
}
