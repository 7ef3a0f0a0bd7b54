// Stand-in for the bank's payment gateway (billing: nothing is ever paid here), mapped in Web.config as
// bankgateway.axd, where the setting bankGatewayUrl points. A payment request (EncryptTrans) is answered
// as the bank answers an unpaid one: a FAIL result, encrypted, posted back to the request's error URL.
// A double-verification query (encryptQuery) is answered FAIL for a PRN it was asked to pay, else
// "No Records Found", posted as encStatusData to the URL the query names. It never answers SUCCESS.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Text;
using System.Web;
using com.toml.dp.util;

namespace Digitalsign712
{
    public class BankGateway : IHttpHandler
    {
        private static readonly ConcurrentDictionary<string, string> requested = new ConcurrentDictionary<string, string>();

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string key = ConfigurationManager.AppSettings["merchantkey"];
            string payment = context.Request.Form["EncryptTrans"];
            string bankRef = DateTime.Now.Ticks.ToString();
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string refs = "|||||||||";
            string target, field, result, merchIdVal;
            if (payment != null)
            {
                string[] req = AES128Bit.Decrypt(payment, key, 128).Split('|');
                merchIdVal = req[0];
                requested[req[9]] = req[4];
                target = req[7];
                field = "encData";
                result = req[9] + "|" + bankRef + "|FAIL|" + req[4] + "|INR|NB|ONLINE|Transaction not paid|SBIN|" + bankRef + "|" + date + "|IN||" + merchIdVal + refs;
            }
            else
            {
                string[] query = AES128Bit.Decrypt(context.Request.Form["encryptQuery"], key, 128).Split('|');
                merchIdVal = query[1];
                string amount;
                string status = requested.TryGetValue(query[2], out amount) ? "FAIL" : "No Records Found";
                target = query[3];
                field = "encStatusData";
                result = bankRef + "|" + status + "|IN|INR|ONLINE|" + query[2] + "|" + (amount ?? "0") + "|" + status + "|SBIN|" + bankRef + "|" + date + "|NB|" + refs;
            }
            StringBuilder page = new StringBuilder("<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"");
            page.Append(HttpUtility.HtmlAttributeEncode(target)).Append("\">");
            page.Append("<input type=\"hidden\" name=\"" + field + "\" value=\"" + AES128Bit.Encrypt(result, key, 128) + "\"/>");
            page.Append("<input type=\"hidden\" name=\"Bank_Code\" value=\"SBIN\"/>");
            page.Append("<input type=\"hidden\" name=\"merchIdVal\" value=\"" + HttpUtility.HtmlAttributeEncode(merchIdVal) + "\"/>");
            page.Append("</form></body></html>");
            context.Response.ContentType = "text/html";
            context.Response.Write(page.ToString());
        }
    }
}
