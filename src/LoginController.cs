/*
 * Serves the public login page and its ajax endpoints: visitor and download counters, a five-digit
 * captcha image, salted password checking, password reset by security answer and date of birth,
 * download of a PDF looked up by a 16-character verification number, and handling of encrypted
 * payment gateway replies. The captcha value and the login salt live in session state, so
 * GetCaptchaImage and Login must run before verifyUser or verifyForgotpass, and captchaMatches
 * discards the captcha after one check. Gateway replies are HTML-decoded, decrypted with the
 * configured merchant key, split on '|' and copied into objps before DataAcess stores them. A
 * successful double verification leaves the PRN and login id in session for ReceiptbyPRN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Digitalsign712.Models;
using com.toml.dp.util;

using System.Drawing;
using System.IO;
using SRVTextToImage;
using System.Drawing.Imaging;
using System.Text;

namespace Digitalsign712.Controllers
{
    public class LoginController : Controller
    {
        /// <summary>
        /// Every data read, write and log entry in this controller goes through this one DataAcess
        /// instance.
        /// </summary>
        DataAcess da = new DataAcess();
        SFix objsfix = new SFix();
        /// <summary>
        /// Filled field by field by Successful_fail_response and doubleverificationResponse from a
        /// decrypted gateway message, then handed to DataAcess to be saved.
        /// </summary>
        PaymentSuccessModel objps = new PaymentSuccessModel();
        private bool pathforpdf;
        private string paymentMsg;


        /// <summary>
        /// Each load puts a fresh salt in session and in ViewData. The salt is the first 18
        /// characters of a new Guid: three hex groups joined by two hyphens. verifyUser reads it
        /// back, so the client must hash against the salt from the page it loaded most recently.
        /// The counters are read after the salt is set, and a failure in them is logged while the
        /// view is still returned with the salt in place.
        /// </summary>
        public ActionResult Login()
        {
            try
            {
                Session["SaltStr"] = Guid.NewGuid().ToString().Substring(0, 18);
                ViewData["SALT"] = Session["SaltStr"];
                TempData["TotalOnlineUsers"] = Convert.ToString(HttpContext.Application["TotalOnlineUsers"]);

                // The day key is a two-digit day and month and a four-digit year joined by
                // hyphens, the same form the other visitor endpoints pass to DataAcess.
                string currentdate = DateTime.Now.ToString("dd-MM-yyyy");
                DropDownModule dddropdownvisitor = da.gettotalnumberofvisitor(currentdate, 0);
                TempData["totalcountvisitor"] = dddropdownvisitor.hits;


                string download_count = da.getDownloadCount();
                TempData["totalDownloads"] = download_count;

                return View();
            }
            catch (Exception w)
            {
                da.addLog("in Controller", w.Message, "login");
                return View();
            }


        }


        /// <summary>
        /// Returns today's DropDownModule as JSON. Unlike Getotalcountvisitor, this action rethrows
        /// any failure to the caller instead of turning it into a value.
        /// </summary>
        [HttpPost]
        public ActionResult Gettodaysvisitor()
        {
            try
            {
                string currentdate = DateTime.Now.ToString("dd-MM-yyyy");
                DropDownModule dddropdownvisitor = da.gettodaysonlinevisitor(currentdate);

                return Json(dddropdownvisitor, JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {

                throw;
            }
        }



        /// <summary>
        /// Uses the same total-visitor lookup as Login. On failure it answers with a bare JSON 0,
        /// so callers receive either an object or a number.
        /// </summary>
        [HttpPost]
        public ActionResult Getotalcountvisitor()
        {
            try
            {
                string currentdate = DateTime.Now.ToString("dd-MM-yyyy");
                DropDownModule dddropdownvisitor = da.gettotalnumberofvisitor(currentdate, 0);
                return Json(dddropdownvisitor, JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {

                return Json(0, JsonRequestBehavior.AllowGet);
            }

        }





        /// <summary>
        /// On failure the JSON body carries the exception message in place of the count. Both
        /// outcomes are strings, so a caller cannot tell them apart by type.
        /// </summary>
        [HttpPost]
        public ActionResult getDownloadCount()
        {
            try
            {
                string count = da.getDownloadCount();
                return Json(count, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }

        }
        /// <summary>
        /// This endpoint and the three count endpoints after it have no try block, so a DataAcess
        /// failure surfaces as an unhandled request error.
        /// </summary>
        [HttpPost]

        public ActionResult getTodayDownloadCount()
        {
            int count = da.getTodayDownloadCount();
            return Json(count, JsonRequestBehavior.AllowGet);

        }

        [HttpPost]

        public ActionResult getTodayDownloadPRCount()
        {
            int count = da.getTodayDownloadPRCount();
            return Json(count, JsonRequestBehavior.AllowGet);

        }



        [HttpPost]

        public ActionResult getRegisterUserCount()
        {
            int count = da.getRegisterUserCount();
            return Json(count, JsonRequestBehavior.AllowGet);

        }

        [HttpPost]

        public ActionResult getPropertyCardDownloadCount()
        {
            int count = da.getPropertyCardDownloadCount();
            return Json(count, JsonRequestBehavior.AllowGet);

        }



        /// <summary>
        /// NoStore with a zero duration keeps browsers and proxies from reusing an image, because
        /// every request writes a new expected value into session.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        //returns captcha image as filestream        
        public FileResult GetCaptchaImage()
        {
            CaptchaRandomImage ci = new SRVTextToImage.CaptchaRandomImage();

            Random numRand = new Random();
            // NextDouble returns a value in [0,1), so the result runs from 10000 to 99999 and
            // always has five digits. For example, 0.5 gives 45000 + 10000 = 55000.
            int NumberCaptha = (int)(numRand.NextDouble() * 90000) + 10000;

            // This replaces any earlier value, so captchaMatches accepts only the text of the most
            // recently served image.
            Session["CaptchaImageText"] = NumberCaptha;

            ci.GenerateImage(Session["CaptchaImageText"].ToString(), 175, 45, Color.Maroon, Color.White);
            MemoryStream ms = new MemoryStream();
            ci.Image.Save(ms, ImageFormat.Png);
            ci.Image.Dispose();
            // The stream is rewound after Save so that FileStreamResult sends the PNG from its
            // first byte. The stream is left open for the result to write.
            ms.Seek(0, SeekOrigin.Begin);
            return new FileStreamResult(ms, "image/png");
        }








        /// <summary>
        /// Returns JSON "t" on a password match and "c" when the captcha fails. It returns "f"
        /// otherwise, including for an unknown id and for any swallowed exception. The login id is
        /// stored in session before the captcha is checked.
        /// </summary>
        [HttpPost]
        public ActionResult verifyUser(loginModel log)
        {
            string result = "f";
            try
            {


                string loginid = Convert.ToString(log.loginId);
                Session["loginid"] = loginid;

                // The captcha is consumed here whether or not it matches, so every attempt needs a
                // newly loaded image.
                if (captchaMatches(log.captch))
                {




                    List<loginModel> userList = da.verifyUser(loginid);

                    var ip = Request.UserHostAddress;
                    var ip2 = Request.UserHostAddress;



                    // Each record returned for the id is compared in turn, and result is
                    // overwritten on every pass, so the reply reflects the last record compared. A
                    // matching record sets the session values and writes the audit and session-id
                    // entries.
                    if (userList.Count != 0)
                    {
                        foreach (loginModel user in userList)
                        {
                            // The submitted password must equal objsfix.md5en applied to the
                            // session salt followed by the stored value. If Login was never
                            // loaded, the salt is missing and ToString throws; the catch then
                            // leaves result as "f".
                            user.password = objsfix.md5en(Session["SaltStr"].ToString() + user.password);

                            if (log.password == user.password)
                            {
                                result = "t";
                                Session["mobileno"] = user.mobileno;
                                Session["name"] = user.name;

                                da.addToAuditTrail(loginid, ip, ip2);

                                // CreateSessionID makes a new id, held in oldId, and SaveSessionID
                                // writes it to the response. addSessionIdValue receives the
                                // current session id first, then that new id, then the login id.
                                System.Web.SessionState.SessionIDManager manager = new System.Web.SessionState.SessionIDManager();
                                string oldId = manager.CreateSessionID(System.Web.HttpContext.Current);
                                string actualSessionId = System.Web.HttpContext.Current.Session.SessionID;
                                bool IsAdd = true; bool IsRedir = true;
                                manager.SaveSessionID(System.Web.HttpContext.Current, oldId, out IsAdd, out IsRedir);
                                da.addSessionIdValue(actualSessionId, oldId, loginid);
                                // The application-wide counter is changed under Application.Lock
                                // so that concurrent requests cannot lose an update. The value is
                                // cast to int, so it must already hold an int; otherwise the cast
                                // throws and the catch returns whatever result already holds.
                                HttpContext.Application.Lock();
                                HttpContext.Application["TotalOnlineUsers"] = (int)HttpContext.Application["TotalOnlineUsers"] - 1;
                                HttpContext.Application.UnLock();

                            }
                            else
                            {
                                result = "f";
                            }
                        }

                    }
                }
                else
                {
                    result = "c";
                }
            }
            catch (Exception)
            {
            }




            return Json(result, JsonRequestBehavior.AllowGet);
        }



        [HttpGet]
        public ActionResult ForgotPassword()
        {
            // The view reads this flag to decide whether to show the submit button.
            ViewData["submitbtnflag"] = "true";
            return View();
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ForgotPassword(UserInfoModule from)
        {
            return View();


        }


        /// <summary>
        /// The checks run in a fixed order, and the first one that fails decides the message. The
        /// id, answer, date of birth and password must be non-empty; then verify_AnswerDOB must
        /// return 1 and the password must be at least 40 characters. Only after all of these is the
        /// captcha checked and consumed. Any exception redirects to the Error action instead of
        /// returning JSON.
        /// </summary>
        [HttpPost]
        public ActionResult verifyForgotpass(UserInfoModule log)
        {


            string result = "f";
            try
            {
                if (log.Userid != "")
                {
                    if (log.Useranswer != "")
                    {
                        if (log.Userdob != "")
                        {
                            if (log.Userpassword != "")
                            {
                                if (da.verify_AnswerDOB(log) == 1)
                                {
                                    // Only the length of the submitted value is checked here: 40
                                    // characters or more passes, while 39 gives "Incorrect
                                    // Password".
                                    if (log.Userpassword.Length >= 40)
                                    {
                                        if (captchaMatches(log.Usercaptcha))
                                        {



                                            // updatePassword signals success with -1, and any
                                            // other return value is reported as a failed change.
                                            if (da.updatePassword(log.Userid, log.Userpassword) == -1)
                                            {

                                                result = "Password Changed Successfully";
                                            }
                                            else
                                            {
                                                result = "Change Password Failed";
                                            }
                                        }
                                        else
                                        {
                                            result = "Incorrect Captcha";
                                        }
                                    }
                                    else
                                    {
                                        result = "Incorrect Password";
                                    }
                                }
                                else
                                {
                                    result = "Incorrect answer or Date of Birth";
                                }


                            }
                            else
                            {
                                result = "Enter Password";
                            }
                        }
                        else
                        {
                            result = "Select Date of Birth";
                        }

                    }
                    else
                    {
                        result = "Enter Enter Answer";
                    }
                }
                else
                {
                    result = "Enter User Id";
                }
            }
            catch (Exception)
            { return RedirectToAction("Error", "LogIn"); }
            return Json(result, JsonRequestBehavior.AllowGet);


        }

        /// <summary>
        /// Answers with whatever string Verifylogin_id returns for the id. It answers "invalidUser"
        /// when the id is empty or the lookup returns null.
        /// </summary>
        [HttpPost]
        public ActionResult getVerifyLoginID(UserInfoModule search)
        {
            string result;
            try
            {
                if (search.Userid != "")
                {
                    result = da.Verifylogin_id(search);



                    if (result == null)
                    {

                        result = "invalidUser";
                    }
                }
                else
                {
                    result = "invalidUser";

                }



            }
            catch (Exception)
            { return RedirectToAction("Error", "LogIn"); }
            return Json(result, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]
        public ActionResult getVerifyAnswerDOB(UserInfoModule search)
        {
            int result;
            try
            {
                // The three tests are joined with ||, so the lookup runs when any one field is
                // non-empty. Only all three being empty skips it.
                if (search.Userid != "" || search.Useranswer != "" || search.Userdob != "")
                {
                    result = da.verify_AnswerDOB(search);
                    // Any result other than 1 is reported as 0, so the client only ever sees 1 or
                    // 0.
                    if (result == 1)
                    {

                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception)
            { return RedirectToAction("Error", "LogIn"); }
            return Json(result, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Abandons and empties the session, then creates a new session id and saves it to the
        /// response so the next request does not carry the old one. Finally it sends the user to
        /// the login page.
        /// </summary>
        [HttpGet]
        public ActionResult logout()
        {
            Session.Abandon();

            Session.Clear();
            Session.RemoveAll();
            // An empty login id is written after clearing, so any later read of it in this request
            // gets an empty string rather than null.
            Session["loginid"] = "";

            System.Web.SessionState.SessionIDManager manager = new System.Web.SessionState.SessionIDManager();
            manager.Initialize();
            string oldId = manager.CreateSessionID(System.Web.HttpContext.Current);
            bool IsAdd = false; bool IsRedir = false;
            manager.SaveSessionID(System.Web.HttpContext.Current, oldId, out IsAdd, out IsRedir);

            return RedirectToAction("LogIn", "LogIn");
        }
        /// <summary>
        /// Resolves the server's own host name and returns the first address listed for it. The
        /// value therefore describes this machine, not the caller, and it can be IPv4 or IPv6
        /// depending on the order DNS returns.
        /// </summary>
        public string GetIPAddress()
        {
            string strHostName = System.Net.Dns.GetHostName();
            var addresslist = System.Net.Dns.GetHostEntry(strHostName).AddressList[0];
            return addresslist.ToString();
        }

        /// <summary>
        /// One-shot check: the expected value is removed from session before the comparison, so a
        /// second call with the same input fails. A missing or empty expected value never matches,
        /// even when entered is also empty.
        /// </summary>
        private bool captchaMatches(string entered)
        {
            string expected = Convert.ToString(Session["CaptchaImageText"]);
            Session.Remove("CaptchaImageText");
            return !string.IsNullOrEmpty(expected) && entered == expected;
        }

        /// <summary>
        /// Builds an HTML fragment with a heading, then one PRN row for every report item, followed
        /// by one name row for every item. Each loop walks the whole list. A failure while
        /// appending is logged, and the partly built text is still returned.
        /// </summary>
        private StringBuilder displayHTMLReport(List<DownloadReport> report)
        {
            StringBuilder template = new StringBuilder();
            try
            {
                template.Append("<body>");
                template.Append("<center>");
                template.Append("<form id='form1'>");
                template.Append("<div style='border:2px solid; width:800px'>");
                template.Append("<div style='font-family: Verdana; color: black'>");
                template.Append("<table  style='width:750px' cellpadding='5'>");
                template.Append("<tr>");
                template.Append("<td colspan='7' align='center'>");
                template.Append("<h2>NOTICE SUMMARY</h2>");
                template.Append("</td></tr>");
                template.Append("</table>");
                template.Append("<table border='1' cellpadding='5' style='width:800px'>");
                template.Append("<tr>");
                template.Append("<td colspan='5'style='font-family: Verdana;font-size:10px' ><b>Children Details</b></td>");
                template.Append("<td colspan='6'>");
                template.Append("<table>");
                template.Append("<tr><td style='font-family: Verdana;font-size:10px'>< b>Child Name</ b></ td><td  style='font-family: Verdana;font-size:10px'>< b>Child Age</ b></ td></ tr>");


                foreach (var item in report)
                {
                    template.Append("<td colspan='5' style='font-family: Verdana;font-size:10px' ><b> PRN   </b></td>");
                    template.Append("<tr><td><span id='prn'>" + item.prn + "</span></td></ tr>");


                }
                foreach (var item in report)
                {
                    template.Append("<tr><td><span id='name'>" + item.name + "</span></td></ tr>");
                    template.Append("<td colspan='5' style='font-family: Verdana;font-size:10px' ><b>  Mobile number   </b></td>");

                }
                template.Append("</table>");
                template.Append("</td>");
                template.Append("</tr>");
                template.Append("</table></div></div></form></center></body>");
            }
            catch (Exception e)
            {
                da.addLog("createPdf", e.ToString(), "HomeCController");
            }
            return template;
        }




        public ActionResult Error()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Verify712()
        {

            return View();
        }

  


        /// <summary>
        /// Looks up the PDF stored for a 16-character verification number, falls back to DSPService
        /// when the local lookup gives an empty string, and streams the file as an attachment. A
        /// missing form field, a number of any other length, a result that is not a PDF, or any
        /// exception redisplays the view with a retry message.
        /// </summary>
        [HttpPost]
        public ActionResult Verify712(FormCollection form)
        {

            string verifyno = form["verificaionno"].ToString();
            try
            {
                if (verifyno.Trim().Length == 16)
                {
                    string data;
                    string districtcode = string.Empty; string talukacode = string.Empty; string villagecode = string.Empty;

                    string bytes = verifyno.Trim().Substring(0, 4);
                    // The first two characters give the district and the next two the taluka. Each
                    // is parsed as an int and turned back into text to drop leading zeros: a
                    // number starting 0712 gives district "7" and taluka "12". A non-digit here
                    // throws FormatException and ends in the catch.
                    districtcode = Convert.ToInt32(bytes.Substring(0, 2)).ToString();
                    talukacode = Convert.ToInt32(bytes.Substring(2, 2)).ToString();
                    string tahsilschema = da.getTahsilSchema(talukacode.Trim(), districtcode.Trim());
                    data = da.getVerificationFileByteArr(districtcode, tahsilschema, verifyno);
                    // An empty string from the local store means no stored copy exists, so the
                    // file is requested from the DSP web service using the full number.
                    if (data == "")
                    {

                        DSPService.DspServiceClient dspwebservice = new DSPService.DspServiceClient();

                        DSPService.DspRequestByUniqueID dspinformationbyuniqueid = new DSPService.DspRequestByUniqueID();

                        dspinformationbyuniqueid.uniqueID = verifyno;
                        byte[] bytesdata = dspwebservice.GetDspByUniqueID(dspinformationbyuniqueid).dsp_data;

                        PdfWaterMark waterpdf = new PdfWaterMark();
                        bytesdata = waterpdf.AddPageNumbersForHistory(bytesdata);

                        StreamReader reader = new StreamReader(new MemoryStream(bytesdata));
                        // The bytes are read as text only to test for the %PDF prefix that PDF
                        // files begin with. Anything else is treated as a failed fetch.
                        if (reader.ReadToEnd().StartsWith("%PDF"))
                        {
                            // The file is written straight to the response and EmptyResult is
                            // returned, so MVC renders no view over the PDF bytes.
                            Response.Clear();
                            Response.AddHeader("content-disposition", "attachment; filename=Verify_7_12.pdf");
                            Response.AddHeader("content-length", bytesdata.Length.ToString());
                            Response.ContentType = "application/pdf";
                            Response.Buffer = true;
                            Response.BinaryWrite(bytesdata);
                            return new EmptyResult();
                        }
                        else
                        {

                            TempData["Message"] = " पुन्हा प्रयत्न करा /Please try again.";
                            return View();


                        }

                    }
                    else
                    {

                        // The local store holds the file as Base64 text, which is decoded here.
                        // Malformed text throws and ends in the catch.
                        byte[] bytesdata = Convert.FromBase64String(data);

                        PdfWaterMark waterpdf = new PdfWaterMark();
                        bytesdata = waterpdf.AddPageNumbersForHistory(bytesdata);

                        StreamReader reader = new StreamReader(new MemoryStream(bytesdata));
                        if (reader.ReadToEnd().StartsWith("%PDF"))
                        {

                            Response.Clear();
                            Response.AddHeader("content-disposition", "attachment; filename=Verify_7_12.pdf");
                            Response.AddHeader("content-length", bytesdata.Length.ToString());
                            Response.ContentType = "application/pdf";
                            Response.Buffer = true;
                            Response.BinaryWrite(bytesdata);
                            return new EmptyResult();
                        }
                        else
                        {
                            TempData["Message"] = " पुन्हा प्रयत्न करा /Please try again.";
                            return View();


                        }
                    }

                }
            }
            catch (Exception)
            {
           
                // Besides TempData, the retry text is also kept in session under bytemsg.
                Session["bytemsg"] = " पुन्हा प्रयत्न करा /Please try again.";
                TempData["Message"] = " पुन्हा प्रयत्न करा /Please try again.";
                return View();
            }

            // Reached only when the trimmed number is not exactly 16 characters long.
            TempData["Message"] = " पुन्हा प्रयत्न करा /Please try again.";
            return View();
        }





        /// <summary>
        /// Receives the gateway's pushed result in the pushRespData form field, HTML-decodes it,
        /// decrypts it with the configured merchant key and saves the fields through
        /// Success_Failresponse. The message needs at least 23 fields separated by '|'. With fewer
        /// fields, or on any decryption or parse failure, the catch swallows the error and nothing
        /// is saved, but the view is still returned.
        /// </summary>
        public ActionResult Successful_fail_response(FormCollection Form)
        {
            try
            {
                string response = Request.Form["pushRespData"];
                string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
                int keySize = 128;

                System.IO.StringWriter writer = new System.IO.StringWriter();
                // Decryption receives the HTML-decoded text, so any entity-encoded characters in
                // the posted value are restored first.
                HttpUtility.HtmlDecode(response, writer);
                string encResult = writer.ToString();
                string decResult = AES128Bit.Decrypt(encResult, key, keySize);
                // Each field is trimmed so that spaces around a '|' are not stored with the value.
                string[] strarr = decResult.Split('|');
                for (int i = 0; i < strarr.Length; i++)
                {
                    strarr[i] = strarr[i].Trim();
                }

                objps.ipserver = GetIPAddress();
                // Field positions in this message are as follows. Index 0 is the merchant order
                // number, also copied to prn_no; 1 is atrn, 2 is status and 3 is the amount.
                // Indexes 4 to 13 hold currency, pay mode, other details, status description, bank
                // code, bank reference, transaction date, country, cin and merchant id, and ref1
                // to ref9 sit at 14 to 22.
                objps.atrn = strarr[1];
                objps.status = strarr[2];
                objps.amounttobepaid = Convert.ToDouble(strarr[3]);
                objps.currency = strarr[4];
                objps.paymode = strarr[5];
                objps.otherdetails = strarr[6];
                objps.merchandorderno = strarr[0];
                objps.statusdescription = strarr[7];
                objps.bankcode = strarr[8];
                objps.bankreferencenumber = strarr[9];
                objps.transactiondate = strarr[10];
                objps.country = strarr[11];
                objps.cin = strarr[12];
                objps.merchidval = strarr[13];
                objps.ref1 = strarr[14];
                objps.ref2 = strarr[15];
                objps.ref3 = strarr[16];
                objps.ref4 = strarr[17];
                objps.ref5 = strarr[18];
                objps.ref6 = strarr[19];
                objps.ref7 = strarr[20];
                objps.ref8 = strarr[21];
                objps.ref9 = strarr[22];
                // The raw posted value, as it was before decoding, is kept alongside the parsed
                // fields.
                objps.encryptdata = Request.Form["pushRespData"];
                objps.prn_no = objps.merchandorderno;
                statusModel detail = da.getPaymentStatus(objps.merchandorderno);
                da.Success_Failresponse(objps);
            }
            catch (Exception)
            {
            }
            return View();
        }

        [HttpGet]
        public ActionResult doubleverificationFromSBI()
        {

            return View();
        }

        /// <summary>
        /// Stores the entered PRN in session for the next page. The GET of
        /// doubleverificationFromSBI_NextPage reads it and throws if it is missing.
        /// </summary>
        [HttpPost]
        public ActionResult doubleverificationFromSBI(FormCollection fc)
        {
            string prn = Convert.ToString(fc["txgt_PRN"]);
            Session["prn"] = prn;
            return RedirectToAction("doubleverificationFromSBI_NextPage", "Login");
        }

        /// <summary>
        /// Builds the double-verification request from the merchant id, the PRN and the configured
        /// doubleVerification value, each preceded by '|', as in "|M|P|D". The text is encrypted
        /// with the merchant key at 128 bits and given to the view with the merchant id and the
        /// fixed aggregator id.
        /// </summary>
        [HttpGet]
        public ActionResult doubleverificationFromSBI_NextPage()
        {
            doubleVerificationModel encstring = new doubleVerificationModel();
            string prn = Session["prn"].ToString();
            string merchIdVal = System.Configuration.ConfigurationManager.AppSettings.Get("mercgIdVal");
            string doubleVerification = System.Configuration.ConfigurationManager.AppSettings.Get("doubleVerification");


            string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
            int keySize = 128;
            string encResult = AES128Bit.Encrypt("|" + merchIdVal + "|" + prn + "|" + doubleVerification + "", key, keySize);



            encstring.encryptQuery = encResult;
            encstring.merchIdVal = merchIdVal;


            encstring.aggIdVal = "SBIEPAY";
            return View(encstring);

        }
        /// <summary>
        /// Decrypts the gateway's encStatusData reply, which uses a different layout from the push
        /// response. Index 0 is atrn, 1 status, 2 country, 3 currency, 4 other details, 5 merchant
        /// order number, 6 amount and 7 status description. Indexes 8 to 10 hold bank code,
        /// reference and date, 11 pay mode, 12 cin, and 13 to 21 ref1 to ref9. There is no try
        /// block, so a failed decryption or a short message throws.
        /// </summary>
        public ActionResult doubleverificationResponse(FormCollection Form)
        {
            string response = Convert.ToString(Form["encStatusData"]);
            string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
            int keySize = 128;


            System.IO.StringWriter writer = new System.IO.StringWriter();
            HttpUtility.HtmlDecode(response, writer);
            string encResult = writer.ToString();
            string decResult = AES128Bit.Decrypt(encResult, key, keySize);
            string[] strarr = decResult.Split('|');
            for (int i = 0; i < strarr.Length; i++)
            {
                strarr[i] = strarr[i].Trim();
            }




            // The status description is stored before the status is checked, so it is set on
            // failures too, and the message needs at least 8 fields even then.
            Session["status"] = strarr[7];
            // Only the exact text SUCCESS counts. "No Records Found" is shown as an incorrect PRN
            // and anything else as a failed transaction; neither case saves any data.
            if (strarr[1] != "SUCCESS")
            {

                if (strarr[1] == "No Records Found")
                {
                    TempData["DV_Responce"] = "Incorrect PRN";
                    return View();

                }
                else
                {
                    TempData["DV_Responce"] = "Transaction Failed.";
                    return View();
                }

             
            }
            else
            {
                TempData["DV_Responce"] = "Transaction Successful";
                objps.ipserver = GetIPAddress();
                objps.atrn = strarr[0];
                objps.status = strarr[1];
                objps.amounttobepaid = Convert.ToDouble(strarr[6]);
                objps.currency = strarr[3];
                objps.paymode = strarr[11];
                objps.otherdetails = strarr[4];
                objps.merchandorderno = strarr[5];
                objps.statusdescription = strarr[7];
                objps.bankcode = strarr[8];
                objps.bankreferencenumber = strarr[9];
                objps.transactiondate = strarr[10];
                objps.country = strarr[2];
                objps.cin = strarr[12];
                // The merchant id is taken from the posted form, not from the decrypted message.
                objps.merchidval = Request.Form["merchIdVal"];
                objps.ref1 = strarr[13];
                objps.ref2 = strarr[14];
                objps.ref3 = strarr[15];
                objps.ref4 = strarr[16];
                objps.ref5 = strarr[17];
                objps.ref6 = strarr[18];
                objps.ref7 = strarr[19];
                objps.ref8 = strarr[20];
                objps.ref9 = strarr[21];
                objps.encryptdata = Request.Form["encStatusData"];
                objps.prn_no = objps.merchandorderno;
                statusModel detail = da.getPaymentStatus(objps.merchandorderno);


                // ReceiptbyPRN reads these two session values, so this success branch must run
                // before the receipt page is opened.
                Session["tempprn"] = objps.prn_no;

                Session["templogin"] = detail.loginid;


                da.DoubleVerificationresponse(objps);

            }

            return View();
        }

        /// <summary>
        /// Produces the same encrypted text as doubleverificationFromSBI_NextPage, but takes the
        /// PRN from the request and returns the result as JSON without touching session.
        /// </summary>
        [HttpPost]
        public ActionResult getEnteredPRN(string txgt_PRN)
        {
            string prn = txgt_PRN;
            string merchIdVal = System.Configuration.ConfigurationManager.AppSettings.Get("mercgIdVal");
            string doubleVerification = System.Configuration.ConfigurationManager.AppSettings.Get("doubleVerification");

            string key = System.Configuration.ConfigurationManager.AppSettings.Get("merchantkey");
            int keySize = 128;
            string encResult = AES128Bit.Encrypt("|" + merchIdVal + "|" + prn + "|" + doubleVerification + "", key, keySize);
            return Json(encResult, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]

        public ActionResult ReceiptbyPRN()
        {
            // Needs tempprn and templogin set by a successful doubleverificationResponse in the
            // same session; if either is missing, ToString on null throws.
            DownloadReport report = da.download_receiptbyprn(Session["tempprn"].ToString(), Session["templogin"].ToString());
       

 

            ViewData["prn"] = report.prn;
            ViewData["name"] = report.name;
            ViewData["mobilenumber"] = report.mobilenumber;
            ViewData["bankcode"] = report.bankcode;
            // The amount is shown with two decimals, so 150 becomes "150.00".
            ViewData["respamount"] = report.respamount.ToString("0.00");
            ViewData["transactiondate"] = report.transactiondate;
            ViewData["bankreferencenumber"] = report.bankreferencenumber;
            ViewData["cin"] = report.cin;
            ViewData["district_name"] = report.district_name;
            ViewData["taluka_name"] = report.taluka_name;
            ViewData["village_name"] = report.village_name;
            ViewData["defacement_no"] = report.defacement_no;
            return View();
        }



    }
}
