/*
 * Covers tasks and appointments through the service: their lookup lists, create, read back,
 * update, listing by change time and by matter, cache clearing, delete, and the check for deleted
 * events. Each test builds one record, follows it through these calls, and checks Fixture.Errors
 * at chosen points. The task test expects exactly the statuses its failing calls cause, and the
 * appointment test expects none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Xunit;
using Task = Galsator.Common.Rest.Model.Task;

namespace Tests
{
    /// <summary>
    /// Library jobs J11-J13: tasks, appointments, their per-matter lists and the deleted-events check.
    /// </summary>
    public class RestEventTests : RestTests
    {
        public RestEventTests(RestServerFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Formats local time shifted by the given minutes with its UTC offset. Stamp(-60) is an
        /// hour ago, so a record changed just now is listed, while Stamp(1) lies a minute ahead and
        /// matches nothing.
        /// </summary>
        private static string Stamp(int minutes)
        {
            return DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd'T'HH:mm:ssK");
        }

        [Fact]
        public void CreatesUpdatesListsAndDeletesTasks()
        {
            Assert.Equal("Document Review", Service.GetTaskType("review").Description);
            Assert.Equal(3, Service.GetTaskActivities().Count);
            Assert.Equal("Telephone Call", Service.GetTaskActivity("call").Description);
            // The due date is given in UTC and must read back with the same value.
            var due = new DateTime(2027, 1, 4, 17, 0, 0, DateTimeKind.Utc);
            var id = Service.CreateTask(new Task { Description = "Draft reply", MatterId = "M3", Types = new List<string> { "review" }, ActivityId = "drafting", DueDate = due, Reminder = false, Importance = "HIGH", Status = "NOT_STARTED" });
            var task = Service.GetTask(id);
            Assert.Equal(due, task.DueDate);
            Assert.Equal(new[] { "review" }, task.Types);
            task.Status = "COMPLETE";
            // Notes and Url are cleared before the update, yet the read-back Url is still the
            // server's link ending in the task id, so the server keeps its own Url.
            task.Notes = null;
            task.Url = null;
            Service.UpdateTask(task);
            Assert.Equal("COMPLETE", Service.GetTask(id).Status);
            Assert.Equal("https://backoffice.example.com/tasks/" + id, Service.GetTask(id).Url);
            Assert.Contains(id, Service.GetTasks(Stamp(-60)).Select(t => t.Id));
            Assert.Empty(Service.GetTasks(Stamp(1)));
            Assert.Equal(new[] { "T1" }, Service.GetMatterTasks("M1").Select(t => t.Id));
            Assert.Equal(new[] { id }, Service.GetMatterTasks("M3").Select(t => t.Id));
            // The UNASSIGNED constant selects the tasks with no matter, here T3 and T4.
            Assert.Equal(new[] { "T3", "T4" }, Service.GetMatterTasks(OfficeServiceImpl.UNASSIGNED).Select(t => t.Id));
            Service.ClearTasks();
            Assert.Equal(new[] { "T1" }, Service.GetMatterTasks("M1").Select(t => t.Id));
            Assert.Equal(2, Service.GetTaskTypes().Count);
            // Matter M99 does not exist, so the create gets 400 and returns "". This is the only
            // error so far.
            Assert.Equal("", Service.CreateTask(new Task { Description = "Orphan", MatterId = "M99" }));
            Assert.Equal(new[] { 400 }, Fixture.Errors);

            // After the delete, GetTask gets 404 and returns null. GetDeletedEvents takes
            // comma-separated ids and returns those that no longer exist: the deleted task, and
            // T404, which never existed. T1 and T2 are still present.
            Service.DeleteTask(task);
            Assert.Null(Service.GetTask(id));
            Assert.Equal(new[] { 400, 404 }, Fixture.Errors);
            Assert.Equal(new[] { id, "T404" }, Service.GetDeletedEvents("Task", "T1," + id + ",T2,T404"));
        }

        [Fact]
        public void CreatesUpdatesListsAndDeletesAppointments()
        {
            Assert.Equal(3, Service.GetAppointmentTypes().Count);
            Assert.Equal("Hearing", Service.GetAppointmentType("hearing").Description);
            var start = new DateTime(2026, 12, 23, 15, 0, 0, DateTimeKind.Utc);
            var attendee = new AppointmentAttendee { Address = "ellen@example.com", Name = "Ellen Harper", ResponseStatus = "TENTATIVE" };
            // The appointment is created with one attendee and a creator, and the read-back must
            // keep the start time and the attendee's response.
            var id = Service.CreateAppointment(new Appointment { Subject = "Settlement talks", MatterId = "M2", EntityId = "E2", Types = new List<string> { "meeting" }, AllDay = false, StartTime = start, EndTime = start.AddHours(1), Reminder = true, ReminderMinutesBefore = 30, Attendees = new List<AppointmentAttendee> { attendee }, creator = "jsmith@example.com" });
            var appointment = Service.GetAppointment(id);
            Assert.Equal(start, appointment.StartTime);
            Assert.Equal("TENTATIVE", appointment.Attendees.Single().ResponseStatus);
            appointment.Location = "Room 2";
            // The update clears the attendees, nulls the creator and sets Version to 0. The
            // read-back shows the new location and no attendees, and the server keeps the creator
            // it already had.
            appointment.Attendees.Clear();
            appointment.creator = null;
            appointment.Version = 0;
            Service.UpdateAppointment(appointment);
            var updated = Service.GetAppointment(id);
            Assert.Equal("Room 2", updated.Location);
            Assert.Empty(updated.Attendees);
            Assert.Equal("jsmith@example.com", updated.creator);
            Assert.Contains(id, Service.GetAppointments(Stamp(-60)).Select(a => a.Id));
            Assert.Empty(Service.GetAppointments(Stamp(1)));
            Assert.Equal(new[] { "A1" }, Service.GetMatterAppointments(Service.GetMatter("M1")).Select(a => a.Id));
            // Unlike GetMatterTasks, which takes the UNASSIGNED constant, appointments with no
            // matter are listed by passing null.
            Assert.Equal(new[] { "A3", "A4" }, Service.GetMatterAppointments(null).Select(a => a.Id));
            // The mapped result is keyed by matter id, and M2 holds only the new appointment.
            Assert.Equal(new[] { id }, Service.GetMatterMappedAppointments()["M2"].Select(a => a.Id));
            Service.ClearAppointments();
            Assert.Equal(new[] { "A1" }, Service.GetMatterAppointments(Service.GetMatter("M1")).Select(a => a.Id));
            Assert.Equal("Deadline", Service.GetAppointmentType("deadline").Description);

            Assert.True(Service.DeleteAppointment(updated));
            Assert.Equal(new[] { id }, Service.GetDeletedEvents("Appointment", "A1," + id));
            // An unknown event type gives null, not an error, so Errors stays empty.
            Assert.Null(Service.GetDeletedEvents("Meeting", "A1"));
            Assert.Empty(Fixture.Errors);
        }
    }
}
