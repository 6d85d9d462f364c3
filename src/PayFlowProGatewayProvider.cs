/*
 * Sends card and ACH sales, voids and credits to Payflow Pro through the PayPal SDK, and records
 * each gateway reply on a payment server transaction. Authorization picks a tender from the drawer
 * transaction and merchant account, then submits a sale. Reversal first runs an inquiry on the
 * original transaction's reference, then voids it if it is unsettled or credits it if it is
 * settled. Every request goes through one sender. The sender marks the server transaction on hold
 * and saves it before submitting, then copies the response and a mapped status onto it, and marks
 * it failed and saves again when any step fails.
 */
namespace Welririx.Cashiering.PaymentGateways
{
    using System;
    using System.Linq;
    using Welririx.Core;
    using PayPal.Payments.Common.Utility;
    using PayPal.Payments.DataObjects;
    using PayPal.Payments.Transactions;
    using WS = PayPal.Payments.DataObjects;

    internal class PayFlowProGatewayProvider : IPaymentGatewayProvider
    {
        private static string transactionHandle = "PaymentServerTransaction";

        /// <summary>
        /// The inquiry, void and credit all write to the same reversalAuthorization, so its type
        /// and response fields end up describing the last request sent.
        /// </summary>
        public Result ReversePayment(IMerchantAccount merchantAccount, IDrawerTransaction reversalTransaction, IPaymentServerTransaction reversalAuthorization)
        {
            Result result = Result.Success;

            IPaymentServerTransaction referenceAuthorization = reversalTransaction.ReferenceTransactionNumber.PaymentServerTransaction;
            // The gateway reference is preferred; when it is blank, the string form of the local
            // key is sent instead, e.g. a blank reference with key 42 sends "42".
            string referenceNumber = string.IsNullOrWhiteSpace(referenceAuthorization.TransactionReferenceNumber) ? referenceAuthorization.PaymentServerTransactionKey.ToString() : referenceAuthorization.TransactionReferenceNumber;

            bool isSettled;
            result += PaypalInquiryTransaction(merchantAccount, reversalAuthorization, referenceNumber, out isSettled, out _);
            // A send and save that succeed still count as success when the inquiry's result code
            // is nonzero; isSettled then stays false, so a void is attempted.
            if (result.IsSuccess)
            {
                if (!isSettled)
                {
                    result += PaypalVoidTransaction(merchantAccount, reversalAuthorization, referenceNumber);
                }
                else
                {
                    result += PaypalCreditTransaction(merchantAccount, reversalAuthorization, referenceNumber);
                }
            }

            return result;
        }

        /// <summary>
        /// The sale carries the tender chosen by GetTenderType, the account's credentials and
        /// connection, an invoice for the amount, and a fresh request id; the reply is stored on
        /// authorizationTransaction, not returned.
        /// </summary>
        public Result AuthorizePayment(IMerchantAccount merchantAccount, IDrawerTransaction payment, IPaymentServerTransaction authorizationTransaction)
        {
            Result result = Result.Success;
            WS.BaseTender tenderType = GetTenderType(payment, merchantAccount);
            var transaction = new SaleTransaction(GetPaypalUser(merchantAccount), GetPaypalConnection(merchantAccount), GetPaypalInvoice(payment.TransactionAmount, payment.TransactionNumber.ToString()), tenderType, PayflowUtility.RequestId);

            result += SendPayFlowProRequest(authorizationTransaction, transaction, out _);
            return result;
        }

        private Result PaypalCreditTransaction(IMerchantAccount merchantAccount, IPaymentServerTransaction reversalAuthorization, string referenceNumber)
        {
            Result result = Result.Success;
            // The type is set before sending, so the OnHold save in SendPayFlowProRequest already
            // stores this record as a credit.
            reversalAuthorization.TransactionType = PaymentServerTransactionType.CreditTransaction;

            var transaction = new CreditTransaction(referenceNumber, GetPaypalUser(merchantAccount), GetPaypalConnection(merchantAccount), PayflowUtility.RequestId);

            result += SendPayFlowProRequest(reversalAuthorization, transaction, out _);
            return result;
        }

