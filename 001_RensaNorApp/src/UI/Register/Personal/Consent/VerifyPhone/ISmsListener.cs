/*
 * Contract with a single call that starts listening for incoming SMS messages.
 */
namespace RensaNor.App.UI.Register.Personal.Consent.VerifyPhone
{
    public interface ISmsListener
    {
        void Start();
    }
}
