/*
 * Authorizes and reverses payments by running formula event handlers set on the merchant account,
 * not by calling a gateway directly. Both public methods pass the account's matching formula to
 * one shared helper. The helper invokes that formula as the account's user and turns any thrown
 * exception into a failed Result.
 */
namespace Welririx.Cashiering.PaymentGateways
{
    using System;
    using Welririx.Core;

    internal class FormulaPaymentGatewayProvider : IPaymentGatewayProvider
    {
        public Result AuthorizePayment(IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorization)
        {
            return InvokePaymentFormula(merchantAccount.AuthorizePaymentFormula, merchantAccount, payment, authorization);
        }

        public Result ReversePayment(IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorization)
        {
            return InvokePaymentFormula(merchantAccount.ReversePaymentFormula, merchantAccount, payment, authorization);
        }

        private Result InvokePaymentFormula(IEventHandler formula, IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorization)
        {
            Result result = Result.Success;

            try
            {
                // The formula receives the account, drawer transaction and server transaction, in
                // that order, as its event arguments.
                result += ServerApplication.InvokeSpecificEvent(formula, merchantAccount.UserInfo, out _, new object[] { merchantAccount, payment, authorization });
            }
            catch (Exception ex)
            {
                result += new Result(-1, ResultSeverity.Unexpected, ex);
            }

            return result;
        }
    }
}
