namespace Welririx.Cashiering.Tests
{
    using System;
    using PayflowGateway;
    using Welririx.Cashiering.Example;
    using Welririx.Cashiering.PaymentGateways;
    using Welririx.Core;
    using Xunit;

    /// <summary>The Payflow Pro jobs, against the stand-in gateway.</summary>
    public class PayflowTests
    {
        private const int Port = 18441;
        private static readonly PayflowGatewayServer Gateway;
        private readonly MerchantAccount account = new MerchantAccount { HostAddr = "127.0.0.1", HostPort = Port, IsCredit = true, IsChecking = true };
        private readonly PaymentServerTransaction authorization = new PaymentServerTransaction();

        // Starts the gateway before the first test, which need not read Gateway.
        static PayflowTests()
        {
            Gateway = new PayflowGatewayServer(Port);
        }

        /// <summary>
        /// The last row expires last month. On 15 March, for example, EXPDATE is February, and 1
        /// March is not after today, so the gateway answers 24, which is expected as Declined with
        /// a successful Result.
        /// </summary>
        [Theory]
        [InlineData(null, 12, 0, TransactionStatus.Approved)]
        [InlineData("123456789", 12, 0, TransactionStatus.Approved)]
        [InlineData(null, -1, 24, TransactionStatus.Declined)]
        public void AuthorizeRecordsTheGatewaysAnswer(string checkAccNo, int monthsToExpiry, int code, TransactionStatus status)
        {
            Assert.True(Authorize(new DrawerTransaction { CheckAccNo = checkAccNo, CardExpirationDate = DateTime.Today.AddMonths(monthsToExpiry) }).IsSuccess);
            Assert.Equal(code, authorization.ResponseCode);
            Assert.Equal(new[] { TransactionStatus.OnHold, status }, authorization.SavedStatuses);
            Assert.Equal(code == 0, authorization.TransactionReferenceNumber != null && authorization.AuthorizationCode != null);
        }

        [Theory]
        [InlineData(false, PaymentServerTransactionType.VoidTransaction)]
        [InlineData(true, PaymentServerTransactionType.CreditTransaction)]
        public void ReverseVoidsAnOpenSaleAndCreditsASettledOne(bool settle, PaymentServerTransactionType type)
        {
            var sale = new DrawerTransaction { CardExpirationDate = DateTime.Today };
            Authorize(sale);
            if (settle)
            {
                // Settling moves every open sale, those of earlier tests included, into a new
                // batch above 0, so the gateway refuses a void of this sale.
                Gateway.Settle();
            }

            var reversal = new PaymentServerTransaction();
            Assert.True(PaymentGatewayProviderFactory.GetProvider(account).ReversePayment(account, new DrawerTransaction { ReferenceTransactionNumber = sale }, reversal).IsSuccess);
            Assert.Equal(type, reversal.Type);
            Assert.Equal(TransactionStatus.Approved, reversal.TransactionStatus);
        }

        [Fact]
        public void AuthorizeWithNoGatewayFails()
        {
            // Assumes nothing listens on the next port, so the request fails to connect.
            account.HostPort = Port + 1;

            Assert.True(Authorize(new DrawerTransaction { CardExpirationDate = DateTime.Today }).HasFailed);
            Assert.Equal(TransactionStatus.Failed, authorization.TransactionStatus);
        }

        private Result Authorize(DrawerTransaction payment)
        {
            payment.CardNumber = "4111111111111111";
            payment.CheckRoutingNo = "021000021";
            payment.PaymentServerTransaction = authorization;
            return PaymentGatewayProviderFactory.GetProvider(account).AuthorizePayment(account, payment, authorization);
        }
    }
}
