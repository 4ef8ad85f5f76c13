namespace Utility.Support {
    using System.Drawing;

    /// <summary>
    /// Holds the rendered image and the Base64 MD5 of the lowercased answer text.
    /// </summary>
    internal class Captcha
    {
        private string m_captchaHash;
        private Bitmap m_captchaImage;

        public string CaptchaHash
        {
            get { return m_captchaHash; }
            set { m_captchaHash = value; }
        }

        public Bitmap CaptchaImage
        {
            get { return m_captchaImage; }
            set { m_captchaImage = value; }
        }
    }
}
