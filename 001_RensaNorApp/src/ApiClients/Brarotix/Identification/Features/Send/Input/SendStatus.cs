/*
 * Outcomes of sending an identification; responses carry them as camel-case strings such as
 * alreadySent.
 */
namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input
{
    public enum SendStatus
    {
        Success,
        AlreadySent,
        NeedToIdentify,
        PushRateLimited,
        IpRateLimited,
        InvalidNumber,
        InsufficientTwoFactorBalance
    }
}
