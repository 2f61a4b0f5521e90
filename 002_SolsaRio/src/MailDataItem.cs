/*
 * Holds a mail's matter id, file types and document, on top of the id and version kept by
 * TCDataItem.
 */
using System;
using System.Collections.Generic;
using Galsator.Common.Rest.Model;
using Galsator.Common.Helpers;

namespace SolsaRio
{
    public class MailDataItem : TCDataItem
    {
        public MailDataItem(String id, int version) : base(id, version) { }
        public String MatterId { get; set; }
        public List<FileType> Types { get; set; }
        public FileObject document { get; set; }
    }
}
