/*
 * Splits a byte sequence into type-length-value records and turns each recognised record into an
 * IFwTlvTypeStruct object. GetAllTlvData first uses reflection to collect every concrete class in
 * this assembly that implements IFwTlvTypeStruct, and maps each class's FwTlvTypeAttribute value
 * to that class. It then walks the bytes: a 4-byte type, a 4-byte length, then the value bytes,
 * which go to the mapped class's constructor. Results keep input order, and GetAllTlvStructs
 * passes that same list to FwTlvStructsCollection.CreateNew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Parser.Collection;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Parser
{
    public class TlvDataParser : ITlvDataParser
    {
        public static ITlvDataParser CreateNew() => new TlvDataParser();

        internal TlvDataParser()
        {
        }

        public IEnumerable<IFwTlvTypeStruct> GetAllTlvData(IEnumerable<byte> tlvData)
        {
            // Do some data validation
            if (tlvData == null || !tlvData.Any())
            {
                return Enumerable.Empty<IFwTlvTypeStruct>();
            }

            var allTlvStructs = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IFwTlvTypeStruct).IsAssignableFrom(t))
                .ToList();

            if (!allTlvStructs.Any())
            {
                return Enumerable.Empty<IFwTlvTypeStruct>();
            }

            // Go over all the IFwTlvTypeStruct classes (e.g. FwTlvTypeHwType) and find their corresponding attributes
            // then insert into this dictionary. This dictionary is for finding the type from the enum.
            var allTlvStructsToTypeMap = new Dictionary<FwTlvTypes, Type>();
            allTlvStructs.ForEach(type =>
            {
                var attribute = type.GetCustomAttribute<FwTlvTypeAttribute>();
                if (attribute == null)
                {
                    return;
                }

                // If two classes carry the same type value, the one enumerated later replaces the
                // earlier one.
                allTlvStructsToTypeMap[attribute.TlvType] = type;
            });

            var dataByteArray = tlvData.ToArray();
            var tlvStructureList = new List<IFwTlvTypeStruct>();

            var pos = 0;
            while (pos < dataByteArray.Length)
            {
                if (dataByteArray.Length - pos < sizeof(int))
                {
                    break;
                }

                // Type and length are read with BitConverter, so in the machine's byte order; a
                // header cut short at either field ends parsing without error.
                var type = BitConverter.ToInt32(dataByteArray, pos);
                pos += sizeof(int);

                if (dataByteArray.Length - pos < sizeof(int))
                {
                    break;
                }

                var length = BitConverter.ToInt32(dataByteArray, pos);
                pos += sizeof(int);

                // A negative length stops parsing but keeps the records already built.
                if (length < 0)
                {
                    break;
                }

                // A length running past the end is cut to the remaining bytes: with 5 bytes left
                // after a header declaring 8, the value gets 5 bytes and the loop then ends.
                length = Math.Min(length, dataByteArray.Length - pos);

                // Not a valid type. Skip its value and go on with the next record
                if (!Enum.IsDefined(typeof(FwTlvTypes), type))
                {
                    pos += length;
                    continue;
                }

                var valueBytes = dataByteArray.Skip(pos).Take(length).ToArray();

                try
                {
                    // The value classes have internal constructors, hence the NonPublic flag. A
                    // defined type with no mapped class, or an exception thrown inside a
                    // constructor, ends in the empty catch, so that record is dropped and pos
                    // still moves past it.
                    var tlvStruct = Activator.CreateInstance(
                        allTlvStructsToTypeMap[(FwTlvTypes)type],
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                        new object[] { valueBytes },
                        null) as IFwTlvTypeStruct;

                    tlvStructureList.Add(tlvStruct);
                }
                catch
                {
                }
                pos += length;
            }

            return tlvStructureList;
        }

        public IFwTlvStructsCollection GetAllTlvStructs(IEnumerable<byte> tlvData) => FwTlvStructsCollection.CreateNew(GetAllTlvData(tlvData));
    }
}