        private Result PaypalVoidTransaction(IMerchantAccount merchantAccount, IPaymentServerTransaction reversalAuthorization, string referenceNumber)
        {
            Result result = Result.Success;
            // Set before sending for the same reason as in the credit path: the first save already
            // records a void.
            reversalAuthorization.TransactionType = PaymentServerTransactionType.VoidTransaction;

            VoidTransaction transaction = new VoidTransaction(referenceNumber, GetPaypalUser(merchantAccount), GetPaypalConnection(merchantAccount), PayflowUtility.RequestId);

            result += SendPayFlowProRequest(reversalAuthorization, transaction, out _);
            return result;
        }

        private Result PaypalInquiryTransaction(IMerchantAccount merchantAccount, IPaymentServerTransaction reversalAuthorization, string referenceNumber, out bool isSettled, out string originalReferenceTransactionReference)
        {
            Result result = Result.Success;
            WS.Response response = null;
            isSettled = false;
            originalReferenceTransactionReference = string.Empty;
            reversalAuthorization.TransactionType = PaymentServerTransactionType.InquiryTransaction;

            // A blank or whitespace-only reference sends nothing and adds an error Result;
            // isSettled and the out reference keep their false and empty defaults.
            if (!referenceNumber.Trim().Equals(string.Empty))
            {
                var transaction = new InquiryTransaction(referenceNumber, GetPaypalUser(merchantAccount), GetPaypalConnection(merchantAccount), PayflowUtility.RequestId);

                result += SendPayFlowProRequest(reversalAuthorization, transaction, out response);

                if (result.IsSuccess && response != null)
                {
                    if (response.TransactionResponse.Result == 0)
                    {
                        // A transaction counts as settled only when the inquiry reports a batch id
                        // above zero, e.g. null or "0" means unsettled, while "17" means settled.
                        isSettled = response.TransactionResponse.BatchId != null && Int32.Parse(response.TransactionResponse.BatchId) > 0;
                        originalReferenceTransactionReference = response.TransactionResponse.OrigPnref;
                    }
                }
            }
            else
            {
                result += new Result(3456999, ResultSeverity.Unexpected, "Referece transaction number is null");
            }

            return result;
        }

        /// <summary>
        /// The record is saved OnHold before the gateway is contacted, so the attempt is stored
        /// even when no reply comes back.
        /// </summary>
        private Result SendPayFlowProRequest(IPaymentServerTransaction authorizationTransaction, BaseTransaction transaction, out WS.Response response)
        {
            Result result = Result.Success;
            response = null;
            authorizationTransaction.TransactionStatus = TransactionStatus.OnHold;
            result += authorizationTransaction.Update();
            // If the OnHold save fails, the request is never submitted.
            if (result.IsSuccess)
            {
                try
                {
                    response = transaction.SubmitTransaction();

                    if (response != null)
                    {
                        result += this.SetPaymentServerResponse(response, authorizationTransaction);
                    }
                    else
                    {
                        result += new Result(326383845822572L, ResultSeverity.Unexpected, "Cannot connect to Paypal");
                    }
                }
                catch (Exception ex)
                {
                    result += new Result(-1, ResultSeverity.Unexpected, ex);
                }
            }

            // Any failure forces Failed and a second save. This covers a failed OnHold save, a
            // null response, an exception, or a failed save inside SetPaymentServerResponse, and
            // it replaces an Approved or Declined status just set.
            if (result.HasFailed)
            {
                authorizationTransaction.TransactionStatus = TransactionStatus.Failed;
                result += authorizationTransaction.Update();
            }

            return result;
        }

        private WS.UserInfo GetPaypalUser(IMerchantAccount merchantAccount)
        {
            // The partner comes from a custom property named PARTNER, matched regardless of case
            // by upper-casing each name; if there is none, "Paypal" is used.
            var custProp = merchantAccount.MerchantAccountCustPropToMerchantAccount.Cast<IMerchantAccountCustProp>().FirstOrDefault(custprop => custprop.Name.ToUpper() == "PARTNER");
            string partnerString = (custProp != null ? custProp.Value : "Paypal");

            return new WS.UserInfo(merchantAccount.AccountUserNameString, merchantAccount.AccountIDString, partnerString, merchantAccount.AccountPasswordString);
        }

        private WS.PayflowConnectionData GetPaypalConnection(IMerchantAccount merchantAccount)
        {
            return new PayflowConnectionData(merchantAccount.HostAddr, merchantAccount.HostPort, merchantAccount.TimeOut);
        }

