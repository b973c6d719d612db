/*
 * Disposable service contract that enumerates the Region items known to the provider.
 */
using System;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using WtfPlugin.Net.Api.Service;
using System.Collections.Generic;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb
{
    internal interface IEvdarenDbDataProvider : IWtfService, IDisposable
    {
        IEnumerable<Region> GetAllRegions();
    }
}
