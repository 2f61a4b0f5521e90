/*
 * Holds an id and a version that are fixed at construction, because both setters are private.
 */
using System;

namespace Galsator.Common.Helpers
{
    public class TCDataItem
    {
        public String Id { get; private set; }
        public int Version { get; private set; }

        public TCDataItem(String id, int version)
        {
            this.Id = id;
            this.Version = version;
        }
    }
}
