/*
 * Serves a signed property card download in steps. Lookup actions for region, district, office,
 * village and CTS number each call the PCServiceMSGM service and return JSON built from the first
 * table of the DataSet it returns. A mobile OTP gate comes before the download: sendOTP texts a
 * four-digit code held in session with an expiry and a try count, and verifyotp checks it and sets
 * OTPVerified. The posted PropertyCard action streams the PDF only once that flag is "true".
 * Session values set by earlier actions are read by later ones, so the client must call them in
 * that order.
 */
using Digitalsign712.Controllers;
using Digitalsign712.Models;
using Digitalsign712.PropertyCardService;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;

namespace Digitalsign712.Controllers
{
    public class PropertyCardController : Controller
    {
        SMSService.Service1 sws = new SMSService.Service1();
        PropertyCardService.PCServiceMSGM propcard = new PropertyCardService.PCServiceMSGM();
        Digitalsign712.Models.DataAcess da = new Models.DataAcess();
        List<property_model> offc = new List<property_model>();
        public PropertyCardController()
        {
        }

        public ActionResult PropertyCard()
        {
            // Requests with no Referer header, such as a typed URL or a bookmark, are sent to
            // login; any non-empty referer passes.
            var urlcheck = Convert.ToString(Request.Headers["Referer"]);
            if (urlcheck == "" || urlcheck == null)
            {
                return RedirectToAction("Login", "Login");
            }
            else
            {
                // The SMS call and the download history read this address with ToString, so this
                // page must be visited earlier in the session.
                Session["ClientIP"] = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                return View();
            }
        }
        [HttpPost]
        public ActionResult Getregion(property_model office)
        {
            try
            {
                DataSet ds = propcard.Getregion();

                offc = ds.Tables[0].AsEnumerable().Select(dataRow => new property_model
                {
                    regioncode = dataRow.Field<string>("regcode_115"),
                    regionname = dataRow.Field<string>("regname_115"),
                }).ToList();


                // ToList has already copied the values, so clearing the DataSet does not empty the
                // list being returned.
                ds.Clear();
                return Json(offc, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Any failure returns a redirect to the Error action instead of JSON, so the
                // calling script gets a redirect response.
                return RedirectToAction("Error", "LogIn");
            }
        }


        public ActionResult GetPCDistrict(property_model pcdist)
        {
            try
            {
                List<property_model> dst = new List<property_model>();
                // The download action reads PCregioncode for its history row. A null code converts
                // to 0, and non-numeric text throws and lands in the catch.
                Session["PCregioncode"] = Convert.ToInt32(pcdist.regioncode);
                DataSet ds = propcard.GetDistrict(Convert.ToInt32(pcdist.regioncode));
                dst = ds.Tables[0].AsEnumerable().Select(dataRow => new property_model
                {
                    distcode = dataRow.Field<string>("dist_code_116"),
                    distname = dataRow.Field<string>("dist_nm_116"),
                }).ToList();


                ds.Clear();


                return Json(dst, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpPost]
        public ActionResult GetPCOffice(property_model office)
        {
            try
            {
                DataSet ds = propcard.GetOffice(Convert.ToInt32(office.distcode));
                offc = ds.Tables[0].AsEnumerable().Select(dataRow => new property_model
                {
                    Officecode = dataRow.Field<string>("off_code_100"),
                    Officename = dataRow.Field<string>("off_name_100"),
                }).ToList();


                ds.Clear();
                return Json(offc, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }

        [HttpPost]
        public ActionResult GetPCVillage(property_model office)
        {
            try
            {
                // With no office posted, ToString throws and the catch returns the Error redirect.
                DataSet ds = propcard.getVillageList(office.Officecode.ToString());
                offc = ds.Tables[0].AsEnumerable().Select(dataRow => new property_model
                {
                    Villagecode = dataRow.Field<string>("vill_code_140"),
                    Villagename = dataRow.Field<string>("vill_name_140"),
                }).ToList();


                ds.Clear();
                return Json(offc, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }



        [HttpPost]
        public ActionResult GetCTSOno(property_model office)
        {
            // This line sits outside the try, so a missing village code throws unhandled instead
            // of redirecting.
            Session["villagecode"] = office.Villagecode.ToString();
            try
            {
                List<property_model> drive = new List<property_model>();
                Session["enteredctsono"] = office.entered_ctsono.ToString();
                DataSet ds = propcard.getCSNOList(office.Villagecode.ToString(), office.entered_ctsono.ToString());
                drive = ds.Tables[0].AsEnumerable().Select(dataRow => new property_model
                {
                    ctsono = dataRow.Field<string>("csno"),
                }).ToList();
                ds.Clear();

                return Json(drive, JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }


        [HttpPost]

        public ActionResult PropertyCard(FormCollection fc)
        {
            // Without a verified OTP the form is simply shown again and no file is returned.
            if (Convert.ToString(Session["OTPVerified"]) != "true")
                return View();
            DropDownModule drp = new DropDownModule();
            var lodefile = new byte[0];
            property_model prop = new property_model();
            prop.regioncode = fc["ddlRegion"];
            prop.distcode = fc["ddlPCDist"];
            prop.Officecode = fc["ddlPCOffice"];
            prop.Villagecode = fc["ddlvillage"];
            // When the client confirms a typed number, the CTS number comes from the text box;
            // otherwise it comes from the dropdown.
            if (Request.Form["conformno"] == "Yes")
            {
                prop.ctsono = fc["txt_conform_ctsono"];
            }
            else
            {
                prop.ctsono = fc["ddlctso"];
            }
            var enteredctsono = Convert.ToString(fc["ddlprn"]);

            drp.region_code = Convert.ToString(prop.regioncode);
            drp.distcode = Convert.ToInt32(prop.distcode);
            drp.Tahsilcode = Convert.ToInt32(prop.Officecode);
            drp.VilID = Convert.ToInt64(prop.Villagecode);
            drp.selected_surveyno = Convert.ToString(prop.ctsono);
            drp.docType = "Property Card";
            // The signed card is fetched by district, office, village and CTS number; the region
            // is not passed to the service.
            lodefile = propcard.getSignedPCard(prop.distcode, prop.Officecode, prop.Villagecode.ToString(), prop.ctsono.ToString());

            StreamReader objfilestream = new StreamReader(new MemoryStream(lodefile));



            objfilestream.ReadToEnd();
            // Clearing removes any buffered output so only the PDF goes out. The length header is
            // the byte count, so a 52000-byte card sends "52000".
            Response.Clear();
            Response.AddHeader("content-disposition", "attachment; filename=PRCard.pdf");
            Response.AddHeader("content-length", lodefile.Length.ToString());
            Response.ContentType = "application/pdf";
            Response.Buffer = true;
            // The history row is written before the bytes are sent. It uses PCregioncode, ClientIP
            // and loginid from session, and this action has no catch if one of them is absent.
            da.insertPC_DownloadHistory(prop, Session["PCregioncode"].ToString(), Session["ClientIP"].ToString(), Session["loginid"].ToString());


            Response.BinaryWrite(lodefile);
            // EmptyResult keeps MVC from rendering a view after the binary already written.
            return new EmptyResult();
        }







        [HttpPost]
        public ActionResult sendOTP()
        {
            try
            {
                int otp;
                using (RNGCryptoServiceProvider r = new RNGCryptoServiceProvider())
                {
                    byte[] buffer = new byte[4];
                    r.GetBytes(buffer);
                    // The modulus yields 0 to 8998, and adding 1000 gives 1000 to 9998, so the
                    // code always has four digits.
                    otp = 1000 + (int)(BitConverter.ToUInt32(buffer, 0) % 8999);
                }
                Session["OTPNumber"] = Convert.ToString(otp);
                // A fresh send resets both the ten-minute expiry and the try count, which gives
                // three new attempts.
                Session["OTPExpiry"] = DateTime.Now.AddMinutes(10);
                Session["OTPTries"] = 0;

                sws.smswebservice(Session["mobileno"].ToString(), "Hi " + Session["name"].ToString() + ". Your Digital Signed Property Card OTP is:" + Session["OTPNumber"].ToString(), "23", Session["ClientIP"].ToString());
                return Json("true", JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {
                return RedirectToAction("Error", "LogIn");
            }

        }

        [HttpPost]
        public ActionResult verifyotp(string EnteredOTP)
        {
            try
            {
                // If sendOTP was never called, OTPNumber is null, so ToString throws and the catch
                // redirects. Empty input is rejected first, so a cleared code can never match.
                if (!string.IsNullOrEmpty(EnteredOTP) && Session["OTPNumber"].ToString() == EnteredOTP && DateTime.Now < (DateTime)Session["OTPExpiry"])
                {
                   
                    // Blanking the stored code makes a code usable once only.
                    Session["OTPNumber"] ="";
                    Session["OTPVerified"] = "true";

                    return Json("true", JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // The count is stored as a boxed int, so the cast below works. The third
                    // failure blanks the code, and the client must then call sendOTP again.
                    Session["OTPTries"] = Convert.ToInt32(Session["OTPTries"]) + 1;
                    if ((int)Session["OTPTries"] >= 3)
                        Session["OTPNumber"] = "";
                    return Json("false", JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception)
            {
                return RedirectToAction("Error", "LogIn");
            }
        }
    }
}
