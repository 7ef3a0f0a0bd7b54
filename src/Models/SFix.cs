using System.Security.Cryptography;
using System.Text;

namespace Digitalsign712.Models
{
    public class SFix
    {
        // lowercase hex MD5 of the UTF-8 text, as the login page hashes it
        public string md5en(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
