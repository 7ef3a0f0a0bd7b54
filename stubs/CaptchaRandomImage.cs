// Replacement for the captcha library SRVTextToImage: draws the text on a bitmap with System.Drawing and a little noise.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SRVTextToImage
{
    public class CaptchaRandomImage
    {
        private const string Letters = "ABCDEFGHJKLMNPRSTUVWXYZ23456789";
        private readonly Random random = new Random();

        public Bitmap Image { get; private set; }

        public string GetRandomString(int length)
        {
            char[] text = new char[length];
            for (int i = 0; i < length; i++)
                text[i] = Letters[random.Next(Letters.Length)];
            return new string(text);
        }

        public void GenerateImage(string text, int width, int height, Color fore, Color back)
        {
            Image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(Image))
            using (Font font = new Font(FontFamily.GenericSansSerif, height / 2, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(back);
                for (int i = 0; i < width * height / 60; i++)
                    Image.SetPixel(random.Next(width), random.Next(height), fore);
                StringFormat centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                using (Brush brush = new SolidBrush(fore))
                    g.DrawString(text, font, brush, new RectangleF(0, 0, width, height), centre);
            }
        }
    }
}
