namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer
{
    /// <summary>
    /// Marks the proxy that hands real time data to the public consumer.
    /// </summary>
    internal interface IRealTimeDataConsumerProxy
    {
    }
}
