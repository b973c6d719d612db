using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.WiFi.DataProvider.Factory
{
    /// <summary>
    /// Provide apis for getting etw data providers base on version.
    /// </summary>
    public interface IEtwProviderFactory
    {
        /// <summary>
        /// Gets etw provider version four.
        /// </summary>
        /// <param name="buffers">Etw trace buffers.</param>
        /// <returns>Etw data provider version four.<see cref="IEtwDataProvider"/></returns>
        IEtwDataProvider GetEtwDataProviderVersionFour(IEnumerable<IEtwBuffer> buffers);

        /// <summary>
        /// Gets etw provider version five.
        /// </summary>
        /// <param name="buffers">Etw trace buffers.</param>
        /// <returns>Etw data provider version five.<see cref="IEtwDataProvider"/></returns>
        IEtwDataProvider GetEtwDataProviderVersionFive(IEnumerable<IEtwBuffer> buffers);

        /// <summary>
        /// Gets etw provider version six.
        /// </summary>
        /// <param name="buffers">Etw trace buffers.</param>
        /// <returns>Etw data provider version six.<see cref="IEtwDataProvider"/></returns>
        IEtwDataProvider GetEtwDataProviderVersionSix(IEnumerable<IEtwBuffer> buffers);
    }
}
