// Stand-in of the Brarotix API server (not the real one): the in-memory state, the seed, auth
// resolution and the SMS/push outboxes. One Store per server instance, nothing static is mutable.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Brarotix;

public sealed record AzureAdSettings(string TenantId, string ClientId);
public sealed record Partner(Guid OrganizationId, string Name, string ClientId, string? ImageUrl);
public sealed record Organization(Guid Id, string Identifier, string Name, string? ImageUrl, AzureAdSettings? AzureAd, Partner? Partner);
public sealed record Seed(List<Organization> Organizations, Dictionary<string, bool> Toggles)
{
    public static Seed Load(string path) =>
        JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))
        ?? throw new InvalidOperationException("Empty seed: " + path);
}

/// <summary>Who a person is as shown to others (identification, history author/reply, push).</summary>
public sealed record Party(string? Name, string? OrganizationName = null, string? Role = null, string? ImageUrl = null,
    string? Source = null, string? PartnerOrganizationName = null, string? PartnerImageUrl = null);

/// <summary>A push payload with the fields of the app's PushData.</summary>
public sealed record PushData(string Type, string? Code, string? Name, string? OrganizationName, string? Role, string? ImageUrl, string? Source);

public sealed class User
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Token { get; } = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
    public string? Phone;          // canonical +467XXXXXXXX
    public string? PhoneAsGiven;   // as the app sent it, used as the private person's name
    public string? OrgUserName;    // preferred_username of an Azure AD user
    public string? Language;
    public bool Unregistered;
    public readonly List<(string Handle, string Type)> Devices = new();
    public readonly HashSet<Guid> Organizations = new();
    public readonly HashSet<Guid> Partners = new();
    public string? DisplayName => PhoneAsGiven ?? OrgUserName;
}

public sealed class Verification
{
    public required string Token, Phone, Code;
    public bool Verified;
}

public sealed class Order
{
    public required string Kind; // "bankid" or "freja"
    public string Reference { get; } = Guid.NewGuid().ToString();
    public string AutoStartToken { get; } = Guid.NewGuid().ToString();
    public string? FirstName, LastName;
    public bool Cancelled;
    public DateTimeOffset? SignedAt;
    public static readonly TimeSpan TimeToLive = TimeSpan.FromMinutes(30);
    public TimeSpan Remaining => SignedAt is null ? TimeSpan.Zero : Store.Clamp(SignedAt.Value + TimeToLive - DateTimeOffset.UtcNow);
    public bool Valid => SignedAt is not null && !Cancelled && Remaining > TimeSpan.Zero;
}

public sealed class Ident
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public required string Code;
    public required Party Author;
    public Guid? CreatorUserId;
    public string? RecipientPhone;        // canonical; null for a code-only request
    public string? RecipientAsGiven;
    public Guid? RecipientUserId;         // who opened it by code or replied
    public DateTimeOffset Created = DateTimeOffset.UtcNow, Expires;
    public bool Delivered;
    public DateTimeOffset? OpenedByRecipient; // "opened" of the sender's history entry
    public DateTimeOffset? ReadByRecipient;   // "opened" of the recipient's history entry
    public Party? Replier;
    public DateTimeOffset? Replied;
    public bool Expired => DateTimeOffset.UtcNow >= Expires;
    public TimeSpan ExpiresIn => Store.Clamp(Expires - DateTimeOffset.UtcNow);
    public bool IsFor(User u) => (u.Phone is not null && RecipientPhone == u.Phone) || RecipientUserId == u.Id;
}

/// <summary>The caller as resolved from Authorization and the brarotix-auth-* headers.</summary>
public sealed class Caller
{
    public User? Account;
    public required Party Party;
    public Organization? Org;
    public Partner? Partner;
}

public sealed class Store
{
    public static readonly TimeSpan IdentificationLifetime = TimeSpan.FromMinutes(5);
    private static readonly Regex SwedishMobile = new(@"^(\+46|0046|46|0)(7[02369]\d{7})$");

