/*
 * Tests moving tickets between the ticket search and the junk store, and the rights that guard
 * each move. The fixture makes a queue, a user type with only open rights on the junk page plus
 * the "Inbox to Junk" action, a user of that type, and an agent with neither. Every name carries
 * Run so that repeated runs on one database don't meet rows from earlier runs. Tests make tickets
 * as admin, move them with WS_SearchTicket's MoveToJunk, and then check WS_JunkTicket's answers
 * against the main and junk tables read directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Service;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A queue of this class's own (mailbox and send account) and a user of a type of its own that may open the junk
/// page and use "Inbox to Junk", but not "Junk to Inbox"; and an agent with no right to the junk page.</summary>
public class JunkQueue
{
    /// <summary>
    /// Ticks divided by 10000 are milliseconds. Taking them modulo 1,000,000 keeps six digits, so a
    /// value repeats only after about 16.7 minutes. The field is static so the tests can rebuild
    /// the same names.
    /// </summary>
    public static readonly string Run = (DateTime.Now.Ticks / 10000 % 1000000).ToString();
    /// <summary>
    /// Each user's password equals its user name, which is how User() and the agent login sign in.
    /// </summary>
    public readonly string QueueId, AccountId, Mailbox = "desk13." + Run + "@tms.test", User = "junker" + Run, Agent = "nojunk" + Run;

    public JunkQueue()
    {
        // The junk page right is granted twice, to the new type through UserTypeRights and to the
        // user through Rights_Master, each with open only and no insert, update, delete or export.
        // The user gets only the "Inbox to Junk" action. The agent gets neither right and no
        // queue.
        Site.Sql("insert into emailaccount_master(email_id,display_name,IsActive,outgoing_user_name) values(@mail,'Desk 13',1,'desk13'); " +
                 "insert into queue_master(name,ticket_prefix,isactive,Category,Status) select @q,'J13##yyMMdd',1,(select min(category_id) from category_master),'1,2,3,4'; " +
                 "insert into queue_account_master(queue_id,default_account_id,send_account_id) " +
                 "select q.queue_id,e.emailaccount_id,e.emailaccount_id from queue_master q, emailaccount_master e where q.name=@q and e.email_id=@mail; " +
                 "insert into UserType_Master(UserType,created_date,created_by) values(@u,GETDATE(),1); " +
                 "insert into UserTypeRights(Form_Id,UserType_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) " +
                 "select m.Form_Id,t.id,1,0,0,0,0 from Menu_Master m, UserType_Master t where m.Form_Url='junkticket.aspx' and t.UserType=@u; " +
                 "insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select @u,@u,ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',@u),id,1,1 from UserType_Master where UserType=@u; " +
                 "insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select @a,@a,ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',@a),id,1,1 from UserType_Master where UserType='agent'; " +
                 "insert into queuerights_master(queue_id,user_id,queue_view) select q.queue_id,u.user_id,1 from queue_master q, user_master u where q.name=@q and u.user_name=@u; " +
                 "insert into Rights_Master(Form_Id,User_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) " +
                 "select m.Form_Id,u.user_id,1,0,0,0,0 from Menu_Master m, user_master u where m.Form_Url='junkticket.aspx' and u.user_name=@u; " +
                 "insert into actionrights_master(action_id,user_id,action_view) select a.action_id,u.user_id,1 from Action_master a, user_master u where a.name='Inbox to Junk' and u.user_name=@u",
                 ("@mail", Mailbox), ("@q", "Desk 13 " + Run), ("@u", User), ("@a", Agent));
        QueueId = Site.Sql("select queue_id from queue_master where name=@q", ("@q", "Desk 13 " + Run)).Rows[0][0].ToString();
        AccountId = Site.Sql("select emailaccount_id from emailaccount_master where email_id=@mail", ("@mail", Mailbox)).Rows[0][0].ToString();
    }
}

/// <summary>Junk tickets: moved from the ticket search, listed, searched, viewed, moved back and deleted (WS_JunkTicket).</summary>
public class JunkTicketTests : IClassFixture<JunkQueue>
{
    readonly JunkQueue q;
    public JunkTicketTests(JunkQueue queue) { q = queue; }

    /// <summary>
    /// A fresh session logged in as the fixture's junk user, so its calls are checked against that
    /// user's rights rather than admin's.
    /// </summary>
    Site User()
    {
        var site = new Site();
        site.Login(q.User, q.User);
        return site;
    }

    /// <summary>Creates a ticket as the New Ticket page does (on the class's queue unless another is given); returns its ticket_unique_id.</summary>
    string NewTicket(Site site, string customer, string subject, string queueId = null, params (string, string)[] files)
    {
        // Files go through as (name, content) pairs. The "101-" check stops the test here if the
        // ticket was not made.
        var (id, message) = site.NewTicket(customer, new { queue = queueId ?? q.QueueId, phoneno = "5550113", fromemailId = q.AccountId, fromemail = q.Mailbox,
                                                          conversation = "<p>" + subject + " body</p>", subject }, files);
        Assert.StartsWith("101-", message);
        return id;
    }

    /// <summary>
    /// Fills every field the search pages read and sets Url to the page whose rights the service
    /// checks. Merge lets the filter override defaults, so PageSize = 2 replaces 10. The form is
    /// sent as one JSON string.
    /// </summary>
    static JObject Search(Site site, string service, string method, object filter)
    {
        var f = JObject.FromObject(new { ticketid = "", uniqueid = "", customer_id = "", customer_name = "", from = "", queue_id = "0", PageIndex = 1, PageSize = 10,
                                         Url = service == "WS_JunkTicket" ? "junkticket.aspx" : "SearchTicket.aspx" });
        f.Merge(JObject.FromObject(filter));
        return site.Call(service, method, new { formData = f.ToString() });
    }

    static string[] Junk(Site site, object filter) => Ids(Search(site, "WS_JunkTicket", "SearchJunkRecords", filter));
    static string[] Inbox(Site site, object filter) => Ids(Search(site, "WS_SearchTicket", "SearchRecords", filter));
    /// <summary>
    /// Reads the ids from Data.Table, the result rows. Paging counts come in Table1.
    /// </summary>
    static string[] Ids(JObject reply) => reply["Data"]["Table"].Select(r => (string)r["ticket_unique_id"]).ToArray();

    static string Message(Site site, string service, string method, object args) => (string)site.Call(service, method, Form(args))["Message"];
    static string ToJunk(Site site, string id) => Message(site, "WS_SearchTicket", "MoveToJunk", new { ticket_unique_id = id });

    /// <summary>
    /// The log's ticket_id holds the ticket's unique id, hence the int parameter.
    /// </summary>
    static string[] Log(string id) => Site.Sql("select log_Action from Ticket_Action_Log where ticket_id=@id", ("@id", int.Parse(id)))
        .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();

    /// <summary>
    /// Joins each row's values with "|" so whole row sets compare as string arrays.
    /// </summary>
    static string[] Rows(string sql, string id) => Site.Sql(sql, ("@id", int.Parse(id))).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();

    [Fact]
    public void A_ticket_moved_to_junk_leaves_the_ticket_search_and_the_move_is_logged()
    {
        string customer = "Jay Junk " + JunkQueue.Run;
        var admin = Site.Admin();
        string id = NewTicket(admin, customer, "Buy cheap watches");
        // The move is made by the junk user, whose only action right is "Inbox to Junk".
        Assert.Equal("101", ToJunk(User(), id));
        Assert.Empty(Inbox(admin, new { customer_name = customer }));
        Assert.Equal(new[] { id }, Junk(admin, new { customer_name = customer }));
        Assert.Contains("InboxToJunk", Log(id));
    }

    [Fact]
    public void Junk_tickets_are_listed_by_subject_paged_exported_and_kept_to_the_users_queues()
    {
        string customer = "Lou List " + JunkQueue.Run;
        var admin = Site.Admin();
        string first = NewTicket(admin, customer, "Lottery win " + JunkQueue.Run), second = NewTicket(admin, customer, "Cheap pills " + JunkQueue.Run);
        // Queue "1" is one the junk user has no right to view.
        string other = NewTicket(admin, customer, "Other queue " + JunkQueue.Run, "1");
        foreach (var id in new[] { first, second, other }) Assert.Equal("101", ToJunk(admin, id));

        Assert.Equal(new[] { first }, Junk(admin, new { subject = "Lottery win " + JunkQueue.Run }));
        // Page 2 of size 2 over three tickets holds just one. Since the export order is other,
        // second, first, that one is first.
        var page = Search(admin, "WS_JunkTicket", "SearchJunkRecords", new { customer_name = customer, PageSize = 2, PageIndex = 2 });
        Assert.Equal(new[] { first }, Ids(page));
        Assert.Equal(3, (int)page["Data"]["Table1"][0]["RecordCount"]);
        // Export answers every match unpaged and sends no Table1.
        var export = Search(admin, "WS_JunkTicket", "SearchJunkRecords", new { customer_name = customer, ExportToExcel = "1" });
        Assert.Equal(new[] { other, second, first }, Ids(export));
        Assert.Null(export["Data"]["Table1"]);

        var user = User();
        // The junk user's list leaves out the ticket on queue "1".
        Assert.Equal(new[] { second, first }, Junk(user, new { customer_name = customer }));
        Assert.Equal("999", Message(user, "WS_JunkTicket", "ViewTicket", new { ticket_unique_id = other }));
        Assert.Equal(new[] { q.QueueId }, user.Call("WS_JunkTicket", "BindAllDropDown")["Data"]["Table3"].Select(r => (string)r["queue_id"]));
        // Export is refused because the user's rights set exportto_excel to 0.
        Assert.Equal("999", (string)Search(user, "WS_JunkTicket", "SearchJunkRecords", new { customer_name = customer, ExportToExcel = "1" })["Message"]);
        user.Get("junkticket.aspx");
        // The page opens for the user, and the URL does not move to another page.
        Assert.EndsWith("junkticket.aspx", user.Url.AbsolutePath);
        var agent = new Site();
        agent.Login(q.Agent, q.Agent);
        agent.Get("junkticket.aspx");
        // The agent without the junk page right is redirected to unauthorize.aspx.
        Assert.EndsWith("unauthorize.aspx", agent.Url.AbsolutePath);
    }

    [Fact]
    public void A_junk_ticket_shows_its_details_thread_attachment_and_mail_body()
    {
        var admin = Site.Admin();
        string id = NewTicket(admin, "Val View " + JunkQueue.Run, "Win a prize", null, ("prize.txt", "the prize"));
        // ticket_id is the display number, which ViewTicket answers in place of the unique id.
        string number = Site.Sql("select ticket_id from Ticket_Master where ticket_unique_id=@id", ("@id", int.Parse(id))).Rows[0][0].ToString();
        Assert.Equal("101", ToJunk(admin, id));
        // Table holds the ticket, Table1 its thread and Table2 its attachments.
        var d = admin.Call("WS_JunkTicket", "ViewTicket", Form(new { ticket_unique_id = id }))["Data"];
        Assert.Equal(number, (string)d["Table"][0]["ticket_id"]);
        Assert.Equal("Val View " + JunkQueue.Run, (string)d["Table"][0]["customer_name"]);
        Assert.Equal(new[] { "Win a prize" }, d["Table1"].Select(c => (string)c["subject"]));
        Assert.Equal("prize.txt", (string)d["Table2"][0]["Attachement_Name"]);
        var mail = d["Table1"][0];
        // The mail body is read through the search service, keyed by the message id, the ticket's
        // code and the conversation date as yyyy-MM-dd.
        var body = admin.Call("WS_SearchTicket", "ViewTicket_XmlPath", Form(new { Email_XML_Path = (string)mail["email_message_id"], code = (string)d["Table"][0]["code"], ConversationDate = ((DateTime)mail["conversation_date"]).ToString("yyyy-MM-dd") }));
        Assert.Equal("101", (string)body["Message"]);
        // The body comes back HTML-escaped, so it is decoded before matching.
        Assert.Contains("Win a prize body", System.Web.HttpUtility.HtmlDecode((string)body["Conversation"]));
    }

    [Fact]
    public void A_junk_ticket_moves_back_to_the_inbox_with_its_thread_only_with_the_right_and_another_is_deleted()
    {
        string customer = "Bo Back " + JunkQueue.Run;
        var admin = Site.Admin();
        string back = NewTicket(admin, customer, "Not spam after all", null, ("first.txt", "first")), gone = NewTicket(admin, customer, "Real spam", null, ("spam.txt", "spam"));
        // The reply adds a second conversation with second.txt, so the ticket has two attachments
        // on two thread rows.
        var reply = admin.Send("WS_SearchTicket", "SendReplyMail", new Dictionary<string, string>
        {
            ["ticket_unique_id"] = back, ["To"] = "Bo.Back@cust.test", ["CC"] = "", ["Bcc"] = "", ["subject"] = "RE: Not spam", ["uniqueid"] = "", ["category_id"] = "0",
            ["Sub_Category_id"] = "0", ["Text_Conversation"] = "<p>kept</p>", ["email_acc"] = q.AccountId, ["status_id"] = "1"
        }, ("second.txt", "second"));
        Assert.Equal("101", (string)reply["Message"]);
        // Each query takes its table names through string.Format so the same columns can be read
        // from the main tables and from the junk ones.
        const string ticket = "select ticket_id, Subject, Status_Id, Happy_Code, Incoming_Mail_id, convert(varchar(25), Start_Date, 120) from {0} where ticket_unique_id=@id";
        const string thread = "select conversation_id, conversation_type, subject, xml_file_name, email_message_id from {0} where ticket_unique_id=@id order by conversation_id";
        const string files = "select a.conversation_id, a.Ticked_Id, a.Attachement_Name, a.Attachement_FilePath from {0} a join {1} c on c.conversation_id=a.conversation_id " +
                             "where c.ticket_unique_id=@id order by a.Attachement_Name";
        var before = new[] { Rows(string.Format(ticket, "Ticket_Master"), back), Rows(string.Format(thread, "conversation_master"), back), Rows(string.Format(files, "conversation_attachements", "conversation_master"), back) };
        Assert.Equal(2, before[2].Length);

        Assert.Equal("101", ToJunk(admin, back));
        // The move must carry the ticket, thread and attachment rows over unchanged, ids included.
        Assert.Equal(before, new[] { Rows(string.Format(ticket, "junk_ticket_master"), back), Rows(string.Format(thread, "junk_conversation_master"), back),
                                     Rows(string.Format(files, "junk_conversation_attachements", "junk_conversation_master"), back) });
        Assert.Empty(Rows(string.Format(thread, "conversation_master"), back));
        Assert.Equal("101", ToJunk(admin, gone));

        var refused = User().Call("WS_JunkTicket", "MoveToInbox", Form(new { ticket_unique_id = back }));
        // The junk user has no "Junk to Inbox" right, so the service answers 999 with this error.
        Assert.Equal("999 UnAuthorize Action", (string)refused["Message"] + " " + (string)refused["Error"]);
        Assert.Equal("101", Message(admin, "WS_JunkTicket", "MoveToInbox", new { ticket_unique_id = back }));
        // Moving back must restore exactly the rows read before the first move.
        Assert.Equal(before, new[] { Rows(string.Format(ticket, "Ticket_Master"), back), Rows(string.Format(thread, "conversation_master"), back),
                                     Rows(string.Format(files, "conversation_attachements", "conversation_master"), back) });
        Assert.Empty(Rows(string.Format(thread, "junk_conversation_master"), back));
        // A second move back answers 202, because the ticket is no longer in junk.
        Assert.Equal("202", Message(admin, "WS_JunkTicket", "MoveToInbox", new { ticket_unique_id = back }));
        Assert.Equal(new[] { back }, Inbox(admin, new { customer_name = customer }));
        Assert.Contains("JunkToInbox", Log(back));
        // Ids stay unique across both stores: a ticket made now gets a higher id than the one
        // still in junk.
        Assert.True(int.Parse(NewTicket(admin, "Al After " + JunkQueue.Run, "After the move")) > int.Parse(gone), "a new ticket takes a junk ticket's id");

        // Refused with 999 because the junk user has no delete right.
        Assert.Equal("999", Message(User(), "WS_JunkTicket", "DeleteTicket", new { ticket_unique_id = gone, Url = "junkticket.aspx" }));
        Assert.Equal("101", Message(admin, "WS_JunkTicket", "DeleteTicket", new { ticket_unique_id = gone, Url = "junkticket.aspx" }));
        Assert.Empty(Junk(admin, new { customer_name = customer }));
        // Ticked_Id is stored as text, so the id is cast to compare.
        Assert.Empty(Rows("select a.Attachement_Name from junk_conversation_attachements a where a.Ticked_Id=cast(@id as varchar(20))", gone));
        Assert.Contains("Delete Ticket", Log(gone));
    }
}
