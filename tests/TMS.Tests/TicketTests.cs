/*
 * Exercises the ticket services behind the Tickets pages: create, search, assign, view, update,
 * reply, forward and delete. Every ticket is created on one queue that TicketQueue builds in SQL.
 * xUnit builds that fixture once and shares it with every test in TicketTests, and its ids feed
 * the request helpers. The helpers assemble the form fields each service reads. Site.Call sends
 * formData, and Site.Send posts fields together with optional files. The database is then queried
 * to confirm the rows each call wrote.
 */
using System.Collections.Generic;
using System.Linq;
using static Service;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A queue of this class's own (mailbox, send account, happy code, assign on view, "Open" and "Closed" templates) and an agent on it.</summary>
public class TicketQueue
{
    public readonly string QueueId, AccountId, AgentId;

    /// <summary>
    /// One SQL batch builds the queue with everything it needs. That means a mailbox used as both
    /// default and send account, the queue prefix 'D12##yyMMdd', happy code and assign-on-view
    /// turned on, and the two templates. It also creates agent12, whose password is his name, with
    /// a view right on the queue, open and update rights on SearchTicket.aspx, and the Reply and
    /// Forward actions. Insert and delete rights on that page are not given.
    /// </summary>
    public TicketQueue()
    {
        // Each template's action name is its template name less the last three characters. 'Open
        // 12' (7 characters) becomes 'Open', and 'Closed 12' (9) becomes 'Closed'.
        Site.Sql("insert into emailaccount_master(email_id,display_name,IsActive,outgoing_user_name) values('desk12@tms.test','Desk 12',1,'desk12'); " +
                 "insert into queue_master(name,ticket_prefix,isactive,IsHappyCode,Assign_On_View,Category,Status) " +
                 "select 'Desk 12','D12##yyMMdd',1,1,1,(select min(category_id) from category_master),'1,2,3,4'; " +
                 "insert into queue_account_master(queue_id,default_account_id,send_account_id) " +
                 "select q.queue_id,e.emailaccount_id,e.emailaccount_id from queue_master q, emailaccount_master e where q.name='Desk 12' and e.email_id='desk12@tms.test'; " +
                 "insert into template_master(template_name,email_subject,template_body,sms_template_body) " +
                 "values('Open 12','Ticket ##ticketid## opened','&lt;p&gt;Dear ##CustomerName##, ticket ##ticketid## is open.&lt;/p&gt;',''); " +
                 "insert into template_master(template_name,email_subject,template_body,sms_template_body) values('Closed 12','Ticket ##ticketid## closed: ##subject##','&lt;p&gt;Closed: ##remarks##&lt;/p&gt;',''); " +
                 "insert into Queue_Template_Grid(Queue_Id,Template_Id,Actions,IsCustomerEmail,IsCustomerSMS,IsUserEmail,IsUserSMS) " +
                 "select q.queue_id,t.template_id,substring(t.template_name,1,len(t.template_name)-3),1,0,0,0 from queue_master q, template_master t where q.name='Desk 12' and t.template_name in ('Open 12','Closed 12'); " +
                 "insert into user_master(name,user_name,email,password,user_type,active,manager_id,Ticket_Assigned) " +
                 "select 'Agent Twelve','agent12','agent12@tms.test',ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','agent12'),id,1,1,0 from UserType_Master where UserType='agent'; " +
                 "insert into queuerights_master(queue_id,user_id,queue_view) select q.queue_id,u.user_id,1 from queue_master q, user_master u where q.name='Desk 12' and u.user_name='agent12'; " +
                 "insert into Rights_Master(Form_Id,User_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) " +
                 "select m.Form_Id,u.user_id,1,0,1,0,0 from Menu_Master m, user_master u where m.Form_Url='SearchTicket.aspx' and u.user_name='agent12'; " +
                 "insert into actionrights_master(action_id,user_id,action_view) select a.action_id,u.user_id,1 from Action_master a, user_master u where a.name in ('Reply','Forward') and u.user_name='agent12'");
        // The ids are kept as strings because the services take form strings. Tests that use them
        // as SQL parameters call int.Parse.
        QueueId = Site.Sql("select queue_id from queue_master where name='Desk 12'").Rows[0][0].ToString();
        AccountId = Site.Sql("select emailaccount_id from emailaccount_master where email_id='desk12@tms.test'").Rows[0][0].ToString();
        AgentId = Site.Sql("select user_id from user_master where user_name='agent12'").Rows[0][0].ToString();
    }
}

