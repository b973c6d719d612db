/*
 * Declares a yes-or-no check on an already deserialized object, contravariant in its type.
 */
namespace Wtf.Net.Api.Validator
{

    public interface IJsonValidator<in TJsonObjectType> where TJsonObjectType : class
    {

        bool IsValidJson(TJsonObjectType jsonObject);

    }

}
