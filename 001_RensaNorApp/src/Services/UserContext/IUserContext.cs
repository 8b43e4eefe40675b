/*
 * Stores what is known about the app user and the device. This covers the ids, the phone number
 * and whether it is verified, the language, consent, and push token registration. It also holds
 * the organizations and partners the user is connected to. Registration and connection flags such
 * as IsRegistered have getters only.
 */
using RensaNor.App.DataModels;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RensaNor.App.Services.UserContext
{
    public interface IUserContext
    {
        Guid? UserId { get; set; }

        bool ConsentAccepted { get; set; }
        string PhoneNumber { get; set; }
        string UserLanguage { get; set; }
        bool PhoneNumberIsVerified { get; set; }
        string DeviceToken { get; set; }
        bool DeviceTokenRegistered { get; set; }
        Guid? DeviceId { get; set; }

        List<Organization> Organizations { get;  }

        /// <summary>
        /// Unlike the other fields, the basic token is written and read asynchronously.
        /// </summary>
        Task SetBasicToken(string token);
        Task<string> GetBasicToken();

        bool IsRegistered { get; }
        bool IsRegisteredPrivate { get; }
        bool IsConnectedToAnyOrganization { get; }
        bool NewRegistrationNeeded { get; }
        bool JustRegisteredPrivate { get; set; }
        bool JustRegisteredToOrganization { get; set; }
        bool DailyPrivateIdentificationCountReached { get;  }
        bool IsOnlyRegisteredPrivate { get;  }
        /// <summary>
        /// The partner organization id is nullable, so a connection can be checked with or without
        /// a partner.
        /// </summary>
        bool IsConnectedToOrganization(Guid organizationId, Guid? partnerOrganizationId);
        void AddConnectedOrganization(Organization organization);
        void AddConnectedPartner(Partner partner);
        Task Clear();
        Partner GetPartner(Guid partnerId);
        Organization GetOrganization(Guid organizationId);
        /// <summary>
        /// Bumps the count that sits beside DailyPrivateIdentificationCountReached.
        /// </summary>
        void IncreaseDailyPrivateIdentificationCount();
    }
}