/// <summary>New ticket, search, assign, view, update, reply, forward and delete, through the services the Tickets pages call.</summary>
public class TicketTests : IClassFixture<TicketQueue>
{
    readonly TicketQueue q;
    public TicketTests(TicketQueue queue) { q = queue; }

    /// <summary>
    /// A fresh session logged in as the fixture's agent, so each call gets its own login.
    /// </summary>
    static Site Agent()
    {
        var site = new Site();
        site.Login("agent12", "agent12");
        return site;
    }

    /// <summary>Creates a ticket on the class's queue as the New Ticket page does; returns its ticket_unique_id and the reply's message.</summary>
    (string Id, string Message) NewTicket(Site site, string customer, string assignedTo = "0", params (string, string)[] files) =>
        site.NewTicket(customer, new { queue = q.QueueId, uniqueid = "U-" + customer, phoneno = "5550112", fromemailId = q.AccountId, fromemail = "desk12@tms.test", assignedto = assignedTo }, files);

    /// <summary>
    /// Starts from an empty filter for page 1 of 10 rows on every queue, then lays filter over it.
    /// So new { PageSize = 1 } replaces only the page size. query is appended to the call, as in
    /// "?type=A".
    /// </summary>
    static JObject Search(Site site, object filter, string query = "")
    {
        var f = JObject.FromObject(new { ticketid = "", uniqueid = "", customer_id = "", customer_name = "", from = "", queue_id = "0", PageIndex = 1, PageSize = 10, Url = "SearchTicket.aspx" });
        f.Merge(JObject.FromObject(filter));
        return site.Call("WS_SearchTicket", "SearchRecords", new { formData = f.ToString() }, query);
    }

    static string[] Ids(JObject reply) => reply["Data"]["Table"].Select(r => (string)r["ticket_unique_id"]).ToArray();

    /// <summary>
    /// Fields for Update_ViewTicket: the ticket keeps the fixture's queue, is assigned to user 1
    /// and gets priority 1. The remark defaults to "Done", and an empty remark is tested
    /// separately.
    /// </summary>
    Dictionary<string, string> Update(string id, string statusId, string happyCode, string remark = "Done") => new Dictionary<string, string>
    {
        ["ticket_unique_id"] = id, ["assigned_to"] = "1", ["remarks"] = remark, ["priority_id"] = "1", ["queue_id"] = q.QueueId, ["status_id"] = statusId,
        ["category_id"] = "0", ["Sub_Category_id"] = "0", ["uniqueid"] = "", ["customer_name"] = "", ["from"] = "", ["phone_no"] = "", ["Other"] = "", ["HappyCode"] = happyCode
    };

    /// <summary>
    /// Fields for SendReplyMail and SendForwardMail. email_acc is left empty for the test to fill
    /// from GetReplyForwardMail, and the body is the subject inside a paragraph.
    /// </summary>
    static Dictionary<string, string> Mail(string id, string to, string subject) => new Dictionary<string, string>
    {
        ["ticket_unique_id"] = id, ["To"] = to, ["CC"] = "", ["Bcc"] = "", ["subject"] = subject, ["uniqueid"] = "", ["category_id"] = "0", ["Sub_Category_id"] = "0",
        ["Text_Conversation"] = "<p>" + subject + " body</p>", ["email_acc"] = "", ["status_id"] = "1"
    };

