/*
 * Server result of sending an identification: its code, the recipients, an optional expiry span
 * and a status.
 */
using System;
using System.Collections.Generic;

namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input
{
    public class SendResult
    {
        public string Code { get; set; }
        public IEnumerable<string> Recipients { get; set; }
        public TimeSpan? ExpiresIn { get; set; }
        public SendStatus Status { get; set; }
    }
}
