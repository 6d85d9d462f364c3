namespace Welririx.Cashiering.PaymentGateways
{
    using Welririx.Core;

    /// <summary>Hands a caller the provider that a merchant account is set up for.</summary>
    public static class PaymentGatewayProviderFactory
    {
        public static IPaymentGatewayProvider GetProvider(IMerchantAccount merchantAccount)
        {
            // A configured authorize formula takes the place of the card gateway.
            if (merchantAccount.AuthorizePaymentFormula != null)
            {
                return new FormulaPaymentGatewayProvider();
            }

            return new PayFlowProGatewayProvider();
        }
    }
}