    /// <summary>
    /// Fetches the newest conversation of the given type, since ordering by conversation_id
    /// descending puts the latest first. Its stored file name and its date as yyyy-mm-dd (style
    /// 120) are sent to ViewTicket_XmlPath, along with the ticket's Happy_Code times eight as code.
    /// The returned Conversation is HTML-decoded, so template text stored as &amp;lt;p&amp;gt;
    /// compares as plain markup.
    /// </summary>
    static string Body(Site site, string id, string type)
    {
        var row = Site.Sql("select top 1 c.xml_file_name, convert(varchar(10),c.conversation_date,120) d, t.Happy_Code*8 from conversation_master c join Ticket_Master t on t.ticket_unique_id=c.ticket_unique_id " +
                           "where c.ticket_unique_id=@id and c.conversation_type=@t order by c.conversation_id desc", ("@id", int.Parse(id)), ("@t", type)).Rows[0];
        var reply = site.Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = row[0].ToString(), code = row[2].ToString(), ConversationDate = row[1].ToString() }));
        Assert.Equal("101", (string)reply["Message"]);
        return System.Web.HttpUtility.HtmlDecode((string)reply["Conversation"]);
    }

    [Fact]
    public void A_new_ticket_gets_the_queue_prefix_its_attachment_and_the_auto_reply_mail()
    {
        var admin = Site.Admin();
        var (id, message) = NewTicket(admin, "Nina New", q.AgentId, ("invoice.txt", "amount 12"));
        // The regex takes either prefix followed by six digits and requires the returned Id at the
        // end of the number.
        Assert.Matches(@"^101-\[#(TKT|D12)\d{6}-" + id + @"\]$", message);
        Assert.Equal(q.AgentId, Site.Sql("select assigned_to from Ticket_Master where ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0].ToString());
        var rows = Site.Sql("select conversation_type, email_status, [to], account_id from conversation_master where ticket_unique_id=@id order by conversation_id", ("@id", int.Parse(id)));
        // Creating the ticket writes the call itself first and then the auto reply from the "Open"
        // template. Both are addressed to the customer from the fixture's account and are still
        // NEW.
        Assert.Equal(new[] { "On Call", "Auto Reply Email" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        Assert.All(rows.Rows.Cast<System.Data.DataRow>(), r => { Assert.Equal("NEW", r[1].ToString()); Assert.Equal("Nina.New@cust.test", r[2].ToString()); Assert.Equal(q.AccountId, r[3].ToString()); });
        // The ##CustomerName## and ##ticketid## placeholders are filled in, and the ticket number
        // starts with [#.
        Assert.Contains("Dear Nina New, ticket [#", Body(admin, id, "Auto Reply Email"));
        Assert.Equal("invoice.txt", Site.Sql("select a.Attachement_Name from conversation_attachements a join conversation_master c on c.conversation_id=a.conversation_id where c.ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0]);
    }

    [Fact]
    public void Tickets_are_found_by_number_customer_and_status_paged_and_exported()
    {
        var admin = Site.Admin();
        var (id, message) = NewTicket(admin, "Sam O'Search");
        // Drops the leading "101-" so the search uses the ticket number on its own.
        string number = message.Substring(4);
        Assert.Equal(new[] { id }, Ids(Search(admin, new { ticketid = number })));
        // A partial name containing the apostrophe still matches. With PageSize 1, Table1 still
        // reports one record in all.
        var byCustomer = Search(admin, new { customer_name = "Sam O'Sea", status_id = "1", PageSize = 1 });
        Assert.Equal(new[] { id }, Ids(byCustomer));
        Assert.Equal(1, (int)byCustomer["Data"]["Table1"][0]["RecordCount"]);
        Assert.Empty(Ids(Search(admin, new { customer_name = "Sam O'Search", status_id = "3" })));
        Assert.Empty(Ids(Search(admin, new { ticketid = "no such ticket" })));
        // With the export flag set, the rows come back without a Table1 count.
        var export = Search(admin, new { customer_name = "Sam O'Search", ExportToExcel = "1" });
        Assert.Equal(new[] { id }, Ids(export));
        Assert.Null(export["Data"]["Table1"]);
    }

    [Fact]
    public void Ticked_tickets_are_assigned_and_an_agent_takes_an_unassigned_one()
    {
        var admin = Site.Admin();
        var (given, _) = NewTicket(admin, "Ada Assign");
        var (taken, _) = NewTicket(admin, "Tom Take");
        // AssignTicket gives the first ticket to the agent. The second stays unassigned, so it
        // shows under type NOT and not under type A.
        Assert.Equal("101", (string)admin.Call("WS_SearchTicket", "AssignTicket", Form(new { ticket_unique_id = given, AssignUser = q.AgentId }))["Message"]);

        var agent = Agent();
        Assert.Contains(given, Ids(Search(agent, new { customer_name = "Ada Assign" }, "?type=A")));
        Assert.Contains(taken, Ids(Search(agent, new { customer_name = "Tom Take" }, "?type=NOT")));
        Assert.Empty(Ids(Search(agent, new { customer_name = "Tom Take" }, "?type=A")));
        // The first SelfAssign takes the ticket. A second try on the now-assigned ticket returns
        // 202 instead of 101, and the ticket then appears under type BS.
        Assert.Equal("101", (string)agent.Call("WS_SearchTicket", "SelfAssign", Form(new { ticket_unique_id = taken }))["Message"]);
        Assert.Equal("202", (string)agent.Call("WS_SearchTicket", "SelfAssign", Form(new { ticket_unique_id = taken }))["Message"]);
        Assert.Contains(taken, Ids(Search(agent, new { customer_name = "Tom Take" }, "?type=BS")));
    }

    [Fact]
    public void A_viewed_ticket_shows_its_details_thread_attachment_and_an_agent_takes_it_on_view()
    {
        // The ticket is created unassigned. Because the queue has Assign_On_View, the agent's view
        // alone makes it his, so Table5 reports agent12.
        var (id, message) = NewTicket(Site.Admin(), "Vic View", "0", ("photo.txt", "a photo"));
        var agent = Agent();
        var reply = agent.Call("WS_SearchTicket", "ViewTicket", Form(new { ticket_unique_id = id }));
        Assert.Equal("1", (string)reply["Error"]);
        var d = reply["Data"];
        Assert.Equal(message.Substring(4), (string)d["Table5"][0]["ticket_id"]);
        Assert.Equal("agent12", (string)d["Table5"][0]["assigned_to"]);
        // Table6 lists the auto reply before the call it answers. Last() is therefore the original
        // call, whose body holds the customer's text.
        Assert.Equal(new[] { "Ticket " + message.Substring(4) + " opened", "Help for Vic View" }, d["Table6"].Select(c => (string)c["subject"]));
        Assert.Equal("photo.txt", (string)d["Table7"][0]["Attachement_Name"]);
        var first = d["Table6"].Last();
        var body = agent.Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = (string)first["email_message_id"], code = (string)d["Table5"][0]["code"], ConversationDate = (string)first["conversation_date"] }));
        Assert.Contains("Vic View needs help", System.Web.HttpUtility.HtmlDecode((string)body["Conversation"]));
    }

    [Fact]
    public void Closing_asks_the_happy_code_keeps_the_remark_and_queues_the_status_mail()
    {
        var admin = Site.Admin();
        var (id, _) = NewTicket(admin, "Cleo O'Close");
        string closed = Site.Sql("select status_id from status_master where status='Closed'").Rows[0][0].ToString();
        string code = Site.Sql("select Happy_Code from Ticket_Master where ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0].ToString();
        // Picks a code that cannot equal the real one: 2222 when the code is 1111, otherwise 1111.
        string wrong = code == "1111" ? "2222" : "1111";
        // Closing is checked in order: first the happy code, then a non-empty remark. Only the
        // third post closes the ticket.
        Assert.Equal("Invalid Happy Code", (string)admin.Send("WS_SearchTicket", "Update_ViewTicket", Update(id, closed, wrong))["Message"]);
        Assert.Equal("Remark Fill required", (string)admin.Send("WS_SearchTicket", "Update_ViewTicket", Update(id, closed, code, ""))["Message"]);
        Assert.Equal("101", (string)admin.Send("WS_SearchTicket", "Update_ViewTicket", Update(id, closed, code, "Fixed the fan"))["Message"]);
        Assert.Equal(closed, Site.Sql("select status_id from Ticket_Master where ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0].ToString());
        Assert.Contains("Fixed the fan", Body(admin, id, "Update Remark"));
        // Closing queues a Status Changed mail to the customer. The "Closed" template fills
        // ##remarks## with the remark.
        Assert.Equal("NEW Cleo.OClose@cust.test", string.Join(" ", Site.Sql("select email_status, [to] from conversation_master where ticket_unique_id=@id and conversation_type='Status Changed'", ("@id", int.Parse(id))).Rows[0].ItemArray));
        Assert.Contains("Closed: Fixed the fan", Body(admin, id, "Status Changed"));
    }

    [Fact]
    public void Replies_and_forwards_are_queued_with_their_attachments()
    {
        var admin = Site.Admin();
        var (id, _) = NewTicket(admin, "Rex O'Reply", "0", ("log.txt", "the log"));
        // The prefill supplies the customer's address and the mail account the reply must be sent
        // from.
        var prefill = admin.Call("WS_SearchTicket", "GetReplyForwardMail", Form(new { ticket_unique_id = id }))["Data"]["Table"][0];
        Assert.Equal("Rex.OReply@cust.test", (string)prefill["TO"]);
        var reply = Mail(id, "", "RE: Help");
        reply["email_acc"] = (string)prefill["Email_Acc"];
        // The first post has an empty To and is refused before anything is written.
        Assert.Equal("to Mail is required", (string)admin.Send("WS_SearchTicket", "SendReplyMail", reply)["Message"]);
        reply["To"] = "Rex.O'Reply@cust.test";
        reply["status_id"] = Site.Sql("select status_id from status_master where status='Closed'").Rows[0][0].ToString();   // a status change mail on a subject with '
        Assert.Equal("101", (string)admin.Send("WS_SearchTicket", "SendReplyMail", reply, ("answer.txt", "the answer"))["Message"]);
        var row = Site.Sql("select account_id, [from] from conversation_master where ticket_unique_id=@id and conversation_type='Reply'", ("@id", int.Parse(id))).Rows[0];
        // The reply is stored with the queue's account id and that account's address as sender.
        Assert.Equal(q.AccountId + " desk12@tms.test", row[0] + " " + row[1]);
        Assert.Contains("RE: Help body", Body(admin, id, "Reply"));
        var forward = Mail(id, "o'vendor@parts.test", "FW: Help");
        forward["email_acc"] = (string)prefill["Email_Acc"];
        Assert.Equal("101", (string)admin.Send("WS_SearchTicket", "SendForwardMail", forward)["Message"]);

        // The left join with grouping counts attachments per conversation, giving 0 when there are
        // none. The expected rows show one attachment on the reply, answer.txt. The forward,
        // though posted with no file, shows two.
        var rows = Site.Sql("select c.conversation_type, c.[to], c.email_status, count(a.conversation_id) from conversation_master c left join conversation_attachements a on a.conversation_id=c.conversation_id " +
                            "where c.ticket_unique_id=@id and c.conversation_type in ('Reply','Forward') group by c.conversation_id, c.conversation_type, c.[to], c.email_status order by c.conversation_id", ("@id", int.Parse(id)));
        Assert.Equal(new[] { "Reply Rex.O'Reply@cust.test NEW 1", "Forward o'vendor@parts.test NEW 2" },
                     rows.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray)));
    }

    [Fact]
    public void A_ticket_is_deleted_only_with_the_delete_right()
    {
        var admin = Site.Admin();
        var (id, _) = NewTicket(admin, "Dan Delete", q.AgentId);
        // agent12 was given no delete right on SearchTicket.aspx, so his DeleteTicket is refused
        // with 999 while the admin's succeeds.
        Assert.Equal("999", (string)Agent().Call("WS_SearchTicket", "DeleteTicket", Form(new { ticket_unique_id = id, Url = "SearchTicket.aspx" }))["Message"]);
        Assert.Equal("101", (string)admin.Call("WS_SearchTicket", "DeleteTicket", Form(new { ticket_unique_id = id, Url = "SearchTicket.aspx" }))["Message"]);
        Assert.Empty(Ids(Search(admin, new { customer_name = "Dan Delete" })));
        // Deleting also removes the ticket's conversations.
        Assert.Equal(0, Site.Sql("select count(1) from conversation_master where ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0]);
    }

    [Fact]
    public void An_agent_sees_only_the_tickets_of_his_queues()
    {
        var admin = Site.Admin();
        var (mine, _) = NewTicket(admin, "Quinn Queue", q.AgentId);
        // A second ticket with the same customer, assigned to agent12, is put on the
        // lowest-numbered queue other than Desk 12, where he has no view right.
        Site.Sql("insert into Ticket_Master(ticket_id,queue_id,Subject,Start_Date,Status_Id,customer_name,Assigned_To,Assigned_By) " +
                 "select '[#OTHER-12]', min(queue_id), 'Other queue', GETDATE(), 1, 'Quinn Queue', @agent, 1 from queue_master where name<>'Desk 12'", ("@agent", int.Parse(q.AgentId)));
        var agent = Agent();
        // The agent's search returns only the Desk 12 ticket, while the admin sees both.
        Assert.Equal(new[] { mine }, Ids(Search(agent, new { customer_name = "Quinn Queue" })));
        Assert.Equal(2, Ids(Search(admin, new { customer_name = "Quinn Queue" })).Length);
        // nor does the ticket view or the ticket log show him the other queue's ticket
        string other = Site.Sql("select max(ticket_unique_id) from Ticket_Master where ticket_id='[#OTHER-12]'").Rows[0][0].ToString();
        Assert.Equal("999", (string)agent.Call("WS_SearchTicket", "ViewTicket", Form(new { ticket_unique_id = other }))["Message"]);
        Assert.Equal("999", (string)agent.Call("WS_TMS_Log", "ViewTicket", Form(new { ticket_unique_id = other }))["Message"]);
        Assert.Equal("101", (string)admin.Call("WS_TMS_Log", "ViewTicket", Form(new { ticket_unique_id = other }))["Message"]);
    }

    [Fact]
    public void New_ticket_update_and_reply_refuse_an_attachment_of_a_type_the_setting_does_not_list()
    {
        var admin = Site.Admin();
        // The refused ticket returns an empty Id and a message listing the allowed types, which
        // begins with .jpg.
        var (none, refused) = NewTicket(admin, "Ike Installer", "0", ("setup.exe", "binary"));
        Assert.StartsWith("Only File with .jpg,", refused);
        Assert.Equal("", none);
        var (id, _) = NewTicket(admin, "Ivy Install");
        Assert.StartsWith("Only File with .jpg,", (string)admin.Send("WS_SearchTicket", "Update_ViewTicket", Update(id, "1", ""), ("setup.exe", "binary"))["Message"]);
        Assert.StartsWith("Only File with .jpg,", (string)admin.Send("WS_SearchTicket", "SendReplyMail", Mail(id, "Ivy.Install@cust.test", "RE: Setup"), ("setup.exe", "binary"))["Message"]);
        // None of the three refused posts stored the file.
        Assert.Equal(0, Site.Sql("select count(1) from conversation_attachements where Attachement_Name='setup.exe'").Rows[0][0]);
    }
}
