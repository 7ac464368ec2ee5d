using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Core.Policies
{
    /// <summary>Key pinning policy of the network configuration.</summary>
    public class KeyPinning : IKeyPinning
    {
        [JsonProperty("maxAge")]
        public int MaxAge { get; set; }

        [JsonProperty("pins")]
        public KeyPin[] Pins { get; set; } = Array.Empty<KeyPin>();

        IKeyPin[] IKeyPinning.Pins => Pins?.Cast<IKeyPin>().ToArray();

        public class KeyPin : IKeyPin
        {
            [JsonProperty("domain")]
            public string Domain { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }
}
