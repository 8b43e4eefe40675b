/*
 * Holds what creating an order returns: a Reference and an AutoStartToken.
 */
namespace RensaNor.App.ApiClients.Brarotix.BankId.Features.Create.Output
{
    public class CreateBankIdOrderResponse
    {
        public string Reference { get; set; }
        public string AutoStartToken { get; set; }
    }
}
