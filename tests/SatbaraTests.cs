/*
 * End-to-end tests of the 7/12 pages: fetching a signed extract through LiveSatBara, paying and
 * spending a PRN's amount on downloads, reports and receipts, paged histories, captcha, and the
 * property card with its OTP. Extracts and cards come from the stubs, so their PDF text, such as
 * the village code or the pin list, is checked against what those stubs write. PaidUser prepares a
 * signed-in user with a PRN of 500, and Otp reads the OTP from the file the SMS stub appends to. A
 * second SatbaraTests instance serves as a second browser, since each holds its own Site.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static Digitalsign712.Tests.Site;

namespace Digitalsign712.Tests
{
    public class SatbaraTests
    {
        readonly Site site = new Site();

        /// <summary>
        /// Builds the LiveSatBara request for survey 12 of village 272110001; pins defaults to pin
        /// 12 and pin1 1, and an empty string sends no pin at all.
        /// </summary>
        static string Live(User user, string pins = "&pin=12&pin1=1") =>
            $"/Satbara/LiveSatBara?dcode=27&tcode=1&ccode=272110001&survey=12&doctype=712&mob={user.Mobile}{pins}";

        // a user who asked for a 7/12 of that tahsil, signed in, with a paid PRN; gives the PRN
        async Task<string> PaidUser(User user, string tahsil = "dcode=27&tcode=1&ccode=272110001&pin=12")
        {
            // The 7/12 request comes first, before sign-in, then sign-in, a 500 payment and the
            // bank's success answer, so the PRN has 500 to spend.
            await site.Page($"/Satbara/LiveSatBara?{tahsil}&survey=12&doctype=712&mob={user.Mobile}");
            Assert.Equal("\"t\"", await site.SignIn(user));
            var prn = await site.Pay(500);
            await site.Post("/Satbara/PaymentSuccessful", ("encData", Paid(prn, 500)));
            return prn;
        }

        // sends an OTP to the user's mobile and reads it there
        async Task<string> Otp(User user)
        {
            Assert.Equal("\"true\"", await site.Text("/PropertyCard/sendOTP"));
            // The SMS stub appends each message as mobile, tab, text; the newest line for this
            // mobile is the OTP just sent. The path is fixed here, so it must match the smsOutbox
            // setting.
            var sms = File.ReadLines(Path.Combine(Root, "src", "App_Data", "sms.txt")).Last(l => l.StartsWith(user.Mobile + "\t"));
            // The OTP is the four digits at the very end of the message.
            return Regex.Match(sms, $"Hi Test {user.LoginId}\\. Your Digital Signed Property Card OTP is:(\\d{{4}})$").Groups[1].Value;
        }

        [Fact]
        public async Task LiveSatBaraFetchesAndStoresTheSigned712()
        {
            var user = NewUser();
            Assert.Contains("Survey number 12 of village 272110001", await site.Page(Live(user)));
            // The pdf column holds base64 (the Verify712 login test decodes it), and a PDF in
            // base64 starts with JVBERi.
            Assert.StartsWith("JVBERi", (string)Scalar("SELECT pdf FROM signed_satbara WHERE login_id = @p0", user.LoginId));
            Assert.Equal("SUCCESS", Scalar("SELECT status FROM download_status WHERE login_id = @p0", user.LoginId));

            // With no pin the page reports the 7/12 as not available; the DSP stub answers an
            // empty pin with the text Incomplete rather than a PDF.
            Assert.Contains("This satabara not available.", await site.Page(Live(user, "")));
            // A mobile number that no user has makes the page redirect to the site root.
            var stranger = await new Site().Get(Live(new User("none", "", "1")));
            Assert.Equal("/", stranger.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task LiveSatBaraDownloadIsKeptAndDownloadsAgain()
        {
            var user = NewUser();
            await site.Page($"/Satbara/LiveSatBara?dcode=32&tcode=4&ccode=273280001&survey=12&doctype=712&mob={user.Mobile}&pin=12");
            // savevalue keeps the chosen place for the session; the POST to LiveSatBara that
            // follows downloads it and writes one download_history row.
            Assert.Equal("\"2026-11-02\"", await site.Text("/Satbara/savevalue", ("distcode", "32"), ("Tahsilcode", "4"), ("VilID", "273280001"), ("selected_surveyno", "12")));
            Assert.Equal(HttpStatusCode.OK, (await site.Post("/Satbara/LiveSatBara")).StatusCode);
            Assert.Equal(1, Count("SELECT count(*) FROM download_history WHERE login_id = @p0", user.LoginId));
            var history = await site.Page("/Satbara/UtilizationHistory");
            // The link sits in an href, so its & arrive as &amp; and are decoded before use.
            var link = WebUtility.HtmlDecode(Regex.Match(history, "href=\"(/Satbara/Download\\?sno=[^\"]+)\"").Groups[1].Value);
            Assert.Contains("Village_name=Phukta&documentno=12", link);
            var download = await site.Get(link);
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
            Assert.Contains("Village code: 273280001", PdfText(await site.Bytes(download)));
            // The same link from a client without the session gives 0 instead of the PDF.
            Assert.Equal("0", await (await new Site().Get(link)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MobileDownloadGivesTheStoredPdf()
        {
            var user = NewUser("200808839369");
            await site.Page(Live(user, "&pin=44"));
            Assert.Contains("Your signed 7/12", await site.Page("/Satbara/MDownloadSatbara"));
            // Only pin 44 is sent; the DSP stub joins the non-empty pins with a slash, so the PDF
            // reads 44 alone.
            Assert.Contains("Survey / pins: 44", PdfText(await site.Bytes(await site.Get("/Satbara/MoDownloadSatbara"))));
        }

        [Fact]
        public async Task PRNsAndBalanceOfTheUser()
        {
            var prn = await PaidUser(NewUser());
            // One PRN with nothing spent, so its amount and remaining are both 500.
            Assert.Equal($"[{{\"prn\":\"{prn}\",\"amount\":500,\"remaining\":500}}]", await site.Text("/Satbara/GetPRN"));
            Assert.Equal("\"500\"", await site.Text("/Satbara/totalPRNAmount"));
        }

        [Fact]
        public async Task PaidDownloadFromTheDspServiceOrTheTahsilSchema()
        {
            var user = NewUser();
            var prn = await PaidUser(user);
            Assert.Contains("Download your 7/12", await site.Page("/Satbara/DownloadSatbara"));
            // verifyPayment gives t while the PRN still has enough left for a download.
            Assert.Equal("\"t\"", await site.Text("/Satbara/verifyPayment"));
            Assert.Contains("Village code: 272110001", PdfText(await site.Bytes(await site.Post("/Satbara/DownloadSatbara"))));
            // One download costs 15: 500 - 15 = 485, and a single deface row of 15 records it.
            Assert.Equal("\"485\"", await site.Text("/Satbara/totalPRNAmount"));
            Assert.Equal(1, Count("SELECT count(*) FROM deface WHERE prn = @p0 AND amount = 15", prn));

            var other = NewUser();
            // A second SatbaraTests instance brings its own Site, so this user's session stays
            // apart from the first.
            var browser = new SatbaraTests();
            await browser.PaidUser(other, "dcode=32&tcode=4&ccode=273280001&pin=12");
            Assert.Contains("Verification number: 3204100000000012", PdfText(await site.Bytes(await browser.site.Post("/Satbara/DownloadSatbara"))));
            Assert.Equal(1, Count("SELECT count(*) FROM download_history WHERE login_id = @p0 AND village_code = 273280001", other.LoginId));
        }

        [Fact]
        public async Task NoDocumentShowsTheDownloadPage()
        {
            // This tahsil has no pin; Incomplete is what the DSP stub returns for a request
            // without a pin, and the page shows it as its message.
            await PaidUser(NewUser(), "dcode=27&tcode=1&ccode=272110001");
            Assert.Contains("id=\"message\">Incomplete<", await site.Text("/Satbara/DownloadSatbara"));
            var browser = new SatbaraTests();
            await browser.PaidUser(NewUser(), "dcode=32&tcode=4&ccode=273280002&pin=12");
            Assert.Contains("Download your 7/12", await browser.site.Text("/Satbara/DownloadSatbara"));
        }

        [Fact]
        public async Task NoDownloadPastThePRNsAmount()
        {
            var prn = await PaidUser(NewUser());
            // Marking 490 of the 500 as spent leaves 10, less than the 15 a download took in the
            // test above, so verifyPayment refuses.
            Execute("INSERT INTO deface (prn, amount) VALUES (@p0, 490)", prn);
            Assert.Equal("\"f\"", await site.Text("/Satbara/verifyPayment"));
        }

        [Fact]
        public async Task ReportReceiptAndSearchOfAPRN()
        {
            var prn = await PaidUser(NewUser());
            // One download, so the report shows 15 used and 485 left.
            await site.Post("/Satbara/DownloadSatbara");
            var report = await site.Page("/Satbara/Report");
            Assert.Contains($"<span id=\"prn\">{prn}</span>", report);
            Assert.Contains("<td id=\"utilise_amount\">15</td>", report);
            Assert.Contains("<td id=\"remaining_amount\">485</td>", report);
            var receipt = await site.Page("/Satbara/ReceiptbyPRN");
            Assert.Contains("<td>Wagholi</td>", receipt);
            Assert.Contains("<td id=\"amount\">500.00</td>", receipt);
            Assert.Contains("Search a PRN", await site.Page("/Satbara/SearchPRN"));
            // SearchPRN answers f for a PRN that does not exist and t for the user's own, wrapped
            // in an object with a Data property.
            Assert.Equal("{\"Data\":\"f\"}", await site.Text("/Satbara/SearchPRN", ("prn", "000000000000")));
            Assert.Equal("{\"Data\":\"t\"}", await site.Text("/Satbara/SearchPRN", ("prn", prn)));
            Assert.Contains($"PRN {prn}", await site.Page("/Satbara/SearchByPRN"));
        }

        [Fact]
        public async Task HistoriesTenAPageWithPagingLinks()
        {
            var user = NewUser();
            Assert.Equal("\"t\"", await site.SignIn(user));
            for (var i = 0; i < 11; i++)
            {
                // The PRN is the login id plus the index to keep the eleven distinct; 'S' || @p1
                // joins S to the index in SQL, giving survey numbers S0 to S10.
                Execute("INSERT INTO payments (prn, login_id, amount) VALUES (@p0, @p1, 20)", user.LoginId + i, user.LoginId);
                Execute("INSERT INTO deface (login_id, survey_no) VALUES (@p0, 'S' || @p1)", user.LoginId, i.ToString());
            }
            foreach (var page in new[] { "/Satbara/paymentDetails", "/Satbara/UtilizationHistory" })
            {
                var first = await site.Page(page);
                // 11 rows at ten a page give 10 on page 1 and 1 on page 2; each page has one <tr>
                // besides them, hence 11 and 2.
                Assert.Equal(11, Regex.Matches(first, "<tr>").Count);
                Assert.Contains("Page 1 of 2", first);
                Assert.Contains("href=\"?page=2\"", first);
                var second = await site.Page(page + "?page=2");
                Assert.Equal(2, Regex.Matches(second, "<tr>").Count);
                Assert.Contains("href=\"?page=1\"", second);
            }
        }

        [Fact]
        public async Task CaptchaValidation()
        {
            // Same alphabet as the captcha stub's GetRandomString; the captcha reader is given it
            // so it looks only for these characters.
            const string letters = "ABCDEFGHJKLMNPRSTUVWXYZ23456789";
            var answer = "";
            // Up to ten tries, each with a fresh captcha, stopping at the first t.
            for (var i = 0; i < 10 && answer != "\"t\""; i++)
                answer = await site.Text("/Satbara/CaptchaValidation", ("Usercaptcha", await site.Captcha("/Satbara/GetCaptchaImage", letters)));
            Assert.Equal("\"t\"", answer);
            // 1 is not among those letters, so 11111 cannot be a captcha drawn from them.
            Assert.Equal("\"f\"", await site.Text("/Satbara/CaptchaValidation", ("Usercaptcha", "11111")));
        }

        [Fact]
        public async Task PropertyCardListsAndDownload()
        {
            var user = NewUser();
            Assert.Equal("\"t\"", await site.SignIn(user));
            // Without the extra argument to Get the page redirects to the site root; with it the
            // page opens.
            Assert.Equal("/", (await site.Get("/PropertyCard/PropertyCard")).Headers.Location.OriginalString);
            Assert.Contains("Digitally signed property card", await (await site.Get("/PropertyCard/PropertyCard", "http://127.0.0.1:8080/")).Content.ReadAsStringAsync());
            Assert.Contains("\"regionname\":\"Pune\"", await site.Text("/PropertyCard/Getregion"));
            // Districts are filtered by region code, so region 2 lists Nagpur but not Pune.
            var districts = await site.Text("/PropertyCard/GetPCDistrict", ("regioncode", "2"));
            Assert.Contains("\"distname\":\"Nagpur\"", districts);
            Assert.DoesNotContain("Pune", districts);
            Assert.Contains("\"Officecode\":\"2701\"", await site.Text("/PropertyCard/GetPCOffice", ("distcode", "27")));
            Assert.Contains("\"Villagename\":\"Shivajinagar\"", await site.Text("/PropertyCard/GetPCVillage", ("Officecode", "2701")));
            // Only the village's CTS numbers that start with the entered 1 come back, 101 and 102
            // in this order.
            var cts = await site.Text("/PropertyCard/GetCTSOno", ("Villagecode", "270101"), ("entered_ctsono", "1"));
            Assert.Equal(new[] { "101", "102" }, Regex.Matches(cts, "\"ctsono\":\"(\\d+)\"").Select(m => m.Groups[1].Value));

            Task<HttpResponseMessage> Card() => site.Post("/PropertyCard/PropertyCard", ("ddlRegion", "1"), ("ddlPCDist", "27"), ("ddlPCOffice", "2701"),
                ("ddlvillage", "270101"), ("ddlctso", "101"), ("conformno", "Yes"), ("txt_conform_ctsono", "215"));
            // Before the OTP is verified the form answers with an HTML page instead of the card.
            Assert.Equal("text/html", (await Card()).Content.Headers.ContentType.MediaType);
            Assert.Equal("\"true\"", await site.Text("/PropertyCard/verifyotp", ("EnteredOTP", await Otp(user))));
            // The card shows 215, the number typed in txt_conform_ctsono, not the 101 picked in
            // ddlctso, and the download history stores 215 as well.
            var text = PdfText(await site.Bytes(await Card()));
            Assert.Contains("Village: Shivajinagar", text);
            Assert.Contains("CTS number: 215", text);
            Assert.Equal("215", Scalar("SELECT ctsno FROM pc_download_history WHERE login_id = @p0", user.LoginId));
        }

        [Fact]
        public async Task OtpGoesToTheUsersMobile()
        {
            var user = NewUser();
            Assert.Equal("\"t\"", await site.SignIn(user));
            await site.Get("/PropertyCard/PropertyCard", "http://127.0.0.1:8080/");
            Task<string> Verify(string otp) => site.Text("/PropertyCard/verifyotp", ("EnteredOTP", otp));
            var otp = await Otp(user);
            // A wrong OTP gives false and leaves the right one still usable.
            Assert.Equal("\"false\"", await Verify("0000"));
            Assert.Equal("\"true\"", await Verify(otp));

            otp = await Otp(user);
            // After three wrong entries even the right, fresh OTP is refused.
            for (var i = 0; i < 3; i++)
                Assert.Equal("\"false\"", await Verify("0000"));
            Assert.Equal("\"false\"", await Verify(otp));
        }

        [Fact]
        public async Task PlainPagesOpen()
        {
            Assert.Contains("verification number", await site.Page("/Satbara/LiveSatBaraSign"));
            Assert.Contains("Portal statistics", await site.Page("/Satbara/satbaracount"));
            // /Satbara/test returns the bare text 0.
            Assert.Equal("0", await (await site.Get("/Satbara/test")).Content.ReadAsStringAsync());
            Assert.Contains("Something went wrong", await site.Page("/Login/Error"));
        }
    }
}
