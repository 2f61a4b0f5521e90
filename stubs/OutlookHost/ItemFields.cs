// Part of the Outlook host stand-in: reads and writes the fields the host shows on each kind of Outlook item.
using System;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    public static class ItemFields
    {
        public static string Kind(object item)
        {
            return item is AppointmentItem ? "appointment" : item is TaskItem ? "task" : item is DocumentItem ? "document" : "mail";
        }

        /// <summary>Start and end of an appointment, start and due date of a task; null for other items.</summary>
        public static DateTime[] Dates(object item)
        {
            return item is AppointmentItem a ? new[] { a.Start, a.End } : item is TaskItem t ? new[] { t.StartDate, t.DueDate } : null;
        }

        public static void Save(object item, string subject, DateTime start, DateTime end, string body)
        {
            if (item is AppointmentItem a)
            {
                a.Subject = subject;
                a.Start = start;
                a.End = end;
                a.Body = body;
                a.Save();
            }
            else if (item is TaskItem t)
            {
                t.Subject = subject;
                t.StartDate = start;
                t.DueDate = end;
                t.Body = body;
                t.Save();
            }
            else if (item is _MailItem m)
            {
                m.Subject = subject;
                m.Body = body;
                m.Save();
            }
        }
    }
}
