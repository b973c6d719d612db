/*
 * Passes YAML scalar events down the emitter chain, switching a value to single-quoted style when
 * the scalar before it was "data" and the value is a string of 1 to 8 characters.
 */
using System;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.EventEmitters;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Yaml
{
    public class QuoteSurroundingDataEventEmitter : ChainedEventEmitter
    {
        /// <summary>
        /// Holds the value of the last scalar that was not quoted and starts empty.
        /// </summary>
        private string _prevEvent = String.Empty;

        public QuoteSurroundingDataEventEmitter(IEventEmitter nextEmitter)
            : base(nextEmitter)
        {
        }

        public override void Emit(ScalarEventInfo eventInfo, IEmitter emitter)
        {
            if (_prevEvent == "data" && eventInfo.Source.Type == typeof(string)
                                     && eventInfo.Source.Value != null
                                     && ((string) eventInfo.Source.Value).Length > 0
                                     && ((string) eventInfo.Source.Value).Length <= 8)
            {
                // Single quoting makes YAML readers load the value as a string.
                eventInfo.Style = ScalarStyle.SingleQuoted;
            }
            else
            {
                _prevEvent = (string) eventInfo.Source.Value;
            }

            base.Emit(eventInfo, emitter);
        }
    }
}
