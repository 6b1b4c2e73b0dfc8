/*
 * Models for calendars from the content service: a stub for list entries and a full calendar,
 * fetched by id, holding dated events with a localized title and description.
 */
using System;
using System.Collections.Generic;

namespace CalvaVio
{
  [StubListRemoteGet("/calendars")]
  public class CalendarStub : IdentityModel
  {
  }

  [IdentityRemoteGet("/calendars/{id}")]
  public class Calendar : CalendarStub
  {
    public List<CalendarEvent> CalendarEvents { get; set; } = new List<CalendarEvent>();
  }

  public class CalendarEvent : IdentityModel
  {
    public class Localization
    {
      public String Title { get; set; }
      public String Description { get; set; }
    }

    public DateTime StartAt { get; set; }
    public String Address { get; set; }
    public Localizations<Localization> Localizations { get; set; }
  }
}
