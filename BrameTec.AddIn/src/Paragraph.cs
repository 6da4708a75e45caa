/*
 * Pairs a Word range with its text and a fresh random GUID string; opt-in JSON serialization
 * writes only text and uuid and leaves the range out.
 */
using System;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;

namespace BrameTec.AddIn
{
    [JsonObject(MemberSerialization.OptIn)]
    class Paragraph
    {
        [JsonProperty]
        public string text { get; private set; }

        [JsonProperty]
        public string uuid { get; private set; }

        public Range range { get; private set; }

        public Paragraph(Range range, string text)
        {
            this.range = range;
            this.text = text;
            uuid = Guid.NewGuid().ToString();
        }
    }
}
