namespace Welririx.Cashiering.Example
{
    using System;
    using PayflowGateway;
    using Welririx.Cashiering.PaymentGateways;
    using Welririx.Core;

    /// <summary>Authorizes a payment and reverses it through each provider, as a cashiering caller does.</summary>
    public static class Program
    {
        public static void Main()
        {
            // The stand-in gateway's loopback port: PAYFLOW_PORT, else 18430.
            var port = int.Parse(Environment.GetEnvironmentVariable("PAYFLOW_PORT") ?? "18430");
            // The constructor starts the listener and its background thread, so the server must
            // exist before the first request; the instance itself need not be kept.
            new PayflowGatewayServer(port);
            var payflowAccount = new MerchantAccount { AccountIDString = "store1", AccountPasswordString = "secret", HostAddr = "127.0.0.1", HostPort = port, IsCredit = true };
            Run("Payflow Pro", payflowAccount, new DrawerTransaction { TransactionNumber = 1001, TransactionAmount = 25m, CardNumber = "4111111111111111", CardExpirationDate = DateTime.Today.AddYears(2), CardCvv = "123" });

            // One formula serves both jobs; for the 40 payment below, 40 <= 100 gives Approved.
            var formula = new LimitFormula { Limit = 100m };
            var formulaAccount = new MerchantAccount { AuthorizePaymentFormula = formula, ReversePaymentFormula = formula };
            Run("Formula", formulaAccount, new DrawerTransaction { TransactionNumber = 2001, TransactionAmount = 40m });
        }

        private static void Run(string name, IMerchantAccount account, DrawerTransaction payment)
        {
            var provider = PaymentGatewayProviderFactory.GetProvider(account);
            var authorization = new PaymentServerTransaction();
            // Set before authorizing so that the reversal below, handed only the payment as its
            // reference, can reach this record through it.
            payment.PaymentServerTransaction = authorization;
            Console.WriteLine($"{name} authorize: {provider.AuthorizePayment(account, payment, authorization)}; {authorization}");

            var reversal = new PaymentServerTransaction();
            Console.WriteLine($"{name} reverse: {provider.ReversePayment(account, new DrawerTransaction { ReferenceTransactionNumber = payment }, reversal)}; {reversal}");
        }
    }
}
