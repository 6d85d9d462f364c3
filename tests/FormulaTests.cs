/*
 * Goes through the factory to the provider it picks for an account with an authorize formula. One
 * test checks that the formula receives the account, payment and record in that order, and that
 * its failure comes back as the Result's text. The other checks that reversing with no reverse
 * formula, or with one that throws, gives a failed Result naming NullReferenceException instead of
 * an exception escaping the call.
 */
namespace Welririx.Cashiering.Tests
{
    using Welririx.Cashiering.Example;
    using Welririx.Cashiering.PaymentGateways;
    using Welririx.Core;
    using Xunit;

    /// <summary>The formula jobs, through the provider that the factory hands an account with a formula.</summary>
    public class FormulaTests
    {
        [Fact]
        public void AuthorizeHandsTheFormulaItsArgumentsAndReturnsItsResult()
        {
            var formula = new Formula();
            var account = new MerchantAccount { AuthorizePaymentFormula = formula };
            var payment = new DrawerTransaction();
            var authorization = new PaymentServerTransaction();

            var result = PaymentGatewayProviderFactory.GetProvider(account).AuthorizePayment(account, payment, authorization);

            Assert.Equal(new object[] { account, payment, authorization }, formula.Handed);
            // Matches Result.ToString's "Severity Code: Message" form for the single failure the
            // formula returns.
            Assert.Equal("Unexpected 7: refused by formula", result.ToString());
        }

        [Fact]
        public void ReverseWithAMissingOrThrowingFormulaReturnsAFailedResult()
        {
            var account = new MerchantAccount { AuthorizePaymentFormula = new Formula() };
            var provider = PaymentGatewayProviderFactory.GetProvider(account);

            // ReversePaymentFormula is still null here, and the test expects the resulting error
            // to come back inside the Result.
            Assert.Contains("NullReferenceException", provider.ReversePayment(account, new DrawerTransaction(), new PaymentServerTransaction()).ToString());

            // With no payment to read, the formula throws.
            account.ReversePaymentFormula = new LimitFormula();
            Assert.Contains("NullReferenceException", provider.ReversePayment(account, null, new PaymentServerTransaction()).ToString());
        }

        /// <summary>A formula that keeps what it is handed and answers with a failure.</summary>
        private class Formula : IEventHandler
        {
            public object[] Handed { get; private set; }

            public Result Invoke(UserInfo userInfo, object[] arguments, out object returnValue)
            {
                (Handed, returnValue) = (arguments, null);
                return new Result(7, ResultSeverity.Unexpected, "refused by formula");
            }
        }
    }
}
