/*
 * Bindable model of one history event: raw fields plus computed properties for direction styling,
 * local-time dates and read state. Only Opened raises change notifications, so later updates reach
 * the view only through it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RensaNor.App.Fonts;

namespace RensaNor.App.UI.Events.DataModel
{
    public class EventData : INotifyPropertyChanged
    {
        public EventData()
        {
            // Gives bindings a Creator to read until the page model replaces it, possibly with
            // null.
            Creator = new Creator();
        }

        public string Id { get; set; }
        public Creator Creator { get; set; }
        public int Direction { get; set; }
        public Reply Reply { get; set; }
        public DateTimeOffset Created { get; set; }

        private DateTimeOffset? _opened;
        public DateTimeOffset? Opened
        {
            get => _opened;
            set
            {
                _opened = value;
                OnPropertyChanged();
                // IsOpened and ShowAsHighlighted derive from _opened, so without these a received
                // event marked opened would stay highlighted.
                OnPropertyChanged(nameof(IsOpened));
                OnPropertyChanged(nameof(ShowAsHighlighted));
            }
        }

        /// <summary>
        /// Requires Sent and NotSent color entries in the application resources; the cast fails
        /// otherwise.
        /// </summary>
        public Xamarin.Forms.Color DirectionColor => (Xamarin.Forms.Color)(Direction == DataModel.Direction.Sent ? Xamarin.Forms.Application.Current.Resources["Sent"] : Xamarin.Forms.Application.Current.Resources["NotSent"]);
        public string DirectionIcon => Direction == DataModel.Direction.Sent ? LANNETRAIconFontCodes.Outgoing : LANNETRAIconFontCodes.Incomming;

        /// <summary>
        /// Local-time year; the page model groups events by it.
        /// </summary>
        public int CreatedYear => Created.ToLocalTime().Year;
        public string CreatedAsString => Created.ToLocalTime().ToString("d MMM HH:mm");

        public bool IsOpened => Opened != null;
        public bool IsSender => Direction == DataModel.Direction.Sent;
        public bool IsReceiver => Direction == DataModel.Direction.Received;
        public bool ShowAsHighlighted => Direction == DataModel.Direction.Received && !IsOpened;
        public bool HasReplied => Reply?.Replied != null;

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
