/*
 * Accepts a deserialized object when it is non-null and at least one of its public properties,
 * found by reflection, holds a non-null value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Wtf.Net.Api.Validator
{

    public class JsonValidator<TJsonObjectType> : IJsonValidator<TJsonObjectType>
        where TJsonObjectType : class
    {

        public static IJsonValidator<TJsonObjectType> CreateNew()
        {
            return new JsonValidator<TJsonObjectType>();
        }

        internal JsonValidator()
        {
        }

        public bool IsValidJson(TJsonObjectType jsonObject)
        {
            if (jsonObject == null)
            {
                return false;
            }

            var jsonObjectProps = GetAllPropsFromJsonInstance(jsonObject);
            var jsonProps = FilterJsonPropsFromPropsInfo(jsonObjectProps);

            // An object whose properties are all null, as when the JSON had none of the mapped
            // keys, is rejected. A value-type property boxes to a non-null value, so a type with
            // any such property, like DiscoveryConfig's integers, always passes.
            return jsonProps.Any(p => p.GetValue(jsonObject) != null);
        }

        private static IEnumerable<PropertyInfo> GetAllPropsFromJsonInstance(TJsonObjectType jsonObject)
        {
            // GetType returns the runtime type, so properties declared on a subclass are included.
            return jsonObject.GetType().GetProperties();
        }

        private static IEnumerable<PropertyInfo> FilterJsonPropsFromPropsInfo(IEnumerable<PropertyInfo> objectProps)
        {
            // Tests the type that declares each property, not the property's own type; since
            // TJsonObjectType is a class, every declaring type is a class and every property is
            // kept.
            return objectProps.Where(p => !p.DeclaringType.IsPrimitive);
        }

    }

}
