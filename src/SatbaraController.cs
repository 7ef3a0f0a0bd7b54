/*
 * Runs the user-facing side of a land-record document service: it fetches signed 7/12 PDFs, lets
 * users verify and download them, records payment-gateway callbacks, and shows reports. A request
 * starts at the GET LiveSatBara action. It saves a generated PRN and the request's codes through
 * DataAcess, reads the row back, and copies it into Session keys such as loginid, distcode,
 * Tahsilcode, Villagecode, surveyno and pin through pin8. Later actions read those keys to build
 * DSP service requests, which retry while the returned bytes are too short, and to store results
 * through DataAcess. The three payment callbacks decrypt a pipe-separated gateway string, save it,
 * and overwrite Session prn, loginid and pin, which DownloadSatbara, verifyPayment, Report,
 * ReceiptbyPRN and SearchPRN then rely on. ViewDoc1 reads a PDF from a network share inside a
 * ImpersonateUser / UndoImpersonation pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using Digitalsign712.Models;
using com.toml.dp.util;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Digitalsign712.DSPService;

using Digitalsign712.SMSService;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using PagedList;
using ESarita_Project.Models;
using System.Drawing;
using System.Drawing.Imaging;
using SRVTextToImage;

namespace Digitalsign712.Controllers
{
    public class SatbaraController : Controller
    {
        /// <summary>
        /// Logon type and provider values that ImpersonateUser hands to LogonUserA; the API
        /// receives these numbers as written, whatever the constant names suggest.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 9;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Set by ImpersonateUser and reverted by UndoImpersonation. It is an instance field, so
        /// both calls must run on the same controller instance, and UndoImpersonation may run only
        /// after ImpersonateUser returned true, because otherwise this is null.
        /// </summary>
        WindowsImpersonationContext impersonationContext;


        /// <summary>
        /// Returns nonzero on success and writes the logon token into phToken. The caller must
        /// close that token with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll")]

        public static extern int LogonUserA(String lpszUserName,

        String lpszDomain,

        String lpszPassword,

        int dwLogonType,

        int dwLogonProvider,

        ref IntPtr phToken);

        /// <summary>
        /// Copies hToken at the given impersonation level into hNewToken and returns nonzero on
        /// success. ImpersonateUser passes level 2.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]

        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        /// <summary>
        /// Drops any impersonation already on the calling thread, so a new logon starts from the
        /// process identity.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]

        public static extern bool RevertToSelf();

        /// <summary>
        /// Releases the native token handles that LogonUserA and DuplicateToken open.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]

        public static extern bool CloseHandle(IntPtr handle);

        Service1 sws = new Service1();
        List<PinModel> pin = new List<PinModel>();
        /// <summary>
        /// The data-access object through which the actions read and write the database (user
        /// details, signed bytes, status logs, payments, history).
        /// </summary>
        DataAcess da = new DataAcess();
        userNameModel user = new userNameModel();
        /// <summary>
        /// Filled field by field by the three payment callbacks and then passed whole to DataAcess.
        /// Its contents last only as long as this controller instance.
        /// </summary>
        PaymentSuccessModel objps = new PaymentSuccessModel();

        [HttpGet]
        public ActionResult LiveSatBara()
        {
            // The PRN is the two-digit year, the two-digit month and the two-digit day, followed
            // by the random number. Next(100000, 999999) yields 100000 to 999998, so the suffix is
            // always six digits and the PRN always 12 characters, for example the six date digits
            // followed by 482913.
            string GenNum = Convert.ToString(new Random().Next(100000, 999999));
            string day = (DateTime.Now.Day).ToString("d2");
            string month =  (DateTime.Now.Month).ToString("d2");
            string prn = DateTime.Now.ToString("yy")+ month + day + GenNum;

            string distcode      = Request.QueryString["dcode"];
            string tahsilcode    = Request.QueryString["tcode"];
            // Convert.ToInt64 removes leading zeros ("00123" becomes "123") and turns a missing
            // ccode into "0". Non-numeric input throws here, before any try block, so the request
            // fails without a status row being logged.
            string villagecode   = Convert.ToInt64(Request.QueryString["ccode"]).ToString();
            string survey        = Request.QueryString["survey"];
            string doctype       = Request.QueryString["doctype"];
            string mob           = Request.QueryString["mob"];
            string pin    = Request.QueryString["pin"];
            string pin1            = Request.QueryString["pin1"];
            string pin2            = Request.QueryString["pin2"];
            string pin3            = Request.QueryString["pin3"];
            string pin4           = Request.QueryString["pin4"];
            string pin5           = Request.QueryString["pin5"];
            string pin6           = Request.QueryString["pin6"];
            string pin7           = Request.QueryString["pin7"];
            string pin8           = Request.QueryString["pin8"];

            // The row is written under the new PRN and immediately read back by that PRN. The
            // session is then filled from the stored values, not from the raw query string.
            LrDrowpdownModel user = new LrDrowpdownModel();
            da.Insertintouser_details(prn, distcode, tahsilcode, villagecode, survey, doctype, mob, pin, pin1, pin2, pin3, pin4, pin5, pin6, pin7, pin8, user);
            LrDrowpdownModel user_name = da.getuserIdValue(prn);
            ViewData["loginid"] = Session["loginid"] = user_name.userid;
            Session["distcode"] = user_name.distcode;
            Session["Tahsilcode"] = user_name.Tahsilcode;
            Session["Villagecode"] = user_name.Villagecode;

            Session["surveyno"] = user_name.surveyno;
            Session["pin"] = user_name.pin;
            Session["pin1"] = user_name.pin1;
            Session["pin2"] = user_name.pin2;
            Session["pin3"] = user_name.pin3;
            Session["pin4"] = user_name.pin4;
            Session["pin5"] = user_name.pin5;
            Session["pin6"] = user_name.pin6;
            Session["pin7"] = user_name.pin7;
            Session["pin8"] = user_name.pin8;


            // The login check runs after the session keys have already been overwritten. An empty
            // or missing user id sends the caller to Login without calling the service.
            if (Convert.ToString(Session["loginid"]) == "" || Session["loginid"] == null)
            {
                return RedirectToAction("Login", "Login");
            }

            // The client address is taken from the X-Forwarded-For header when present, else from
            // REMOTE_ADDR. It is stored in Session because every status row below records it.
            Session["ClientIP"] = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (Session["ClientIP"] == null)
            {
                Session["ClientIP"] = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            DropDownModule values = new DropDownModule();
            values.distcode = Convert.ToInt32(Session["distcode"]);
            values.Tahsilcode = Convert.ToInt32(Session["Tahsilcode"]);
            values.VilID = Convert.ToInt64(Session["Villagecode"]);
            values.selected_surveyno = Convert.ToString(Session["surveyno"]);

            string errmsg = "";


            try
            {
                // Fixed region and document type recorded with each status row written by
                // insertSuccessfailDownloadStatus.
                values.region_code = "0";
                values.docType = "712-M";

                DspServiceClient objCDac = new DspServiceClient();
                DspRequestBySurvey req = new DspRequestBySurvey();

                // Each Session key is converted with ToString. A key missing from the session
                // throws NullReferenceException, which the catch below logs as a failure.
                req.district_code = Session["distcode"].ToString();
                req.taluka_code = Session["Tahsilcode"].ToString();
                req.ccode = Session["Villagecode"].ToString();
                req.pin = Session["pin"].ToString();
                req.pin1 = Session["pin1"].ToString();
                req.pin2 = Session["pin2"].ToString();
                req.pin3 = Session["pin3"].ToString();
                req.pin4 = Session["pin4"].ToString();
                req.pin5 = Session["pin5"].ToString();
                req.pin6 = Session["pin6"].ToString();
                req.pin7 = Session["pin7"].ToString();
                req.pin8 = Session["pin8"].ToString();
                
                Int32 i;
                // Up to six calls (i = 0 through 5). The loop stops at the first response that is
                // long enough, or at the first response whose ASCII text is exactly "Incomplete",
                // which means the record is not available. Each short response is logged and
                // retried.
                for (i = 0; i <= 5; i++)
                {
                    byte[] outbytes = objCDac.GetDspBySurveyNumber(req).dsp_data;
                    string signedpdfbytes = Convert.ToBase64String(outbytes);
                    // The whole response is decoded as ASCII even when it is a PDF. The text is
                    // only compared with "Incomplete" and, in the short branch, logged.
                    errmsg = Encoding.ASCII.GetString(outbytes);
                    if (errmsg != "Incomplete")
                    {
                        // A Base64 string of n bytes has 4 × ceil(n/3) characters, so more than
                        // 2000 characters means at least 1501 raw bytes. A 1500-byte reply gives
                        // exactly 2000 and counts as a failure.
                        if (signedpdfbytes.Length > 2000)
                        {
                            // The signed document is stored as Base64 under the login id, and then
                            // a SUCCESS status is logged. The codes are zeroed only on this local
                            // model.
                            da.update_satbara_signedbyte(Session["loginid"].ToString(),signedpdfbytes);
                            da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "SUCCESS");
                            values.distcode = 0;
                            values.Tahsilcode = 0;
                            values.VilID = 0;
                            break;
                        }
                        else
                        {
                            errmsg = Encoding.ASCII.GetString(outbytes);
                            da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "Fail Service Result=" + errmsg);
                            TempData["TotalOnlineUsers"] = Convert.ToString(HttpContext.Application["TotalOnlineUsers"]);

                            // Attempts 0 to 4 continue silently. Only the sixth short response
                            // sets the retry message shown by the view.
                            if (i < 5)
                            {
                                continue;
                            }
                            else
                            {
                                TempData["Message"] = " पुन्हा प्रयत्न करा/Please try again.";
                                ViewData["Message"] = " पुन्हा प्रयत्न करा/Please try again.";
                                break;
                            }
                            
                        }
                    }
                    else
                    {
                        TempData["Message"] = " हा सातबारा उपलब्ध नाही. /This satabara not available.";
                        ViewData["Message"] = " हा सातबारा उपलब्ध नाही. /This satabara not available.";
                        break;
                    }
                } 

            }
            catch (Exception ex1)
            {
                // Any exception, including a service fault, ends the loop at once. The message is
                // kept in Session["bytemsg"] and logged with a "Fail," prefix before the view is
                // returned.
                Session["bytemsg"] = ex1.Message;
                da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "Fail,"+ ex1.Message);
                ViewData["Message"] = " पुन्हा प्रयत्न करा/Please try again.";
                return View();
            }
            return View();
        }


        [HttpGet]
        public ActionResult MDownloadSatbara()
        {

            return View();
        }

        [HttpGet]
        public FileStreamResult MoDownloadSatbara()
        {
            // Loads the stored Base64 for a fixed key and streams it decoded as a PDF. Invalid
            // Base64 throws FormatException here.
            string PdfBytearr = da.getsatbaradownloadFilebyte("200808839369");
            byte[] x = System.Convert.FromBase64String(PdfBytearr);

            // ServicePointManager settings apply to the whole AppDomain. Set here, after the
            // database read, they affect only later outgoing HTTP(S) connections made by any
            // request.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);
            ServicePointManager.Expect100Continue = false;


            return new FileStreamResult(new MemoryStream(x), "application/pdf");
        }


        public ActionResult LiveSatBaraSign()
        {
            return View();
        }
        [HttpPost]
        public ActionResult GetPRN()
        {
            try
            {
                // Returns the PRN list for the logged-in user as JSON. A missing loginid throws,
                // and the user is redirected to the LogIn Error page.
                List<PRNModel> li = da.getPRN(Session["loginid"].ToString());

                return Json(li, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpPost]
        public ActionResult totalPRNAmount()
        {
            try
            {
                // The total is sent as a string formatted with the server's current culture.
                decimal amount = da.totalPRNAmount(Session["loginid"].ToString());

                string a1 = amount.ToString();
                return Json(a1, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpPost]
        public ActionResult savevalue(DropDownModule values)
        {

            try
            {
                // Stores the posted selection for the POST LiveSatBara action and ViewDoc1, both
                // of which read Session["Values"] back.
                Session["Values"] = values;
                string a1 = "";
                string Schema = da.getTahsilSchema(values.Tahsilcode.ToString(), values.distcode.ToString());
                // Session["pin"] holds a string after GET LiveSatBara but an LrDrowpdownModel
                // after a payment callback. With "as", a string gives null, so a model is built
                // from the session survey number and the pin string instead.
                LrDrowpdownModel pins = Session["pin"] as LrDrowpdownModel ?? new LrDrowpdownModel { pincase = Convert.ToString(Session["surveyno"]), pin = Convert.ToString(Session["pin"]) };
                List<LrDrowpdownModel> li1 = new List<LrDrowpdownModel> { pins };
                foreach (LrDrowpdownModel pin_data in li1)
                {
                    // getSignDate is called only when the stored survey number equals the posted
                    // selected_surveyno. Otherwise the JSON result is an empty string.
                    if (pin_data.pincase == values.selected_surveyno)
                    {
                        a1 = da.getSignDate(pin_data, values).ToString();
                    }
                }
                return Json(a1, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpPost]
        public ActionResult saveverificationno(string verificationno)
        {

            try
            {
                // Kept for VerifyDoc, which reads it from the session. The JSON value 1 is
                // returned whenever the assignment succeeds.
                Session["verificationno"] = verificationno;
                return Json(1, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpGet]
        public ActionResult DownloadSingle()
        {
            // Returns one fixed file from a local folder under the name 1.pdf, sent with a
            // text/plain content type.
            string completePath = @"D:\DSP\MAHARASHTRA\वर्धा\हिंगणघाट\फुकटा\7_12\";
            return File(completePath + "1.pdf", "text/plain", "1.pdf");
        }

        [HttpPost]
        public ActionResult LiveSatBara(FormCollection fc)
        {
            // savevalue must have run earlier in this session. Otherwise the cast yields null and
            // the next line throws before the try block, so no status row is written.
            DropDownModule values = (DropDownModule)Session["Values"];

            // The posted selection's codes and survey number are replaced by the ones GET
            // LiveSatBara stored, so the session values take precedence.
            values.distcode = Convert.ToInt32(Session["distcode"]);
            values.Tahsilcode = Convert.ToInt32(Session["Tahsilcode"]);
            values.VilID = Convert.ToInt64(Session["Villagecode"]);
            values.selected_surveyno = Convert.ToString(Session["surveyno"]);

            string errmsg = "";


            try
            {
                values.region_code = "0";
                values.docType = "712-M";

                DspServiceClient objCDac = new DspServiceClient();
                DspRequestBySurvey req = new DspRequestBySurvey();

                req.district_code = Session["distcode"].ToString();
                req.taluka_code = Session["Tahsilcode"].ToString();
                req.ccode = Session["Villagecode"].ToString();
                req.pin = Session["pin"].ToString();
                req.pin1 = Session["pin1"].ToString();
                req.pin2 = Session["pin2"].ToString();
                req.pin3 = Session["pin3"].ToString();
                req.pin4 = Session["pin4"].ToString();
                req.pin5 = Session["pin5"].ToString();
                req.pin6 = Session["pin6"].ToString();
                req.pin7 = Session["pin7"].ToString();
                req.pin8 = Session["pin8"].ToString();

                Int32 i = 0;
                // Runs at most six times (i = 0 to 5). Unlike the GET action there is no
                // "Incomplete" check, so every short response is logged and retried, and the retry
                // message stays set if all six attempts fail.
                do              
                {
                    byte[] outbytes = objCDac.GetDspBySurveyNumber(req).dsp_data;
                    string signedpdfbytes = Convert.ToBase64String(outbytes);

                    if (signedpdfbytes.Length > 2000)
                    {
                        // On success the signed bytes are stored first, then the deface record
                        // (which also receives the bytes), the download history and the SUCCESS
                        // status, in that order, before the loop exits.
                        da.update_satbara_signedbyte(Session["loginid"].ToString(), signedpdfbytes);

                        da.insertDefaceDetails_new(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), signedpdfbytes);


                        da.insertDownloadHistory(values, Session["ClientIP"].ToString(), Session["loginid"].ToString());
                        da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "SUCCESS");

                        values.distcode = 0;
                        values.Tahsilcode = 0;
                        values.VilID = 0;
                        break;
                    }
                    else
                    {
                        errmsg = Encoding.ASCII.GetString(outbytes);
                        da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "Fail Service Result=" + errmsg);
                        TempData["Message"] = " पुन्हा प्रयत्न करा/Please try again.";
                        ViewData["Message"] = " पुन्हा प्रयत्न करा/Please try again.";
                        TempData["TotalOnlineUsers"] = Convert.ToString(HttpContext.Application["TotalOnlineUsers"]);
                    }
                    i = i + 1;
                } while (i <= 5) ;
            }
            catch (Exception ex1)
            {
                Session["bytemsg"] = ex1.Message;
                da.insertSuccessfailDownloadStatus(values, "", Session["ClientIP"].ToString(), Session["loginid"].ToString(), "Fail,"+ ex1.Message);
                // An exception logs the failure and redirects to the GET LiveSatBara action
                // instead of rendering this view.
                return RedirectToAction("LiveSatBara", "Satbara");
            }
            return View();
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors at
        /// all.
        /// </summary>
        private bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        [HttpGet]
        public ActionResult Download(Int64 sno, string Village_name, string documentno)
        {
            // The stored Base64 is looked up by sno and the session login id. Invalid Base64
            // throws here, because this action has no try block.
            string PdfBytearr = da.getRedownloadFilebyte(sno, Convert.ToString(Session["loginid"]));
            byte[] outbytes = System.Convert.FromBase64String(PdfBytearr);
            MemoryStream ms = new MemoryStream(outbytes);
            // The bytes are read as text only to test for the "%PDF" header. That header is ASCII,
            // so the reader's default decoding does not affect the test.
            StreamReader reader = new StreamReader(ms);
            string text = reader.ReadToEnd();
            if (text.StartsWith("%PDF"))
            {
                // The PDF is written straight to the response with an attachment filename made
                // from the village name and document number. EmptyResult is returned because the
                // body is already written.
                Response.Clear(); string filename = Village_name + "_" + documentno + "_" + "Satbara.pdf";
                Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                Response.AddHeader("content-length", outbytes.Length.ToString());
                Response.ContentType = "application/pdf";
                Response.Buffer = true;
                Response.BinaryWrite(outbytes);
                return new EmptyResult();
            }

            // Content that is not a PDF returns JSON 0 instead of a file.
            return Json(0,JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult test()
        {

            return Json(0, JsonRequestBehavior.AllowGet);
        }

        public ActionResult VerifyDoc(LrDrowpdownModel village)
        {
            string errmsg = "";
            try
            {
                // Only a verification number of exactly 16 characters after trimming is processed.
                // Any other length skips the lookup and returns JSON with an empty message. A
                // missing session value throws and redirects.
                if ((Session["verificationno"].ToString().Trim()).Length == 16)
                {
                    string districtcode = string.Empty;
                    string taluka_code = string.Empty;
                    // The first four characters hold two digits of district and two of taluka.
                    // Int32 parsing drops leading zeros: "0507…" gives district "5" and taluka
                    // "7", which selects the tahsil schema. Non-digits throw FormatException and
                    // redirect.
                    string strtransactionNo = (Session["verificationno"].ToString().Trim()).Substring(0, 4);
                    districtcode = Convert.ToInt32(strtransactionNo.Substring(0, 2)).ToString();
                    taluka_code = Convert.ToInt32(strtransactionNo.Substring(2, 2)).ToString();

                    string Schema = da.getTahsilSchema(taluka_code.Trim(), districtcode.Trim());
                    string PdfBytearr = da.getVerificationFileByteArr(districtcode, Schema, Session["verificationno"].ToString());

                    byte[] outbytes = System.Convert.FromBase64String(PdfBytearr);
                    PdfWaterMark objPdf = new PdfWaterMark();
                    // Page numbers are added before the PDF header check, so the check applies to
                    // the output of AddPageNumbersForHistory.
                    outbytes = objPdf.AddPageNumbersForHistory(outbytes);
                    MemoryStream ms = new MemoryStream(outbytes);
                    StreamReader reader = new StreamReader(ms);
                    string text = reader.ReadToEnd();
                    if (text.StartsWith("%PDF"))
                    {
                        Response.Clear(); string filename = "Verify_7_12.pdf";
                        Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                        Response.AddHeader("content-length", outbytes.Length.ToString());
                        Response.ContentType = "application/pdf";
                        Response.Buffer = true;
                        Response.BinaryWrite(outbytes);
                        return new EmptyResult();
                    }
                    else
                    {
                        // A reply that is not a PDF is decoded as UTF-16 and passed through
                        // TempData to the page the user is redirected to.
                        errmsg = Encoding.Unicode.GetString(outbytes);
                        TempData["Message"] = errmsg;
                        return RedirectToAction("LiveSatBara", "Satbara");
                    }
                }
            }
            catch (Exception ex1)
            {
                Session["bytemsg"] = ex1.Message;
                return RedirectToAction("LiveSatBara", "Satbara");
            }
            return Json(errmsg, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns a new array with a followed by b. For example, 3 bytes and 2 bytes give 5 bytes,
        /// with b starting at index 3. Null arguments throw.
        /// </summary>
        private Byte[] Combine(Byte[] a, Byte[] b)
        {
            Byte[] c = new Byte[a.Length + b.Length];
            System.Buffer.BlockCopy(a, 0, c, 0, a.Length);
            System.Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
            return c;
        }

        [HttpGet]
        public ActionResult ViewDoc1(string id)
        {
            // Requires Session["Values"] from savevalue. The share account name and password come
            // from the appSettings keys shareUser and sharePassword.
            DropDownModule values = (DropDownModule)Session["Values"];

            if (ImpersonateUser(ConfigurationManager.AppSettings.Get("shareUser"), "203.0.113.10", ConfigurationManager.AppSettings.Get("sharePassword")))
            {
                try
                {
                    string folder = "\\\\203.0.113.10\\cifs-04\\DSP\\MAHARASHTRA\\";
                    // The share path is built as district, tahsil and village names, then the 7_12
                    // folder, then the survey number with "/" replaced by "#". For example, survey
                    // "12/3" is read from "12#3.pdf".
                    string filepath = folder + values.distname + "\\" + values.Tahsilname + "\\" + values.VillageName + "\\7_12\\" + (values.selected_surveyno).Replace("/", "#") + ".pdf";

                    string mimeType = "application/pdf";
                    // GetFullPath resolves segments such as "..". If a name moves the path outside
                    // the share root, the prefix test fails and the plain view is returned without
                    // reading the file.
                    if (!Path.GetFullPath(filepath).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                        return View();
                    byte[] btPdfAsByteArray = System.IO.File.ReadAllBytes(filepath);
                    return new FileContentResult(btPdfAsByteArray, mimeType);
                }
                finally
                {
                    // The finally block reverts impersonation on every exit from the try block,
                    // including returns and exceptions from ReadAllBytes. It is reached only when
                    // ImpersonateUser succeeded.
                    UndoImpersonation();
                }
            }
            else
            {
                return View();
            }



        }


        [HttpGet]
        public FileResult GetCaptchaImage()
        {
            CaptchaRandomImage CI = new CaptchaRandomImage();
            // A five-character random string is stored in the session before the image is drawn,
            // so CaptchaValidation can compare against it. A new image replaces the previous text.
            Session["CaptchaImageText"] = CI.GetRandomString(5);
            TempData["captchatext"] = Session["CaptchaImageText"].ToString();
            // Draws the text on a 300 × 75 image, maroon on white.
            CI.GenerateImage(Session["CaptchaImageText"].ToString(), 300, 75, Color.Maroon, Color.White);

            MemoryStream mm = new MemoryStream();
            CI.Image.Save(mm, ImageFormat.Png);
            CI.Image.Dispose();
            // The stream is rewound after saving, so FileStreamResult sends the PNG from its first
            // byte. The bitmap is disposed once it has been copied into the stream.
            mm.Seek(0, SeekOrigin.Begin);

            return new FileStreamResult(mm, "image/png");
        }

        [HttpPost]
        public JsonResult CaptchaValidation(string Usercaptcha)
        {
            String result;
            // An exact, case-sensitive comparison that returns "t" or "f". If no captcha image was
            // requested in this session, the stored value is null and ToString throws.
            if (Session["CaptchaImageText"].ToString() == Usercaptcha)
            {
                result = "t";
            }
            else
            {

                result = "f";
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult Verify712()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Verify712(FormCollection form)
        {
            // The form field name is read as spelled. A missing field throws before the try block.
            string sr = form["verificaionno"].ToString();
            string errmsg = "";
            try
            {
               
                // The same 16-character rule and the same two-digit district and taluka split as
                // VerifyDoc decide the tahsil schema.
                if (sr.Trim().Length == 16)
                {
                    string PdfBytearr;

                    string districtcode = string.Empty;
                    string taluka_code = string.Empty;
                    string strtransactionNo = (sr.Trim()).Substring(0, 4);
                    districtcode = Convert.ToInt32(strtransactionNo.Substring(0, 2)).ToString();
                    taluka_code = Convert.ToInt32(strtransactionNo.Substring(2, 2)).ToString();

                    string Schema = da.getTahsilSchema(taluka_code.Trim(), districtcode.Trim());
                    PdfBytearr = da.getVerificationFileByteArr(districtcode, Schema, sr);
                    // Only an empty string from the database lookup triggers the DSP call by
                    // unique ID. A null would go to FromBase64String, throw, and be caught below.
                    if (PdfBytearr == "")
                    {
                        DspServiceClient objCDac = new DspServiceClient();
                        DspRequestByUniqueID reqid = new DspRequestByUniqueID();
                        reqid.uniqueID = sr;
                        byte[] outbytes1 = objCDac.GetDspByUniqueID(reqid).dsp_data;
                        PdfWaterMark objPdf = new PdfWaterMark();

                        // The service reply gets page numbers added before the PDF check, the same
                        // as the stored copy in the other branch.
                        outbytes1 = objPdf.AddPageNumbersForHistory(outbytes1);
                        MemoryStream ms1 = new MemoryStream(outbytes1);
                        StreamReader reader1 = new StreamReader(ms1);
                        string text = reader1.ReadToEnd();
                        if (text.StartsWith("%PDF"))
                        {
                            Response.Clear(); string filename = "Verify_7_12.pdf";
                            Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                            Response.AddHeader("content-length", outbytes1.Length.ToString());
                            Response.ContentType = "application/pdf";
                            Response.Buffer = true;
                            Response.BinaryWrite(outbytes1);
                            return new EmptyResult();
                        }
                        else
                        {
                            errmsg = Encoding.Unicode.GetString(outbytes1);
                            // "Error1" marks a failure in the DSP service branch and "Error2" a
                            // failure in the stored-copy branch. In both cases the decoded text is
                            // kept only in errmsg.
                            TempData["Message"] = "Error1";
                            return RedirectToAction("LiveSatBara", "Satbara");
                        }
                    }
                    else
                    {
                        byte[] outbytes = System.Convert.FromBase64String(PdfBytearr);
                        PdfWaterMark objPdf = new PdfWaterMark();
                        outbytes = objPdf.AddPageNumbersForHistory(outbytes);
                        MemoryStream ms = new MemoryStream(outbytes);
                        StreamReader reader = new StreamReader(ms);
                        string text = reader.ReadToEnd();
                        if (text.StartsWith("%PDF"))
                        {
                            Response.Clear(); string filename = "Verify_7_12.pdf";
                            Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                            Response.AddHeader("content-length", outbytes.Length.ToString());
                            Response.ContentType = "application/pdf";
                            Response.Buffer = true;
                            Response.BinaryWrite(outbytes);
                            return new EmptyResult();
                        }
                        else
                        {
                            errmsg = Encoding.Unicode.GetString(outbytes);
                            TempData["Message"] = "Error2";
                            return RedirectToAction("LiveSatBara", "Satbara");
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // The exception message goes both to the session and to TempData, so the page the
                // user is redirected to can show it.
                Session["bytemsg"] = ex1.Message;
                TempData["Message"] = ex1.Message;
                return RedirectToAction("LiveSatBara", "Satbara");
            }
            return Json(errmsg, JsonRequestBehavior.AllowGet);
        }


        #region==================Total Satbara======================
        [HttpGet]
        public ActionResult satbaracount()
        {
            return View();
        }
        #endregion=================================================


        public ActionResult PaymentSuccessful(FormCollection form)
        {
            try
            {

                // Receives the gateway's encData, Bank_Code and merchIdVal form fields. The
                // numbered addLog calls (1 to 16) mark progress, so the last logged number shows
                // where processing stopped.
                string id = Convert.ToString(form["encData"]);
                string bankCode = Convert.ToString(form["Bank_Code"]);
                string merchIdVal = Convert.ToString(form["merchIdVal"]);
                sbivalue sbivalue = new sbivalue();
                sbivalue.encData = id;
                da.addLog("In payment succesful",id,"1");
                sbivalue.Bank_Code = bankCode;
                da.addLog("In payment succesful", id, "2");
                sbivalue.merchIdVal = merchIdVal;
                da.addLog("In payment succesful", merchIdVal, "3");


                string merchantKey = ConfigurationManager.AppSettings.Get("merchantkey");
                da.addLog("In payment succesful", "", "4");
                int blockSize = 128;

                string JVal = id;
                StringWriter myWriter = new StringWriter();
                // The encrypted value is HTML-decoded first, and the decoded text is what
                // AES128Bit.Decrypt receives, together with the merchant key from appSettings and
                // a 128 block size.
                HttpUtility.HtmlDecode(JVal, myWriter);

                string DecryptTrans = myWriter.ToString();
                JVal.Replace("+", " ");

                string decryptValue = AES128Bit.Decrypt(DecryptTrans, merchantKey, blockSize);
                da.addLog("In payment succesful", decryptValue, "5");

                // The decrypted text is split on '|' and each field trimmed. This layout needs at
                // least 23 fields (indexes 0 to 22). Fewer fields throw IndexOutOfRangeException,
                // and the empty catch returns the view without TempData.
                string[] UPPResponseFinalVal = decryptValue.Split('|');
                for (int i = 0; i < UPPResponseFinalVal.Length; i++)
                {
                    UPPResponseFinalVal[i] = UPPResponseFinalVal[i].Trim();
                }
                da.addLog("In payment succesful", decryptValue, "6");
                objps.ipserver = GetIPAddress();
                objps.atrn = UPPResponseFinalVal[1];
                objps.status = UPPResponseFinalVal[2];
                da.addLog("In payment succesful", objps.status, "7");
                objps.amounttobepaid = Convert.ToDouble(UPPResponseFinalVal[3]);
                objps.currency = UPPResponseFinalVal[4];
                objps.paymode = UPPResponseFinalVal[5];
                objps.otherdetails = UPPResponseFinalVal[6];
                // In this layout, index 0 is the merchant order number, which is treated as the
                // PRN, and index 1 is the gateway transaction reference.
                objps.merchandorderno = UPPResponseFinalVal[0];
                da.addLog("In payment succesful", objps.merchandorderno, "8");
                objps.statusdescription = UPPResponseFinalVal[7];
                objps.bankcode = UPPResponseFinalVal[8];
                objps.bankreferencenumber = UPPResponseFinalVal[9];
                da.addLog("In payment succesful", objps.bankreferencenumber, "9");
                objps.transactiondate = UPPResponseFinalVal[10];
                objps.country = UPPResponseFinalVal[11];
                objps.cin = UPPResponseFinalVal[12];
                objps.merchidval = UPPResponseFinalVal[13];
                da.addLog("In payment succesful", objps.merchidval, "10");
                objps.ref1 = UPPResponseFinalVal[14];
                objps.ref2 = UPPResponseFinalVal[15];
                objps.ref3 = UPPResponseFinalVal[16];
                objps.ref4 = UPPResponseFinalVal[17];
                objps.ref5 = UPPResponseFinalVal[18];
                da.addLog("In payment succesful", objps.ref5, "11");
                objps.ref6 = UPPResponseFinalVal[19];
                objps.ref7 = UPPResponseFinalVal[20];
                objps.ref8 = UPPResponseFinalVal[21];
                objps.ref9 = UPPResponseFinalVal[22];
                // The login record is found by order number. Session prn, loginid and pin are then
                // replaced, and pin now holds the whole LrDrowpdownModel that DownloadSatbara
                // later casts.
                LrDrowpdownModel user = da.getLoginid(objps.merchandorderno);

                Session["prn"] = objps.merchandorderno;
                da.addLog("In payment succesful", Session["prn"].ToString(), "12");
                Session["loginid"] = user.loginid.ToString();
                da.addLog("In payment succesful", Session["loginid"].ToString(), "13");
                Session["pin"] = user;

                objps.encryptdata = id;
                da.addLog("In payment succesful", objps.encryptdata, "14");
                // The response is saved before prn_no and message are assigned on objps.
                da.InsertIntoPaymentResponse(objps);
                objps.prn_no = objps.merchandorderno;
                da.addLog("In payment succesful", objps.prn_no, "15");
                // The page count is the paid amount divided by 20 as a double: an amount of 60
                // gives "Total Pages-3", and 50 gives "Total Pages-2.5".
                objps.message = "Received Payment of Rs." + objps.amounttobepaid + " for DHC. Total Pages-" + objps.amounttobepaid / 20 + ". PRN No:" + objps.merchandorderno + ". Do not share the PRN with anyone apart from SRO. Example Records Office.";
                da.addLog("In payment succesful", objps.message, "16");
                // The success page receives atrn (index 1) under the key bankreferencenumber,
                // together with the PRN as Transactionnumber.
                TempData["bankreferencenumber"] = objps.atrn;
                TempData["Transactionnumber"] = objps.merchandorderno;
            }
            catch (Exception ex)
            {
            }
            return View();
        }

        public ActionResult PaymentFail(FormCollection form)
        {
            da.addLog("in Controller before try", "payment fail", "");
            try
            {
                da.addLog("in Controller after try", "payment fail", "");
                // Uses the same decryption and the same 23-field layout as PaymentSuccessful, but
                // saves through InsertIntoPaymentFail. The TempData key carries field 9 here.
                string id = Convert.ToString(form["encData"]);
                string bankCode = Convert.ToString(form["Bank_Code"]);
                string merchIdVal = Convert.ToString(form["merchIdVal"]);
                


                string merchantKey = ConfigurationManager.AppSettings.Get("merchantkey");
                int blockSize = 128;
                da.addLog("in Controller before encoding", "payment fail", "");
                string JVal = id;
                StringWriter myWriter = new StringWriter();
                HttpUtility.HtmlDecode(JVal, myWriter);

                string DecryptTrans = myWriter.ToString();
                JVal.Replace("+", " ");

                string decryptValue = AES128Bit.Decrypt(DecryptTrans, merchantKey, blockSize);

                string[] UPPResponseFinalVal = decryptValue.Split('|');
                for (int i = 0; i < UPPResponseFinalVal.Length; i++)
                {
                    UPPResponseFinalVal[i] = UPPResponseFinalVal[i].Trim();
                }
                da.addLog("in Controller after encoding", "payment fail", "");
                objps.ipserver = GetIPAddress();
                objps.atrn = UPPResponseFinalVal[1];
                objps.status = UPPResponseFinalVal[2];
                objps.amounttobepaid = Convert.ToDouble(UPPResponseFinalVal[3]);
                objps.currency = UPPResponseFinalVal[4];
                objps.paymode = UPPResponseFinalVal[5];
                objps.otherdetails = UPPResponseFinalVal[6];
                objps.merchandorderno = UPPResponseFinalVal[0];
                objps.statusdescription = UPPResponseFinalVal[7];
                objps.bankcode = UPPResponseFinalVal[8];
                objps.bankreferencenumber = UPPResponseFinalVal[9];
                objps.transactiondate = UPPResponseFinalVal[10];
                objps.country = UPPResponseFinalVal[11];
                objps.cin = UPPResponseFinalVal[12];
                objps.merchidval = UPPResponseFinalVal[13];
                objps.ref1 = UPPResponseFinalVal[14];
                objps.ref2 = UPPResponseFinalVal[15];
                objps.ref3 = UPPResponseFinalVal[16];
                objps.ref4 = UPPResponseFinalVal[17];
                objps.ref5 = UPPResponseFinalVal[18];
                objps.ref6 = UPPResponseFinalVal[19];
                objps.ref7 = UPPResponseFinalVal[20];
                objps.ref8 = UPPResponseFinalVal[21];
                objps.ref9 = UPPResponseFinalVal[22];

                LrDrowpdownModel user = da.getLoginid(objps.merchandorderno);

                Session["prn"] = objps.merchandorderno;
                Session["loginid"] = user.loginid.ToString();
                // The session is switched to the paying user even on failure, so later actions run
                // under this login id and PRN.
                Session["pin"] = user;

                objps.encryptdata = Request.Form["encData"];

                da.InsertIntoPaymentFail(objps);
                TempData["bankreferencenumber"] = objps.bankreferencenumber;

            }
            catch(Exception ex1)
            {
                // Every exception is logged only as the marker "exception", without its message,
                // and the view is still returned.
                da.addLog("in Controller", "", "exception");
            }
            return View();
        }

        public ActionResult Successful_fail_response(FormCollection Form)
        {
            try
            {

                // The status callback uses its own field order: 0 transaction reference, 1 status,
                // 2 country, 3 currency, 5 order number (also stored as receipt number), 6 amount,
                // 11 pay mode, and 13 to 21 ref1 to ref9. At least 22 fields are required.
                string UPPRes = Request.Form["encStatusData"];

                string merchantKey = ConfigurationManager.AppSettings.Get("merchantkey");
                int blockSize = 128;
                StringWriter myWriter = new StringWriter();

                HttpUtility.HtmlDecode(UPPRes, myWriter);

                string DecryptTrans = myWriter.ToString();

                // The Replace result is not assigned, so the decrypted input is the HTML-decoded
                // value as received.
                UPPRes.Replace("+", " ");

                string UPPResponse = AES128Bit.Decrypt(DecryptTrans, merchantKey, blockSize);

                string[] UPPResponseFinalVal = UPPResponse.Split('|');

                for (int i = 0; i < UPPResponseFinalVal.Length; i++)
                {
                    UPPResponseFinalVal[i] = UPPResponseFinalVal[i].Trim();
                }
                // Session["status"] holds the status description (index 7), not the status code at
                // index 1.
                Session["status"] = UPPResponseFinalVal[7];


                // FAIL and PENDING show the failure message, and every other status shows success.
                // The database write below happens only for the exact value SUCCESS.
                if (UPPResponseFinalVal[1] == "FAIL" || UPPResponseFinalVal[1] == "PENDING")
                {
                    ViewData["msg"] = "Transaction Failed, please try again";

                }
                else
                {
                    ViewData["msg"] = "Transaction Successful";
                }
                objps.ipserver = GetIPAddress();
                objps.atrn = UPPResponseFinalVal[0];
                objps.status = UPPResponseFinalVal[1];
                objps.amounttobepaid = Convert.ToDouble(UPPResponseFinalVal[6]);
                objps.currency = UPPResponseFinalVal[3];
                objps.paymode = UPPResponseFinalVal[11];
                objps.otherdetails = UPPResponseFinalVal[4];
                objps.merchandorderno = UPPResponseFinalVal[5];
                objps.receiptno = UPPResponseFinalVal[5];
                objps.statusdescription = UPPResponseFinalVal[7];
                objps.bankcode = UPPResponseFinalVal[8];
                objps.bankreferencenumber = UPPResponseFinalVal[9];
                objps.transactiondate = UPPResponseFinalVal[10];
                objps.country = UPPResponseFinalVal[2];
                objps.cin = UPPResponseFinalVal[12];
                // The merchant id comes from the plain form field, not from the decrypted fields.
                objps.merchidval = Request.Form["merchIdVal"];
                objps.ref1 = UPPResponseFinalVal[13];
                objps.ref2 = UPPResponseFinalVal[14];
                objps.ref3 = UPPResponseFinalVal[15];
                objps.ref4 = UPPResponseFinalVal[16];
                objps.ref5 = UPPResponseFinalVal[17];
                objps.ref6 = UPPResponseFinalVal[18];
                objps.ref7 = UPPResponseFinalVal[19];
                objps.ref8 = UPPResponseFinalVal[20];
                objps.ref9 = UPPResponseFinalVal[21];
                objps.encryptdata = Request.Form["encStatusData"];
                if(UPPResponseFinalVal[1] == "SUCCESS")
                {
                    da.Success_Failresponse(objps); 
                    objps.prn_no = objps.merchandorderno;
                }
            }
            catch (Exception ex)
            {

            }
            return View();
        }

        /// <summary>
        /// Returns the first address that DNS resolves for this server's own host name, not the
        /// client's address. The order and the address family (IPv4 or IPv6) depend on the
        /// resolver.
        /// </summary>
        public string GetIPAddress()
        {
            string Hostname = System.Net.Dns.GetHostName();
            System.Net.IPHostEntry Host = System.Net.Dns.GetHostEntry(Hostname);
            return Host.AddressList[0].ToString();
        }



        [HttpGet]
        public ActionResult DownloadSatbara()
        {

            return View();
        }

        [HttpPost]
        public ActionResult verifyPayment()
        {

            // Requires Session prn and loginid, which a payment callback or SearchPRN sets.
            // Otherwise ToString throws.
            string result = da.verifyPayment(Session["prn"].ToString(), Session["loginid"].ToString());
           
            return Json(result, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]

        public ActionResult DownloadSatbara(FormCollection fc)
        {

            // Unlike GET LiveSatBara, the client IP here comes only from REMOTE_ADDR.
            Session["ClientIP"] = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            DropDownModule values = da.getSelectedValues(Session["prn"].ToString(), Session["loginid"].ToString());
            string errmsg = "";
            // Session["pin"] must hold the LrDrowpdownModel that a payment callback stores. The
            // string that GET LiveSatBara stores makes this cast throw before the try block.
            LrDrowpdownModel user = (LrDrowpdownModel)Session["pin"];
            try
            {
              
                // Records marked "new" are fetched live from the DSP service using the pins. All
                // others are read as Base64 from the database, using the tahsil schema and the
                // same pins.
                if (user.location == "new")
                {

                    DspServiceClient objCDac = new DspServiceClient();
                    DspRequestBySurvey req = new DspRequestBySurvey();

                    req.district_code = values.distcode.ToString();
                    req.taluka_code = values.Tahsilcode.ToString();
                    req.ccode = values.VilID.ToString();
                    req.pin = user.pin.ToString();
                    req.pin1 = user.pin1.ToString();
                    req.pin2 = user.pin2.ToString();
                    req.pin3 = user.pin3.ToString();
                    req.pin4 = user.pin4.ToString();
                    req.pin5 = user.pin5.ToString();
                    req.pin6 = user.pin6.ToString();
                    req.pin7 = user.pin7.ToString();
                    req.pin8 = user.pin8.ToString();
                    byte[] outbytes = objCDac.GetDspBySurveyNumber(req).dsp_data;
                    MemoryStream ms = new MemoryStream(outbytes);
                    StreamReader reader = new StreamReader(ms);
                    string text = reader.ReadToEnd();
                    if (text.StartsWith("%PDF"))
                    {

                        // The headers are set and the history and deface rows inserted before the
                        // PDF body is written. If an insert throws, the catch redirects instead of
                        // sending the file.
                        Response.Clear(); string filename = "7_12" + ".pdf";
                        Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                        Response.AddHeader("content-length", outbytes.Length.ToString());
                        Response.ContentType = "application/pdf";
                        Response.Buffer = true;
                        da.insertDownloadHistory(values, Session["ClientIP"].ToString(), Session["loginid"].ToString());
                        da.insertDefaceDetails(Session["prn"].ToString(), Session["loginid"].ToString());

                        Response.BinaryWrite(outbytes);
                        values.distcode = 0;
                        values.Tahsilcode = 0;
                        values.VilID = 0;
                        user.pincase = "";
                        return new EmptyResult();
                    }
                    else
                    {
                        // The service error is decoded as ASCII here, but the database branch
                        // decodes as UTF-16. TempData then carries the codes and both survey
                        // numbers back so the page can show them again.
                        errmsg = Encoding.ASCII.GetString(outbytes);
                        TempData["Message"] = errmsg;
                        ViewData["Message"] = errmsg;
                        TempData["distcode"] = values.distcode.ToString();
                        TempData["tahsilcode"] = values.Tahsilcode.ToString();
                        TempData["villagecode"] = values.VilID.ToString();
                        TempData["enteredsureveyno"] = Session["surveyno"].ToString();
                        TempData["sureyno"] = values.selected_surveyno.ToString();
                        TempData["TotalOnlineUsers"] = Convert.ToString(HttpContext.Application["TotalOnlineUsers"]);
                    }
                }
                else
                {
                    byte[] outbytes = System.Convert.FromBase64String(da.getFileBytearr(values.VilID.ToString(), user.TahsilDatabaseSchema, user.pin, user.pin1, user.pin2, user.pin3, user.pin4, user.pin5, user.pin6, user.pin7, user.pin8, values.distcode.ToString()));
                    MemoryStream ms = new MemoryStream(outbytes);
                    StreamReader reader = new StreamReader(ms);
                    string text = reader.ReadToEnd();
                    if (text.StartsWith("%PDF"))
                    {

                        Response.Clear(); string filename = "7_12" + ".pdf";
                        Response.AddHeader("content-disposition", "attachment; filename=" + filename);
                        Response.AddHeader("content-length", outbytes.Length.ToString());
                        Response.ContentType = "application/pdf";
                        Response.Buffer = true;
                        da.insertDownloadHistory(values, Session["ClientIP"].ToString(), Session["loginid"].ToString());
                        da.insertDefaceDetails(Session["prn"].ToString(), Session["loginid"].ToString());

                        Response.BinaryWrite(outbytes);
                        values.distcode = 0;
                        values.Tahsilcode = 0;
                        values.VilID = 0;
                        user.pincase = "";
                        return new EmptyResult();
                    }
                    else
                    {
                        errmsg = Encoding.Unicode.GetString(outbytes);
                        TempData["Message"] = errmsg;
                        ViewData["Message"] = errmsg;
                        TempData["distcode"] = values.distcode.ToString();
                        TempData["tahsilcode"] = values.Tahsilcode.ToString();
                        TempData["villagecode"] = values.VilID.ToString();
                        TempData["enteredsureveyno"] = Session["surveyno"].ToString();
                        TempData["sureyno"] = values.selected_surveyno.ToString();
                        TempData["TotalOnlineUsers"] = Convert.ToString(HttpContext.Application["TotalOnlineUsers"]);
                    }
                }
            }
            catch (Exception ex1)
            {
                Session["bytemsg"] = ex1.Message;
                return RedirectToAction("LiveSatBara", "Satbara");
            }
            return View();
        }

        [HttpGet]
        public ActionResult Report()
        {
            // Shows the report for the session PRN and login id. Missing session values throw.
            DownloadReport model = da.download_report(Session["prn"].ToString(), Session["loginid"].ToString());
            ViewData["prn"] = model.prn;
            ViewData["name"] = model.name;
            ViewData["mobilenumber"] = model.mobilenumber;
            ViewData["bankcode"] = model.bankcode;
            ViewData["respamount"] = model.respamount;
            ViewData["transactiondate"] = model.transactiondate;
            ViewData["bankreferencenumber"] = model.bankreferencenumber;
            ViewData["cin"] = model.cin;
            ViewData["defacement_no"] = model.defacement_no;
            ViewData["defacement_date"] = model.defacement_date;
            ViewData["remaining_amount"] = model.remaining_amount;
            ViewData["utilise_amount"] = model.utilise_amount;
            ViewData["prn_amount"] = model.prn_amount;
            
            return View();
        }

        [HttpGet]
        public ActionResult ReceiptbyPRN()
        {
            DownloadReport model = da.download_receiptbyprn(Session["prn"].ToString(), Session["loginid"].ToString());
            ViewData["prn"] = model.prn;
            ViewData["name"] = model.name;
            ViewData["mobilenumber"] = model.mobilenumber;
            ViewData["bankcode"] = model.bankcode;
            // The amount is formatted with two decimals: 60 is shown as "60.00".
            ViewData["respamount"] = model.respamount.ToString("0.00");
            ViewData["transactiondate"] = model.transactiondate;
            ViewData["bankreferencenumber"] = model.bankreferencenumber;
            ViewData["cin"] = model.cin;
            ViewData["district_name"] = model.district_name;
            ViewData["taluka_name"] = model.taluka_name;
            ViewData["village_name"] = model.village_name;
            ViewData["defacement_no"] = model.defacement_no;
            return View();
        }

        [HttpGet]
        public ActionResult SearchPRN()
        {
            return View();
        }

        [HttpPost]
        public JsonResult SearchPRN(string prn)
        {
            // The searched PRN is saved to the session before it is checked, so an unmatched PRN
            // still stays in Session["prn"] for Report and ReceiptbyPRN.
            Session["prn"] = prn;
            String result = "f";
            Session["r"] = "f";
            DownloadReport model = da.download_report(Session["prn"].ToString(), Session["loginid"].ToString());
            // "t" only when the stored PRN returned for this login equals the input exactly. A
            // null model.prn throws here. Session["r"] mirrors the result and is also set when
            // nothing matches.
            if (prn == model.prn.ToString())
            {
                result = "t";    Session["r"] = "t";
            }
            else
            {
                result = "f";    Session["r"] = "f";
            }
            ViewData["prn"] = model.prn;
            ViewData["defacement_no"] = model.defacement_no;
            Session["payment_status"] = model.payment_status;
            return Json(new JResult<string>(result), JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult UtilizationHistory(string sortOrder, string CurrentSort, int? page)
        {
            var pageSize = 10;

            // Ten rows per page, with page 1 when none is given. The full history list is loaded
            // and paged in memory, so with 25 rows, page 3 shows rows 21 to 25.
            var pageIndex = page.HasValue ? Convert.ToInt32(page) : 1;

            var orders = new PagedList<utiliseHistoryModel>(da.getUtilizationHistory(Session["loginid"].ToString()), pageIndex, pageSize);

            return View(orders);
        }

        [HttpGet]
        public ActionResult SearchByPRN()
        {
            return View();
        }

        [HttpGet]
        public ActionResult paymentDetails(string sortOrder, string CurrentSort, int? page)
        {
            var pageSize = 10;

            var pageIndex = page.HasValue ? Convert.ToInt32(page) : 1;

            // Uses the same in-memory paging of ten rows as UtilizationHistory, applied to the
            // payment list.
            var orders = new PagedList<utiliseHistoryModel>(da.getPaymentDetails(Session["loginid"].ToString()), pageIndex, pageSize);

            return View(orders);
        }

        [HttpGet]
        private Boolean ImpersonateUser(String userName, String domain, String password)
        {
            WindowsIdentity tempWindowsIdentity = null;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            // Any existing impersonation is dropped first, and a failure there ends the attempt.
            // The logon then runs with the configured user, the given domain and the LOGON32
            // values above.
            if (RevertToSelf())
            {
                if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token) != 0)
                {
                    // The logon token is duplicated, the duplicate wrapped in a WindowsIdentity,
                    // and its impersonation context kept in the field, so that UndoImpersonation
                    // can revert it later.
                    if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                    {
                        tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                        impersonationContext = tempWindowsIdentity.Impersonate();
                        if (impersonationContext != null)
                        {
                            // On success both native handles are closed right away, and the thread
                            // stays impersonated through the stored context.
                            CloseHandle(token);
                            CloseHandle(tokenDuplicate);
                            return true;
                        }
                    }
                }
            }
            // On any failed step, whichever handles were opened are closed and false is returned,
            // so the caller does not call UndoImpersonation.
            if (token != IntPtr.Zero)
                CloseHandle(token);
            if (tokenDuplicate != IntPtr.Zero)
                CloseHandle(tokenDuplicate);
            return false;
        }

        private void UndoImpersonation()
        {
            // Reverts the thread to the identity it had before Impersonate. It throws if no
            // impersonation context was stored.
            impersonationContext.Undo();
        }
    }
}
