// Stand-in for the Windows OID sender of the Wi-Fi driver access layer: instead of the driver, an
// OID is answered from the file <OID as 8 hex digits>.bin in the stand-in folder (e.g. FF400225.bin),
// which holds the driver's answer buffer. A size OID is answered with the length of the answer of
// the OID whose size it reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.StandIn;

namespace WiFi.Core.Api.Command.Sender.Windows
{
    public class OidSender<T> : IOidSender<T>
    {
        /// <summary>
        /// Size OID -> the OID whose answer length it reports (TLV size -> TLV data).
        /// </summary>
        private static readonly IDictionary<uint, uint> SizeOids = new Dictionary<uint, uint>
        {
            [0xFF400224] = 0xFF400225
        };

        /// <summary>
        /// What the driver layer returns for an OID the device does not answer (no file).
        /// </summary>
        private const int ErrorFileNotFound = 2;

        /// <summary>
        /// The OID is given again with every send.
        /// </summary>
        public OidSender(uint oid)
        {
        }

        public int SendOidWithResponse(uint oid, T request, T response)
        {
            byte[] answer = SizeOids.TryGetValue(oid, out uint dataOid)
                ? ReadAnswer(dataOid) is byte[] data ? BitConverter.GetBytes((uint)data.Length) : null
                : ReadAnswer(oid);
            if (answer == null)
                return ErrorFileNotFound;

            FillResponse(response, answer);
            return 0;
        }

        private static byte[] ReadAnswer(uint oid)
        {
            string path = StandInFiles.GetPath($"{oid:X8}.bin");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Lays the answer over the response's fields in declaration order, as the driver fills
        /// the marshalled buffer: numbers little-endian, a byte array takes as many bytes as the
        /// caller allocated (all the rest when null). Fields past the answer's end keep their value.
        /// </summary>
        private static void FillResponse(T response, byte[] answer)
        {
            int offset = 0;
            GCHandle handle = GCHandle.Alloc(answer, GCHandleType.Pinned);
            try
            {
                foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                             .OrderBy(field => field.MetadataToken))
                {
                    int remaining = Math.Max(answer.Length - offset, 0);
                    if (field.FieldType == typeof(byte[]))
                    {
                        byte[] buffer = (byte[])field.GetValue(response);
                        if (buffer == null)
                        {
                            buffer = new byte[remaining];
                            field.SetValue(response, buffer);
                        }

                        Array.Copy(answer, Math.Min(offset, answer.Length), buffer, 0, Math.Min(buffer.Length, remaining));
                        offset += buffer.Length;
                        continue;
                    }

                    int size = Marshal.SizeOf(field.FieldType);
                    if (size <= remaining)
                        field.SetValue(response, Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, field.FieldType));
                    offset += size;
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
