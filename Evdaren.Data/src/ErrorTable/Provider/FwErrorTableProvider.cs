using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdaren.Data.Memory;

namespace Evdaren.Data.ErrorTable.Provider
{
    /// <inheritdoc/>
    public class FwErrorTableProvider : IFwErrorTableProvider
    {
        private FwErrorTableProvider()
        {

        }
        /// <summary>
        /// Factory method of <see cref="IFwErrorTableProvider"/>.
        /// </summary>
        public static IFwErrorTableProvider CreateNew()
        {
            return new FwErrorTableProvider();
        }

        /// <inheritdoc/>
        public IFwErrorTableRegionData GetErrorTable<TErrorTableType>(uint baseAddress, byte[] regionData) where TErrorTableType : IErrorTable
        {
            //in cases where the LMAC error table is sent on the Rx Path,
            //even though it would be known that this is an LMAC error table (e.g. for SRS errors)
            //we do usually not know whether it refers to Rx Path Error or SRS error --> base class type
            //--> use the specific type
            var errorTable = Activator.CreateInstance(typeof(TErrorTableType)) as IErrorTable;

            // Properties are matched to the region's dwords in the order reflection returns them,
            // one dword per scalar and one per array element, so the property order of the error
            // table type decides the layout.
            var propertyInfos = typeof(TErrorTableType).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).ToList();

            // Every dword read is also kept in order, so MemoryData holds the raw region as words
            // starting at baseAddress, up to the table's last field.
            var data = new List<uint>();
            var retval = new FwErrorTableRegionData
            {
                MemoryData = new MemoryDataEntry { Address = baseAddress, Data = data },
                ErrorTable = errorTable
            };

            var propertyIndex = 0;
            // The loop runs until the bytes or the properties are used up, so dwords past the
            // type's fields are left out, and a length that is not a multiple of four fails in
            // BitConverter.
            for (var i = 0; i < regionData.Length && propertyIndex < propertyInfos.Count;)
            {
                var propertyInfo = propertyInfos[propertyIndex];

                if (propertyInfo.PropertyType.IsArray)
                {
                    // Array properties must already be allocated by the type's constructor; their
                    // length fixes how many dwords they take. For a 4-element array at offset 8,
                    // elements come from offsets 8, 12, 16 and 20.
                    var array = propertyInfo.GetValue(errorTable) as Array;
                    for (int j = 0; j < array.Length; j++)
                    {
                        var value = BitConverter.ToUInt32(regionData, i + (j * sizeof(uint)));
                        array.SetValue(value, j);
                        data.Add(value);
                    }
                    // One dword less than the array spans is skipped here because the shared step
                    // below adds the last one.
                    i += sizeof(uint) * (array.Length - 1);
                }
                else
                {
                    var value = BitConverter.ToUInt32(regionData, i);
                    propertyInfo.SetValue(errorTable, value);
                    data.Add(value);
                }

                i += sizeof(uint);
                propertyIndex++;
            }

            return retval;
        }
    }
}
