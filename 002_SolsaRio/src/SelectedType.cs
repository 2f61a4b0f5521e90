/*
 * Pairs a type record with a flag marking it primary, and shows the type's Description as its text
 * in list controls.
 */
using Galsator.Common.Rest.Model;
using System;

namespace SolsaRio
{
    public class SelectedType
    {
        public AbstractType Type { get; set; }
        public bool isPrimary = false;

        public SelectedType(AbstractType type, bool isPrimary)
        {
            this.Type = type;
            this.isPrimary = isPrimary;
        }

        public override string ToString() 
        {
            return Type.Description;
        }
    }
}
