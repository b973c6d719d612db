using System;
using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.WiFi.TypeFinder
{
    /// <summary>
    /// Provides api for finding generic info base on event buffer.
    /// </summary>
    internal interface IGenericInfoTypeFinder
    {
        /// <summary>
        /// Finds out the generic info for related event base on buffer.
        /// </summary>
        /// <param name="genericInfoTypes">Generic info types collection.<see cref="Type"/></param>
        /// <param name="buffer">Event buffer.</param>
        /// <returns>Related generic info type.</returns>
        Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer);
    }
}
