/*
 * Holds the serial number as a string, not a number, so whatever format the caller uses is kept as
 * given.
 */
namespace Xades
{
    class X509SerialNumber
    {
        private string x509SerialNumber = "";

        public void setx509SerialNumber(string x509SerialNumber)
        {
            this.x509SerialNumber = x509SerialNumber;
        }

        public string getx509SerialNumber()
        {
            return x509SerialNumber;
        }
    }
}