    public readonly SemaphoreSlim Gate = new(1, 1);
    public readonly Seed Seed;
    public readonly List<User> Users = new();
    public readonly Dictionary<string, Verification> Verifications = new();
    public readonly Dictionary<string, Order> Orders = new();
    public readonly List<Ident> Idents = new();
    public readonly Dictionary<string, List<string>> Sms = new();
    public readonly Dictionary<string, List<(DateTimeOffset At, PushData Data)>> Pushes = new();

    public Store(Seed seed) => Seed = seed;

    public static TimeSpan Clamp(TimeSpan t) => t < TimeSpan.Zero ? TimeSpan.Zero : TimeSpan.FromSeconds(Math.Floor(t.TotalSeconds));

    /// <summary>"0701234567", "+46701234567", "070-123 45 67", "%2B46..." → "+46701234567"; null if no Swedish mobile.</summary>
    public static string? CanonicalPhone(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        var m = SwedishMobile.Match(Uri.UnescapeDataString(s).Replace(" ", "").Replace("-", ""));
        return m.Success ? "+46" + m.Groups[2].Value : null;
    }

    public static string SixDigits() => Random.Shared.Next(0, 1_000_000).ToString("D6");

    public User? RegisteredUserByPhone(string? canonical) =>
        canonical is null ? null : Users.LastOrDefault(u => !u.Unregistered && u.Phone == canonical);

    public void SendSms(string phone, string text)
    {
        var key = CanonicalPhone(phone) ?? phone;
        if (!Sms.TryGetValue(key, out var list)) Sms[key] = list = new();
        list.Add(text);
        Console.WriteLine($"SMS to {key}: {text}");
    }

    public void Push(Guid? userId, PushData data, TimeSpan delay = default)
    {
        var user = Users.FirstOrDefault(u => u.Id == userId);
        if (user is not null && !user.Unregistered) Push(user, data, delay);
    }

    public void Push(User user, PushData data, TimeSpan delay = default)
    {
        foreach (var (handle, _) in user.Devices)
        {
            if (!Pushes.TryGetValue(handle, out var list)) Pushes[handle] = list = new();
            list.Add((DateTimeOffset.UtcNow + delay, data));
        }
    }

    public static PushData PushOf(string type, string code, Party p) =>
        new(type, code, p.Name, p.OrganizationName, p.Role, p.ImageUrl, p.Source);

    public List<PushData> TakePushes(string handle)
    {
        if (!Pushes.TryGetValue(handle, out var list)) return new();
        var now = DateTimeOffset.UtcNow;
        var ready = list.Where(p => p.At <= now).ToList();
        list.RemoveAll(p => p.At <= now);
        return ready.Select(p => p.Data).ToList();
    }

    public static void AddDevice(User user, string? handle, string? type)
    {
        if (string.IsNullOrWhiteSpace(handle) || user.Devices.Any(d => d.Handle == handle)) return;
        user.Devices.Add((handle, string.IsNullOrWhiteSpace(type) ? "fcm" : type));
    }

    /// <summary>The user named by brarotix-auth-userid (optional) and brarotix-auth-basictoken.</summary>
    public User? HeaderUser(HttpRequest req)
    {
        var token = req.Headers["brarotix-auth-basictoken"].ToString();
        if (token.Length == 0) return null;
        var user = Users.FirstOrDefault(u => u.Token == token);
        var id = req.Headers["brarotix-auth-userid"].ToString();
        return user is not null && (id.Length == 0 || id.Equals(user.Id.ToString(), StringComparison.OrdinalIgnoreCase)) ? user : null;
    }

    public static (string Scheme, string Value) SplitAuthorization(HttpRequest req)
    {
        var h = req.Headers.Authorization.ToString().Trim();
        var sp = h.IndexOf(' ');
        return sp <= 0 ? ("", "") : (h[..sp].ToLowerInvariant(), h[(sp + 1)..].Trim());
    }

