using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Prinerel.Data.WiFi.Sar.Extensions
{
    public static class SarExtensions
    {
        /// <summary>
        /// What the driver reports for a band it has no SAR value for.
        /// </summary>
        private const uint BadValue = uint.MaxValue;

        /// <summary>
        /// Band name -> value, in band order, without the bands the driver has no value for.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, uint>> GetChainBandsWithoutBadValues(this ChainBandsData chainBandsData)
        {
            return ChainBandsData.BandNames
                .Select((bandName, index) => new KeyValuePair<string, uint>(bandName, chainBandsData.Values[index]))
                .Where(band => band.Value != BadValue);
        }

        /// <summary>
        /// One line for the firmware's SAR state, one for the sensor, then one per chain with its set
        /// (generic sensors only) and its bands.
        /// </summary>
        public static string Format(this SarConfigurationSensorOidBufferVer1 sensor, SarConfigurationFwOidBufferVer1 fw)
        {
            var text = new StringBuilder()
                .AppendLine($"SAR: {(fw.SarEnabled != 0 ? "enabled" : "disabled")}")
                .AppendLine($"Power sensor: {sensor.PowerSensorType}, sub type: {sensor.PowerSensorSubType}");
            SarConfigSensorGeneric generic = sensor.SensorInfo?.SarConfigSensorGeneric;
            SarConfigSensorExtended extended = sensor.SensorInfo?.SarConfigSensorExtended;

            if (generic != null)
            {
                AppendChain(text, $"Chain A, set {generic.GenericSensorChainInfo.ChainASetIndex}", generic.ChainABand);
                AppendChain(text, $"Chain B, set {generic.GenericSensorChainInfo.ChainBSetIndex}", generic.ChainBBand);
            }
            else if (extended != null)
            {
                AppendChain(text, "Chain A", extended.ChainABand);
                AppendChain(text, "Chain B", extended.ChainBBand);
            }

            return text.ToString();
        }

        private static void AppendChain(StringBuilder text, string chain, ChainBandsData chainBandsData)
        {
            text.AppendLine($"{chain}: {string.Join(", ", chainBandsData.GetChainBandsWithoutBadValues().Select(band => $"{band.Key} {band.Value}"))}");
        }
    }
}
