/*
 * Defines the JSON shape Program writes to the console: a response holding a list of messages and
 * a retry flag, with each message carrying buttons, id, text, icon and translation tag. The
 * DataMember names fix the lowercase JSON keys, so renaming a property does not change the output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UiPath.Integration.OfficeExtensions
{
    [DataContract]
    internal class ToolResponse
    {
        [DataMember(Name = "messages")]
        public IList<ToolMessage> Messages { get; set; }

        [DataMember(Name = "retry")]
        public bool Retry { get; set; }
    }

    [DataContract]
    internal class ToolMessage
    {
        [DataMember(Name = "buttons")]
        public string Buttons { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "translationtag")]
        public string TranslationTag { get; set; }
    }
}
