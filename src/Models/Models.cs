/*
 * Data holders shared with DataAcess. MVC model binding sets properties but not fields, so the
 * property-based classes can be filled from a request. The field-based classes are filled in code
 * and start every string at "", so a fallback instance returned when a query finds nothing reads
 * as empty rather than null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Digitalsign712.Models
{
    public class loginModel
    {
        public string loginId { get; set; }
        public string password { get; set; }
        public string captch { get; set; }
        public string name { get; set; }
        public string mobileno { get; set; }
    }

    // empty fields stay "", as verifyForgotpass checks them
    public class UserInfoModule
    {
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Userid { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Useranswer { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Userdob { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Userpassword { get; set; }
        /// <summary>
        /// Without the attribute, an empty captcha binds as null instead of "".
        /// </summary>
        public string Usercaptcha { get; set; }
    }

    public class DropDownModule
    {
        /// <summary>
        /// hits carries visitor totals. The code fields hold a selected 7/12 location, with VilID a
        /// long because village codes bind as bigint.
        /// </summary>
        public int hits { get; set; }
        public string region_code { get; set; }
        public int distcode { get; set; }
        public int Tahsilcode { get; set; }
        public long VilID { get; set; }
        public string selected_surveyno { get; set; }
        public string docType { get; set; }
        public string distname { get; set; }
        public string Tahsilname { get; set; }
        public string VillageName { get; set; }
    }

    public class PaymentSuccessModel
    {
        /// <summary>
        /// Public fields, so model binding does not fill them. SaveResponse stores merchandorderno
        /// as the PRN.
        /// </summary>
        public string ipserver, atrn, status, currency, paymode, otherdetails, merchandorderno, statusdescription;
        public string bankcode, bankreferencenumber, transactiondate, country, cin, merchidval, encryptdata, prn_no, message, receiptno;
        public string ref1, ref2, ref3, ref4, ref5, ref6, ref7, ref8, ref9;
        /// <summary>
        /// Held as double and cast to decimal when stored.
        /// </summary>
        public double amounttobepaid;
    }

    public class PaymentModel
    {
        public string merchIdVal { get; set; }
        public string EncryptTrans { get; set; }
    }

    public class doubleVerificationModel
    {
        public string encryptQuery { get; set; }
        public string merchIdVal { get; set; }
        public string aggIdVal { get; set; }
    }

    public class statusModel
    {
        /// <summary>
        /// Both default to "", so getPaymentStatus's fallback for an unknown PRN has no nulls.
        /// </summary>
        public string loginid = "";
        public string status = "";
    }

    public class DownloadReport
    {
        public string prn = "", name = "", mobilenumber = "", bankcode = "", transactiondate = "", bankreferencenumber = "", cin = "";
        public string defacement_no = "", defacement_date = "", payment_status = "", district_name = "", taluka_name = "", village_name = "";
        public decimal respamount, remaining_amount, utilise_amount, prn_amount;
    }

    public class LrDrowpdownModel
    {
        /// <summary>
        /// Filled partly by getLoginid and partly by getuserIdValue, each setting a different
        /// subset of fields while the rest stay "". The pin fields must match satbara's pin columns
        /// exactly in getFileBytearr.
        /// </summary>
        public string userid = "", loginid = "", distcode = "", Tahsilcode = "", Villagecode = "", surveyno = "", pincase = "";
        public string pin = "", pin1 = "", pin2 = "", pin3 = "", pin4 = "", pin5 = "", pin6 = "", pin7 = "", pin8 = "";
        public string location = "", TahsilDatabaseSchema = "";
    }

    public class property_model
    {
        public string regioncode { get; set; }
        public string regionname { get; set; }
        public string distcode { get; set; }
        public string distname { get; set; }
        public string Officecode { get; set; }
        public string Officename { get; set; }
        public string Villagecode { get; set; }
        public string Villagename { get; set; }
        public string ctsono { get; set; }
        /// <summary>
        /// Keeps "" when the posted value is empty.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string entered_ctsono { get; set; }
    }

    public class PRNModel
    {
        /// <summary>
        /// prn is the payment reference; remaining is amount minus what has been utilised.
        /// </summary>
        public string prn { get; set; }
        public decimal amount { get; set; }
        public decimal remaining { get; set; }
    }

    public class utiliseHistoryModel
    {
        /// <summary>
        /// Set only by the utilisation history; payment history rows leave it at 0.
        /// </summary>
        public long sno { get; set; }
        public string prn { get; set; }
        public string Village_name { get; set; }
        public string documentno { get; set; }
        public string district_name { get; set; }
        public string taluka_name { get; set; }
        public decimal amount { get; set; }
        public string status { get; set; }
        public DateTime date { get; set; }
    }

    public class sbivalue
    {
        public string encData { get; set; }
        public string Bank_Code { get; set; }
        public string merchIdVal { get; set; }
    }

    public class PinModel { }

    public class userNameModel { }
}
