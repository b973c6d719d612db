// The project's NIC identification (names of Wi-Fi MAC and RF hardware ids), kept with the Wi-Fi
// driver access layer's stand-ins; its table is nic_names.json in the stand-in folder.
namespace NicIdentification.Api
{
    /// <summary>
    /// Names a Wi-Fi device's hardware by its ids.
    /// </summary>
    public interface INicIdentifier
    {
        /// <summary>
        /// The MAC's name for a hardware id, or null when the id is not valid or not known.
        /// </summary>
        string FindHwName(uint hwId, bool isValid);

        /// <summary>
        /// The RF (PHY) part's name for a hardware id, or null when the id is not valid or not known.
        /// </summary>
        string FindRfName(uint rfId, bool isValid);
    }
}
