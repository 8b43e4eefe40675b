/*
 * One year's events as a list, letting the page bind each year and its events as one group.
 */
using System;
using System.Collections.Generic;

namespace RensaNor.App.UI.Events.DataModel
{
    public class EventDataGroup : List<EventData>
    {
        public int Year { get; set; }
        public bool IsCurrentYear => Year == DateTimeOffset.Now.Year;

        public EventDataGroup(int year, List<EventData> eventDataList) : base(eventDataList)
        {
            Year = year;
        }
    }
}
