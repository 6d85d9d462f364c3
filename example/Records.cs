/*
 * In-memory versions of the core record interfaces, plus a limit formula, for the example and the
 * tests. PaymentServerTransaction keeps its type nullable, so a record no provider touched shows
 * no type, while the interface view maps null to the enum's first member. Each Update appends the
 * current status to SavedStatuses, which builds a history that can be compared whole. LimitFormula
 * reads the payment and the record from fixed argument positions, sets Approved or Declined, and
 * saves through Update.
 */
namespace Welririx.Cashiering.Example
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Welririx.Core;

    /// <summary>A caller's merchant account, kept in memory.</summary>
    public class MerchantAccount : IMerchantAccount
    {
        public IEventHandler AuthorizePaymentFormula { get; set; }

        public IEventHandler ReversePaymentFormula { get; set; }

        public UserInfo UserInfo { get; set; } = new UserInfo();

        /// <summary>
        /// Empty by default, so a loop over the custom properties runs zero times instead of
        /// meeting null.
        /// </summary>
        public IEnumerable MerchantAccountCustPropToMerchantAccount { get; set; } = new List<MerchantAccountCustProp>();

        public string AccountUserNameString { get; set; }

        public string AccountIDString { get; set; }

        public string AccountPasswordString { get; set; }

        public string HostAddr { get; set; }

        public int HostPort { get; set; }

        public int TimeOut { get; set; } = 30;

        public bool IsEcommerce { get; set; }

        public bool IsChecking { get; set; }

        public bool IsCredit { get; set; }
    }

    /// <summary>A caller's merchant account custom property.</summary>
    public class MerchantAccountCustProp : IMerchantAccountCustProp
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>A caller's drawer transaction, kept in memory.</summary>
    public class DrawerTransaction : IDrawerTransaction
    {
        public IDrawerTransaction ReferenceTransactionNumber { get; set; }

        public IPaymentServerTransaction PaymentServerTransaction { get; set; }

        public decimal TransactionAmount { get; set; }

        public long TransactionNumber { get; set; }

        public DateTime CardExpirationDate { get; set; }

        public string CardNumber { get; set; }

        public string CardCvv { get; set; }

        public string CheckAccNo { get; set; }

        public string CheckRoutingNo { get; set; }

        public string CheckIssuingBank { get; set; }

        public string CheckAccountholderName { get; set; }

        public string PaymentAccountType { get; set; }
    }

    /// <summary>A caller's payment server transaction, kept in memory with every status it was saved with.</summary>
    public class PaymentServerTransaction : IPaymentServerTransaction
    {
        public string TransactionReferenceNumber { get; set; }

        public long PaymentServerTransactionKey { get; set; }

        /// <summary>Null until a provider sets it, as an authorization's stays.</summary>
        public PaymentServerTransactionType? Type { get; set; }

        PaymentServerTransactionType IPaymentServerTransaction.TransactionType
        {
            // An unset type reads as InquiryTransaction, the enum's first member, so only the
            // nullable Type tells an unset record from an inquiry.
            get => Type ?? default;
            set => Type = value;
        }

        public TransactionStatus TransactionStatus { get; set; }

        public int ResponseCode { get; set; }

        public string ResponseMessage { get; set; }

        public string AuthorizationCode { get; set; }

        public List<TransactionStatus> SavedStatuses { get; } = new List<TransactionStatus>();

        public Result Update()
        {
            // Nothing is persisted: each call appends the status of that moment. A record saved
            // OnHold and then Approved reads [OnHold, Approved], and two calls with no change
            // between them append the same status twice.
            SavedStatuses.Add(TransactionStatus);
            return Result.Success;
        }

        public override string ToString()
        {
            return $"{Type} saved {string.Join(" > ", SavedStatuses)}, reference {TransactionReferenceNumber}, code {ResponseCode} {ResponseMessage}, auth {AuthorizationCode}";
        }
    }

    /// <summary>A formula that approves payments up to a limit and declines larger ones.</summary>
    public class LimitFormula : IEventHandler
    {
        public decimal Limit { get; set; }

        public Result Invoke(UserInfo userInfo, object[] arguments, out object returnValue)
        {
            // Arguments are read by position: 1 is the payment and 2 the record, and 0 is not
            // read. Fewer than three arguments throw IndexOutOfRangeException, and a null payment
            // throws NullReferenceException at the amount read.
            var payment = (IDrawerTransaction)arguments[1];
            var authorization = (IPaymentServerTransaction)arguments[2];
            // The limit itself passes: with Limit 100, an amount of 100 is approved and 100.01
            // declined.
            var approved = payment.TransactionAmount <= Limit;
            authorization.TransactionStatus = approved ? TransactionStatus.Approved : TransactionStatus.Declined;
            returnValue = approved;
            return authorization.Update();
        }
    }
}
