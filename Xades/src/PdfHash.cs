/*
 * Downloads a fixed PDF over HTTP and returns the Base64 text of its SHA-1 digest. ReadFully
 * drains the response stream into an array trimmed to the exact byte count, which getHashPdf then
 * hashes.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace Xades
{
    class PdfHash
    {
		public static byte[] ReadFully(Stream stream, int initialLength)
		{
			// If we've been passed an unhelpful initial length, just
			// use 50K.
			if (initialLength < 1)
			{
				initialLength = 51200;
			}

			byte[] buffer = new byte[initialLength];
			byte[] buffer2 = new byte[51200];
			int read=0;
			int len=0;

			len = stream.Read(buffer2, 0, 51200);
			while (len > 0)
			{
				// Grows by doubling; with the default 51200 start each chunk is at most 51200
				// bytes, so one doubling always fits it. Example: a first full chunk gives 0+51200
				// >= 51200, so the buffer becomes 102400.
				if (read+len >= buffer.Length)
				{
					byte[] inter = new byte[buffer.Length*2];
						Array.Copy(buffer,inter,buffer.Length);
						buffer = inter;
						Array.Copy(buffer2,0,buffer,read,len);
						read+=len;
				}
				else
				{
						Array.Copy(buffer2,0,buffer,read,len);
						read+=len;
				}
				len = stream.Read(buffer2, 0, 51200);
			}
			byte[] fill = new byte[read];
			Array.Copy(buffer,fill,read);
			return fill;
		}

		public String getHashPdf()
		{
		    WebRequest wr =
			    WebRequest.Create("http://www.facturae.es/politica_de_firma_formato_facturae/politica_de_firma_formato_facturae_v3_1.pdf");
		    wr.Timeout = 25000;
		    WebResponse respuesta = wr.GetResponse();

		    byte[] b = ReadFully (respuesta.GetResponseStream (), 0);

		    byte[] hashValue = new SHA1Managed().ComputeHash(b);

		    // SHA-1 yields 20 bytes, so the result is always 28 Base64 characters.
		    return Convert.ToBase64String(hashValue);
		}
	}
}
