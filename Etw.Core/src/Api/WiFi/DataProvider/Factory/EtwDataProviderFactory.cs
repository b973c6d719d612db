/*
 * Creates ETW data providers for firmware dump buffers, pairing a provider with a type finder for
 * each version. Constructing the factory first writes the embedded config file next to the
 * application if it is absent. It holds a named mutex so concurrent processes do not write the
 * file at once, and throws if the file still does not exist afterwards. The version-six entry
 * point picks between two region-based providers by the versions found in the buffers.
 */
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Tlv;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Etw.Core.Api.Buffer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Etw.Core.WiFi.DataCollector.DataProvider;
using Etw.Core.WiFi.TypeFinder;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;

namespace Etw.Core.Api.WiFi.DataProvider.Factory 
{
    public class EtwDataProviderFactory : IEtwProviderFactory
    {
        /// <summary>
        /// Name of the file written to disk; the embedded resource is looked up under this name
        /// prefixed with Etw.Core.
        /// </summary>
        internal static readonly string EtwConfigFileName = "Etw.Core.dll.config";
        /// <summary>
        /// Name of the named mutex shared by every process that constructs a factory.
        /// </summary>
        private static readonly string EtwDataProviderFactoryLock = "EtwDataProviderFactory";

        public EtwDataProviderFactory()
        {
            if (!DeployConfigFiles())
            {
                throw new Exception("Could not extract all embedded resource files.");
            }
        }

        private static bool DeployConfigFiles()
        {
            var paths = new List<string>();
            paths.Add(AppDomain.CurrentDomain.BaseDirectory);
            // Collected as a second candidate, but both branches of the loop below break, so only
            // the application base directory is ever examined.
            paths.Add(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location));
            // Initial ownership is granted only to the process that creates the mutex; any other
            // process waits here until the holder releases it.
            using var mutex = new Mutex(true, EtwDataProviderFactoryLock, out var firstProcess);
            if (!firstProcess)
            {
                mutex.WaitOne();
            }

            List<bool> results = new List<bool>();
            foreach (string fullPath in paths)
            {
                string file = Path.Combine(fullPath, EtwConfigFileName);
                if (!File.Exists(file))
                {
                    // The whole resource is copied in one read, so its length must fit in an int.
                    using (var resourceStream = Assembly.GetCallingAssembly()
                        .GetManifestResourceStream($"Etw.Core.{EtwConfigFileName}"))
                    {
                        using (var resourceReader = new BinaryReader(resourceStream))
                        {
                            using (var resourceFile = new FileStream(file, FileMode.OpenOrCreate))
                            {
                                using (var resourceFileWriter = new BinaryWriter(resourceFile))
                                {
                                    resourceFileWriter.Write(resourceReader.ReadBytes((int) resourceStream.Length));
                                }
                            }
                        }
                    }

                    // Success is judged only by whether the file exists after writing.
                    results.Add(File.Exists(file));
                    break;
                }

                results.Add(true);
                break;
            }

            // Releasing before returning lets the next waiting process check the file, which it
            // then finds already present.
            mutex.ReleaseMutex();
            // True only if every recorded check succeeded; with the single iteration, this is the
            // result for the base directory.
            return results.All(b => b);
        }

        /// <summary>
        /// Versions four and five share EtwDataProvider and differ only in the type finder.
        /// </summary>
        public IEtwDataProvider GetEtwDataProviderVersionFour(IEnumerable<IEtwBuffer> buffers)
        {
            return new EtwDataProvider(buffers, new GenericTypeFinder());
        }

        public IEtwDataProvider GetEtwDataProviderVersionFive(IEnumerable<IEtwBuffer> buffers)
        {
            return new EtwDataProvider(buffers, new VersionFiveTypeFinder());
        }

        public IEtwDataProvider GetEtwDataProviderVersionSix(IEnumerable<IEtwBuffer> buffers)
        {
            // Version 7 buffers win: when any exist, version 6 buffers in the same set are
            // ignored.
            var buffersVersionSeven = buffers.Where(buffer => buffer.Version == 7);
            if (buffersVersionSeven.Any())
            {
                // The filtered sequence is passed on deferred, so it is filtered again each time
                // the provider enumerates it.
                return
                    new RegionsEtwDataProvider<FwTlvDataVersionSeven, RegionEntryVersionSeven,
                        FwRegionHeaderDataVersionSeven, FwDataChunkVersionSeven>(buffersVersionSeven,
                        new GenericTypeFinder());
            }
            
            var buffersVersionSix = buffers.Where(buffer => buffer.Version == 6);
            if (buffersVersionSix.Any())
            {
                return new RegionsEtwDataProvider<FwTlvData, RegionEntry, FwRegionHeaderData, FwDataChunk>(buffersVersionSix,
                    new GenericTypeFinder());
            }

            // Reached when the buffers hold neither version 7 nor version 6, including when the
            // sequence is empty.
            throw new NotSupportedException("Non supporting etw buffers version.");
        }
    }
}
