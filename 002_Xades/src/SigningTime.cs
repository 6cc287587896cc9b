using System;

namespace Xades
{
	class SigningTime
    {
        /// <summary>
        /// The setter stores a value that the getter never returns.
        /// </summary>
        private string signingTm;

        /// <summary>
        /// Returns the current local time with its UTC offset, e.g. 2020-01-02T03:04:05+01:00.
        /// </summary>
        public string getSigningTm()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        public void setSigningTm(string sgtm)
        {
            this.signingTm = sgtm;
        }
    }
}
