/*
 * Pairs a Word range with a fresh random GUID string; opt-in JSON serialization writes only uuid
 * and leaves the range out.
 */
using System;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;

namespace BrameTec.AddIn
{
    [JsonObject(MemberSerialization.OptIn)]
    class SuggestionContext
    {
        [JsonProperty]
        public string uuid { get; private set; }

        public Range range { get; private set; }

        public SuggestionContext(Range range)
        {
            this.range = range;
            uuid = Guid.NewGuid().ToString();
        }
    }
}
