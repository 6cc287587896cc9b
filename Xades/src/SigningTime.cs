using System;

namespace Xades
{
	class SigningTime
    {
        private string signingTm;

        /// <summary>
        /// Returns the time set, or else the current local time with its UTC offset, e.g.
        /// 2020-01-02T03:04:05+01:00.
        /// </summary>
        public string getSigningTm()
        {
            return string.IsNullOrEmpty(signingTm) ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") : signingTm;
        }

        public void setSigningTm(string sgtm)
        {
            this.signingTm = sgtm;
        }
    }
}
