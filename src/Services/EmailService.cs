/*
 * Sends mail over SMTP using server, port, login, password, default sender and SSL settings read
 * once from the Email section of configuration at construction. The two shorter SendAsync
 * overloads pass null for the sender, copy and blind-copy lists they lack and delegate to the full
 * overload. That overload builds a MailMessage, adds each trimmed non-empty recipient and logs the
 * header fields at debug level. It then sends through a new SmtpClient that is disposed after each
 * call. An SMTP failure is logged with the body and reported as false instead of thrown.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Services
{
    public class EmailService
    {
        private readonly ILogger<EmailService> _logger;
        private readonly IConfiguration _config;

        private readonly string _server;
        private readonly int _port;
        private readonly string _name;
        private readonly string _pwd;
        private readonly string _address;
        private readonly bool _enableSsl;

        public EmailService(ILogger<EmailService> logger, IConfiguration configuration)
        {
            _logger = logger;
            _config = configuration;

            _server = _config.GetValue<string>("Email:Server");//邮件服务器地点
            // An absent Email:Port reads as 0.
            _port = _config.GetValue<int>("Email:Port");
            _name = _config.GetValue<string>("Email:LoginName");//邮件地址
            _pwd = _config.GetValue<string>("Email:Password");
            _address = _config.GetValue<string>("Email:Address");

            // Read as nullable so a missing or false setting leaves _enableSsl at its default
            // false; only an explicit true turns SSL on.
            var enableSsl = _config.GetValue<bool?>("Email:EnableSsl");
            if (enableSsl == true)
            {
                _enableSsl = true;
            }
        }

        public async Task<bool> SendAsync(string[] to, bool isBodyHtml, string subject, string body)
        {
            return await SendAsync(null, to, null, null, isBodyHtml, subject, body);
        }

        public async Task<bool> SendAsync(string from, string[] to, bool isBodyHtml, string subject, string body)
        {
            return await SendAsync(from, to, null, null, isBodyHtml, subject, body);
        }

        public async Task<bool> SendAsync(string from, string[] to, string[] cc, string[] bcc, bool isBodyHtml, string subject, string body)
        {
            using (MailMessage msg = new MailMessage())
            {
                // A null from falls back to the configured Email:Address.
                msg.From = new MailAddress(from ?? _address);//发送邮件地址                      

                // Entries are trimmed and blank ones skipped, so a padded address plus an empty
                // string adds one recipient.
                if (to != null)
                    foreach (var t in to)
                    {
                        var tt = t.Trim();
                        if (tt != "")
                            msg.To.Add(new MailAddress(tt));
                    }
                if (cc != null)
                    foreach (var t in cc)
                    {
                        var tt = t.Trim();
                        if (tt != "")
                            msg.CC.Add(new MailAddress(tt));
                    }
                if (bcc != null)
                    foreach (var t in bcc)
                    {
                        var tt = t.Trim();
                        if (tt != "")
                            msg.Bcc.Add(new MailAddress(tt));
                    }

                msg.Subject = subject;//邮件主题   
                msg.IsBodyHtml = isBodyHtml;
                msg.Body = body;
                // Logs the arrays as passed, before trimming, and the from argument, which is null
                // when the default sender is used.
                _logger.LogDebug("from:{from}, to: {to}, cc:{cc}, bcc:{bcc}, isBodyHtml:{isBodyHtml}, subject:{subject}", from, to, cc, bcc, isBodyHtml, subject);

                using (SmtpClient client = new SmtpClient())
                {
                    client.Host = _server;//邮件服务器
                    client.Port = _port;
                    client.EnableSsl = _enableSsl;
                    // The credentials are built from the configured login name and password on
                    // every send.
                    client.Credentials = new NetworkCredential(_name, _pwd);

                    // Only SmtpException is caught; other exceptions from sending, and a
                    // FormatException from an unparsable address above, reach the caller.
                    try
                    {
                        await client.SendMailAsync(msg);
                    }
                    catch (SmtpException ex)
                    {
                        // The error entry includes the full body, unlike the debug entry above.
                        _logger.LogError(ex, "Send email error, from:{0}, to: {1}, cc:{2}, bcc:{3}, isBodyHtml:{4}, subject:{5}, body:{6}", from, to, cc, bcc, isBodyHtml, subject, body);
                        return false;
                    }
                    return true;
                }
            }
        }

    }
}
