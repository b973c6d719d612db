using System.Collections.Generic;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;

namespace Etw.Core.Api.WiFi.DataProvider
{
    /// <summary>
    /// Provides apis for access to etw data from buffers.
    /// </summary>
    public interface IEtwDataProvider
    {
        /// <summary>
        /// Provides all events that exist in the buffers.
        /// </summary>
        /// <returns>All events.</returns>
        IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents();
    }
}
