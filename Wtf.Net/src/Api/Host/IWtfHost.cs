/*
 * Declares the start and stop pair that a host exposes.
 */
namespace Wtf.Net.Api.Host
{

    public interface IWtfHost
    {

        void Start();

        void Stop();

    }

}
