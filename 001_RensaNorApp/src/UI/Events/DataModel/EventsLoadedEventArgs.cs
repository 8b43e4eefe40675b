/*
 * Event arguments that carry only a count of loaded items.
 */
using System;

namespace RensaNor.App.UI.Events.DataModel
{
    public class EventsLoadedEventArgs : EventArgs
    {
        public int ItemCount { get; set; }
    }
}
