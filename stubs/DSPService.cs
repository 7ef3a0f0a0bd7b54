// Replacement for the DSP web service that issues digitally signed 7/12 extracts. It makes the PDF itself,
// numbers it with a 16-digit verification number (district code, taluka code, then 12 digits of the record)
// and keeps each one it issued in the folder of the setting dspStore, where GetDspByUniqueID finds it again.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Digitalsign712.DSPService
{
    public class DspRequestBySurvey
    {
        public string district_code, taluka_code, ccode, pin, pin1, pin2, pin3, pin4, pin5, pin6, pin7, pin8;
    }

    public class DspRequestByUniqueID
    {
        public string uniqueID;
    }

    public class DspResponse
    {
        public byte[] dsp_data;
    }

    public class DspServiceClient
    {
        private static string Store(string uniqueID)
        {
            string folder = StubFiles.SitePath("dspStore");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, uniqueID + ".pdf");
        }

        public DspResponse GetDspBySurveyNumber(DspRequestBySurvey req)
        {
            if (string.IsNullOrEmpty(req.pin))
                return new DspResponse { dsp_data = Encoding.ASCII.GetBytes("Incomplete") };
            string[] pins = { req.pin, req.pin1, req.pin2, req.pin3, req.pin4, req.pin5, req.pin6, req.pin7, req.pin8 };
            string record = req.ccode + "|" + string.Join("|", pins);
            ulong digits;
            using (SHA256 sha = SHA256.Create())
                digits = BitConverter.ToUInt64(sha.ComputeHash(Encoding.UTF8.GetBytes(record)), 0) % 1000000000000UL;
            string uniqueID = Convert.ToInt32(req.district_code).ToString("d2") + Convert.ToInt32(req.taluka_code).ToString("d2") + digits.ToString("d12");
            string file = Store(uniqueID);
            if (!File.Exists(file))
                File.WriteAllBytes(file, StubFiles.Pdf("Village Form 7/12",
                    "District code: " + req.district_code,
                    "Taluka code: " + req.taluka_code,
                    "Village code: " + req.ccode,
                    "Survey / pins: " + string.Join(" / ", pins.Where(p => !string.IsNullOrEmpty(p))),
                    "Verification number: " + uniqueID,
                    "This extract can be verified by its verification number on the portal."));
            return new DspResponse { dsp_data = File.ReadAllBytes(file) };
        }

        public DspResponse GetDspByUniqueID(DspRequestByUniqueID req)
        {
            string file = req.uniqueID.All(char.IsDigit) ? Store(req.uniqueID) : "";
            if (!File.Exists(file))
                return new DspResponse { dsp_data = Encoding.Unicode.GetBytes("No 7/12 was issued under this number.") };
            return new DspResponse { dsp_data = File.ReadAllBytes(file) };
        }
    }
}
