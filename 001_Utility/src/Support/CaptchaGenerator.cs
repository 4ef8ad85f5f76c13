using System;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Utility.Support
{
    internal class CaptchaGenerator
    {
        /// <summary>  
        /// Private instance variable  
        /// </summary>   
        private static CaptchaGenerator m_instance;
        /// <summary>  
        /// Singleton property  
        /// </summary>  
        public static CaptchaGenerator Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new CaptchaGenerator();

                return m_instance;
            }
        }
        /// <summary>  
        /// Validate captcha and hash is matching or not.  
        /// </summary>  
        /// <param name="captcha">The Captcha as text</param>  
        /// <param name="captchaHash">The captcha hash text</param>  
        public bool IsValidCaptcha(string captcha, string captchaHash)
        {
            // Lowercases the input the same way the hash was built from the lowercased text, so
            // answers match regardless of case. A null captcha throws.
            return captchaHash == Convert.ToBase64String(
                MD5.Create().ComputeHash(
                    Encoding.UTF8.GetBytes(captcha.ToLower())));
        }
        /// <summary>  
        /// Generate Captcha Image and Hash.  
        /// </summary>  
        /// <returns>Captcha objet</returns>  
        public Captcha GetCaptchaImage()
        {
            // The answer is four letters A–Z drawn into a 100x20 image.
            string text = generateRandomString(4).ToUpper();
            return GenerateImage(text, 100, 20, "Arial");
        }
        private Captcha GenerateImage(string text, int width,
            int height, string fontFamily)
        {
            Random r = new Random();
            Bitmap bmp = new Bitmap(width, height,
                PixelFormat.Format32bppArgb);
            Graphics graph = Graphics.FromImage(bmp);
            graph.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rect = new Rectangle(0, 0, width, height);
            HatchBrush hatchBrush = new HatchBrush(HatchStyle.Wave,
                Color.LightGray, Color.White);

            graph.FillRectangle(hatchBrush, rect);

            SizeF size;
            // Starts one point above the height because the loop decrements before the first
            // measure. The do-while always runs once, so font is non-null after it.
            float fontSize = rect.Height + 1;
            Font font = null;

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            do
            {
                // Shrinks the font one point per pass until the measured text fits the width; at
                // height 20 the first try is 20pt.
                fontSize--;
                if (font != null) font.Dispose();
                font = new Font(fontFamily, fontSize, FontStyle.Bold);
                size = graph.MeasureString(text, font, new SizeF(width,
                    height), format);
            } while (size.Width > rect.Width);

            GraphicsPath path = new GraphicsPath();
            path.AddString(text, font.FontFamily, (int)font.Style,
                font.Size, rect, format);

            // Each warp corner moves inward by up to a quarter of the size. For 100x20, x offsets
            // are 0–24.75 and y offsets 0–4.75.
            float v = 4F;
            PointF[] points =
        {
            new PointF(r.Next(rect.Width) / v, r.Next(rect.Height) / v),
            new PointF(rect.Width - r.Next(rect.Width) / v, r.Next
                (rect.Height) / v),
            new PointF(r.Next(rect.Width) / v, rect.Height - r.Next
                (rect.Height) / v),
            new PointF(rect.Width - r.Next(rect.Width) / v, rect.Height
                - r.Next(rect.Height) / v)
        };

            Matrix matrix = new Matrix();
            matrix.Translate(0F, 0F);
            path.Warp(points, rect, matrix, WarpMode.Perspective, 0F);

            hatchBrush.Dispose();
            hatchBrush = new HatchBrush(HatchStyle.DashedUpwardDiagonal,
                Color.DarkGray, Color.Black);
            graph.FillPath(hatchBrush, path);

            int m = Math.Max(rect.Width, rect.Height);
            // The noise count is area/30, so 100*20/30 gives 66 dots. Their size bound is m/50 =
            // 2, so r.Next gives 0 or 1 px.
            for (int i = 0; i < (int)(rect.Width * rect.Height / 30F); i++)
            {
                int x = r.Next(rect.Width);
                int y = r.Next(rect.Height);
                int w = r.Next(m / 50);
                int h = r.Next(m / 50);
                graph.FillEllipse(hatchBrush, x, y, w, h);
            }

            font.Dispose();
            hatchBrush.Dispose();
            path.Dispose();
            matrix.Dispose();
            format.Dispose();
            graph.Dispose();

            // The bitmap is not disposed here; it goes to the caller inside Captcha, and the
            // caller owns it.
            Captcha captcha = new Captcha();
            captcha.CaptchaImage = bmp;
            captcha.CaptchaHash = Convert.ToBase64String(
                MD5.Create().ComputeHash(
                    Encoding.UTF8.GetBytes(text.ToLower())));

            return captcha;
        }
        /// <summary>  
        /// Generate Random Text.  
        /// </summary>  
        /// <param name="size">Site of random text.</param>  
        /// <returns>Random Text</returns>  
        private string generateRandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            byte[] data = new byte[1];
            char ch;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < size; i++)
                {
                    random.GetBytes(data);
                    // Maps each random byte onto character codes 65..90 ('A'..'Z'). For example,
                    // byte 27 gives 27 % 26 = 1, which is 'B'.
                    ch = Convert.ToChar(65 + data[0] % 26);
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }
    }
}
