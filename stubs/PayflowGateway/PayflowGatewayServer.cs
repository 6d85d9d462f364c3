// A plain stand-in for the Payflow Pro gateway server, for the tests and the example: it keeps its
// transactions in memory and answers each request from what the request holds.
namespace PayflowGateway
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>Answers Payflow name-value requests on http://127.0.0.1:PORT/.</summary>
    public sealed class PayflowGatewayServer
    {
        private readonly HttpListener listener = new HttpListener();

        // Each transaction's settlement batch: 0 while it is open, -1 once voided.
        private readonly Dictionary<string, int> batchIds = new Dictionary<string, int>();
        private int lastBatchId;

        public PayflowGatewayServer(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Closes the open batch, as the gateway's daily settlement does.</summary>
        public void Settle()
        {
            lock (batchIds)
            {
                lastBatchId++;
                foreach (var pnref in batchIds.Keys.Where(pnref => batchIds[pnref] == 0).ToList())
                {
                    batchIds[pnref] = lastBatchId;
                }
            }
        }

        private void Serve()
        {
            while (true)
            {
                var context = listener.GetContext();
                // Only the body is read and the X-VPS-REQUEST-ID header is ignored, so a resent
                // request gets a fresh answer. The Payflow Pro gateway instead treats a repeated
                // request id as a duplicate and returns the first answer.
                var request = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                string answer;
                lock (batchIds)
                {
                    answer = Answer(request);
                }

                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        }

        private string Answer(NameValueCollection request)
        {
            // USER, VENDOR, PARTNER and PWD are never read in this stub, so any login or none
            // passes, unlike the Payflow Pro gateway, which refuses a request whose login fails.
            string acct = request["ACCT"], origId = request["ORIGID"] ?? string.Empty;
            var ach = request["TENDER"] == "A";
            switch (request["TRXTYPE"])
            {
                case "S" when string.IsNullOrEmpty(acct) || !acct.All(char.IsDigit) || (ach && string.IsNullOrEmpty(request["ABA"])):
                    return "RESULT=23&RESPMSG=Invalid account number";
                case "S" when !ach && !(DateTime.TryParseExact(request["EXPDATE"], "MMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var month) && month.AddMonths(1) > DateTime.Today):
                    return "RESULT=24&RESPMSG=Invalid expiration date";
                case "S":
                    return Approve() + "&AUTHCODE=" + Random.Shared.Next(100000, 1000000);
                case "I" or "V" or "C" when !batchIds.ContainsKey(origId):
                    return "RESULT=19&RESPMSG=Original transaction ID not found";
                case "I":
                    return $"RESULT=0&RESPMSG=Approved&ORIGPNREF={origId}&BATCHID={batchIds[origId]}";
                case "V" when batchIds[origId] > 0:
                    return "RESULT=108&RESPMSG=Void error: the transaction is settled";
                case "V":
                    batchIds[origId] = -1;
                    return Approve();
                case "C":
                    return Approve();
                default:
                    return "RESULT=3&RESPMSG=Invalid transaction type";
            }
        }

        private string Approve()
        {
            var pnref = Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
            batchIds[pnref] = 0;
            return "RESULT=0&RESPMSG=Approved&PNREF=" + pnref;
        }
    }
}
