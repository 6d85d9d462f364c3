namespace Welririx.Cashiering.PaymentGateways
{
    using Welririx.Core;

    /// <summary>Authorizes payments and reverses them, recording each answer on the caller's record.</summary>
    public interface IPaymentGatewayProvider
    {
        Result AuthorizePayment(IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorization);

        Result ReversePayment(IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorization);
    }
}
