/*
 * Turns an IWtfService instance into a NativeActorData record by reflecting over its instance
 * methods and wrapping each marked method in a native callback delegate keyed by a string. Methods
 * marked with ServiceEndPointUrlAttribute are sorted by parameter count (zero or one) and by
 * whether they return void, which gives four endpoint lists. Methods marked with
 * SubscribeChannelAttribute that take one parameter give two event lists keyed by channel name.
 * When a callback fires, a static Invoke helper parses the incoming text into the parameter type,
 * calls the method by reflection and turns the result into a string. It then records success or
 * the exception text in the NativeCallBackData passed by reference. Each callback captures the
 * service instance and the provider's logger, so both stay referenced for as long as the callbacks
 * are held.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Handlers
{
    /// <summary>
    /// Holds no state except the logger, so one instance can build actor data for any number of
    /// services.
    /// </summary>
    internal class WtfServiceHandlersProvider : IWtfServiceHandlersProvider
    {
        /// <summary>
        /// May be null: every use goes through the null-conditional operator, so a null logger only
        /// turns logging off.
        /// </summary>
        private readonly ILogger m_Logger;

        internal WtfServiceHandlersProvider(ILogger logger)
        {
            m_Logger = logger;
        }

        internal static IWtfServiceHandlersProvider CreateNew(ILogger logger)
        {
            return new WtfServiceHandlersProvider(logger);
        }

        /// <summary>
        /// Reads the service name first, so a null service or one without ServiceBindingAttribute
        /// throws ArgumentException before any method scanning starts. Each Get helper rescans the
        /// type on its own. A method with two or more parameters fits none of the filters and is
        /// left out of every list. An endpoint method with one parameter lands in exactly one of
        /// the four endpoint lists.
        /// </summary>
        public NativeActorData GetNativeActorDataFromWtfService(IWtfService wtfService)
        {
            var serviceName = GetWtfServiceName(wtfService);
            var voidReturnAndVoidParamCallBacks = GetVoidReturnAndVoidParamCallBackFromService(wtfService);
            var callBackTuples = GetCallBackTuplesFromService(wtfService);
            var voidReturnCallBackTuples = GetVoidReturnCallBackTuplesFromService(wtfService);
            var voidParamCallBackTuples = GetVoidParamCallBacksTuplesFromService(wtfService);
            var eventCallbackTuples = GetEventCallBackTuplesFromService(wtfService);
            var eventVoidReturnCallbackTuples = GetEventsVoidReturnCallBackTuplesFromService(wtfService);
            return new NativeActorData
            {
                ActorName = serviceName,
                InvokeVoidReturnAndVoidParamCallBacks = voidReturnAndVoidParamCallBacks,
                InvokeCallBacks = callBackTuples,
                InvokeVoidReturnCallBacks = voidReturnCallBackTuples,
                InvokeVoidParamCallBacks = voidParamCallBackTuples,
                EventsInvokeCallBacks = eventCallbackTuples,
                EventsInvokeVoidReturnCallBacks = eventVoidReturnCallbackTuples
            };
        }

        /// <summary>
        /// Collects endpoint methods that take no arguments and return a value, keyed by
        /// EndPointUrl. Duplicate URLs are not merged: two methods with the same URL both appear in
        /// the list.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeVoidParamCallBack>> GetVoidParamCallBacksTuplesFromService(
            IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService);
            // A Task-returning method counts as non-void here, so its task is awaited later in
            // ReturnData.
            var voidParamCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 0 && methodInfo.ReturnType != typeof(void));

            // Where never returns an array, so this materializes the query once; otherwise the Any
            // check and the loop would each repeat the reflection scan.
            var methodInfos = voidParamCallBacks as MethodInfo[] ?? voidParamCallBacks.ToArray();
            if (!methodInfos.Any())
            {
                // An empty sequence rather than an empty List, so callers must not cast the result
                // to List.
                return Enumerable.Empty<Tuple<string, InvokeVoidParamCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeVoidParamCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var endPointUrlAttribute = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>();
                // Since C# 5 the foreach variable is fresh on each pass, so each lambda binds its
                // own methodInfo and not the last one in the loop.
                callBackTuples.Add(Tuple.Create<string, InvokeVoidParamCallBack>(endPointUrlAttribute.EndPointUrl,
                    (ref NativeCallBackData callBackData) => InvokeVoidParamCallBack(wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }

        /// <summary>
        /// Collects endpoint methods with no parameters and a void return; their callbacks report
        /// only success or failure.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>
            GetVoidReturnAndVoidParamCallBackFromService(IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService);
            var voidReturnAndVoidParamCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 0 && methodInfo.ReturnType == typeof(void));

            var methodInfos = voidReturnAndVoidParamCallBacks as MethodInfo[] ?? voidReturnAndVoidParamCallBacks.ToArray();
            if (!methodInfos.Any())
            {
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var endPointUrlAttribute = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>();
                callBackTuples.Add(Tuple.Create<string, InvokeVoidReturnAndVoidParamCallBack>(endPointUrlAttribute.EndPointUrl,
                    (ref NativeCallBackData callBackData) => InvokeVoidReturnAndVoidParamCallBack(wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }

        /// <summary>
        /// Collects endpoint methods with one parameter and a void return; the callback gets the
        /// raw text that is parsed into that parameter.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> GetVoidReturnCallBackTuplesFromService(
            IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService);
            var voidReturnCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType == typeof(void));
            
            var methodInfos = voidReturnCallBacks as MethodInfo[] ?? voidReturnCallBacks.ToArray();
            if (!methodInfos.Any())
            {
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeVoidReturnCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var endPointUrlAttribute = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>();
                callBackTuples.Add(Tuple.Create<string, InvokeVoidReturnCallBack>(endPointUrlAttribute.EndPointUrl,
                    (string data, ref NativeCallBackData callBackData) => InvokeVoidReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }
        
        /// <summary>
        /// Same shape as the void-return endpoint list, but driven by SubscribeChannelAttribute and
        /// keyed by ChannelName. Subscriber methods without parameters match no filter here or in
        /// the other event list, so they are never registered.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> GetEventsVoidReturnCallBackTuplesFromService(
            IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<SubscribeChannelAttribute>(wtfService);
            var voidReturnCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType == typeof(void));
            
            var methodInfos = voidReturnCallBacks as MethodInfo[] ?? voidReturnCallBacks.ToArray();
            if (!methodInfos.Any())
            {
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeVoidReturnCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var channelAttribute = methodInfo.GetCustomAttribute<SubscribeChannelAttribute>();
                callBackTuples.Add(Tuple.Create<string, InvokeVoidReturnCallBack>(channelAttribute.ChannelName,
                    (string data, ref NativeCallBackData callBackData) => InvokeVoidReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }

        
        /// <summary>
        /// Collects endpoint methods with one parameter and a non-void return; the callback replies
        /// with the method's result in string form.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeCallBack>> GetCallBackTuplesFromService(IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService);
            var returnCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType != typeof(void));
            var methodInfos = returnCallBacks as MethodInfo[] ?? returnCallBacks.ToArray();
            
            if (!methodInfos.Any())
            {
                return Enumerable.Empty<Tuple<string, InvokeCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var endPointUrlAttribute = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>();
                callBackTuples.Add(Tuple.Create<string, InvokeCallBack>(endPointUrlAttribute.EndPointUrl,
                    (string data, ref NativeCallBackData callBackData) => InvokeReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }

        /// <summary>
        /// Event counterpart of the request-reply list: one-parameter subscribers that return a
        /// value, keyed by channel name.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeCallBack>> GetEventCallBackTuplesFromService(IWtfService wtfService)
        {
            var serviceMethods = GetAllServiceInvokeMethodMappedMethods<SubscribeChannelAttribute>(wtfService);
            var returnCallBacks = serviceMethods.Where(methodInfo =>
                methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType != typeof(void));
            var methodInfos = returnCallBacks as MethodInfo[] ?? returnCallBacks.ToArray();
            
            if (!methodInfos.Any())
            {
                return Enumerable.Empty<Tuple<string, InvokeCallBack>>();
            }

            var callBackTuples = new List<Tuple<string, InvokeCallBack>>();
            foreach (var methodInfo in methodInfos)
            {
                var channelAttribute = methodInfo.GetCustomAttribute<SubscribeChannelAttribute>();
                callBackTuples.Add(Tuple.Create<string, InvokeCallBack>(channelAttribute.ChannelName,
                    (string data, ref NativeCallBackData callBackData) => InvokeReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger)));
            }

            return callBackTuples;
        }
        
        /// <summary>
        /// Throws ArgumentException both for a null service and for a type that lacks the binding
        /// attribute.
        /// </summary>
        internal string GetWtfServiceName(IWtfService wtfService)
        {
            ErrorHandleImp.ThrowIfNull<IWtfService, ArgumentException>(wtfService, "Wtf service can not be null");

            var wtfType = wtfService.GetType();
            // Inheritance is off here, so the attribute must sit on the concrete runtime type; a
            // subclass of a marked base class fails the check below.
            var wtfServiceNameAttribute = wtfType.GetCustomAttribute<ServiceBindingAttribute>(false);
            const string nullMessage = "ServiceNameAttribute is missing on Type {0}.";

            ErrorHandleImp.ThrowIfNull<ServiceBindingAttribute, ArgumentException>(wtfServiceNameAttribute,
                string.Format(nullMessage, wtfType));
            return wtfServiceNameAttribute.ServiceName;
        }

        /// <summary>
        /// Returns a lazy query, so the reflection filter runs each time the result is enumerated.
        /// Public and non-public instance methods are both scanned, which lets private handler
        /// methods be registered.
        /// </summary>
        private IEnumerable<MethodInfo> GetAllServiceInvokeMethodMappedMethods<TWtfServiceAttributeType>(
            IWtfService wtfService) where TWtfServiceAttributeType : Attribute
        {
            var methods = wtfService.GetType().GetMethods(BindingFlags.Instance
                                                          | BindingFlags.Public | BindingFlags.NonPublic);

            // A method qualifies by carrying the attribute alone; parameter count and return type
            // are filtered by each caller.
            return methods.Where(method =>
            {
                var serviceAttribute = method.GetCustomAttribute<TWtfServiceAttributeType>();
                return serviceAttribute != null;
            });
        }

        /// <summary>
        /// All four Invoke helpers share one pattern. A ref parameter cannot be captured by a
        /// lambda, so the lambda works on a local copy, ExecuteSafe fills it in, and the two fields
        /// are copied back into the caller's data afterwards.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void InvokeVoidParamCallBack(IWtfService wtfService, MethodInfo methodInfo,
            ref NativeCallBackData callBackData, ILogger logger)
        {
            var nativeCallBackData = callBackData;
            Action action = () =>
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                            | BindingFlags.InvokeMethod;
                logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                // An exception thrown inside the service method reaches ExecuteSafe wrapped in
                // TargetInvocationException, so the reported text includes the inner exception.
                // Passed is set only after ReturnData returns, so a failure while awaiting or
                // serializing still reports false.
                var retData = ReturnData(methodInfo.Invoke(wtfService, flags, binder: null, parameters: null,
                    culture: CultureInfo.CurrentCulture), methodInfo);
                logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                nativeCallBackData.Passed = true;
                nativeCallBackData.CallBackDataOrError = retData;
                logger?.Debug("retData = " + retData);
            };
            ExecuteSafe(action, ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }
        
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void InvokeVoidReturnAndVoidParamCallBack(IWtfService wtfService, MethodInfo methodInfo,
            ref NativeCallBackData callBackData, ILogger logger)
        {
            // No return value is read, so on success CallBackDataOrError keeps whatever value the
            // caller passed in.
            var nativeCallBackData = callBackData;
            Action action = () =>
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                            | BindingFlags.InvokeMethod;
                logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    methodInfo.Invoke(wtfService, flags, binder: null, parameters: null,
                        culture: CultureInfo.CurrentCulture);
                // Passed becomes true only if the reflective call returned without throwing.
                nativeCallBackData.Passed = true;
                logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
            };
            ExecuteSafe(action, ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void InvokeVoidReturnCallBack(string data, IWtfService wtfService, MethodInfo methodInfo,
            ref NativeCallBackData callBackData, ILogger logger)
        {
            // Parsing happens inside the lambda, so bad input is reported through ExecuteSafe as a
            // failed callback and not thrown to the native caller.
            var nativeCallBackData = callBackData;
            Action action = () =>
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                            | BindingFlags.InvokeMethod;
                // The single parameter's type drives parsing.
                var parameterType = methodInfo.GetParameters().First().ParameterType;
                var (isSuccessful, parsedObject) = ParseData(data, parameterType);

                // False only for null or empty text with a non-string parameter. Malformed text
                // such as "abc" for an int throws from inside ParseData instead, and it ends in
                // the same catch.
                if (!isSuccessful)
                {
                    ErrorHandleImp.Throw<JsonException>($"Invalid Data {data} for type {parameterType}.");
                }
                
                logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    methodInfo.Invoke(wtfService, flags, binder: null, parameters: new[] {parsedObject},
                        culture: CultureInfo.InvariantCulture);
                nativeCallBackData.Passed = true;
                // Unlike the no-argument void helper, this one clears the reply text on success.
                nativeCallBackData.CallBackDataOrError = string.Empty;
                logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
            };
            ExecuteSafe(action, ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        /// <summary>
        /// Combines the parsing of the one-argument helpers with the result conversion of the
        /// no-argument value helper.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void InvokeReturnCallBack(string data, IWtfService wtfService, MethodInfo methodInfo,
            ref NativeCallBackData callBackData, ILogger logger)
        {
            var nativeCallBackData = callBackData;
            Action action = () =>
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                            | BindingFlags.InvokeMethod;
                var parameterType = methodInfo.GetParameters().First().ParameterType;
                var (isSuccessful, parsedObject) = ParseData(data, parameterType);

                if (!isSuccessful)
                {
                    ErrorHandleImp.Throw<JsonException>($"Invalid Data {data} for type {parameterType}.");
                }
                
                logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                // For a Task return, ReturnData blocks until the task finishes, so this callback
                // does not return to the native side before the asynchronous work is done.
                var returnData = ReturnData(methodInfo.Invoke(wtfService, flags, binder: null,
                    parameters: new[] {parsedObject}, culture: CultureInfo.InvariantCulture), methodInfo);
                logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                nativeCallBackData.Passed = true;
                nativeCallBackData.CallBackDataOrError = returnData;
                logger?.Debug("returnData = " + returnData);
            };
            ExecuteSafe(action, ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }
        
        /// <summary>
        /// Turns a method's return value into reply text. The format depends on the return type:
        /// primitives and strings use ToString, everything else is serialized to JSON.
        /// </summary>
        private static string ReturnData(object dataObject, MethodInfo invokeMethod)
        {
            var retValObjType = invokeMethod.ReturnType;
            
            if (dataObject == null)
            {
                // Only a method declared to return string can reply with null. Any other null
                // return, including a null Task, becomes the error handler's null message.
                return retValObjType != typeof(string) ? ErrorHandleImp.NullMessageStr : null;
            }

            string ReturnValue()
            {
                // The check uses retValObjType, which is the declared return type unless the Task
                // branch below replaced it. Decimal and enums are not primitive, so they are
                // serialized as JSON. For example, a method returning int 5 gives "5", and an
                // object with Name "a" gives {"Name":"a"}.
                return (!retValObjType.IsPrimitive && !(retValObjType == typeof(string)))
                    ? JsonConvert.SerializeObject(dataObject)
                    : dataObject.ToString();
            }

            string returnValue;
            // Keys on the runtime object being a Task, while the branch below checks whether the
            // declared return type is generic.
            if (dataObject is Task task)
            {
                    if (invokeMethod.ReturnType.IsGenericType)
                    {
                        // The awaiter is reached by reflection because T is known only at runtime.
                        // GetResult blocks until completion, and any fault arrives wrapped in
                        // TargetInvocationException because the call goes through Invoke.
                        var getAwaiterMethod = task.GetType().GetMethod("GetAwaiter");
                        const BindingFlags flags = BindingFlags.Instance
                                                   | BindingFlags.NonPublic
                                                   | BindingFlags.Public
                                                   | BindingFlags.InvokeMethod;
                        var taskAwaiter = getAwaiterMethod.Invoke(task, flags, null, null, CultureInfo.InvariantCulture);
                        var getResult = taskAwaiter.GetType().GetMethod("GetResult");
                        dataObject = getResult.Invoke(taskAwaiter, flags, null, null, CultureInfo.InvariantCulture);
                        // The format is chosen from the runtime type of the awaited result, not
                        // from the declared Task<T>. For example, a Task<int> yielding 7 returns
                        // "7"; a null result keeps Task<T>, so it is serialized as "null".
                        retValObjType = dataObject?.GetType() ?? retValObjType;
                        returnValue = ReturnValue();
                    }
                    else
                    {
                        // A non-generic Task is waited on and rethrows its exception, as above.
                        // The reply is an empty string once it has finished.
                        task.GetAwaiter().GetResult();
                        returnValue = string.Empty;
                    }
            }
            else
            {
                returnValue = ReturnValue();
            }

            return returnValue;
        }
        /// <summary>
        /// Returns a flag instead of throwing only for missing input. The caller turns a false
        /// result into a JsonException.
        /// </summary>
        private static (bool isSuccessful, object parsedObject) ParseData(string data, Type parameterType)
        {
            // Null or empty input is accepted only for string parameters. There Convert.ChangeType
            // passes null through as null and "" as "".
            if (string.IsNullOrEmpty(data) && parameterType != typeof(string))
            {
                return (false, null);
            }
            
            // For primitive and string parameters the raw text is converted as is, without JSON
            // parsing, so "42" becomes 42. Any other type is deserialized from JSON into the
            // declared parameter type.
            return (parameterType.IsPrimitive || parameterType == typeof(string))
                ? (true, Convert.ChangeType(data, parameterType, CultureInfo.InvariantCulture))
                : (true, JsonConvert.DeserializeObject(data, parameterType));
        }

        /// <summary>
        /// Catches every Exception from the action, logs it, and stores the full exception text,
        /// stack trace included, as the reply with Passed set to false. Anything the action wrote
        /// to the data before throwing is overwritten here.
        /// </summary>
        private static void ExecuteSafe(Action action, ref NativeCallBackData callBackData, ILogger logger)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                logger?.Error(e);
                callBackData.Passed = false;
                // The error text goes into the same field that carries result data on success, so
                // readers must check Passed to tell the two apart.
                callBackData.CallBackDataOrError = e.ToString();
            }
        }
    }
}
