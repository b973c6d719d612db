using System.Collections.Generic;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Evdaren.Data.Formatter.Context;

namespace Etw.Core.Api.WiFi.DataConverter
{
    /// <summary>
    /// Provides apis for converting Generic info to file text context.
    /// </summary>
    public interface IGenericInfosToTextContextConverter
    {
        /// <summary>
        /// Converts generic info to file text context.
        /// </summary>
        /// <param name="baseDirectory">Base directory path.</param>
        /// <param name="items">Generic info.<see cref="GenericInfo"/>.</param>
        /// <returns>Enumerable of text file containers.<see cref="EvdarenFileFormatterContext"/>.</returns>
        IEnumerable<EvdarenFileFormatterContext> ConvertGenericInfoToTextContext(string baseDirectory, IEnumerable<GenericInfo> items);
    }
}
