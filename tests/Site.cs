// One browser on the started site (its own cookies), and what the tests put in or read from the database.
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Digitalsign712.Tests
{
    public record User(string LoginId, string Password, string Mobile);

    /// <summary>
    /// Each instance is one browser: its HttpClient has its own CookieContainer, so session cookies
    /// from sign-in or payment steps carry over only within the same Site object.
    /// </summary>
    public class Site
    {
        /// <summary>
        /// Found once per test run by FindRoot, then used to read src/Web.config for the key below.
        /// </summary>
        public static readonly string Root = FindRoot();
        static readonly string WebConfig = File.ReadAllText(Path.Combine(Root, "src", "Web.config"));
        static readonly byte[] Key = Convert.FromBase64String(Regex.Match(WebConfig, "key=\"merchantkey\" value=\"([^\"]+)\"").Groups[1].Value);
        const string Connection = "Host=127.0.0.1;Database=digitalsign712;Username=digitalsign712;Password=digitalsign712";

        /// <summary>
        /// Redirects are not followed, so callers see the 302 itself; Pay relies on this to assert
        /// that EntryDetails answers with a redirect.
        /// </summary>
        readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080"),
            Timeout = TimeSpan.FromMinutes(3)
        };

        /// <summary>
        /// Climbs from the test binary's folder through its parents until one holds src/Web.config;
        /// if none does, GetDirectoryName eventually returns null and Path.Combine throws.
        /// </summary>
        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Web.config")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Returns the response whatever its status; the optional referer is sent as the Referer
        /// header.
        /// </summary>
        public Task<HttpResponseMessage> Get(string url, string referer = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (referer != null)
                request.Headers.Referrer = new Uri(referer);
            return http.SendAsync(request);
        }

        /// <summary>
        /// Asserts 200 before reading the body, so a redirect or error fails the test here.
        /// </summary>
        public async Task<string> Page(string url)
        {
            var response = await Get(url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        public Task<HttpResponseMessage> Post(string url, params (string, string)[] fields)
        {
            return http.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
        }

        /// <summary>
        /// Reads the body without checking the status code.
        /// </summary>
        public async Task<string> Text(string url, params (string, string)[] fields)
        {
            return await (await Post(url, fields)).Content.ReadAsStringAsync();
        }

        public async Task<byte[]> Bytes(HttpResponseMessage response)
        {
            return await response.Content.ReadAsByteArrayAsync();
        }

        // reads the captcha the way a person does: from its picture
        public async Task<string> Captcha(string url = "/Login/GetCaptchaImage", string letters = "0123456789")
        {
            // Makes at most 11 attempts (i from 0 to 10). Each attempt fetches a fresh image, so a
            // misread can be retried. The last reading is returned even if it is not five
            // characters long.
            for (var i = 0; ; i++)
            {
                var file = Path.GetTempFileName();
                await File.WriteAllBytesAsync(file, await (await Get(url)).Content.ReadAsByteArrayAsync());
                // Page segmentation mode 7 treats the image as one line of text, and the whitelist
                // limits the output to the given letters.
                var ocr = Process.Start(new ProcessStartInfo("tesseract", $"{file} - --psm 7 -c tessedit_char_whitelist={letters}") { RedirectStandardOutput = true, RedirectStandardError = true });
                var text = Regex.Replace(await ocr.StandardOutput.ReadToEndAsync(), "\\s", "");
                await ocr.WaitForExitAsync();
                if (text.Length == 5 || i == 10)
                    return text;
            }
        }

        public async Task<string> SignIn(User user, string password = null)
        {
            // Uses the same SHA-256 hex value that NewUser stores. It is then hashed with MD5
            // together with the page's salt, in the order salt first, then the stored value.
            var stored = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? user.Password)));
            for (var i = 0; ; i++)
            {
                // Loads the login page on each try, so the salt and the captcha belong to the
                // current session.
                var salt = Regex.Match(await Page("/Login/Login"), "id=\"salt\" value=\"([^\"]+)\"").Groups[1].Value;
                var result = await Text("/Login/verifyUser", ("loginId", user.LoginId),
                    ("password", Hex(MD5.HashData(Encoding.UTF8.GetBytes(salt + stored)))), ("captch", await Captcha()));
                // A reply of the JSON string "c" starts another round with a new salt and captcha,
                // up to 11 rounds. Any other reply is returned as it is.
                if (result != "\"c\"" || i == 10)
                    return result;
            }
        }

        // pays nothing: asks for a payment, and the bank stand-in answers unpaid; gives the PRN
        public async Task<string> Pay(int amount)
        {
            Assert.Equal(HttpStatusCode.Redirect, (await Post("/Payment/EntryDetails", ("txgt_Amount", amount.ToString()))).StatusCode);
            var form = await Page("/Payment/NewPayment");
            var request = Regex.Match(form, "name=\"EncryptTrans\" value=\"([^\"]+)\"").Groups[1].Value;
            // The gateway post goes through a fresh Site, so it carries none of this session's
            // cookies. The answer it returns is then posted back to PaymentFail in this session.
            var bank = await new Site().Text("/bankgateway.axd", ("EncryptTrans", request), ("merchIdVal", "1000003"));
            Assert.Contains("/Satbara/PaymentFail", bank);
            Assert.Contains("Payment failed", await Text("/Satbara/PaymentFail", Field(bank, "encData"), ("Bank_Code", "SBIN"), ("merchIdVal", "1000003")));
            // The PRN is the tenth pipe-separated field (index 9) of the decrypted request.
            return Decrypt(request).Split('|')[9];
        }

        public static (string, string) Field(string html, string name)
        {
            // Returns a pair ready to pass as a form field to Post or Text. The value is
            // HTML-decoded, and it is empty if the field is absent.
            return (name, WebUtility.HtmlDecode(Regex.Match(html, $"name=\"{name}\" value=\"([^\"]+)\"").Groups[1].Value));
        }

        // what the bank posts back for a paid PRN (payment layout of Satbara/PaymentSuccessful)
        public static string Paid(string prn, int amount, string status = "SUCCESS")
        {
            // The PRN comes first, the status third and the amount fourth; for example, Paid("55",
            // 100) begins "55|ATRN55|SUCCESS|100|INR". The remaining fields are derived from the
            // PRN or fixed.
            return Encrypt($"{prn}|ATRN{prn}|{status}|{amount}|INR|NB|ONLINE|Paid|SBIN|BR{prn}|2026-12-13 10:00:00|IN|CIN{prn}|1000003|||||||||");
        }

        // the same in the layout of a double verification (Login/doubleverificationResponse)
        public static string Verified(string prn, int amount, string status = "SUCCESS")
        {
            // Here the PRN is at index 5, the amount at index 6, and the status appears at both
            // index 1 and index 7.
            return Encrypt($"ATRN{prn}|{status}|IN|INR|ONLINE|{prn}|{amount}|{status}|SBIN|BR{prn}|2026-12-13 10:00:00|NB|CIN{prn}|||||||||");
        }

        public static string Encrypt(string plain)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // Aes.Create supplies a random 16-byte IV, which is placed before the CBC ciphertext
            // (PKCS7 padding), and the whole is Base64-encoded.
            return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV)).ToArray());
        }

        public static string Decrypt(string cipher)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var all = Convert.FromBase64String(cipher);
            // Reverses Encrypt: the first 16 bytes are the IV and the rest is the ciphertext.
            return Encoding.UTF8.GetString(aes.DecryptCbc(all[16..], all[..16]));
        }

        static string Hex(byte[] bytes) => Convert.ToHexStringLower(bytes);

        public static User NewUser(string loginId = null)
        {
            // Random ids are "U" plus 10 digits, and mobiles are "9" plus 9 digits, 10 digits in
            // all.
            var id = loginId ?? "U" + Random.Shared.NextInt64(1_000_000_000, 9_999_999_999);
            var user = new User(id, "pw-" + id, "9" + Random.Shared.NextInt64(100_000_000, 999_999_999));
            // VALUES is positional, so it follows the table's column order. On a repeated login
            // id, only the password and mobile are reset.
            Execute("INSERT INTO users VALUES (@p0, @p1, 'Test ' || @p0, @p2, 'Your first school?', 'Nutan', '1990-05-17')"
                + " ON CONFLICT (login_id) DO UPDATE SET password = @p1, mobile = @p2",
                user.LoginId, Hex(SHA256.HashData(Encoding.UTF8.GetBytes(user.Password))), user.Mobile);
            return user;
        }

        public static object Scalar(string sql, params object[] values)
        {
            // Opens a new connection for each call; the values bind to @p0, @p1 and so on, in
            // order.
            using var con = new NpgsqlConnection(Connection);
            con.Open();
            using var cmd = new NpgsqlCommand(sql, con);
            for (var i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i]);
            return cmd.ExecuteScalar();
        }

        public static void Execute(string sql, params object[] values) => Scalar(sql, values);

        /// <summary>
        /// ExecuteScalar gives null when there are no rows, and Convert.ToInt64 turns that into 0.
        /// </summary>
        public static long Count(string sql, params object[] values) => Convert.ToInt64(Scalar(sql, values));

        // the text of a PDF, its compressed streams inflated
        public static string PdfText(byte[] pdf)
        {
            Assert.StartsWith("%PDF", Encoding.Latin1.GetString(pdf));
            // Latin1 maps each byte to one character, so match indices in this string are also
            // byte offsets into pdf.
            var text = new StringBuilder(Encoding.Latin1.GetString(pdf));
            // The lookbehind skips "endstream", so only stream starts match.
            foreach (Match m in Regex.Matches(text.ToString(), "(?<!end)stream\r?\n"))
            {
                try
                {
                    // Inflates from just after the keyword. Data that is not zlib throws
                    // InvalidDataException and is skipped, leaving its raw bytes only in the
                    // Latin1 text.
                    using var z = new ZLibStream(new MemoryStream(pdf, m.Index + m.Length, pdf.Length - m.Index - m.Length), CompressionMode.Decompress);
                    text.Append(new StreamReader(z, Encoding.Latin1).ReadToEnd());
                }
                catch (InvalidDataException)
                {
                }
            }
            return text.ToString();
        }
    }
}
