/*
 * Carries data about one actor as settable properties: a name string plus six sequences, each
 * pairing a string with a delegate of one of four callback types; it holds no logic.
 */
namespace Wtf.Net.Imp.Native.Data
{
    using Defs;
    using System;
    using System.Collections.Generic;

    internal class NativeActorData
    {
        internal string ActorName { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>> InvokeVoidReturnAndVoidParamCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeCallBack>> InvokeCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> InvokeVoidReturnCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidParamCallBack>> InvokeVoidParamCallBacks { get; set; }
        /// <summary>
        /// The two Events sequences reuse the InvokeCallBack and InvokeVoidReturnCallBack delegate
        /// types of the lists above.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeCallBack>> EventsInvokeCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> EventsInvokeVoidReturnCallBacks { get; set; }
    }
}
