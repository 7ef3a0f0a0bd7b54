/*
 * Holds all database access for the site against one PostgreSQL database named by the
 * Digitalsign712 connection string. Every public method goes through Execute, Scalar or Query, and
 * each of those opens its own connection, binds the given values in order as @p0, @p1 and so on,
 * and closes the connection before returning. No state is shared between calls, and a sequence of
 * calls is not one transaction. verifyPayment allows a download only while a PRN's prn_amount
 * minus utilised is at least DocumentFee, and insertDefaceDetails records a paid download with
 * that fee as its amount. The signed 7/12 PDFs are read from per-tahsil schemas whose names come
 * from the tahsil table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Npgsql;

namespace Digitalsign712.Models
{
    public class DataAcess
    {
        // what one 7/12 downloaded against a PRN takes from its amount
        public const decimal DocumentFee = 15;

        /// <summary>
        /// Each PRN row gets the latest SUCCESS payment response and the latest deface record
        /// through LATERAL subqueries with LIMIT 1, so several responses or downloads never
        /// multiply the row. The LEFT JOINs keep the PRN even when it has neither, leaving those
        /// columns NULL. District, taluka and village names come from the location of that latest
        /// download.
        /// </summary>
        private const string ReportColumns = "SELECT b.prn, u.name, u.mobile, r.bankcode, r.amount, r.transaction_date, r.bank_ref, r.cin, r.status,"
            + " b.prn_amount, b.utilised, d.sno, d.created, t.district_name, t.taluka_name, v.village_name"
            + " FROM prn_balance b JOIN users u ON u.login_id = b.login_id"
            + " LEFT JOIN LATERAL (SELECT * FROM payment_response r WHERE r.prn = b.prn AND r.status = 'SUCCESS' ORDER BY r.id DESC LIMIT 1) r ON true"
            + " LEFT JOIN LATERAL (SELECT * FROM deface d WHERE d.prn = b.prn ORDER BY d.sno DESC LIMIT 1) d ON true"
            + " LEFT JOIN tahsil t ON t.district_code = d.district_code AND t.taluka_code = d.taluka_code"
            + " LEFT JOIN village v ON v.village_code = d.village_code"
            + " WHERE b.prn = @p0 AND b.login_id = @p1";

        /// <summary>
        /// Opens a fresh connection on each call. Callers wrap it in using, so it is closed as soon
        /// as their single command finishes.
        /// </summary>
        private NpgsqlConnection Open()
        {
            NpgsqlConnection con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Digitalsign712"].ConnectionString);
            con.Open();
            return con;
        }

        private NpgsqlCommand Command(NpgsqlConnection con, string sql, object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        private int Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection con = Open())
                return Command(con, sql, values).ExecuteNonQuery();
        }

        private object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection con = Open())
                return Command(con, sql, values).ExecuteScalar();
        }

        /// <summary>
        /// Maps every row while the reader is still open and returns the whole list. No rows gives
        /// an empty list, which the callers' FirstOrDefault turns into null or a fallback instance.
        /// </summary>
        private List<T> Query<T>(string sql, Func<NpgsqlDataReader, T> map, params object[] values)
        {
            List<T> rows = new List<T>();
            using (NpgsqlConnection con = Open())
            using (NpgsqlDataReader reader = Command(con, sql, values).ExecuteReader())
                while (reader.Read())
                    rows.Add(map(reader));
            return rows;
        }

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, so NULL columns, such as those left
        /// by a LEFT JOIN, read as "" rather than null.
        /// </summary>
        private static string Text(NpgsqlDataReader r, string column)
        {
            return Convert.ToString(r[column]);
        }

        /// <summary>
        /// A NULL reads as 0; for example, a PRN with no success response gets a report amount of
        /// 0.
        /// </summary>
        private static decimal Number(NpgsqlDataReader r, string column)
        {
            return r[column] == DBNull.Value ? 0 : Convert.ToDecimal(r[column]);
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, following PostgreSQL's
        /// rule for quoted identifiers, so a"b becomes "a""b". Quoted names are case-sensitive, so
        /// the stored schema_name must match the schema's case exactly.
        /// </summary>
        private static string Identifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        #region users
        /// <summary>
        /// Returns every row for that login id, or an empty list when the id is unknown.
        /// </summary>
        public List<loginModel> verifyUser(string loginid)
        {
            return Query("SELECT login_id, password, name, mobile FROM users WHERE login_id = @p0", r => new loginModel
            {
                loginId = Text(r, "login_id"),
                password = Text(r, "password"),
                name = Text(r, "name"),
                mobileno = Text(r, "mobile")
            }, loginid);
        }

        public string Verifylogin_id(UserInfoModule search)
        {
            // Null when no user has that login id, because FirstOrDefault over an empty list of
            // strings gives null. A user whose question is NULL gives "".
            return Query("SELECT question FROM users WHERE login_id = @p0", r => Text(r, "question"), search.Userid).FirstOrDefault();
        }

        // a right answer counts only before the fifth wrong one; it sets the count back
        public int verify_AnswerDOB(UserInfoModule search)
        {
            // A single UPDATE both checks the answer and counts the try, so there is no gap
            // between reading and writing. The date of birth is compared as YYYY-MM-DD text, so
            // Userdob must arrive in that form, for example 1990-05-17.
            object tries = Scalar("UPDATE users SET answer_tries = CASE WHEN answer_tries < 5 AND answer = @p1 AND to_char(dob, 'YYYY-MM-DD') = @p2"
                + " THEN 0 ELSE answer_tries + 1 END WHERE login_id = @p0 RETURNING answer_tries", search.Userid, search.Useranswer, search.Userdob);
            // An unknown login id updates no row, so Scalar gives null, which converts to "" and
            // yields 0. The result is 1 only when RETURNING gave back a count of 0.
            return Convert.ToString(tries) == "0" ? 1 : 0;
        }

        // -1 when the password was changed
        public int updatePassword(string loginid, string password)
        {
            // Returns 0 when no row has that login id. The password is stored exactly as passed
            // in.
            return Execute("UPDATE users SET password = @p1 WHERE login_id = @p0", loginid, password) > 0 ? -1 : 0;
        }

        public int getRegisterUserCount()
        {
            return Convert.ToInt32(Scalar("SELECT count(*) FROM users"));
        }
        #endregion

        #region visits, audit and log
        public DropDownModule gettotalnumberofvisitor(string currentdate, int firstFlag)
        {
            // Adds one hit to the row for currentdate, or creates that row at 1. This relies on a
            // unique key on visit_date for ON CONFLICT, and on visit_date and hits being the first
            // two columns of visits. The total returned is then the sum over all dates.
            Execute("INSERT INTO visits VALUES (@p0, 1) ON CONFLICT (visit_date) DO UPDATE SET hits = visits.hits + 1", currentdate);
            return new DropDownModule { hits = Convert.ToInt32(Scalar("SELECT sum(hits) FROM visits")) };
        }

        public DropDownModule gettodaysonlinevisitor(string currentdate)
        {
            // COALESCE gives 0 for a date with no row. Without it the sum would be NULL, and
            // Convert.ToInt32 of DBNull throws.
            return new DropDownModule { hits = Convert.ToInt32(Scalar("SELECT COALESCE(sum(hits), 0) FROM visits WHERE visit_date = @p0", currentdate)) };
        }

        public void addToAuditTrail(string loginid, string ip, string ip2)
        {
            Execute("INSERT INTO audit_trail (login_id, ip, ip2) VALUES (@p0, @p1, @p2)", loginid, ip, ip2);
        }

        public void addSessionIdValue(string actualSessionId, string newSessionId, string loginid)
        {
            Execute("INSERT INTO session_ids (actual_session_id, new_session_id, login_id) VALUES (@p0, @p1, @p2)", actualSessionId, newSessionId, loginid);
        }

        // called from catch blocks: never throws
        public void addLog(string place, string message, string step)
        {
            try
            {
                Execute("INSERT INTO app_log (place, message, step) VALUES (@p0, @p1, @p2)", place, message, step);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region payments
        public void InsertPaymentDetails(string loginid, string prn, int amount)
        {
            Execute("INSERT INTO payments (prn, login_id, amount) VALUES (@p0, @p1, @p2)", prn, loginid, amount);
        }

        /// <summary>
        /// Stores one gateway reply row per call, tagged by kind, with merchandorderno as the PRN.
        /// amounttobepaid is cast to decimal so it binds as numeric, not double precision. All four
        /// public wrappers share this method, so the newest row for a PRN is whichever reply came
        /// last, of any kind.
        /// </summary>
        private void SaveResponse(string kind, PaymentSuccessModel ps)
        {
            Execute("INSERT INTO payment_response (prn, kind, status, amount, atrn, currency, paymode, bankcode, bank_ref, transaction_date, cin,"
                + " status_description, encdata, ipserver) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                ps.merchandorderno, kind, ps.status, (decimal)ps.amounttobepaid, ps.atrn, ps.currency, ps.paymode, ps.bankcode,
                ps.bankreferencenumber, ps.transactiondate, ps.cin, ps.statusdescription, ps.encryptdata, ps.ipserver);
        }

        public void InsertIntoPaymentResponse(PaymentSuccessModel ps) { SaveResponse("response", ps); }

        public void InsertIntoPaymentFail(PaymentSuccessModel ps) { SaveResponse("fail", ps); }

        public void Success_Failresponse(PaymentSuccessModel ps) { SaveResponse("push", ps); }

        public void DoubleVerificationresponse(PaymentSuccessModel ps) { SaveResponse("double verification", ps); }

        public statusModel getPaymentStatus(string prn)
        {
            // The status comes from the newest payment_response row by id, whatever its kind, and
            // is "" when the gateway has not replied yet. A PRN missing from payments gives a
            // statusModel with both fields "".
            return Query("SELECT p.login_id, (SELECT r.status FROM payment_response r WHERE r.prn = p.prn ORDER BY r.id DESC LIMIT 1) AS status"
                + " FROM payments p WHERE p.prn = @p0", r => new statusModel { loginid = Text(r, "login_id"), status = Text(r, "status") }, prn)
                .FirstOrDefault() ?? new statusModel();
        }

        // the PRN's user, with the 7/12 that user asked for last
        public LrDrowpdownModel getLoginid(string prn)
        {
            // When the login has no user_selection row, the LEFT JOIN leaves every field except
            // loginid as "". The selection's survey_no is read into pincase.
            return Query("SELECT p.login_id, s.* FROM payments p LEFT JOIN user_selection s ON s.login_id = p.login_id WHERE p.prn = @p0", r => new LrDrowpdownModel
            {
                loginid = Text(r, "login_id"),
                pincase = Text(r, "survey_no"),
                pin = Text(r, "pin"), pin1 = Text(r, "pin1"), pin2 = Text(r, "pin2"), pin3 = Text(r, "pin3"), pin4 = Text(r, "pin4"),
                pin5 = Text(r, "pin5"), pin6 = Text(r, "pin6"), pin7 = Text(r, "pin7"), pin8 = Text(r, "pin8"),
                location = Text(r, "location"),
                TahsilDatabaseSchema = Text(r, "schema_name")
            }, prn).FirstOrDefault() ?? new LrDrowpdownModel();
        }

        public string verifyPayment(string prn, string loginid)
        {
            // For example, prn_amount 50 with utilised 45 leaves 5, which is below DocumentFee, so
            // the result is "f". An unknown PRN, or one held by another login, gives null and also
            // "f".
            object remaining = Scalar("SELECT prn_amount - utilised FROM prn_balance WHERE prn = @p0 AND login_id = @p1", prn, loginid);
            return remaining != null && Convert.ToDecimal(remaining) >= DocumentFee ? "t" : "f";
        }

        public List<PRNModel> getPRN(string loginid)
        {
            // Lists the login's PRNs with remaining computed per row as prn_amount minus utilised.
            // NULLs read as 0 through Number.
            return Query("SELECT prn, prn_amount, prn_amount - utilised AS remaining FROM prn_balance WHERE login_id = @p0 ORDER BY prn",
                r => new PRNModel { prn = Text(r, "prn"), amount = Number(r, "prn_amount"), remaining = Number(r, "remaining") }, loginid);
        }

        public decimal totalPRNAmount(string loginid)
        {
            // COALESCE gives 0 for a login with no PRN.
            return Convert.ToDecimal(Scalar("SELECT COALESCE(sum(prn_amount - utilised), 0) FROM prn_balance WHERE login_id = @p0", loginid));
        }

        public List<utiliseHistoryModel> getPaymentDetails(string loginid)
        {
            // Lists payments newest first. Each carries the status of its latest response of any
            // kind, or INITIATED when the gateway has not replied.
            return Query("SELECT p.prn, p.amount, p.created, COALESCE((SELECT r.status FROM payment_response r WHERE r.prn = p.prn ORDER BY r.id DESC LIMIT 1), 'INITIATED') AS status"
                + " FROM payments p WHERE p.login_id = @p0 ORDER BY p.created DESC", r => new utiliseHistoryModel
            {
                prn = Text(r, "prn"),
                amount = Number(r, "amount"),
                status = Text(r, "status"),
                date = (DateTime)r["created"]
            }, loginid);
        }

        private DownloadReport Report(string prn, string loginid)
        {
            // remaining_amount is worked out here; for example, 100 paid and 30 used gives 70. A
            // PRN with no success response or no download keeps those bank or deface fields as ""
            // or 0. When nothing matches, an empty report is returned rather than null.
            return Query(ReportColumns, r => new DownloadReport
            {
                prn = Text(r, "prn"),
                name = Text(r, "name"),
                mobilenumber = Text(r, "mobile"),
                bankcode = Text(r, "bankcode"),
                respamount = Number(r, "amount"),
                transactiondate = Text(r, "transaction_date"),
                bankreferencenumber = Text(r, "bank_ref"),
                cin = Text(r, "cin"),
                payment_status = Text(r, "status"),
                prn_amount = Number(r, "prn_amount"),
                utilise_amount = Number(r, "utilised"),
                remaining_amount = Number(r, "prn_amount") - Number(r, "utilised"),
                defacement_no = Text(r, "sno"),
                defacement_date = Text(r, "created"),
                district_name = Text(r, "district_name"),
                taluka_name = Text(r, "taluka_name"),
                village_name = Text(r, "village_name")
            }, prn, loginid).FirstOrDefault() ?? new DownloadReport();
        }

        /// <summary>
        /// Both public names build the same report through Report.
        /// </summary>
        public DownloadReport download_report(string prn, string loginid) { return Report(prn, loginid); }

        public DownloadReport download_receiptbyprn(string prn, string loginid) { return Report(prn, loginid); }
        #endregion

        #region live 7/12
        /// <summary>
        /// Stores the request under its PRN together with the requesting mobile, which
        /// getuserIdValue later joins back to users to find the login.
        /// </summary>
        public void Insertintouser_details(string prn, string distcode, string tahsilcode, string villagecode, string survey, string doctype, string mob,
            string pin, string pin1, string pin2, string pin3, string pin4, string pin5, string pin6, string pin7, string pin8, LrDrowpdownModel user)
        {
            Execute("INSERT INTO user_details (prn, district_code, taluka_code, village_code, survey_no, doc_type, mob, pin, pin1, pin2, pin3, pin4, pin5, pin6, pin7, pin8)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)",
                prn, distcode, tahsilcode, villagecode, survey, doctype, mob, pin, pin1, pin2, pin3, pin4, pin5, pin6, pin7, pin8);
        }

        // the request of that PRN; userid is the login id of the user whose mobile asked, empty when none
        public LrDrowpdownModel getuserIdValue(string prn)
        {
            // The join is on mobile, so a mobile shared by several users gives one row per user,
            // and FirstOrDefault takes whichever row comes first. Codes stay as text here, unlike
            // in DropDownModule.
            return Query("SELECT d.*, u.login_id FROM user_details d LEFT JOIN users u ON u.mobile = d.mob WHERE d.prn = @p0", r => new LrDrowpdownModel
            {
                userid = Text(r, "login_id"),
                distcode = Text(r, "district_code"),
                Tahsilcode = Text(r, "taluka_code"),
                Villagecode = Text(r, "village_code"),
                surveyno = Text(r, "survey_no"),
                pin = Text(r, "pin"), pin1 = Text(r, "pin1"), pin2 = Text(r, "pin2"), pin3 = Text(r, "pin3"), pin4 = Text(r, "pin4"),
                pin5 = Text(r, "pin5"), pin6 = Text(r, "pin6"), pin7 = Text(r, "pin7"), pin8 = Text(r, "pin8")
            }, prn).FirstOrDefault() ?? new LrDrowpdownModel();
        }

        // the 7/12 that user asked for last: a payment's PRN is not the PRN of that request
        public DropDownModule getSelectedValues(string prn, string loginid)
        {
            // The codes are stored as text and parsed here. A NULL code reads as "" through Text,
            // and Convert.ToInt32 of "" throws FormatException, so a stored selection needs all
            // three codes. docType is always "712".
            return Query("SELECT * FROM user_selection WHERE login_id = @p0", r => new DropDownModule
            {
                distcode = Convert.ToInt32(Text(r, "district_code")),
                Tahsilcode = Convert.ToInt32(Text(r, "taluka_code")),
                VilID = Convert.ToInt64(Text(r, "village_code")),
                selected_surveyno = Text(r, "survey_no"),
                docType = "712"
            }, loginid).FirstOrDefault() ?? new DropDownModule();
        }

        public void update_satbara_signedbyte(string loginid, string signedpdf)
        {
            // Keeps one signed PDF per login. A new one replaces the old and refreshes updated,
            // which relies on a unique key on login_id.
            Execute("INSERT INTO signed_satbara (login_id, pdf) VALUES (@p0, @p1) ON CONFLICT (login_id) DO UPDATE SET pdf = @p1, updated = now()", loginid, signedpdf);
        }

        public string getsatbaradownloadFilebyte(string loginid)
        {
            // Returns "" when the login has none, because Scalar gives null when no row matches.
            return Convert.ToString(Scalar("SELECT pdf FROM signed_satbara WHERE login_id = @p0", loginid));
        }
        #endregion

        #region downloads
        public void insertSuccessfailDownloadStatus(DropDownModule values, string unused, string ip, string loginid, string status)
        {
            Execute("INSERT INTO download_status (district_code, taluka_code, village_code, survey_no, doc_type, ip, login_id, status)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                values.distcode, values.Tahsilcode, values.VilID, values.selected_surveyno, values.docType, ip, loginid, status);
        }

        public void insertDownloadHistory(DropDownModule values, string ip, string loginid)
        {
            Execute("INSERT INTO download_history (district_code, taluka_code, village_code, survey_no, doc_type, ip, login_id)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                values.distcode, values.Tahsilcode, values.VilID, values.selected_surveyno, values.docType, ip, loginid);
        }

        public void insertDefaceDetails_new(DropDownModule values, string unused, string ip, string loginid, string signedpdf)
        {
            // Records a download together with its PDF but without a PRN or amount.
            Execute("INSERT INTO deface (login_id, district_code, taluka_code, village_code, survey_no, ip, pdf) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                loginid, values.distcode, values.Tahsilcode, values.VilID, values.selected_surveyno, ip, signedpdf);
        }

        // a paid download: the document fee is taken from the PRN
        public void insertDefaceDetails(string prn, string loginid)
        {
            // Selecting from a one-row derived table holding the login id, LEFT JOINed to
            // user_selection, writes a deface row even when the login has no selection; the
            // location is then NULL. The text codes are cast to int and bigint, so a non-numeric
            // stored code makes the insert fail. The amount is DocumentFee.
            Execute("INSERT INTO deface (prn, login_id, district_code, taluka_code, village_code, survey_no, amount)"
                + " SELECT @p0, @p1, s.district_code::int, s.taluka_code::int, s.village_code::bigint, s.survey_no, @p2"
                + " FROM (SELECT @p1 AS login_id) l LEFT JOIN user_selection s ON s.login_id = l.login_id", prn, loginid, DocumentFee);
        }

        public string getRedownloadFilebyte(long sno, string loginid)
        {
            // Filtered by login too, so a serial number belonging to another login gives "".
            return Convert.ToString(Scalar("SELECT pdf FROM deface WHERE sno = @p0 AND login_id = @p1", sno, loginid));
        }

        public List<utiliseHistoryModel> getUtilizationHistory(string loginid)
        {
            // Lists downloads newest first by sno, with location names read as "" when the tahsil
            // or village is not found. sno is cast straight to long, so the column must be bigint.
            return Query("SELECT d.sno, d.prn, d.survey_no, d.amount, d.created, t.district_name, t.taluka_name, v.village_name FROM deface d"
                + " LEFT JOIN tahsil t ON t.district_code = d.district_code AND t.taluka_code = d.taluka_code"
                + " LEFT JOIN village v ON v.village_code = d.village_code WHERE d.login_id = @p0 ORDER BY d.sno DESC", r => new utiliseHistoryModel
            {
                sno = (long)r["sno"],
                prn = Text(r, "prn"),
                documentno = Text(r, "survey_no"),
                amount = Number(r, "amount"),
                date = (DateTime)r["created"],
                district_name = Text(r, "district_name"),
                taluka_name = Text(r, "taluka_name"),
                Village_name = Text(r, "village_name")
            }, loginid);
        }

        public void insertPC_DownloadHistory(property_model prop, string regioncode, string ip, string loginid)
        {
            Execute("INSERT INTO pc_download_history (region_code, district_code, office_code, village_code, ctsno, ip, login_id)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", regioncode, prop.distcode, prop.Officecode, prop.Villagecode, prop.ctsono, ip, loginid);
        }

        public string getDownloadCount()
        {
            return Convert.ToString(Scalar("SELECT count(*) FROM download_history"));
        }

        public int getTodayDownloadCount()
        {
            // current_date is the database session's date, not the web server's.
            return Convert.ToInt32(Scalar("SELECT count(*) FROM download_history WHERE created::date = current_date"));
        }

        public int getTodayDownloadPRCount()
        {
            return Convert.ToInt32(Scalar("SELECT count(*) FROM pc_download_history WHERE created::date = current_date"));
        }

        public int getPropertyCardDownloadCount()
        {
            return Convert.ToInt32(Scalar("SELECT count(*) FROM pc_download_history"));
        }
        #endregion

        #region tahsil schemas
        public string getTahsilSchema(string talukacode, string districtcode)
        {
            // Codes are converted to int before binding so they compare as integers rather than as
            // text. A non-numeric code throws FormatException, and no match gives "".
            return Convert.ToString(Scalar("SELECT schema_name FROM tahsil WHERE taluka_code = @p0 AND district_code = @p1",
                Convert.ToInt32(talukacode), Convert.ToInt32(districtcode)));
        }

        public string getVerificationFileByteArr(string districtcode, string schema, string verificationno)
        {
            // getTahsilSchema returns "" for an unknown tahsil. Returning before any SQL avoids
            // the zero-length quoted identifier, which PostgreSQL rejects.
            if (schema == "")
                return "";
            return Convert.ToString(Scalar("SELECT pdf FROM " + Identifier(schema) + ".satbara WHERE district_code = @p0 AND verification_no = @p1",
                Convert.ToInt32(districtcode), verificationno));
        }

        public string getFileBytearr(string villagecode, string schema, string pin, string pin1, string pin2, string pin3, string pin4,
            string pin5, string pin6, string pin7, string pin8, string districtcode)
        {
            // All nine pins must match exactly, and when several signed versions exist, the newest
            // by sign_date is returned. The village code binds as bigint and the district as int.
            return Convert.ToString(Scalar("SELECT pdf FROM " + Identifier(schema) + ".satbara WHERE village_code = @p0 AND district_code = @p1"
                + " AND pin = @p2 AND pin1 = @p3 AND pin2 = @p4 AND pin3 = @p5 AND pin4 = @p6 AND pin5 = @p7 AND pin6 = @p8 AND pin7 = @p9 AND pin8 = @p10"
                + " ORDER BY sign_date DESC LIMIT 1",
                Convert.ToInt64(villagecode), Convert.ToInt32(districtcode), pin, pin1, pin2, pin3, pin4, pin5, pin6, pin7, pin8));
        }

        public string getSignDate(LrDrowpdownModel pins, DropDownModule values)
        {
            // Resolves the schema from the selected codes, then returns the latest sign_date as
            // text. Only the village and the first pin narrow the search, and no match gives ""
            // because max over no rows is NULL.
            string schema = getTahsilSchema(values.Tahsilcode.ToString(), values.distcode.ToString());
            return Convert.ToString(Scalar("SELECT max(sign_date)::text FROM " + Identifier(schema) + ".satbara WHERE village_code = @p0 AND pin = @p1",
                values.VilID, pins.pin));
        }
        #endregion
    }
}
