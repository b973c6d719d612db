/*
 * Turns a list of parsed TLV structs into YAML events. WriteYaml wraps the list in a block
 * sequence and renders each struct as a block mapping. HandleClass walks an object's public
 * properties by reflection, writing each name as a key and passing the value to HandleType.
 * HandleType picks a handler by type and recurses into nested classes and arrays. Numbers and
 * enums are written as hex strings, and strings as plain scalars.
 */
namespace Prinerel.Plugin.Net.Tlv.Yaml.Converter.YamlWriter
{
    using Evdaren.Data.Tlv.Types;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using YamlDotNet.Core;
    using YamlDotNet.Core.Events;

    internal class TlvToYamlWriter : IYamlWriter
    {
        /// <summary>
        /// Expects the value to be a List&lt;IFwTlvTypeStruct&gt;, and each item becomes one entry
        /// of the sequence.
        /// </summary>
        public void WriteYaml(IEmitter emitter, object @object)
        {
            HandleSequenceStart(emitter);
            (@object as List<IFwTlvTypeStruct>).ForEach(fwTlvTypeStruct => HandleClass(emitter, fwTlvTypeStruct));
            HandleSequenceEnd(emitter);
        }


        private void HandleSequenceStart(IEmitter emitter)
        {
            emitter.Emit(new SequenceStart(null, null, true, SequenceStyle.Block));
        }

        private void HandleSequenceEnd(IEmitter emitter)
        {
            emitter.Emit(new SequenceEnd());
        }

        private void HandleClassStart(IEmitter emitter)
        {
            emitter.Emit(new MappingStart(null, null, true, MappingStyle.Block));
        }

        private void HandleClassEnd(IEmitter emitter)
        {
            emitter.Emit(new MappingEnd());
        }

        private void HandleString(IEmitter emitter, Object obj)
        {
            emitter.Emit(new Scalar(null, null, obj?.ToString() ?? string.Empty));
        }

        /// <summary>
        /// The width depends on the type: int and uint use as many digits as needed (255 gives
        /// 0xFF), short and ushort pad to four (255 gives 0x00FF, -1 gives 0xFFFF), and byte and
        /// sbyte pad to two (10 gives 0x0A).
        /// </summary>
        private void HandlePrimitive(IEmitter emitter, Object obj)
        {
            // Evdaren format is hex so we same scalar hex string
            if (obj is int int32) emitter.Emit(new Scalar(null, null, $"0x{int32:X}"));
            if (obj is uint uint32) emitter.Emit(new Scalar(null, null, $"0x{uint32:X}"));

            if (obj is short int16) emitter.Emit(new Scalar(null, null, $"0x{int16:X4}"));
            if (obj is ushort uint16) emitter.Emit(new Scalar(null, null, $"0x{uint16:X4}"));


            if (obj is byte char8) emitter.Emit(new Scalar(null, null, $"0x{char8:X2}"));
            if (obj is sbyte schar8) emitter.Emit(new Scalar(null, null, $"0x{schar8:X2}"));
        }

        private void HandleEnum(IEmitter emitter, Type type, Object obj)
        {
            // Parsing the value's name back into the enum type yields a boxed enum, whose X format
            // pads to the width of the underlying type, so an int-backed value 3 becomes
            // 0x00000003.
            var enumValue = Enum.Parse(type, obj.ToString());

            // Evdaren format is hex so we same scalar hex string
            emitter.Emit(new Scalar(null, null, $"0x{enumValue:X}"));
        }

        private void HandleClass(IEmitter emitter, Object obj)
        {

            HandleClassStart(emitter);

            Func<IEnumerable<System.Reflection.PropertyInfo>> getPropertiesFunc = delegate ()
            {
                return obj.GetType().GetProperties();
            };

            // For a union, only properties holding a value are written, so just the populated
            // members appear.
            if (obj is IFwTlvTypeUnion)
            {
                getPropertiesFunc = delegate ()
                {
                    return obj.GetType().GetProperties().Where(prop => prop.GetValue(obj) != null);
                };
            }

            foreach (var prop in getPropertiesFunc())
            {
                var propType = prop.PropertyType;
                // Nullable property types are unwrapped so that an int? value, for example, is
                // still formatted as hex by HandlePrimitive.
                if (Nullable.GetUnderlyingType(propType) is Type underLayingType)
                {
                    propType = underLayingType;
                }

                emitter.Emit(new Scalar(null, null, prop.Name));
                var value = prop.GetValue(obj);

                HandleType(emitter, propType, value);
            }

            HandleClassEnd(emitter);
        }

        /// <summary>
        /// The order of tests matters: string and arrays also report IsClass, so they must be
        /// tested before the class branch or they would be walked as property mappings.
        /// </summary>
        private void HandleType(IEmitter emitter, Type type, Object obj)
        {
            if (type.IsEnum)
            {
                HandleEnum(emitter, type, obj);
            }
            else if (type.IsPrimitive)
            {
                HandlePrimitive(emitter, obj);
            }
            else if (type == typeof(string))
            {
                HandleString(emitter, obj);
            }
            else if (type.IsArray)
            {
                HandleArray(emitter, obj);
            }
            else if (type.IsClass)
            {
                HandleClass(emitter, obj);
            }
        }

        /// <summary>
        /// An array becomes a mapping keyed by index strings such as [0] and [1], and each element
        /// is dispatched on its runtime type.
        /// </summary>
        private void HandleArray(IEmitter emitter, Object obj)
        {
            HandleClassStart(emitter);


            if (obj is Array objAsArray)
            {
                for (int i = 0; i < objAsArray.Length; i++)
                {
                    emitter.Emit(new Scalar(null, null, $"[{i}]", ScalarStyle.Literal, true, false));

                    var value = objAsArray.GetValue(i);
                    HandleType(emitter, value.GetType(), value);
                }
            }

            HandleClassEnd(emitter);
        }
    }
}
