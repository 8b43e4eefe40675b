// Stand-in of the Brarotix API server (not the real one): builds the app and maps every endpoint
// the clients in ApiClients/Brarotix call, plus the /stub/* endpoints for the SMS gateway, the
// push service and the BankID/Freja backends.
using Microsoft.AspNetCore.Mvc;

namespace Brarotix;

public static class BrarotixServer
{
    public sealed record DeviceBody(string? DeviceHandle, string? DeviceType);
    public sealed record CodeBody(string? Code);
    public sealed record SendBody(List<string?>? Identifiers, TimeSpan? PushDelay);
    public sealed record SignBody(string? Reference, string? AutoStartToken, string? FirstName, string? LastName, bool Cancel);

    /// <summary>
    /// Builds the server with fresh in-memory state and the seed from seed.json beside the
    /// assembly. Start it with Run/StartAsync; args take e.g. "--urls", "http://127.0.0.1:5080".
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(new Store(Seed.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Brarotix stand-in listening on " + string.Join(", ", app.Urls)));

        // One request at a time: handlers are synchronous and answer with freshly built objects.
        var api = app.MapGroup("");
        api.AddEndpointFilter(async (ctx, next) =>
        {
            var store = ctx.HttpContext.RequestServices.GetRequiredService<Store>();
            await store.Gate.WaitAsync();
            try { return await next(ctx); } finally { store.Gate.Release(); }
        });
        MapPhoneNumbers(api);
        MapUsers(api);
        MapOrganizationsAndToggles(api);
        MapOrders(api);
        MapIdentifications(api);
        MapStub(api);
        return app;
    }

    private static void MapPhoneNumbers(RouteGroupBuilder api)
    {
        api.MapPost("/api/phoneNumbers/{phone}/verifications", (string phone, Store s) =>
        {
            var canonical = Store.CanonicalPhone(phone);
            if (canonical is null) return Results.BadRequest();
            var v = new Verification { Token = Guid.NewGuid().ToString("N"), Phone = canonical, Code = Store.SixDigits() };
            s.Verifications[v.Token] = v;
            s.SendSms(canonical, $"Your code is {v.Code}");
            return Results.Ok(new { token = v.Token });
        });

        api.MapPut("/api/phoneNumbers/{phone}/verifications/{token}", (string phone, string token, [FromBody] CodeBody? body, Store s) =>
        {
            if (!s.Verifications.TryGetValue(token, out var v) || v.Phone != Store.CanonicalPhone(phone)) return Results.NotFound();
            if (body?.Code?.Trim() != v.Code) return Results.Unauthorized();
            v.Verified = true;
            return Results.NoContent();
        });
    }

    private static void MapUsers(RouteGroupBuilder api)
    {
        api.MapPut("/api/users", (HttpRequest req, [FromBody] DeviceBody? body, Store s) =>
        {
            var (scheme, value) = Store.SplitAuthorization(req);
            User? user;
            if (scheme == "sms")
            {
                // "sms phone:token": only after the verification with that token succeeded.
                var colon = value.LastIndexOf(':');
                var phone = colon > 0 ? value[..colon] : "";
                var canonical = Store.CanonicalPhone(phone);
                if (colon <= 0 || !s.Verifications.TryGetValue(value[(colon + 1)..], out var v) || !v.Verified || v.Phone != canonical)
                    return Results.Unauthorized();
                user = s.RegisteredUserByPhone(canonical);
                if (user is null) s.Users.Add(user = new User { Phone = canonical, PhoneAsGiven = phone });
            }
            else
            {
                var caller = s.Authenticate(req, out var error);
                if (caller is null) return error!;
                user = caller.Account;
                if (caller.Org is not null)
                {
                    // azuread: link the organization (and partner) to the named user, or to the
                    // user keyed by the token's username.
                    if (user is null)
                    {
                        var userName = AzureAdToken.Read(value)?.UserName ?? caller.Party.Name ?? Guid.NewGuid().ToString();
                        s.Users.Add(user = new User { OrgUserName = userName });
                    }
                    user.Organizations.Add(caller.Org.Id);
                    if (caller.Partner is not null) user.Partners.Add(caller.Partner.OrganizationId);
                }
                if (user is null) return Results.Unauthorized();
            }
            Store.AddDevice(user, body?.DeviceHandle, body?.DeviceType);
            var language = req.Headers.AcceptLanguage.ToString();
            if (language.Length > 0) user.Language = language.Split(',')[0].Trim();
            return Results.Ok(new { userId = user.Id, token = user.Token });
        });

        api.MapDelete("/api/users", (HttpRequest req, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            if (caller.Account is null) return Results.Unauthorized();
            caller.Account.Unregistered = true;
            return Results.NoContent();
        });

        api.MapGet("/api/users", (HttpRequest req, string? identifier, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            return s.RegisteredUserByPhone(Store.CanonicalPhone(identifier)) is null ? Results.NoContent() : Results.Ok();
        });
    }

    private static void MapOrganizationsAndToggles(RouteGroupBuilder api)
    {
        api.MapGet("/api/organizations/{identifier}/configuration", (string identifier, Store s) =>
        {
            var o = s.Seed.Organizations.FirstOrDefault(o =>
                string.Equals(o.Identifier, identifier.Trim(), StringComparison.OrdinalIgnoreCase) || o.Id.ToString() == identifier.Trim().ToLowerInvariant());
            if (o is null) return Results.NoContent();
            var partner = o.Partner is null ? null : new { organizationId = o.Partner.OrganizationId, name = o.Partner.Name, clientId = o.Partner.ClientId, imageUrl = o.Partner.ImageUrl };
            var azureAd = o.AzureAd is null ? null : new { tenantId = o.AzureAd.TenantId, clientId = o.AzureAd.ClientId, partner };
            return Results.Ok(new { name = o.Name, organizationId = o.Id, imageUrl = o.ImageUrl, authenticationSchemes = new { azureAd } });
        });

        api.MapGet("/api/toggles/{name}", (string name, Store s) =>
            Results.Ok(new { enabled = s.Seed.Toggles.TryGetValue(name, out var on) && on }));
    }

    private static void MapOrders(RouteGroupBuilder api)
    {
        api.MapPost("/api/bankid/order", (Store s) =>
        {
            var o = new Order { Kind = "bankid" };
            s.Orders[o.Reference] = o;
            return Results.Ok(new { reference = o.Reference, autoStartToken = o.AutoStartToken });
        });

        api.MapPut("/api/bankid/order/{reference}", (string reference, Store s) =>
        {
            if (!s.Orders.TryGetValue(reference, out var o) || o.Kind != "bankid") return Results.NotFound();
            if (o.Cancelled) return Results.Ok(new { status = "failed", hint = "userCancel", timeToLive = TimeSpan.Zero });
            if (o.SignedAt is null) return Results.Ok(new { status = "pending", hint = "outstandingTransaction", timeToLive = TimeSpan.Zero });
            return Results.Ok(new { status = "complete", hint = (string?)null, firstName = o.FirstName, lastName = o.LastName, timeToLive = o.Remaining });
        });

        api.MapPost("/api/freja/order", (Store s) =>
        {
            var o = new Order { Kind = "freja" };
            s.Orders[o.Reference] = o;
            return Results.Ok(new { reference = o.Reference });
        });

        api.MapPut("/api/freja/order/{reference}", (string reference, Store s) =>
        {
            if (!s.Orders.TryGetValue(reference, out var o) || o.Kind != "freja") return Results.NotFound();
            if (o.Cancelled) return Results.Ok(new { status = "CANCELED", timeToLive = TimeSpan.Zero });
            if (o.SignedAt is null) return Results.Ok(new { status = "STARTED", timeToLive = TimeSpan.Zero });
            return Results.Ok(new { status = "APPROVED", firstName = o.FirstName, lastName = o.LastName, timeToLive = o.Remaining });
        });
    }

    private static object IdentificationJson(Ident i) => new
    {
        code = i.Code, organizationName = i.Author.OrganizationName, name = i.Author.Name, role = i.Author.Role,
        imageUrl = i.Author.ImageUrl, expiresIn = i.ExpiresIn, partnerOrganizationName = i.Author.PartnerOrganizationName,
        partnerImageUrl = i.Author.PartnerImageUrl, source = i.Author.Source,
    };

    /// <summary>The first time the recipient sees it, the creator's devices get identification-opened.</summary>
    private static void MarkOpened(Store s, Ident i, User? opener)
    {
        // Someone not reached through the number (a code-only request, or another account) becomes the recipient.
        if (opener is not null && opener.Id != i.CreatorUserId && i.RecipientUserId is null && !(opener.Phone is not null && opener.Phone == i.RecipientPhone))
            i.RecipientUserId = opener.Id;
        if (i.OpenedByRecipient is not null) return;
        i.OpenedByRecipient = DateTimeOffset.UtcNow;
        s.Push(i.CreatorUserId, Store.PushOf("identification-opened", i.Code, i.Author));
    }

    private static void MapIdentifications(RouteGroupBuilder api)
    {
        api.MapPost("/api/identifications", (HttpRequest req, [FromBody] SendBody? body, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var given = (body?.Identifiers ?? new())
                .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!.Replace(" ", "").Replace("-", "")).Distinct().ToList();
            var delay = body?.PushDelay ?? TimeSpan.Zero;
            if (given.Any(g => Store.CanonicalPhone(g) is null))
                return Results.Ok(new { code = (string?)null, recipients = Array.Empty<string>(), expiresIn = (TimeSpan?)null, status = "InvalidNumber" });

            var phone = given.FirstOrDefault();
            var canonical = Store.CanonicalPhone(phone);
            var existing = canonical is null ? null : s.Idents.LastOrDefault(i => !i.Expired && i.RecipientPhone == canonical
                && i.CreatorUserId == caller.Account?.Id && i.Author == caller.Party);
            if (existing is not null)
                return Results.Ok(new { code = existing.Code, recipients = given, expiresIn = existing.ExpiresIn, status = "AlreadySent" });

            string code;
            do code = Store.SixDigits(); while (s.Idents.Any(i => i.Code == code && !i.Expired));
            var ident = new Ident
            {
                Code = code, Author = caller.Party, CreatorUserId = caller.Account?.Id,
                RecipientPhone = canonical, RecipientAsGiven = phone,
            };
            ident.Expires = ident.Created + Store.IdentificationLifetime;
            s.Idents.Add(ident);
            if (canonical is not null)
            {
                var recipients = s.Users.Where(u => !u.Unregistered && u.Phone == canonical).ToList();
                foreach (var u in recipients) s.Push(u, Store.PushOf("identification", code, ident.Author), delay);
                if (recipients.Count == 0)
                    s.SendSms(canonical, $"{ident.Author.OrganizationName ?? ident.Author.Name} wants to identify to you in RensaNor. Code: {code}");
            }
            return Results.Ok(new { code, recipients = given, expiresIn = ident.ExpiresIn, status = "Success" });
        });

        api.MapGet("/api/identifications/history", (HttpRequest req, int? skip, int? take, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var me = caller.Account;
            if (me is null) return Results.Unauthorized();
            var events = new List<(Ident I, int Direction)>();
            foreach (var i in s.Idents)
            {
                if (i.CreatorUserId == me.Id) events.Add((i, 1));
                else if (i.IsFor(me)) events.Add((i, 0));
            }
            var page = events.OrderByDescending(e => e.I.Created).Skip(Math.Max(0, skip ?? 0)).Take(Math.Max(0, take ?? 20)).Select(e =>
            {
                var (i, direction) = e;
                var r = i.Replier;
                return new
                {
                    id = i.Id, created = i.Created, opened = direction == 1 ? i.OpenedByRecipient : i.ReadByRecipient, direction,
                    reply = new
                    {
                        replied = i.Replied, source = r?.Source, organizationName = r?.OrganizationName,
                        partnerOrganizationName = r?.PartnerOrganizationName, partnerImageUrl = r?.PartnerImageUrl,
                        // The recipient's number until a reply; null throughout for a code-only request.
                        userName = i.RecipientPhone is null ? null : r is null ? i.RecipientAsGiven : r.Name,
                        role = r?.Role, imageUrl = r?.ImageUrl,
                    },
                    author = new
                    {
                        organizationName = i.Author.OrganizationName, userName = i.Author.Name, role = i.Author.Role, imageUrl = i.Author.ImageUrl,
                        source = i.Author.Source, partnerOrganizationName = i.Author.PartnerOrganizationName, partnerImageUrl = i.Author.PartnerImageUrl,
                    },
                };
            }).ToList();
            return Results.Ok(page);
        });

        api.MapPut("/api/identifications/history/{id}", (HttpRequest req, string id, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var i = s.Idents.FirstOrDefault(x => x.Id == id);
            if (caller.Account is null || i is null || (i.CreatorUserId != caller.Account.Id && !i.IsFor(caller.Account))) return Results.NotFound();
            if (i.CreatorUserId != caller.Account.Id) i.ReadByRecipient ??= DateTimeOffset.UtcNow;
            return Results.NoContent();
        });

        api.MapGet("/api/identifications", (HttpRequest req, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var me = caller.Account;
            if (me is null) return Results.Unauthorized();
            var incoming = s.Idents.Where(i => i.CreatorUserId != me.Id && i.IsFor(me)).ToList();
            var next = incoming.Where(i => !i.Expired && !i.Delivered && i.Replied is null && i.RecipientPhone is not null && i.RecipientPhone == me.Phone)
                .OrderByDescending(i => i.Created).FirstOrDefault();
            if (next is not null)
            {
                next.Delivered = true;
                MarkOpened(s, next, me);
            }
            return Results.Ok(new
            {
                identification = next is null ? null : IdentificationJson(next),
                activeIdentificationCount = incoming.Count(i => !i.Expired && i.Replied is null),
                unreadIdentificationHistoryCount = incoming.Count(i => i.ReadByRecipient is null),
            });
        });

        api.MapGet("/api/identifications/{code}", (HttpRequest req, string code, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var i = s.Idents.LastOrDefault(x => x.Code == code && !x.Expired);
            if (i is null) return Results.NotFound();
            if (caller.Account is null || caller.Account.Id != i.CreatorUserId)
            {
                i.Delivered = true;
                MarkOpened(s, i, caller.Account);
            }
            return Results.Ok(IdentificationJson(i));
        });

        api.MapPost("/api/identifications/{code}/replies", (HttpRequest req, string code, Store s) =>
        {
            var caller = s.Authenticate(req, out var error);
            if (caller is null) return error!;
            var i = s.Idents.LastOrDefault(x => x.Code == code && !x.Expired);
            if (i is null) return Results.NotFound();
            i.Delivered = true;
            MarkOpened(s, i, caller.Account);
            i.Replier = caller.Party;
            i.Replied = DateTimeOffset.UtcNow;
            s.Push(i.CreatorUserId, Store.PushOf("identification-reply", i.Code, caller.Party));
            return Results.NoContent();
        });
    }