        private WS.Invoice GetPaypalInvoice(decimal transactionAmount, string customerReferenceNumber)
        {
            WS.Invoice invoice = new WS.Invoice();

            // Decimal.Round uses banker's rounding, e.g. 10.125 becomes 10.12 and 10.135 becomes
            // 10.14.
            invoice.Amt = new Currency(Decimal.Round(transactionAmount, 2));
            invoice.PoNum = "";
            // The drawer transaction number serves as the customer reference and is repeated in
            // the description.
            invoice.CustRef = customerReferenceNumber;
            invoice.Desc = string.Format("Dorveren Drawer Transaction #{0}", customerReferenceNumber);

            return invoice;
        }

        /// <summary>
        /// Copies the gateway's reference, result code, message and auth code onto the record, then
        /// maps the code to a status: 0 is Approved, the listed codes are Declined, and 127 or any
        /// other code is Failed. Only the save result is returned, so a decline on its own does not
        /// make the Result fail.
        /// </summary>
        private Result SetPaymentServerResponse(WS.Response response, IPaymentServerTransaction authorizationTransaction)
        {
            Result result = Result.Success;
            TransactionResponse transactionResponse = response.TransactionResponse;

            authorizationTransaction.TransactionReferenceNumber = transactionResponse.Pnref;
            authorizationTransaction.ResponseCode = transactionResponse.Result;
            authorizationTransaction.ResponseMessage = transactionResponse.RespMsg;
            authorizationTransaction.AuthorizationCode = transactionResponse.AuthCode;

            switch (transactionResponse.Result)
            {
                case 0:
                    authorizationTransaction.TransactionStatus = TransactionStatus.Approved;
                    break;
                case 12:
                case 13:
                case 23:
                case 24:
                case 50:
                case 51:
                case 114:
                case 125:
                case 126:
                case 128:
                    authorizationTransaction.TransactionStatus = TransactionStatus.Declined;
                    break;
                case 127:
                default:
                    authorizationTransaction.TransactionStatus = TransactionStatus.Failed;
                    break;
            }

            result += authorizationTransaction.Update();
            return result;
        }

        private static CardTender GetCardTender(IDrawerTransaction payment)
        {
            // Builds a four-character expiry: a two-digit month followed by a two-digit year.
            string expdate = payment.CardExpirationDate.ToString("MM") + payment.CardExpirationDate.ToString("yy");
            var creditCard = new CreditCard(payment.CardNumber, expdate);
            creditCard.Cvv2 = payment.CardCvv;
            return new CardTender(creditCard);
        }

        private static ACHTender GetCheckACHTender(IDrawerTransaction payment, IMerchantAccount account)
        {
            var bankAccount = new BankAcct(payment.CheckAccNo, payment.CheckRoutingNo);
            bankAccount.Name = payment.CheckIssuingBank;
            bankAccount.AcctType = payment.PaymentAccountType;
            bankAccount.Name = payment.CheckAccountholderName;
            var achTender = new ACHTender(bankAccount);
            // E-commerce accounts tag the ACH payment with auth type WEB; other accounts leave the
            // SDK's default auth type.
            if (account.IsEcommerce)
            {
                achTender.AuthType = "WEB";
            }

            return achTender;
        }

        /// <summary>
        /// Check details win over card details when both are present and the account allows both.
        /// Without matching details, a credit account falls back to a card tender, then a checking
        /// account falls back to ACH, each built from whatever fields the payment has. An account
        /// that is neither credit nor checking gets null.
        /// </summary>
        private static BaseTender GetTenderType(IDrawerTransaction payment, IMerchantAccount merchantAccount)
        {
            if (!string.IsNullOrWhiteSpace(payment.CheckAccNo) && merchantAccount.IsChecking)
            {
                return GetCheckACHTender(payment, merchantAccount);
            }
            else if (!string.IsNullOrWhiteSpace(payment.CardNumber) && merchantAccount.IsCredit)
            {
                return GetCardTender(payment);
            }
            else if (merchantAccount.IsCredit)
            {
                return GetCardTender(payment);
            }
            else if (merchantAccount.IsChecking)
            {
                return GetCheckACHTender(payment, merchantAccount);
            }
            else
            {
                return null;
            }
        }
    }
}
