/*
 * Starts an online payment in two steps. The POST of EntryDetails validates the amount and stores
 * a generated PRN and the amount in session. NewPayment then reads them along with the session
 * login id, builds a '|'-separated request, encrypts it with the configured merchant key and
 * records the payment before showing the form view. encriptData returns the same encrypted text as
 * JSON, and GetIPAddress reports the server's own first address.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Digitalsign712.Models;
using com.toml.dp.util;

using SRVTextToImage;
using System.Drawing.Imaging;
using System.Net;

namespace Digitalsign712.Controllers
{
    public class PaymentController : Controller
    {
        
        DataAcess da = new DataAcess();
        PaymentSuccessModel objps = new PaymentSuccessModel();
        private string paymentMsg;


        #region Payment methods
        [HttpGet]
        public ActionResult EntryDetails()
        {
            return View();
        }

        [HttpPost]
        public ActionResult EntryDetails(FormCollection fc)
        {
            // A non-numeric value fails TryParse and leaves amt at 0, which the range check
            // rejects. Amounts from 1 to 1000 inclusive pass.
            int.TryParse(fc["txgt_Amount"], out int amt);
            if(amt>=1 && amt <= 1000)
            {
                Random random = new Random();
                // Random.Next excludes its upper bound, so the suffix runs from 100000 to 999998
                // and always has six digits.
                var rand = Convert.ToString(random.Next(100000, 999999));
                var day = DateTime.Now.Day.ToString("d2");
                var month = DateTime.Now.Month.ToString("d2");
                var year = DateTime.Now.ToString("yy");
                // The PRN is the two-digit year, month and day followed by the six-digit suffix,
                // twelve characters in all. Two requests on the same day can draw the same suffix.
                string prn = year + month + day + rand;
                Session["prn"] = prn;
                Session["prnamount"] = amt;
            }
            else
            {
                ViewBag.PaymentMessage = "Enter Amount Between 15 to 1000";
                return View();
            }          
            return RedirectToAction("NewPayment", "Payment");
        }



        [HttpGet]
        public ActionResult NewPayment()
        {
            // Without an amount in session the user is sent back to enter one. A missing loginid,
            // however, throws on the next line.
            if (Session["prnamount"] == null)
                return RedirectToAction("EntryDetails", "Payment");
            string logID = Session["loginid"].ToString();
            PaymentModel ag = new PaymentModel();
            string ln = System.Configuration.ConfigurationManager.AppSettings.Get("mercgIdVal");
            string successUrl = System.Configuration.ConfigurationManager.AppSettings.Get("successUrl");
            string failureUrl = System.Configuration.ConfigurationManager.AppSettings.Get("failureUrl");



            string merchIdVal = ln;
            string aggIdVal = "SBIEPAY";
            string pmtMode = "DOM";
            string pmtCountry = "IN";
            string pmtCurrency = "INR";
            string pmtAmount = Session["prnamount"].ToString();
            TempData["Amount"] = Session["prnamount"];
            string merTxnNMBRId = Session["prn"].ToString();
            string returnURL = successUrl;
            string errorURL = failureUrl;

            string payModes = "10";
            string payType = "20";
            string payCategory = "NB";
            string service = "ONLINE";
            string strOthDtls = "ONLINE";
            string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
            int keySize = 128;
            // Fourteen fields in fixed order, separated by '|': merchant id, mode, country,
            // currency, amount, pay modes, return URL, error URL, aggregator id, PRN, pay type,
            // category, service and other details.
            string encResult = AES128Bit.Encrypt(merchIdVal + "|" + pmtMode + "" + "|" + pmtCountry + "|" + pmtCurrency + "|" + pmtAmount + "|" + payModes + "|" + returnURL + "|" + errorURL + "" + "|" + aggIdVal + "|" + merTxnNMBRId + "|" + payType + "|" + payCategory + "|" + service + "|" + strOthDtls + "", key, keySize);


            ag.merchIdVal = ln;
            ag.EncryptTrans = encResult;
            // A payment row is inserted every time this page loads, before the user has submitted
            // anything to the gateway.
            da.InsertPaymentDetails(logID, Session["prn"].ToString(), Convert.ToInt32(Session["prnamount"]));
            return View(ag);
        }


        /// <summary>
        /// Builds the same encrypted request as NewPayment but without the session guard or the
        /// database insert, so missing session values throw.
        /// </summary>
        public ActionResult encriptData()
        {

            string ln = System.Configuration.ConfigurationManager.AppSettings.Get("mercgIdVal");
            string successUrl = System.Configuration.ConfigurationManager.AppSettings.Get("successUrl");
            string failureUrl = System.Configuration.ConfigurationManager.AppSettings.Get("failureUrl");



            string merchIdVal = ln;
            string aggIdVal = "SBIEPAY";
            string pmtMode = "DOM";
            string pmtCountry = "IN";
            string pmtCurrency = "INR";
            string pmtAmount = Session["prnamount"].ToString();
            string merTxnNMBRId = Session["prn"].ToString();
            string returnURL = successUrl;
            string errorURL = failureUrl;
            string payModes = "10";
            string payType = "20";
            string payCategory = "NB";
            string service = "ONLINE";
            string strOthDtls = "ONLINE";
            string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
            int keySize = 128;
            string encResult = AES128Bit.Encrypt(merchIdVal + "|" + pmtMode + "" + "|" + pmtCountry + "|" + pmtCurrency + "|" + pmtAmount + "|" + payModes + "|" + returnURL + "|" + errorURL + "" + "|" + aggIdVal + "|" + merTxnNMBRId + "|" + payType + "|" + payCategory + "|" + service + "|" + strOthDtls + "", key, keySize);

            return Json(encResult, JsonRequestBehavior.AllowGet);
        }


        public string GetIPAddress()
        {
            string strHostName = System.Net.Dns.GetHostName();
            var addresslist = System.Net.Dns.GetHostEntry(strHostName).AddressList[0];
            return addresslist.ToString();
        }

        #endregion // for Payment related action methods and functionality


    }
}
