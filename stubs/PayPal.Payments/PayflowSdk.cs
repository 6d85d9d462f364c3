// Stands in for the Payflow Pro .NET SDK, which no registry here serves: only the members that
// src/PayFlowProGatewayProvider.cs calls, written from those calls.
namespace PayPal.Payments.Common.Utility
{
    using System;

    /// <summary>Helpers for building Payflow requests.</summary>
    public static class PayflowUtility
    {
        /// <summary>A new request id at each read, so that the gateway sees each request as new.</summary>
        public static string RequestId => Guid.NewGuid().ToString("N");
    }
}

namespace PayPal.Payments.DataObjects
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;

    /// <summary>A part of a Payflow request: the name-value pairs that it adds.</summary>
    public abstract class PayflowData
    {
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        // A sale for an account that takes neither cards nor checks has no tender to add.
        internal void Add(PayflowData part)
        {
            foreach (var pair in part?.Fields ?? new Dictionary<string, string>())
            {
                Fields[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>The merchant's gateway login.</summary>
    public class UserInfo : PayflowData
    {
        public UserInfo(string user, string vendor, string partner, string password)
        {
            (Fields["USER"], Fields["VENDOR"], Fields["PARTNER"], Fields["PWD"]) = (user, vendor, partner, password);
        }
    }

    /// <summary>Where the gateway listens, and how many seconds a request may take.</summary>
    public record PayflowConnectionData(string HostAddress, int HostPort, int TimeOut);

    /// <summary>An amount of money, sent with two decimals.</summary>
    public record Currency(decimal Amount);

    /// <summary>What a sale is for.</summary>
    public class Invoice : PayflowData
    {
        public Currency Amt { set => Fields["AMT"] = value.Amount.ToString("0.00", CultureInfo.InvariantCulture); }

        public string PoNum { set => Fields["PONUM"] = value; }

        public string CustRef { set => Fields["CUSTREF"] = value; }

        public string Desc { set => Fields["COMMENT1"] = value; }
    }

    /// <summary>How a sale is paid.</summary>
    public abstract class BaseTender : PayflowData
    {
    }

    /// <summary>A card number and its MMyy expiration date.</summary>
    public class CreditCard : PayflowData
    {
        public CreditCard(string acct, string expDate)
        {
            (Fields["ACCT"], Fields["EXPDATE"]) = (acct, expDate);
        }

        public string Cvv2 { set => Fields["CVV2"] = value; }
    }

    /// <summary>Payment by card.</summary>
    public class CardTender : BaseTender
    {
        public CardTender(CreditCard card)
        {
            Add(card);
            Fields["TENDER"] = "C";
        }
    }

    /// <summary>A bank account number and its routing (ABA) number.</summary>
    public class BankAcct : PayflowData
    {
        public BankAcct(string acct, string aba)
        {
            (Fields["ACCT"], Fields["ABA"]) = (acct, aba);
        }

        public string Name { set => Fields["NAME"] = value; }

        public string AcctType { set => Fields["ACCTTYPE"] = value; }
    }

    /// <summary>Payment by ACH from a bank account.</summary>
    public class ACHTender : BaseTender
    {
        public ACHTender(BankAcct account)
        {
            Add(account);
            Fields["TENDER"] = "A";
        }

        public string AuthType { set => Fields["AUTHTYPE"] = value; }
    }

    /// <summary>The gateway's answer to a request.</summary>
    public class Response
    {
        public TransactionResponse TransactionResponse { get; internal set; }
    }

    /// <summary>The gateway's result code and what it says of the transaction.</summary>
    public class TransactionResponse
    {
        internal NameValueCollection Fields;

        public int Result => int.Parse(Fields["RESULT"]);

        public string Pnref => Fields["PNREF"];

        public string RespMsg => Fields["RESPMSG"];

        public string AuthCode => Fields["AUTHCODE"];

        public string BatchId => Fields["BATCHID"];

        public string OrigPnref => Fields["ORIGPNREF"];
    }
}

namespace PayPal.Payments.Transactions
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Web;
    using PayPal.Payments.DataObjects;

    /// <summary>A Payflow request, posted to the gateway as name-value pairs.</summary>
    public class BaseTransaction : PayflowData
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly PayflowConnectionData connection;
        private readonly string requestId;

        internal BaseTransaction(string trxType, string origId, UserInfo user, PayflowConnectionData connection, string requestId)
        {
            (Fields["TRXTYPE"], Fields["ORIGID"], this.connection, this.requestId) = (trxType, origId, connection, requestId);
            Add(user);
        }

        /// <summary>Null when the gateway can't be reached within the connection's time out.</summary>
        public Response SubmitTransaction()
        {
            using var message = new HttpRequestMessage(HttpMethod.Post, $"http://{connection.HostAddress}:{connection.HostPort}/")
            {
                Content = new FormUrlEncodedContent(Fields.Where(pair => !string.IsNullOrEmpty(pair.Value))),
            };
            message.Headers.Add("X-VPS-REQUEST-ID", requestId);
            try
            {
                using var timeLimit = new CancellationTokenSource(TimeSpan.FromSeconds(connection.TimeOut));
                using var reply = Client.Send(message, timeLimit.Token);
                return new Response { TransactionResponse = new TransactionResponse { Fields = HttpUtility.ParseQueryString(reply.Content.ReadAsStringAsync().Result) } };
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                return null;
            }
        }
    }

    /// <summary>Charges a tender for an invoice (TRXTYPE S).</summary>
    public class SaleTransaction : BaseTransaction
    {
        public SaleTransaction(UserInfo user, PayflowConnectionData connection, Invoice invoice, BaseTender tender, string requestId)
            : base("S", null, user, connection, requestId)
        {
            Add(invoice);
            Add(tender);
        }
    }

    /// <summary>Pays back a settled transaction (TRXTYPE C).</summary>
    public class CreditTransaction : BaseTransaction
    {
        public CreditTransaction(string origId, UserInfo user, PayflowConnectionData connection, string requestId)
            : base("C", origId, user, connection, requestId)
        {
        }
    }

    /// <summary>Cancels a transaction that is not settled yet (TRXTYPE V).</summary>
    public class VoidTransaction : BaseTransaction
    {
        public VoidTransaction(string origId, UserInfo user, PayflowConnectionData connection, string requestId)
            : base("V", origId, user, connection, requestId)
        {
        }
    }

    /// <summary>Asks for a transaction's state, such as its settlement batch (TRXTYPE I).</summary>
    public class InquiryTransaction : BaseTransaction
    {
        public InquiryTransaction(string origId, UserInfo user, PayflowConnectionData connection, string requestId)
            : base("I", origId, user, connection, requestId)
        {
        }
    }
}