    /// <summary>
    /// Resolves the caller for basic, bankid, freja and azuread. On failure returns null and sets
    /// error to 401, or 410 when the account behind the call has been unregistered.
    /// </summary>
    public Caller? Authenticate(HttpRequest req, out IResult? error)
    {
        error = Results.Unauthorized();
        var (scheme, value) = SplitAuthorization(req);
        Caller? caller = null;
        switch (scheme)
        {
            case "basic":
                var user = Users.FirstOrDefault(u => u.Token == value);
                if (user is not null) caller = new Caller { Account = user, Party = new Party(user.DisplayName) };
                break;
            case "bankid":
            case "freja":
                if (Orders.TryGetValue(value, out var order) && order.Kind == scheme && order.Valid)
                    caller = new Caller { Account = HeaderUser(req), Party = new Party($"{order.FirstName} {order.LastName}".Trim(), Source: scheme) };
                break;
            case "azuread":
                var jwt = AzureAdToken.Read(value);
                if (jwt is null || jwt.Expired) break;
                var match = FindOrganization(jwt.TenantId, jwt.ClientId);
                if (match is null) break;
                var (org, partner) = match.Value;
                if (partner is null && org.Partner is not null
                    && req.Headers["brarotix-auth-partnerid"].ToString().Equals(org.Partner.OrganizationId.ToString(), StringComparison.OrdinalIgnoreCase))
                    partner = org.Partner;
                var account = HeaderUser(req) ?? Users.LastOrDefault(u => !u.Unregistered && jwt.UserName is not null && u.OrgUserName == jwt.UserName);
                caller = new Caller
                {
                    Account = account, Org = org, Partner = partner,
                    Party = new Party(jwt.Name, org.Name, jwt.Role, org.ImageUrl, null, partner?.Name, partner?.ImageUrl),
                };
                break;
        }
        if (caller?.Account?.Unregistered == true) { error = Results.StatusCode(StatusCodes.Status410Gone); return null; }
        if (caller is not null) error = null;
        return caller;
    }

    /// <summary>The organization whose tenant and client match, or whose partner's client matches (then with that partner).</summary>
    public (Organization Org, Partner? Partner)? FindOrganization(string? tenantId, string? clientId)
    {
        if (clientId is null) return null;
        var org = Seed.Organizations.FirstOrDefault(o => o.AzureAd is not null
            && string.Equals(o.AzureAd.TenantId, tenantId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(o.AzureAd.ClientId, clientId, StringComparison.OrdinalIgnoreCase));
        if (org is not null) return (org, null);
        org = Seed.Organizations.FirstOrDefault(o => string.Equals(o.Partner?.ClientId, clientId, StringComparison.OrdinalIgnoreCase));
        return org is null ? null : (org, org.Partner);
    }
}

/// <summary>The claims of an unsigned (not validated) Azure AD ID token.</summary>
public sealed record AzureAdToken(string? TenantId, string? ClientId, string? Name, string? UserName, string? Role, long? Exp)
{
    public bool Expired => Exp is not null && DateTimeOffset.FromUnixTimeSeconds(Exp.Value) < DateTimeOffset.UtcNow;

    public static AzureAdToken? Read(string jwt)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2) return null;
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            var root = doc.RootElement;
            string? Str(string name) => root.TryGetProperty(name, out var v)
                ? v.ValueKind switch
                {
                    JsonValueKind.String => v.GetString(),
                    JsonValueKind.Array => v.EnumerateArray().Select(e => e.ToString()).FirstOrDefault(),
                    JsonValueKind.Null => null,
                    _ => v.ToString(),
                }
                : null;
            long? exp = root.TryGetProperty("exp", out var e) && e.TryGetInt64(out var x) ? x : null;
            return new AzureAdToken(Str("tid"), Str("aud"), Str("name"), Str("preferred_username") ?? Str("upn") ?? Str("email"), Str("custom_role"), exp);
        }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentException)
        {
            return null;
        }
    }
}
