// Type: BRIRITOR.email
using System;
using System.Net;
using System.Net.Mail;
using System.EnterpriseServices;

namespace BRIRITOR
{
    /// <summary>
    /// Serviced component with two methods that report success as 1 and failure as 0 instead of
    /// throwing.
    /// </summary>
    [Description("Serviced Component")]
    [EventTrackingEnabled(true)]
    public class email : System.EnterpriseServices.ServicedComponent, iInterface
    {
        // Default constructor.
        public email()
        {
        }

        public int checkConnection()
        {
            int functionReturnValue = 0;

            IPHostEntry ipHostInfo = new IPHostEntry();

            // Success only means the DNS lookup for the mail vendor's host resolved; any
            // exception, such as no network or an unknown host, gives 0.
            try
            {
                ipHostInfo = Dns.GetHostEntry("www.mailvendor.example");
                functionReturnValue = 1;
            }
            catch
            {
                functionReturnValue = 0;
            }
            return functionReturnValue;

        }

        public int emailSend(string strFromAdd, string strToAdd, string strSubject, string strContent, string strAttcPath)
        {
            int functionReturnValue = 0;

            MailMessage oMail = new MailMessage();
            SmtpClient oSmtpClient = null;
            Attachment mailAttc = null;

            // These constructors sit outside the try, so a malformed address or a missing
            // attachment file throws to the caller instead of returning 0.
            oMail.From = new MailAddress(strFromAdd);
            oMail.To.Add(strToAdd);
            oMail.Subject = strSubject;
            oMail.Body = strContent;

            oSmtpClient = new SmtpClient("secure.mailvendor.example");

            mailAttc = new Attachment(strAttcPath);
            oMail.Attachments.Add(mailAttc);

            try
            {
                oSmtpClient.Send(oMail);

                // Disposing after the send releases the attachment's open file stream.
                mailAttc.Dispose();
                functionReturnValue = 1;
                
            }
            catch
            {
                // Any SMTP failure collapses to 0, so the caller gets no detail about the cause.
                functionReturnValue = 0;
            }

            return functionReturnValue;
            
        }


    }
}