    private static void MapStub(RouteGroupBuilder api)
    {
        api.MapGet("/stub/sms/{phone}", (string phone, Store s) =>
            Results.Ok(s.Sms.TryGetValue(Store.CanonicalPhone(phone) ?? phone, out var list) ? list.ToList() : new List<string>()));

        api.MapGet("/stub/push/{handle}", (string handle, Store s) => Results.Ok(s.TakePushes(handle)));

        api.MapPost("/stub/bankid/sign", ([FromBody] SignBody body, Store s) => Sign(s, "bankid", body));
        api.MapPost("/stub/freja/sign", ([FromBody] SignBody body, Store s) => Sign(s, "freja", body));
    }

    /// <summary>The phone's BankID/Freja app completes (or cancels) an order with a name.</summary>
    private static IResult Sign(Store s, string kind, SignBody body)
    {
        var o = s.Orders.Values.FirstOrDefault(o => o.Kind == kind
            && ((body.Reference is not null && o.Reference == body.Reference) || (body.AutoStartToken is not null && o.AutoStartToken == body.AutoStartToken)));
        if (o is null) return Results.NotFound();
        if (body.Cancel) o.Cancelled = true;
        else
        {
            o.FirstName = string.IsNullOrWhiteSpace(body.FirstName) ? "Test" : body.FirstName;
            o.LastName = string.IsNullOrWhiteSpace(body.LastName) ? "Testsson" : body.LastName;
            o.SignedAt = DateTimeOffset.UtcNow;
        }
        return Results.NoContent();
    }
}
