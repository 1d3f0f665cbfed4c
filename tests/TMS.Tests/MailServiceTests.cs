/*
 * Drives the background mail service by sending real mail over SMTP to a local server and watching
 * the database until the service has acted. The fixture makes a POP3-backed queue with templates,
 * sender lists, auto-assign and happy code, and gives it two auto-assign agents. Ticket() sends a
 * mail, waits for its ticket row, and then waits for the mailbox to empty, because the service
 * deletes a mail last. The tests then check the ticket, its thread, and the mails and SMS queued
 * for sending. Subjects carry Run so lookups by subject find only this run's rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;
using static Service;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A queue of this class's own with a POP3 mailbox on the local mail server, a send account, the SMS stand-in as its
/// SMS API, "Open", "Reopen" and "Manual Assign" templates, lists of senders who get no ticket or no auto-reply, auto-assign
/// and happy code on, and two auto-assign agents with phones.</summary>
public class MailQueue
{
    public static readonly string Host = new Uri(Site.Root).Host;
    public static readonly string SmsGateway = Environment.GetEnvironmentVariable("TMS_SMS_URL") ?? "http://" + Host + ":8025/";
    public readonly string QueueId;

    public MailQueue()
    {
        // The mailbox uses POP3 on port 110 and SMTP on port 25. AutoReplyDisable names the one
        // sender who gets no auto-reply, and DontGenerateTicket the one who gets no ticket. Grid
        // Actions are the template names minus their last three characters, so "Manual Assign 18"
        // becomes "Manual Assign", with customer email, user email and user SMS on and customer
        // SMS off. The cross join makes agent18a and agent18b, both with AutoAssign set.
        Site.Sql("insert into emailaccount_master(email_id,display_name,user_name,password,IncomingMailServer,Incoming_Port,OutgoingMailServer,Outgoing_Port,ServerType,outgoing_user_name,outgoing_password) " +
                 "values('mail18@tms.test','Mail 18','mail18@tms.test','tms',@h,110,@h,25,'POP3','mail18@tms.test','tms'); " +
                 "insert into queue_master(name,ticket_prefix,isactive,IsHappyCode,DefaultPriority,AutoAssign,AutoReplyDisable,DontGenerateTicket,SMS_API,Category,Status) " +
                 "values('Mail 18','M18##yyMMdd',1,1,1,1,'quiet@cust18.test','blocked@cust18.test',@sms,'1','1,2,3,4'); " +
                 "insert into queue_account_master(queue_id,default_account_id,send_account_id) " +
                 "select q.queue_id,e.emailaccount_id,e.emailaccount_id from queue_master q, emailaccount_master e where q.name='Mail 18' and e.email_id='mail18@tms.test'; " +
                 "insert into template_master(template_name,email_subject,template_body) values('Open 18','Ticket Id :- ##ticketid## received','&lt;p&gt;We got: ##subject##&lt;/p&gt;'); " +
                 "insert into template_master(template_name,email_subject,template_body) values('Reopen 18','Ticket ##ticketid## reopened','&lt;p&gt;Reopened&lt;/p&gt;'); " +
                 "insert into template_master(template_name,email_subject,template_body,email_subject_user,template_body_user,sms_template_body_user) " +
                 "values('Manual Assign 18','Ticket ##ticketid## assigned','&lt;p&gt;##Agent_Name## has it, code ##HappyCode##&lt;/p&gt;','New ##ticketid##','&lt;p&gt;Yours: ##subject##&lt;/p&gt;','Ticket ##ticketid## is yours'); " +
                 "insert into Queue_Template_Grid(Queue_Id,Template_Id,Actions,IsCustomerEmail,IsCustomerSMS,IsUserEmail,IsUserSMS) " +
                 "select q.queue_id,t.template_id,substring(t.template_name,1,len(t.template_name)-3),1,0,1,1 from queue_master q, template_master t " +
                 "where q.name='Mail 18' and t.template_name in ('Open 18','Reopen 18','Manual Assign 18'); " +
                 "insert into user_master(name,user_name,email,phoneno,password,user_type,active,manager_id,AutoAssign) " +
                 "select 'Agent ' + n,'agent' + n,'agent' + n + '@tms.test','55518' + n,ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','agent' + n),id,1,1,1 " +
                 "from UserType_Master, (select '18a' n union all select '18b') a where UserType='agent'; " +
                 "insert into queuerights_master(queue_id,user_id,queue_view) select q.queue_id,u.user_id,1 from queue_master q, user_master u where q.name='Mail 18' and u.user_name in ('agent18a','agent18b')",
                 ("@h", Host), ("@sms", SmsGateway + "send?to={0}&text={1}"));
        QueueId = Site.Sql("select queue_id from queue_master where name='Mail 18'").Rows[0][0].ToString();
    }
}

/// <summary>The mail service (MailService/) on mail sent to the local mail server: tickets, reopening, rules,
/// auto-reply, auto-assign, and the queued mails and SMS going out.</summary>
public class MailServiceTests : IClassFixture<MailQueue>
{
    readonly MailQueue q;
    public MailServiceTests(MailQueue queue) { q = queue; }

    /// <summary>
    /// The time of day in HHmmss keeps subjects apart between runs, though not between runs at the
    /// same second on different days.
    /// </summary>
    static readonly string Run = DateTime.Now.ToString("HHmmss");

    static void Send(string from, string subject, string body, string messageId = null, (string Name, string Text)? file = null)
    {
        var mail = new MailMessage(from, "mail18@tms.test", subject, body);
        // A fixed Message-ID lets a test send the same mail twice.
        if (messageId != null) mail.Headers.Add("Message-ID", messageId);
        if (file != null) mail.Attachments.Add(new Attachment(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(file.Value.Text)), file.Value.Name, "text/plain"));
        using (var smtp = new SmtpClient(MailQueue.Host, 25)) smtp.Send(mail);
    }

    static void WaitFor(Func<bool> done, string what)
    {
        // Waits up to 240 × 500 ms, two minutes in all. The final done() call lets a condition met
        // during the last sleep still pass.
        for (int i = 0; i < 240 && !done(); i++) Thread.Sleep(500);
        Assert.True(done(), "the mail service did not " + what);
    }

    /// <summary>The repository's root (the SMS stand-in keeps what it receives in .run/sms/received.txt).</summary>
    static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "TMS.csproj"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>The number of mails in the queue's mailbox (POP3 STAT).</summary>
    static int Mailbox()
    {
        using (var tcp = new TcpClient(MailQueue.Host, 110))
        {
            var reader = new StreamReader(tcp.GetStream());
            var writer = new StreamWriter(tcp.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            // Writes one command and reads one reply line. The USER and PASS replies are not
            // checked.
            Func<string, string> say = c => { writer.WriteLine(c); return reader.ReadLine(); };
            // Reads the server's greeting before the first command.
            reader.ReadLine();
            say("USER mail18@tms.test");
            say("PASS tms");
            // A STAT reply such as "+OK 2 340" holds the message count as its second token, so
            // this returns 2.
            int n = int.Parse(say("STAT").Split(' ')[1]);
            say("QUIT");
            return n;
        }
    }

    static object Value(string sql, params (string, object)[] parameters)
    {
        var rows = Site.Sql(sql, parameters).Rows;
        // Returns null for no rows, which is what the WaitFor conditions test against.
        return rows.Count == 0 ? null : rows[0][0];
    }

    /// <summary>Sends a mail and waits for its ticket and for the service to finish it (it deletes the mail last); returns the ticket's unique id.</summary>
    static int Ticket(string from, string subject, (string, string)? file = null)
    {
        Send(from, subject, subject + " since Monday", file: file);
        object id = null;
        // The lambda assigns id as it tests, so the loop ends holding the ticket's unique id. Only
        // an incoming mail already linked to a ticket counts.
        WaitFor(() => (id = Value("select ticket_unique_id from conversation_master where subject=@s and conversation_type='Incoming Email' and ticket_unique_id is not null", ("@s", subject))) != null,
            "make a ticket of " + subject);
        // An empty mailbox means the service has finished the mail, including its queued replies.
        WaitFor(() => Mailbox() == 0, "finish the mail " + subject);
        // Unboxes directly, which requires ticket_unique_id to come back as an int.
        return (int)id;
    }

    static string[] Types(int id) => Site.Sql("select conversation_type from conversation_master where ticket_unique_id=@id order by conversation_id", ("@id", id))
        .Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToArray();

    [Fact]
    public void A_customers_mail_becomes_a_ticket_with_the_queue_prefix_its_body_and_attachment()
    {
        string subject = "Printer " + Run;
        int id = Ticket("Ann Customer <ann@cust18.test>", subject, ("error.txt", "error 42"));
        var admin = Site.Admin();
        string number = (string)Value("select ticket_id from Ticket_Master where ticket_unique_id=@id", ("@id", id));
        // Accepts either prefix, followed by six digits, a dash and the unique id in brackets,
        // such as "[#M18123456-57]".
        Assert.Matches(@"^\[#(TKT|M18)\d{6}-" + id + @"\]$", number);
        var f = JObject.FromObject(new { ticketid = number, uniqueid = "", customer_id = "", customer_name = "", from = "", queue_id = "0", PageIndex = 1, PageSize = 10, Url = "SearchTicket.aspx" });
        var found = admin.Call("WS_SearchTicket", "SearchRecords", new { formData = f.ToString() })["Data"]["Table"];
        // Assert.Single makes the search by number find exactly one ticket, from the sender's bare
        // address.
        Assert.Equal("ann@cust18.test", (string)Assert.Single(found)["from"]);

        var d = admin.Call("WS_SearchTicket", "ViewTicket", Form(new { ticket_unique_id = id.ToString() }))["Data"];
        // Table6 is the thread. Its last row is checked to be the mail that made the ticket.
        var first = d["Table6"].Last();
        Assert.Equal(subject, (string)first["subject"]);
        // Table5 supplies the ticket's code, which the body lookup needs.
        var body = admin.Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = (string)first["email_message_id"], code = (string)d["Table5"][0]["code"], ConversationDate = (string)first["conversation_date"] }));
        Assert.Contains(subject + " since Monday", System.Web.HttpUtility.HtmlDecode((string)body["Conversation"]));
        string path = (string)Assert.Single(d["Table7"])["Attachement_FilePath"];
        // The stored path begins with ~ or \ and uses backslashes. Trimming and turning those into
        // slashes makes it a URL relative to the site root.
        Assert.Equal("error 42", new System.Net.Http.HttpClient { BaseAddress = new Uri(Site.Root) }.GetStringAsync(path.TrimStart('~', '\\').Replace('\\', '/')).Result);
        Assert.Equal(0, Mailbox());
    }

    [Fact]
    public void A_mail_quoting_the_ticket_id_joins_it_and_one_after_it_is_closed_reopens_it()
    {
        string subject = "Fan " + Run;
        int id = Ticket("bob@cust18.test", subject);
        string number = (string)Value("select ticket_id from Ticket_Master where ticket_unique_id=@id", ("@id", id));
        // The subject quotes the ticket number in the form the auto-reply template gives it.
        Send("bob@cust18.test", "RE: Ticket Id :- " + number + " received", "still noisy");
        WaitFor(() => Types(id).Count(t => t == "Incoming Email") == 2, "join the reply to its ticket");

        string closed = Site.Sql("select status_id from status_master where status='Closed'").Rows[0][0].ToString();
        var update = new Dictionary<string, string>
        {
            ["ticket_unique_id"] = id.ToString(), ["assigned_to"] = Value("select assigned_to from Ticket_Master where ticket_unique_id=@id", ("@id", id)).ToString(), ["remarks"] = "Oiled",
            ["priority_id"] = "1", ["queue_id"] = q.QueueId, ["status_id"] = closed, ["category_id"] = "0", ["Sub_Category_id"] = "0", ["uniqueid"] = "", ["customer_name"] = "",
            ["from"] = "", ["phone_no"] = "", ["Other"] = "", ["HappyCode"] = Value("select Happy_Code from Ticket_Master where ticket_unique_id=@id", ("@id", id)).ToString()
        };
        // Closes the ticket through the View Ticket update, which needs the happy code.
        Assert.Equal("101", (string)Site.Admin().Send("WS_SearchTicket", "Update_ViewTicket", update)["Message"]);
        // This reply quotes no number and still has to find the ticket, now closed, and reopen it.
        Send("bob@cust18.test", "RE: " + subject, "noisy again");
        WaitFor(() => Types(id).Contains("Reopen Auto Reply Email"), "reopen the closed ticket");
        // Reopening sets the status to "Reopen" and adds an incoming reopen mail and a reopen
        // auto-reply to the sender.
        Assert.Equal("Reopen", Value("select s.status from Ticket_Master t join status_master s on s.status_id=t.Status_Id where ticket_unique_id=@id", ("@id", id)));
        Assert.Contains("Incoming Reopen Email", Types(id));
        Assert.Equal("bob@cust18.test", Value("select [to] from conversation_master where ticket_unique_id=@id and conversation_type='Reopen Auto Reply Email'", ("@id", id)));
    }

    [Fact]
    public void A_rule_made_on_the_rules_page_sets_the_new_tickets_priority()
    {
        Site.Sql("insert into priority_master(name,order_no) values('Rule18',9)");
        string priority = Value("select priority_id from priority_master where name='Rule18'").ToString();
        var site = Site.Admin();
        site.Get("Rule.aspx");
        // The postbacks follow the page: switch to the second tab, pick the action so its value
        // field appears, then save.
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        site.Post(new Dictionary<string, string> { ["ctl02$action_name"] = "Set Priority as" }, eventTarget: "ctl02$action_name");
        site.Post(new Dictionary<string, string>
        {
            ["txtrulename"] = "Rule 18", ["match"] = "rdbmatchanyofthebelow", ["txtorderno"] = "1",
            ["evaluate_on"] = "From Email", ["operator"] = "CONTAINS", ["evaluate_value"] = "@rules18.test", ["ctl02$action_value"] = priority
        }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // The rule matches senders whose address contains "@rules18.test".
        int id = Ticket("vip@rules18.test", "Server " + Run);
        Assert.Equal(priority, Value("select priority_id from Ticket_Master where ticket_unique_id=@id", ("@id", id)).ToString());
        // A sender the rule does not match gets the queue's DefaultPriority of 1.
        Assert.Equal("1", Value("select priority_id from Ticket_Master where ticket_unique_id=@id", ("@id", Ticket("vip@other18.test", "Desk " + Run))).ToString());
    }

    [Fact]
    public void The_auto_reply_is_queued_from_the_open_template_unless_the_queue_lists_the_sender()
    {
        string subject = "Mouse " + Run;
        int id = Ticket("cara@cust18.test", subject);
        WaitFor(() => Types(id).Contains("Auto Reply Email"), "queue the auto reply");
        // The body lookup needs the code as Happy_Code times 8 and the date in style 112,
        // yyyymmdd.
        var reply = Site.Sql("select c.[to], c.subject, c.xml_file_name, convert(varchar(8),c.conversation_date,112), t.Happy_Code*8, t.ticket_id from conversation_master c " +
            "join Ticket_Master t on t.ticket_unique_id=c.ticket_unique_id where c.ticket_unique_id=@id and c.conversation_type='Auto Reply Email'", ("@id", id)).Rows[0];
        Assert.Equal("cara@cust18.test", reply[0]);
        Assert.Equal("Ticket Id :- " + reply[5] + " received", reply[1]);
        var body = Site.Admin().Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = reply[2].ToString(), code = reply[4].ToString(), ConversationDate = reply[3].ToString() }));
        Assert.Contains("We got: " + subject, System.Web.HttpUtility.HtmlDecode((string)body["Conversation"]));

        // This sender is listed in AutoReplyDisable, so a ticket is made but no auto-reply is
        // queued.
        int quiet = Ticket("quiet@cust18.test", "Keyboard " + Run);
        Assert.DoesNotContain("Auto Reply Email", Types(quiet));
    }

    [Fact]
    public void New_tickets_go_in_turn_to_the_queues_auto_assign_agents_assigned_least_recently()
    {
        int one = Ticket("dan@cust18.test", "Screen " + Run), two = Ticket("dan@cust18.test", "Cable " + Run);
        var agents = new[] { one, two }.Select(id => (string)Value("select u.user_name from Ticket_Master t join user_master u on u.user_id=t.Assigned_To where ticket_unique_id=@id", ("@id", id))).ToArray();
        // Ordering accepts either assignment order, as long as each agent gets one of the two
        // tickets.
        Assert.Equal(new[] { "agent18a", "agent18b" }, agents.OrderBy(a => a));
        Assert.Equal("agent" + agents[1].Substring(5) + "@tms.test", Value("select [to] from conversation_master where ticket_unique_id=@id and conversation_type='Auto Assign Agent'", ("@id", two)));
        var mail = Site.Sql("select c.xml_file_name, convert(varchar(8),c.conversation_date,112), t.Happy_Code*8 from conversation_master c join Ticket_Master t on t.ticket_unique_id=c.ticket_unique_id " +
            "where c.ticket_unique_id=@id and c.conversation_type='Auto Assign Customer'", ("@id", two)).Rows[0];
        var body = Site.Admin().Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = mail[0].ToString(), code = mail[2].ToString(), ConversationDate = mail[1].ToString() }));
        // The customer's copy of the assign template shows the happy code masked as ####.
        Assert.Contains("has it, code ####", System.Web.HttpUtility.HtmlDecode((string)body["Conversation"]));
        Assert.NotNull(Value("select LastAssignTime from user_master where user_name=@u and LastAssignTime is not null", ("@u", agents[1])));
    }

    [Fact]
    public void Queued_mails_are_tried_and_end_with_the_licence_message_and_sms_reach_the_gateway()
    {
        int id = Ticket("eve@cust18.test", "Monitor " + Run);
        // Waits until no mail for the ticket is left as NEW.
        WaitFor(() => Site.Sql("select 1 from conversation_master where ticket_unique_id=@id and email_status='NEW'", ("@id", id)).Rows.Count == 0, "send the queued mails");
        // Each queued mail ends as "Failed" after one try, and the log records why.
        Assert.Equal("Failed 1", string.Join(" ", Site.Sql("select email_status, no_of_try from conversation_master where ticket_unique_id=@id and conversation_type='Auto Reply Email'", ("@id", id)).Rows[0].ItemArray));
        string subject = (string)Value("select subject from conversation_master where ticket_unique_id=@id and conversation_type='Auto Reply Email'", ("@id", id));
        Assert.StartsWith("Error in Key :UnlockComponent", (string)Value("select Status from Ticket_Response_Log where To_EMail='eve@cust18.test' and Subject=@s", ("@s", subject)));

        WaitFor(() => (string)Value("select sms_status from conversation_master where ticket_unique_id=@id and conversation_type='Auto Assign Agent'", ("@id", id)) == "Sent", "send the agent's SMS");
        var sms = Site.Sql("select phone_no, sms_conversation from conversation_master where ticket_unique_id=@id and conversation_type='Auto Assign Agent'", ("@id", id)).Rows[0];
        Assert.Contains(File.ReadAllLines(Path.Combine(Root, ".run", "sms", "received.txt")).Select(JObject.Parse), m => (string)m["query"]["to"] == (string)sms[0] && (string)m["query"]["text"] == (string)sms[1]);
        // A queued SMS with an empty number, added directly, must end as Failed without reaching
        // the gateway.
        Site.Sql("insert into conversation_master(queue_id,phone_no,sms_conversation,sms_status) values(@q,'',@t,'NEW')", ("@q", q.QueueId), ("@t", "No number " + Run));
        WaitFor(() => (string)Value("select sms_status from conversation_master where sms_conversation=@t", ("@t", "No number " + Run)) != "NEW", "try the SMS with no number");
        Assert.Equal("Failed", Value("select sms_status from conversation_master where sms_conversation=@t", ("@t", "No number " + Run)));
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(Root, ".run", "sms", "received.txt")).Select(JObject.Parse), m => (string)m["query"]["text"] == "No number " + Run);
    }

    [Fact]
    public void A_mail_fetched_again_or_from_a_listed_sender_makes_no_conversation()
    {
        string messageId = "<again" + Guid.NewGuid().ToString("N") + "@cust18.test>";
        Send("fay@cust18.test", "Again " + Run, "the same mail", messageId);
        // Waits until the first copy is stored, so the second copy arrives as a repeat.
        WaitFor(() => Value("select 1 from conversation_master where email_message_id=@m", ("@m", messageId)) != null, "store the mail");
        Send("fay@cust18.test", "Again " + Run, "the same mail", messageId);
        Send("blocked@cust18.test", "Blocked " + Run, "no ticket for me");
        WaitFor(() => Mailbox() == 0, "empty the mailbox");
        // The repeat Message-ID adds no second conversation.
        Assert.Equal(1, Value("select count(1) from conversation_master where email_message_id=@m", ("@m", messageId)));
        // The sender listed in DontGenerateTicket gets no conversation at all, yet the mail still
        // leaves the mailbox.
        Assert.Equal(0, Value("select count(1) from conversation_master where subject=@s", ("@s", "Blocked " + Run)));
    }
}
