// Stand-in for Chilkat's mail classes, written for TMS: Chilkat.Email, the members TMS calls,
// on a MimeKit MimeMessage. SaveXml/LoadXml keep the whole MIME text (base64) in an XML file
// of this stand-in's own format.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MimeKit;

namespace Chilkat
{
    public class Email
    {
        internal MimeMessage Message = new MimeMessage();

        public string Subject
        {
            get { return Message.Subject ?? ""; }
            set { Message.Subject = value ?? ""; }
        }

        // "Name <address>" as one string.
        public string From
        {
            get { return Message.From.Count == 0 ? "" : Message.From[0].ToString(); }
            set
            {
                Message.From.Clear();
                InternetAddressList list;
                if (!string.IsNullOrEmpty(value) && InternetAddressList.TryParse(value, out list))
                    Message.From.AddRange(list.Mailboxes.Take(1));
            }
        }

        public string FromAddress
        {
            get { var m = Message.From.Mailboxes.FirstOrDefault(); return m == null ? "" : m.Address; }
            set
            {
                var m = Message.From.Mailboxes.FirstOrDefault();
                Message.From.Clear();
                if (!string.IsNullOrEmpty(value))
                    Add(Message.From, m == null ? "" : m.Name, value);
            }
        }

        // The HTML body if there is one, else the plain-text body.
        public string Body
        {
            get { return Message.HtmlBody ?? Message.TextBody ?? ""; }
        }

        // The Date header in local time.
        public DateTime LocalDate
        {
            get { return Message.Date.LocalDateTime; }
        }

        // The POP3 UIDL of a fetched mail.
        public string Uidl { get; internal set; } = "";

        public int NumAttachments { get { return Message.Attachments.Count(); } }

        public string GetAttachmentFilename(int index)
        {
            var a = Message.Attachments.ElementAtOrDefault(index);
            return a == null ? null : a.ContentDisposition?.FileName ?? a.ContentType.Name ?? "attachment" + index;
        }

        public string GetAttachmentContentType(int index)
        {
            var a = Message.Attachments.ElementAtOrDefault(index);
            return a == null ? null : a.ContentType.MimeType;
        }

        // Saves attachment index under its file name in directory.
        public bool SaveAttachedFile(int index, string directory)
        {
            try
            {
                directory = LocalPath(directory);
                Directory.CreateDirectory(directory);
                using (var stream = File.Create(Path.Combine(directory, Path.GetFileName(GetAttachmentFilename(index)))))
                {
                    var a = Message.Attachments.ElementAt(index);
                    if (a is MimePart part)
                        part.Content.DecodeTo(stream);
                    else
                        ((MessagePart)a).Message.WriteTo(stream);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int NumTo { get { return Message.To.Mailboxes.Count(); } }
        public int NumCC { get { return Message.Cc.Mailboxes.Count(); } }
        public int NumBcc { get { return Message.Bcc.Mailboxes.Count(); } }

        public string GetToAddr(int index) { return Addr(Message.To, index); }
        public string GetCcAddr(int index) { return Addr(Message.Cc, index); }
        public string GetBccAddr(int index) { return Addr(Message.Bcc, index); }

        public bool AddTo(string friendlyName, string emailAddress) { return Add(Message.To, friendlyName, emailAddress); }

        public bool AddMultipleTo(string commaSeparatedAddresses) { return AddMultiple(Message.To, commaSeparatedAddresses); }
        public bool AddMultipleCC(string commaSeparatedAddresses) { return AddMultiple(Message.Cc, commaSeparatedAddresses); }
        public bool AddMultipleBcc(string commaSeparatedAddresses) { return AddMultiple(Message.Bcc, commaSeparatedAddresses); }

        // Replaces the header if present; an empty value removes it.
        public void AddHeaderField(string fieldName, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                Message.Headers.RemoveAll(fieldName);
            else
                Message.Headers.Replace(fieldName, fieldValue);
        }

        public string GetHeaderField(string fieldName)
        {
            return Message.Headers[fieldName] ?? "";
        }

        public void SetHtmlBody(string html)
        {
            Rebuild(html ?? "", null);
        }

        // Returns the attachment's content type, or null when the file can't be read.
        public string AddFileAttachment(string path)
        {
            try
            {
                var builder = new BodyBuilder();
                var part = builder.Attachments.Add(LocalPath(path));
                Rebuild(Message.HtmlBody, Message.TextBody, part);
                return part.ContentType.MimeType;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SaveXml(string path)
        {
            try
            {
                path = LocalPath(path);
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                byte[] mime;
                using (var ms = new MemoryStream())
                {
                    Message.WriteTo(ms);
                    mime = ms.ToArray();
                }
                var doc = new XmlDocument();
                var root = doc.CreateElement("TmsEmail");
                var node = doc.CreateElement("Mime");
                node.InnerText = Convert.ToBase64String(mime, Base64FormattingOptions.InsertLineBreaks);
                root.AppendChild(node);
                doc.AppendChild(root);
                doc.Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This reads only the stub's /TmsEmail/Mime layout. An XML file written by Chilkat's own
        /// SaveXml therefore gives false here, whereas Chilkat would load it.
        /// </summary>
        public bool LoadXml(string path)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(LocalPath(path));
                var node = doc.SelectSingleNode("/TmsEmail/Mime");
                if (node == null)
                    return false;
                using (var ms = new MemoryStream(Convert.FromBase64String(node.InnerText)))
                    Message = MimeMessage.Load(ms);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The callers build paths with '\'; on Unix that is a name character, so map it to '/'.
        internal static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static string Addr(InternetAddressList list, int index)
        {
            var m = list.Mailboxes.ElementAtOrDefault(index);
            return m == null ? null : m.Address;
        }

        private static bool Add(InternetAddressList list, string name, string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            try
            {
                list.Add(new MailboxAddress(name ?? "", address.Trim()));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool AddMultiple(InternetAddressList list, string csv)
        {
            if (string.IsNullOrWhiteSpace(csv))
                return false;
            InternetAddressList parsed;
            if (!InternetAddressList.TryParse(csv.Replace(';', ','), out parsed))
                return false;
            list.AddRange(parsed.Mailboxes);
            return true;
        }

        // Builds the body again from an HTML part, a text part and the attachments.
        private void Rebuild(string html, string text, MimeEntity newAttachment = null)
        {
            var builder = new BodyBuilder { HtmlBody = html, TextBody = text };
            foreach (var a in Message.Attachments)
                builder.Attachments.Add(a);
            if (newAttachment != null)
                builder.Attachments.Add(newAttachment);
            Message.Body = builder.ToMessageBody();
        }
    }
}
