// Stand-in for the Wi-Fi driver access layer's OID sender interface (WiFi.Core.Api.Oids.Sender).
namespace WiFi.Core.Api.Oids.Sender
{
    /// <summary>
    /// Sends an OID query to the Wi-Fi driver.
    /// </summary>
    public interface IOidSender<T>
    {
        /// <summary>
        /// Sends oid with request and fills response with the driver's answer (one instance may
        /// be both); returns 0 when the driver answered.
        /// </summary>
        int SendOidWithResponse(uint oid, T request, T response);
    }
}
