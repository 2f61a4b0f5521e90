/*
 * Holds an appointment's entity and matter ids, appointment types and appointment, on top of the
 * id and version kept by TCDataItem.
 */
using System;
using System.Collections.Generic;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;

namespace SolsaRio {
    public class AppointmentDataItem : TCDataItem 
    {
        public AppointmentDataItem(String id, int version = 0) : base(id, version) { }
        public String EntityId { get; set; }        
        public String MatterId { get; set; }
        public List<AppointmentType> Types { get; set; }
        public Appointment appointment { get; set; }
    }
}
