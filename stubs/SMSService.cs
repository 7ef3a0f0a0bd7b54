// Stand-in for the SMS gateway's web service: each message is appended, with its mobile number,
// to the file of the setting smsOutbox, where the user (or a test) reads it.
using System;
using System.IO;

namespace Digitalsign712.SMSService
{
    public class Service1
    {
        public void smswebservice(string mobile, string message, string templateId, string ip)
        {
            File.AppendAllText(StubFiles.SitePath("smsOutbox"), mobile + "\t" + message + Environment.NewLine);
        }
    }
}
