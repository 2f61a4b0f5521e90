using System.Collections.Generic;
using Galsator.Common.Rest.Model;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// The document list columns the server lets the user see, keyed ViewFileName, ViewAuthor,
    /// ... ViewSubject; true means accessible. Null when the server sends none.
    /// </summary>
    public class ServerSideSettings
    {
        public Dictionary<string, bool> columnSettings { get; private set; }

        public ServerSideSettings(Settings settings)
        {
            columnSettings = settings.ColumnSettings;
        }
    }
}
