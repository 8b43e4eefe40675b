/*
 * Declares the BankId calls: Create starts an order, and its Reference is then passed to Verify.
 */
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.BankId.Features.Create.Output;
using RensaNor.App.ApiClients.Brarotix.BankId.Features.Verify.Output;

namespace RensaNor.App.ApiClients.Brarotix.BankId
{
    public interface IBankIdApiClient
    {
        Task<CreateBankIdOrderResponse> Create();
        Task<VerifyBankIdOrderResponse> Verify(string reference);
    }
}
