/*
 * Unit tests for WtfServiceHandlersProvider, which turns an IWtfService into NativeActorData. The
 * ServiceBinding name becomes the actor name. Each method marked ServiceEndPointUrl or
 * SubscribeChannel becomes a named callback, placed in a list chosen by whether it takes a
 * parameter and returns a value. Invoke finds an endpoint in those lists and runs it. The callback
 * reports through NativeCallBackData, where Passed tells success and CallBackDataOrError holds the
 * result text or the error. ConfigurationAndLoaderTests also loads ShapesService as a plug-in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Wtf.Net.Imp.Handlers;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using Xunit;

namespace WtfBox.Net.Tests.WtfNet
{
    public class ServiceHandlersTests
    {
        /// <summary>
        /// JSON input such as {"X":2,"Y":3} is parsed into this type, and results of this type are
        /// written back as JSON.
        /// </summary>
        public class Point
        {
            public int X { get; set; }
            public int Y { get; set; }
        }

        /// <summary>
        /// The endpoints span private, internal and public methods, async ones, void ones, a
        /// parameterless one and a two-parameter one. Each endpoint's signature decides which
        /// callback list it lands in.
        /// </summary>
        [ServiceBinding("shapes")]
        internal class ShapesService : IWtfService
        {
            /// <summary>
            /// Set by the store endpoint and the news event, so tests can see that void callbacks
            /// ran.
            /// </summary>
            internal string LastText;

            public void OnServiceBind(IServiceContext serviceContext) { }
            public void Dispose() { }

            [ServiceEndPointUrl("sum")] private int Sum(Point point) => point.X + point.Y;
            [ServiceEndPointUrl("echo")] internal string Echo(string text) => "<" + text + ">";
            [ServiceEndPointUrl("swap")] public Point Swap(Point point) => new Point { X = point.Y, Y = point.X };
            [ServiceEndPointUrl("later")] internal async Task<Point> Later(Point point) { await Task.Yield(); return point; }
            [ServiceEndPointUrl("fail_later")] internal async Task FailLater(string text) { await Task.Yield(); throw new InvalidOperationException("broken later"); }
            [ServiceEndPointUrl("twice")] internal int Twice(int number) => number * 2;
            [ServiceEndPointUrl("flip")] internal bool Flip(bool on) => !on;
            [ServiceEndPointUrl("nothing")] internal Point Nothing() => null;
            [ServiceEndPointUrl("fail")] internal string Fail() => throw new InvalidOperationException("broken on purpose");
            [ServiceEndPointUrl("store")] internal void Store(string text) => LastText = text;
            [ServiceEndPointUrl("reset")] internal void Reset() => LastText = null;
            /// <summary>
            /// pair takes two parameters and appears in none of the six lists the grouping test
            /// checks.
            /// </summary>
            [ServiceEndPointUrl("pair")] internal int Pair(int a, int b) => a + b;
            [SubscribeChannel("news")] internal void OnNews(Point point) => LastText = $"{point.X}";
            [SubscribeChannel("asks")] internal string OnAsk(string text) => text;
        }

        [Fact]
        public void EndpointsAreGroupedByShapeAndNamedByTheirAttributes()
        {
            NativeActorData data = WtfServiceHandlersProvider.CreateNew(null).GetNativeActorDataFromWtfService(new ShapesService());

            Assert.Equal("shapes", data.ActorName);
            // The private Sum is included. The async later, returning Task<Point>, and fail_later,
            // returning Task, join the list of methods that take one parameter and return a value.
            Assert.Equal(new[] { "echo", "fail_later", "flip", "later", "sum", "swap", "twice" }, data.InvokeCallBacks.Select(t => t.Item1).OrderBy(n => n));
            // fail and nothing take no parameter but return a value.
            Assert.Equal(new[] { "fail", "nothing" }, data.InvokeVoidParamCallBacks.Select(t => t.Item1).OrderBy(n => n));
            Assert.Equal(new[] { "store" }, data.InvokeVoidReturnCallBacks.Select(t => t.Item1));
            Assert.Equal(new[] { "reset" }, data.InvokeVoidReturnAndVoidParamCallBacks.Select(t => t.Item1));
            Assert.Equal(new[] { "news" }, data.EventsInvokeVoidReturnCallBacks.Select(t => t.Item1));
            Assert.Equal(new[] { "asks" }, data.EventsInvokeCallBacks.Select(t => t.Item1));
        }

        [Fact]
        public void AServiceWithoutBindingIsRefused()
        {
            var provider = new WtfServiceHandlersProvider(null);

            // Both null and a class without ServiceBinding must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => provider.GetWtfServiceName(null));
            Assert.Throws<ArgumentException>(() => provider.GetWtfServiceName(new UnboundService()));
        }

        /// <summary>
        /// Input is parsed by parameter type: echo takes a string, so the JSON text arrives
        /// unchanged, and "21" becomes int 21. Results are formatted by return type: a bool as
        /// "False", an object as JSON, and null as "null".
        /// </summary>
        [Theory]
        [InlineData("sum", "{\"X\":2,\"Y\":3}", "5")]
        [InlineData("echo", "{\"X\":2}", "<{\"X\":2}>")]
        [InlineData("swap", "{\"X\":2,\"Y\":3}", "{\"X\":3,\"Y\":2}")]
        [InlineData("later", "{\"X\":7,\"Y\":1}", "{\"X\":7,\"Y\":1}")]
        [InlineData("later", "null", "null")]
        [InlineData("twice", "21", "42")]
        [InlineData("flip", "true", "False")]
        public void InputIsParsedByParameterTypeAndResultsAreFormattedByReturnType(string endPoint, string input, string expected)
        {
            var (passed, text) = Invoke(new ShapesService(), endPoint, input);

            Assert.True(passed, text);
            Assert.Equal(expected, text);
        }

        [Fact]
        public void VoidEndpointsRunAndNullResultsBecomeTheNullText()
        {
            var service = new ShapesService();
            var data = WtfServiceHandlersProvider.CreateNew(null).GetNativeActorDataFromWtfService(service);
            // The same NativeCallBackData is reused across the three calls below, and each call
            // overwrites it.
            var callBackData = new NativeCallBackData();

            data.InvokeVoidReturnCallBacks.Single().Item2("stored", ref callBackData);
            Assert.True(callBackData.Passed);
            Assert.Equal("stored", service.LastText);

            // The event payload is parsed into a Point, and OnNews stores its X as text.
            data.EventsInvokeVoidReturnCallBacks.Single().Item2("{\"X\":9}", ref callBackData);
            Assert.Equal("9", service.LastText);

            data.InvokeVoidParamCallBacks.Single(t => t.Item1 == "nothing").Item2(ref callBackData);
            Assert.True(callBackData.Passed);
            // A null result still passes and is reported as the text "null".
            Assert.Equal("null", callBackData.CallBackDataOrError);
        }

        /// <summary>
        /// Empty input gives "Invalid Data", and malformed JSON reports the parser's
        /// JsonReaderException. An exception thrown directly and one thrown after an await both
        /// report their message.
        /// </summary>
        [Theory]
        [InlineData("sum", "", "Invalid Data")]
        [InlineData("sum", "{not json", "JsonReaderException")]
        [InlineData("fail", null, "broken on purpose")]
        [InlineData("fail_later", "now", "broken later")]
        public void FailuresAreReportedAsNotPassedWithTheErrorText(string endPoint, string input, string expected)
        {
            var (passed, text) = Invoke(new ShapesService(), endPoint, input);

            Assert.False(passed);
            Assert.Contains(expected, text);
        }

        /// <summary>
        /// Searches the one-parameter callbacks first; otherwise the endpoint must be a
        /// parameterless one, and Single throws if it is in neither list. Any input passed for a
        /// parameterless endpoint is ignored.
        /// </summary>
        private static (bool passed, string text) Invoke(IWtfService service, string endPoint, string input)
        {
            var data = WtfServiceHandlersProvider.CreateNew(null).GetNativeActorDataFromWtfService(service);
            var callBackData = new NativeCallBackData();
            var withInput = data.InvokeCallBacks.FirstOrDefault(t => t.Item1 == endPoint);
            if (withInput != null)
            {
                withInput.Item2(input, ref callBackData);
            }
            else
            {
                data.InvokeVoidParamCallBacks.Single(t => t.Item1 == endPoint).Item2(ref callBackData);
            }

            return (callBackData.Passed, callBackData.CallBackDataOrError);
        }

        /// <summary>
        /// Has no ServiceBinding, so the provider refuses to name it.
        /// </summary>
        private class UnboundService : IWtfService
        {
            public void OnServiceBind(IServiceContext serviceContext) { }
            public void Dispose() { }
        }
    }
}
