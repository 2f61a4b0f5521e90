using System.Windows.Forms;
using Newtonsoft.Json;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Document list column kept in UserSettings; only its text, width and visibility are saved.
    /// Accessible is set from the server settings each time the pane loads.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ColumnHeaderExt : ColumnHeader
    {
        public bool Accessible { get; set; } = true;
        [JsonProperty]
        public bool Visible { get; set; } = true;
        [JsonProperty("Text")]
        private string text { get { return Text; } set { Text = value; } }
        [JsonProperty("Width")]
        private int width { get { return Width; } set { Width = value; } }

        /// <summary>
        /// ColumnHeader.Clone copies only the base fields, so the flags are copied here.
        /// </summary>
        public new object Clone()
        {
            return new ColumnHeaderExt { Text = Text, Name = Name, Width = Width, TextAlign = TextAlign, Tag = Tag, Accessible = Accessible, Visible = Visible };
        }
    }
}
