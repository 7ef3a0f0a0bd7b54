/*
 * End-to-end tests, over HTTP, of the login page and its counters, sign-in, forgot password,
 * logout, 7/12 verification by number, and the payment and bank-response paths. Each test holds
 * one Site client whose session carries from call to call, so a sign-in or a captcha read applies
 * to later requests, and a new Site stands for another browser without that session. Users come
 * from NewUser, and the database is checked or seeded with Count, Scalar and Execute. Payment
 * tests make a PRN with Pay and feed the site bank answers built by Paid and Verified.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static Digitalsign712.Tests.Site;

namespace Digitalsign712.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// One client for the whole test; state from earlier calls carries into later ones, so the
        /// calls in a test depend on their order.
        /// </summary>
        readonly Site site = new Site();

        [Fact]
        public async Task LoginPageShowsSaltCountsAndCaptcha()
        {
            var page = await site.Page("/");
            // The salt is 18 characters of lower-case hex digits and dashes, placed in the page as
            // the value of the element with id salt.
            Assert.Matches("id=\"salt\" value=\"[0-9a-f-]{18}\"", page);
            Assert.Matches("Online users: \\d+ \\| Visitors: <span id=\"totalcountvisitor\">\\d+</span> \\| Downloads: \\d+", page);
            var captcha = await site.Get("/Login/GetCaptchaImage");
            Assert.Equal("image/png", captcha.Content.Headers.ContentType.MediaType);
            // On the login page the captcha text must be exactly five digits.
            Assert.Matches("^\\d{5}$", await site.Captcha());
        }

        [Fact]
        public async Task SignInAnswersTFOrCAndWritesTheAudit()
        {
            var user = NewUser();
            // A wrong password gives f; the reply is a JSON string, hence the escaped quotes
            // around each expected answer.
            Assert.Equal("\"f\"", await site.SignIn(user, "wrong"));
            await site.Page("/Login/Login");
            // After the login page is loaded, the captcha 1 gives c even though the password x is
            // wrong as well, so the captcha answer comes before the password check.
            Assert.Equal("\"c\"", await site.Text("/Login/verifyUser", ("loginId", user.LoginId), ("password", "x"), ("captch", "1")));
            // Neither failed attempt leaves an audit_trail row; only the successful sign-in below
            // adds exactly one.
            Assert.Equal(0, Count("SELECT count(*) FROM audit_trail WHERE login_id = @p0", user.LoginId));
            Assert.Equal("\"t\"", await site.SignIn(user));
            Assert.Equal(1, Count("SELECT count(*) FROM audit_trail WHERE login_id = @p0", user.LoginId));
            // A user who has paid nothing gets an empty JSON array of PRNs.
            Assert.Equal("[]", await site.Text("/Satbara/GetPRN"));
        }

        [Fact]
        public async Task CountsMoveWithVisitsDownloadsAndUsers()
        {
            string[] counts = { "Gettodaysvisitor", "Getotalcountvisitor", "getDownloadCount", "getTodayDownloadCount", "getTodayDownloadPRCount", "getRegisterUserCount", "getPropertyCardDownloadCount" };
            // Reads all seven counters at once; each reply is cut down to its first run of digits,
            // so a quoted number and one inside markup both parse.
            async Task<long[]> Read() => await Task.WhenAll(counts.Select(async c => long.Parse(Regex.Match(await site.Text("/Login/" + c), "\\d+").Value)));
            var before = await Read();
            // Between the two reads the test visits a page, registers a user and adds one row to
            // each download table, then expects every counter to be strictly higher.
            await site.Page("/Login/Login");
            NewUser();
            Execute("INSERT INTO download_history (login_id) VALUES ('counted')");
            Execute("INSERT INTO pc_download_history (login_id) VALUES ('counted')");
            var after = await Read();
            // The counter's name is the assertion message, so a failure shows which one did not
            // rise.
            Assert.All(counts.Select((c, i) => (c, i)), x => Assert.True(after[x.i] > before[x.i], x.c));
        }

        [Fact]
        public async Task ForgotPasswordSetsANewPasswordThatSignsIn()
        {
            var user = NewUser();
            Assert.Contains("Forgot password", await site.Page("/Login/ForgotPassword"));
            // A known login id gets its security question back as a JSON string; an unknown one
            // gets invalidUser.
            Assert.Equal("\"Your first school?\"", await site.Text("/Login/getVerifyLoginID", ("Userid", user.LoginId)));
            Assert.Equal("\"invalidUser\"", await site.Text("/Login/getVerifyLoginID", ("Userid", "nobody")));
            // The answer and the date of birth must both match; a date one day off gives 0.
            Assert.Equal("1", await site.Text("/Login/getVerifyAnswerDOB", ("Userid", user.LoginId), ("Useranswer", "Nutan"), ("Userdob", "1990-05-17")));
            Assert.Equal("0", await site.Text("/Login/getVerifyAnswerDOB", ("Userid", user.LoginId), ("Useranswer", "Nutan"), ("Userdob", "1990-05-18")));
            // The new password is sent as the lower-case hex SHA-256 of changed, 64 characters,
            // while SignIn later succeeds with the plain word changed.
            var newPassword = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData("changed"u8));
            async Task<string> Change(string answer, string password, string captcha) => await site.Text("/Login/verifyForgotpass",
                ("Userid", user.LoginId), ("Useranswer", answer), ("Userdob", "1990-05-17"), ("Userpassword", password), ("Usercaptcha", captcha));
            // These four calls show the order of checks: an empty password is reported first, then
            // a wrong answer even with no captcha, then a password that is not the 64-character
            // hash, and only then the captcha.
            Assert.Equal("\"Enter Password\"", await Change("Nutan", "", ""));
            Assert.Equal("\"Incorrect answer or Date of Birth\"", await Change("Other", newPassword, ""));
            Assert.Equal("\"Incorrect Password\"", await Change("Nutan", "short", ""));
            Assert.Equal("\"Incorrect Captcha\"", await Change("Nutan", newPassword, "1"));
            var answer = "";
            // Up to ten tries, each with a fresh captcha, stopping at the first success; the
            // assert after the loop fails if none worked.
            for (var i = 0; i < 10 && answer != "\"Password Changed Successfully\""; i++)
                answer = await Change("Nutan", newPassword, await site.Captcha());
            Assert.Equal("\"Password Changed Successfully\"", answer);
            // A fresh Site signs in with the new password, so the check does not rest on this
            // client's session.
            Assert.Equal("\"t\"", await new Site().SignIn(user, "changed"));

            var guessed = NewUser();
            // Five wrong answers for a second user, after which even the right answer gives 0:
            // repeated wrong answers block the check.
            for (var i = 0; i < 5; i++)
                await site.Text("/Login/getVerifyAnswerDOB", ("Userid", guessed.LoginId), ("Useranswer", "Other"), ("Userdob", "1990-05-17"));
            Assert.Equal("0", await site.Text("/Login/getVerifyAnswerDOB", ("Userid", guessed.LoginId), ("Useranswer", "Nutan"), ("Userdob", "1990-05-17")));
        }

        [Fact]
        public async Task LogoutClearsTheSession()
        {
            Assert.Equal("\"t\"", await site.SignIn(NewUser()));
            var logout = await site.Get("/Login/logout");
            Assert.Equal(HttpStatusCode.Redirect, logout.StatusCode);
            Assert.Equal("/", logout.Headers.Location.OriginalString);
            // After logout a post to a page that needs sign-in is redirected to /LogIn/Error, with
            // a capital I.
            Assert.Equal("/LogIn/Error", (await site.Post("/Satbara/GetPRN")).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task Verify712GivesStoredAndIssuedExtractsWithPageNumbers()
        {
            var user = NewUser();
            // Asking for the 7/12 of survey 8 with pin 8 stores the issued PDF, base64-encoded, in
            // signed_satbara under this user's login id.
            await site.Page($"/Satbara/LiveSatBara?dcode=27&tcode=1&ccode=272110001&survey=8&doctype=712&mob={user.Mobile}&pin=8");
            var issued = Convert.FromBase64String((string)Scalar("SELECT pdf FROM signed_satbara WHERE login_id = @p0", user.LoginId));
            // The 16-digit verification number is read from the PDF's own text.
            var number = Regex.Match(PdfText(issued), "Verification number: (\\d{16})").Groups[1].Value;
            var verified = await site.Post("/Login/Verify712", ("verificaionno", number));
            // The DSP stub's PDF carries no page numbers, so the Page 1 of 1 footer is added by
            // the site when it hands the extract back.
            Assert.Contains("Page 1 of 1", PdfText(await site.Bytes(verified)));

            // A fixed number with an extract already stored, fetched through the Satbara
            // controller, then saved with saveverificationno and opened again through VerifyDoc.
            const string stored = "2607100000000031";
            Assert.Contains("Page 1 of 1", PdfText(await site.Bytes(await site.Post("/Satbara/Verify712", ("verificaionno", stored)))));
            Assert.Equal("1", await site.Text("/Satbara/saveverificationno", ("verificationno", stored)));
            var doc = PdfText(await site.Bytes(await site.Get("/Satbara/VerifyDoc")));
            Assert.Contains("Page 1 of 1", doc);
            Assert.Contains($"Verification number: {stored}", doc);

            // A number without an extract gives a page asking to try again instead of a PDF.
            Assert.Contains("Please try again", await site.Text("/Login/Verify712", ("verificaionno", "3204000000000000")));
        }

        [Fact]
        public async Task PaymentIsStoredAndTheBanksAnswerShown()
        {
            var user = NewUser();
            Assert.Equal("\"t\"", await site.SignIn(user));
            Assert.Equal("/Payment/EntryDetails", (await site.Get("/Payment/NewPayment")).Headers.Location.OriginalString);
            // 0 and 1001 lie outside 15 to 1000 and 15.5 is not whole; all three get the same
            // range message.
            foreach (var amount in new[] { "0", "1001", "15.5" })
                Assert.Contains("Enter Amount Between 15 to 1000", await site.Text("/Payment/EntryDetails", ("txgt_Amount", amount)));
            var prn = await site.Pay(500);
            // encriptData gives the encrypted request for the bank; decrypted, its fields are
            // separated by | and include the amount 500.
            Assert.Contains("|500|", Decrypt((await site.Text("/Payment/encriptData")).Trim('"')));
            Assert.Equal(500, Count("SELECT amount FROM payments WHERE prn = @p0 AND login_id = @p1", prn, user.LoginId));
            // Until the bank answers, the stored status is FAIL and the PRN adds nothing to the
            // total.
            Assert.Equal("FAIL", Scalar("SELECT status FROM payment_response WHERE prn = @p0", prn));
            Assert.Equal("\"0\"", await site.Text("/Satbara/totalPRNAmount"));

            // The bank's success answer for this PRN, posted with a bank code and merchant id,
            // shows the PRN and raises the total to 500.
            var paid = await site.Text("/Satbara/PaymentSuccessful", ("encData", Paid(prn, 500)), ("Bank_Code", "SBIN"), ("merchIdVal", "1000003"));
            Assert.Contains($"<span id=\"prn\">{prn}</span>", paid);
            Assert.Equal("\"500\"", await site.Text("/Satbara/totalPRNAmount"));
        }

        [Fact]
        public async Task PushedResultsAreStoredAgainstTheirPRN()
        {
            var user = NewUser();
            Assert.Equal("\"t\"", await site.SignIn(user));
            var prn = await site.Pay(100);
            // The push comes from a fresh Site, without the user's session, and is still stored as
            // a push row with status SUCCESS.
            await new Site().Post("/Login/Successful_fail_response", ("pushRespData", Paid(prn, 100)));
            Assert.Equal("SUCCESS", Scalar("SELECT status FROM payment_response WHERE prn = @p0 AND kind = 'push'", prn));
            // Status results for the same PRN give a failure page for FAIL and a success page
            // otherwise.
            Assert.Contains("Transaction Failed, please try again", await new Site().Text("/Satbara/Successful_fail_response", ("encStatusData", Verified(prn, 100, "FAIL"))));
            Assert.Contains("Transaction Successful", await new Site().Text("/Satbara/Successful_fail_response", ("encStatusData", Verified(prn, 100))));
            // Three results were posted for this PRN, and two rows of kind push are expected.
            Assert.Equal(2, Count("SELECT count(*) FROM payment_response WHERE prn = @p0 AND kind = 'push'", prn));
        }

        [Fact]
        public async Task DoubleVerificationAsksTheBank()
        {
            Assert.Equal("\"t\"", await site.SignIn(NewUser()));
            var prn = await site.Pay(200);
            // One round of double verification in its own browser: post the PRN, read encryptQuery
            // from the next page, send it to the bank gateway from a third client with merchant
            // and aggregator ids, then post the gateway's encStatusData back from the browser.
            async Task<string> Verify(string which)
            {
                var browser = new Site();
                await browser.Post("/Login/doubleverificationFromSBI", ("txgt_PRN", which));
                var query = Field(await browser.Page("/Login/doubleverificationFromSBI_NextPage"), "encryptQuery");
                var bank = await new Site().Text("/bankgateway.axd", query, ("merchIdVal", "1000003"), ("aggIdVal", "SBIEPAY"));
                // The bank page must direct its answer back to doubleverificationResponse.
                Assert.Contains("/Login/doubleverificationResponse", bank);
                return await browser.Text("/Login/doubleverificationResponse", Field(bank, "encStatusData"));
            }
            // The paid PRN has no success answer yet, so the bank reports failure; an unknown PRN
            // gives Incorrect PRN.
            Assert.Contains("Transaction Failed.", await Verify(prn));
            Assert.Contains("Incorrect PRN", await Verify("999999999999"));
            // The decrypted request begins with an empty field, then the merchant id, then the
            // PRN.
            Assert.StartsWith($"|1000003|{prn}|", Decrypt((await site.Text("/Login/getEnteredPRN", ("txgt_PRN", prn))).Trim('"')));

            // A success status posted on the signed-in client makes the receipt show the PRN and
            // 200 with two decimals.
            Assert.Contains("Transaction Successful", await site.Text("/Login/doubleverificationResponse", ("encStatusData", Verified(prn, 200))));
            var receipt = await site.Page("/Login/ReceiptbyPRN");
            Assert.Contains($"<td id=\"prn\">{prn}</td>", receipt);
            Assert.Contains("<td id=\"amount\">200.00</td>", receipt);
        }
    }
}
