using System;

namespace SolsaRio.Manager
{
    class NoteManager
    {
        // Tokens marking the section of a note that lists non-TeamConnect attendees
        public const string NOTE_HEADER = "--****Non TeamConnect attendees. Please do not edit this section.****--\n";
        public const string NOTE_FOOTER = "--*******************************************************************--\n\n";

        public static string parseNonContactsNote(string note)
        {
            string noteBefore = "";

            // Keep the text before and after the attendees section
            if (note.IndexOf("--****") >= 0)
            {
                noteBefore = note.Substring(0, note.IndexOf("--****"));
                noteBefore += note.Substring(note.LastIndexOf("****--") + 6);
            }
            else
            {
                noteBefore = note;
            }

            return noteBefore;
        }

        public static string parseContactsNote(string note)
        {
            string contactsNotes = "";

            if (note.IndexOf("****--") >= 0)
            {
                contactsNotes = note.Substring(note.IndexOf("****--") + 6);
                // Trimmed, as the section starts with the line break that ends NOTE_HEADER. With
                // no footer after the header the section has no end, and no contacts are taken.
                contactsNotes = contactsNotes.Substring(0, Math.Max(0, contactsNotes.IndexOf("--****") - 1)).Trim();
            }

            return contactsNotes;
        }
    }
}
