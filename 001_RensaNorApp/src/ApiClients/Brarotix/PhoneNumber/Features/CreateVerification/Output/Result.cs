/*
 * Token returned when a phone number verification is created.
 */
namespace RensaNor.App.ApiClients.Brarotix.PhoneNumber.Features.CreateVerification.Output
{
    public class Result
    {
        public string Token { get; set; }
    }
}
