namespace Welririx.Core
{
    using System;
    using System.Collections;

    /// <summary>The kind of request a payment server transaction records.</summary>
    public enum PaymentServerTransactionType
    {
        InquiryTransaction,
        VoidTransaction,
        CreditTransaction,
    }

    /// <summary>Where a payment server transaction stands.</summary>
    public enum TransactionStatus
    {
        OnHold,
        Approved,
        Declined,
        Failed,
    }

    /// <summary>A merchant account's gateway settings and formulas, handed in by the caller.</summary>
    public interface IMerchantAccount
    {
        IEventHandler AuthorizePaymentFormula { get; }

        IEventHandler ReversePaymentFormula { get; }

        UserInfo UserInfo { get; }

        IEnumerable MerchantAccountCustPropToMerchantAccount { get; }

        string AccountUserNameString { get; }

        string AccountIDString { get; }

        string AccountPasswordString { get; }

        string HostAddr { get; }

        int HostPort { get; }

        int TimeOut { get; }

        bool IsEcommerce { get; }

        bool IsChecking { get; }

        bool IsCredit { get; }
    }

    /// <summary>A named custom property of a merchant account.</summary>
    public interface IMerchantAccountCustProp
    {
        string Name { get; }

        string Value { get; }
    }

    /// <summary>A drawer transaction (a payment or its reversal), handed in by the caller.</summary>
    public interface IDrawerTransaction
    {
        IDrawerTransaction ReferenceTransactionNumber { get; }

        IPaymentServerTransaction PaymentServerTransaction { get; }

        decimal TransactionAmount { get; }

        long TransactionNumber { get; }

        DateTime CardExpirationDate { get; }

        string CardNumber { get; }

        string CardCvv { get; }

        string CheckAccNo { get; }

        string CheckRoutingNo { get; }

        string CheckIssuingBank { get; }

        string CheckAccountholderName { get; }

        string PaymentAccountType { get; }
    }

    /// <summary>The record of one request to a payment server and its answer, handed in by the caller.</summary>
    public interface IPaymentServerTransaction
    {
        string TransactionReferenceNumber { get; set; }

        long PaymentServerTransactionKey { get; }

        PaymentServerTransactionType TransactionType { get; set; }

        TransactionStatus TransactionStatus { get; set; }

        int ResponseCode { get; set; }

        string ResponseMessage { get; set; }

        string AuthorizationCode { get; set; }

        Result Update();
    }
}
