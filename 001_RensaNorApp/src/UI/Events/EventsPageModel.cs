/*
 * Loads the user's event history from the Brarotix identification API in pages of 20, maps each
 * entry to EventData and regroups every loaded event by local creation year for the list.
 * Selecting an event marks unread received ones opened, rebuilds the shared session context from
 * it and pushes the incoming or send session page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Rg.Plugins.Popup.Extensions;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Events.DataModel;
using RensaNor.App.UI.Session.Incoming;
using RensaNor.App.UI.Session.Send;
using Xamarin.Forms;

namespace RensaNor.App.UI.Events
{
	/// <summary>
	/// Transient, so each resolved page model starts with no loaded events and _loaded false.
	/// </summary>
	[Service(typeof(EventsPageModel), ServiceLifetime.Transient)]
	public class EventsPageModel :
		ViewModelBase
	{
		public DataModel.EventData SelectedEvent { get; set; }
		public ObservableCollection<EventDataGroup> EventDataGroups { get; set; } = new ObservableCollection<EventDataGroup>();
		/// <summary>
		/// Accumulates every loaded page; the groups are rebuilt from it after each load.
		/// </summary>
		private List<DataModel.EventData> _allEvents = new();

		/// <summary>
		/// Stays false until the first load ends, so the list is not reported empty before data was
		/// requested.
		/// </summary>
		public bool EmptyList => _loaded && !EventDataGroups.Any();

		public Observable<bool> HasMore { get; set; } = new Observable<bool>(false);
		public Command MoreCommand { get; set; }
		public Command EventSelectedCommand { get; set; }

		private readonly IUserContext _userContext;
		private readonly ILogger<EventsPageModel> _logger;
		private readonly ISessionContext _sessionContext;
		private readonly IPersonalAuthService _personalAuthService;
		private readonly IBrarotixApiClient _brarotixApiClient;
		private bool _loaded;

		public EventsPageModel(
			INavigationService navigationService,
			IUserContext userContext,
			ILogger<EventsPageModel> logger,
			ISessionContext sessionContext,
			IPersonalAuthService personalAuthService,
			IBrarotixApiClient brarotixApiClient) : base(navigationService)
		{
			_userContext = userContext;
			_logger = logger;
			_sessionContext = sessionContext;
			_personalAuthService = personalAuthService;
			_brarotixApiClient = brarotixApiClient;

			ShowInfoButton.Value = true;
		}

		protected override void SetupCommandHandlers()
		{
			base.SetupCommandHandlers();

			MoreCommand = new Command(async () =>
			{
				await LoadEvents();
			});

			EventSelectedCommand = new Command(async () =>
			{
				await OpenSession(SelectedEvent);
			});
		}

		protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			// Only the first appearance loads; later appearances keep the pages already fetched.
			if (IsFirstAppear)
			{
				await LoadEvents();
			}
		}

		private async Task OpenSession(DataModel.EventData eventData)
		{
			if (eventData != null)
			{
				// Opened is set locally even if the server call fails, because MarkEventAsOpened
				// only logs errors; setting it clears the highlight.
				if (!eventData.IsOpened && eventData.Direction == Direction.Received)
				{
					await MarkEventAsOpened(eventData.Id);
					eventData.Opened = DateTimeOffset.Now;
				}

				// The session context is shared, so it is cleared and refilled before either
				// session page reads it.
				_sessionContext.Clear(string.Empty);
				_sessionContext.IsOpenedFromHistory = true;
				_sessionContext.Me.Init(_personalAuthService.Session.UserName, false);
				_sessionContext.Me.PhoneNumber = _userContext.PhoneNumber;

				if (eventData.Direction == Direction.Received) // Initiated outside app
				{
					// The flag passed to SetFromEventData is true for the counterpart here and for
					// Me in the sent branch.
					_sessionContext.Counterpart.SetFromEventData(eventData, true);
					if (eventData.Reply?.Replied.HasValue == true) // We have seen it before
					{
						_sessionContext.Counterpart.HasSeenIdentification = true;
					}
					_sessionContext.Me.SetFromEventData(eventData, false);
					await _navigationService.PushAsync(new IncomingSessionPage());
				}
				else // Initiated in app
				{
					_sessionContext.Counterpart.SetFromEventData(eventData, false);
					_sessionContext.Me.SetFromEventData(eventData, true);
					
					if (eventData.Reply?.IsSessionCodeUsed == true)
					{
						_sessionContext.Code = AppResources.IdentificationCode;
						_sessionContext.IsManualCode = true;
					}

					await _navigationService.PushAsync(new SendSessionPage());
				}
			}
			
			// Runs even for a null event, so the bound selection is always cleared.
			SelectedEvent = null;
			OnPropertyChanged(nameof(SelectedEvent));
		}

		private async Task MarkEventAsOpened(string id)
		{
			// IsBusy is reset in finally, and failures are only logged so the session still opens.
			try
			{
				IsBusy.Value = true;

				await _brarotixApiClient.Identification.MarkAsOpened(id, _personalAuthService.AuthHeaderData);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to mark event as opened");
			}
			finally
			{
				IsBusy.Value = false;
			}
		}

		private async Task LoadEvents()
		{
			try
			{
				IsBusy.Value = true;

				var take = 20;
				// The offset is the number of events already grouped: after two full pages it is
				// 40.
				var currentCount = EventDataGroups == null ? 0 : EventDataGroups.Sum(n => n.Count());

				var response = await _brarotixApiClient.Identification.GetHistory(take, currentCount, _personalAuthService.AuthHeaderData);
				// A null response counts as an empty page, so HasMore becomes false.
				response ??= new List<ApiClients.Brarotix.Identification.Features.GetHistory.Output.Response>();

				// Creator and Reply are null when the entry lacks an author or reply, replacing
				// the constructor's empty Creator.
				var eventDataList = response.Select(eventEntry => new DataModel.EventData
				{
					Id = eventEntry.Id,
					Creator = eventEntry.Author == null ?
						null :
						new Creator
						{
							Name = eventEntry.Author.UserName,
							OrganizationName = eventEntry.Author.OrganizationName,
							Role = eventEntry.Author.Role,
							ImageUrl = eventEntry.Author.ImageUrl,
							Source = eventEntry.Author.Source,
						},
					Created = eventEntry.Created,
					Opened = eventEntry.Opened,
					Direction = eventEntry.Direction,
					Reply = eventEntry.Reply == null ? null :
					new Reply
					{
						Replied = eventEntry.Reply.Replied,
						Name = eventEntry.Reply.UserName,
						Source = eventEntry.Reply.Source,
						ImageUrl = eventEntry.Reply.ImageUrl,
						OrganizationName = eventEntry.Reply.OrganizationName,
						PartnerImageUrl = eventEntry.Reply.PartnerImageUrl,
						PartnerOrganizationName = eventEntry.Reply.PartnerOrganizationName,
						Role = eventEntry.Reply.Role
					}
				}).ToList();

				// A full page means more may exist: with exactly 40 events the third request
				// returns none and turns HasMore off.
				HasMore.Value = eventDataList.Count == take;

				_allEvents.AddRange(eventDataList);

				// Android refills the existing bound collection in place, raising a Reset from
				// Clear and one Add per group.
				if (Device.RuntimePlatform == "Android")
				{
					var eventDataGroups = new System.Collections.ObjectModel.ObservableCollection<EventDataGroup>(
							_allEvents.GroupBy(n => n.CreatedYear).Select(n => new EventDataGroup(n.Key, n.ToList())));

					EventDataGroups.Clear();

					foreach (var eventDataGroup in eventDataGroups)
					{
						EventDataGroups.Add(eventDataGroup);
					}
				}
				else
				{
					// On iOS setting the complete list in one go is more efficient
					EventDataGroups = new System.Collections.ObjectModel.ObservableCollection<EventDataGroup>(
						_allEvents.GroupBy(n => n.CreatedYear).Select(n => new EventDataGroup(n.Key, n.ToList())));

					// Replacing the collection needs this notification, since the property setter
					// raises none.
					OnPropertyChanged(nameof(EventDataGroups));
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to load history events");
				await CurrentPage.DisplayErrorAlert();
			}
			finally
			{
				IsBusy.Value = false;
			}

			// Set after failures too, so a failed first load can show the empty state.
			_loaded = true;
			OnPropertyChanged(nameof(EmptyList));
		}
	}
}
