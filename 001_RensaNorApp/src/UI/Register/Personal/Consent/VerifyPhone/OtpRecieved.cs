/*
 * Carries a single received code string, with nothing else attached.
 */
namespace RensaNor.App.UI.Register.Personal.Consent.VerifyPhone
{
    public class OtpRecieved
    {
        public string Code { get; set; }

    }
}
