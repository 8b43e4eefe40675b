/*
 * Declares the identification calls, and every one of them takes AuthHeaderData. GetHistory pages
 * with take and skip, so take 20 with skip 40 asks for the third page of twenty. MarkAsOpened
 * takes a history entry's Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input;
using RensaNor.App.DataModels;

namespace RensaNor.App.ApiClients.Brarotix.Identification
{
    public interface IIdentificationApiClient
    {
        Task<SendResult> Send(string phoneNumber, TimeSpan? pushDelay, AuthHeaderData authHeaderData, Guid? partnerId);
        Task<Services.Session.Identification> GetByCode(string sessionCode, AuthHeaderData authHeaderData);
        Task<Features.Get.Output.Response> Get(AuthHeaderData authHeaderData);
        Task Reply(string sessionCode, AuthHeaderData authHeaderData);
        Task<IEnumerable<Features.GetHistory.Output.Response>> GetHistory(int take, int skip, AuthHeaderData authHeaderData);
        Task MarkAsOpened(string historyEventId, AuthHeaderData authHeaderData);
    }
}
