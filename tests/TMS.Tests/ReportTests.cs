/*
 * Tests report and maintenance features end to end: pages are fetched through Site, the JSON
 * services they call are invoked with Call or Send, and rows are read from the named tables under
 * the reply's Data. ReportDesk is an xUnit class fixture built for ReportTests; it creates a queue
 * with a send account and an agent with view rights on it, and the tests share it. Each test makes
 * its own tickets through NewTicket and sometimes moves their dates in SQL to place them inside or
 * outside a range. Names carry the fixture's Run suffix, so rows from different runs stay apart.
 * Column reduces a result table to one column's strings, which lets the tests compare row order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Service;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A queue of this class's own and an agent on it, who logs in with his name as password.</summary>
public class ReportDesk
{
    /// <summary>
    /// Ticks / 10000 is milliseconds, and % 1000000 keeps the last six digits; for example, a
    /// millisecond count ending in 123456 gives "123456". The value repeats every 1000 seconds.
    /// </summary>
    public readonly string Run = (DateTime.Now.Ticks / 10000 % 1000000).ToString();
    /// <summary>
    /// Ids are kept as the string form of the query cell, matching the string ids the services
    /// return.
    /// </summary>
    public readonly string Queue, QueueId, Agent, AgentId;

    public ReportDesk()
    {
        Queue = "Desk 14 " + Run;
        Agent = "agent14-" + Run;
        QueueId = NewQueue(Queue);
        // Inserts the agent with a password encrypted from his own user name, so he can log in
        // with his name as the password. It then gives him view rights on this queue. @q and @a
        // are bound from the tuples.
        Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id,Ticket_Assigned) " +
                 "select @a, @a, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @a), id, 1, 1, 0 from UserType_Master where UserType='agent'; " +
                 "insert into queuerights_master(queue_id,user_id,queue_view) select q.queue_id,u.user_id,1 from queue_master q, user_master u where q.name=@q and u.user_name=@a",
                 ("@q", Queue), ("@a", Agent));
        // The id is read back by user name after the insert.
        AgentId = Site.Sql("select user_id from user_master where user_name=@a", ("@a", Agent)).Rows[0][0].ToString();
    }

    /// <summary>A queue (no happy code, every status) with a send account; returns its id.</summary>
    public static string NewQueue(string name)
    {
        // Creates the queue with the lowest category and status list '1,2,3,4'. It then creates an
        // e-mail account whose display name is the queue name, and links that account as both
        // default and send account by matching the two names. The name therefore has to be unused,
        // or the joins match extra rows; callers make it unique with the Run suffix.
        Site.Sql("insert into queue_master(name,ticket_prefix,isactive,IsHappyCode,Category,Status) select @q,'D14##yyMMdd',1,0,(select min(category_id) from category_master),'1,2,3,4'; " +
                 "insert into emailaccount_master(email_id,display_name,IsActive,outgoing_user_name) values('desk14@tms.test',@q,1,'desk14'); " +
                 "insert into queue_account_master(queue_id,default_account_id,send_account_id) " +
                 "select q.queue_id,e.emailaccount_id,e.emailaccount_id from queue_master q, emailaccount_master e where q.name=@q and e.display_name=@q", ("@q", name));
        // Takes the first row; with a unique name there is only one.
        return Site.Sql("select queue_id from queue_master where name=@q", ("@q", name)).Rows[0][0].ToString();
    }
}

/// <summary>The ticket log and its printable report, the ticket report, the login log, the SLA report, the log
/// clean-up and the database update, through the pages and the services the pages call.</summary>
public class ReportTests : IClassFixture<ReportDesk>
{
    readonly ReportDesk desk;
    /// <summary>
    /// xUnit passes in the single ReportDesk shared by every test in this class.
    /// </summary>
    public ReportTests(ReportDesk d) { desk = d; }

    /// <summary>
    /// The yyyy-MM-dd form is what the services' fromdate and todate take, and what the SLA by-day
    /// report returns in Date.
    /// </summary>
    static string Today => DateTime.Today.ToString("yyyy-MM-dd");
    /// <summary>
    /// The services take these ids as numbers; int.Parse throws if the id is not numeric.
    /// </summary>
    static int Int(string id) => int.Parse(id);

    /// <summary>A ticket made as the New Ticket page makes it, on the class's queue; returns its ticket_unique_id.</summary>
    string NewTicket(Site site, string customer, string assignedTo = "0", string queueId = null)
    {
        // The queue defaults to the fixture's queue. Site.NewTicket returns the new
        // ticket_unique_id and the save message.
        var (id, message) = site.NewTicket(customer, new { queue = queueId ?? desk.QueueId, uniqueid = "U14", phoneno = "5550114", fromemailId = "0", fromemail = "desk14@tms.test", assignedto = assignedTo });
        // "101" is the success code also checked in Message replies below; here it begins the
        // message.
        Assert.StartsWith("101-", message);
        return id;
    }

    /// <summary>Closes a ticket as the ticket view's Update does.</summary>
    void Close(Site site, string id)
    {
        // The Closed status id is looked up by name rather than fixed.
        string closed = Site.Sql("select status_id from status_master where status='Closed'").Rows[0][0].ToString();
        // Sends the full field set that Update_ViewTicket is posted with, changing the status to
        // Closed and assigning the ticket to the fixture agent.
        var reply = site.Send("WS_SearchTicket", "Update_ViewTicket", new Dictionary<string, string>
        {
            ["ticket_unique_id"] = id, ["assigned_to"] = desk.AgentId, ["remarks"] = "Solved", ["priority_id"] = "1", ["queue_id"] = desk.QueueId, ["status_id"] = closed,
            ["category_id"] = "0", ["Sub_Category_id"] = "0", ["uniqueid"] = "", ["customer_name"] = "", ["from"] = "", ["phone_no"] = "", ["Other"] = "", ["HappyCode"] = ""
        });
        Assert.Equal("101", (string)reply["Message"]);
    }

    /// <summary>
    /// A table missing from the reply (a null token) becomes an empty array. Each cell is cast to
    /// string, so numeric ids come out as text and compare with string ids.
    /// </summary>
    static string[] Column(JToken rows, string name) => (rows ?? new JArray()).Select(r => (string)r[name]).ToArray();

    [Fact]
    public void The_ticket_log_pages_the_tickets_started_in_a_date_range_exports_them_and_prints_a_ticket_with_its_thread()
    {
        var admin = Site.Admin();
        // A separate queue, so that only these three tickets pass the log's queue filter.
        string queue = "Log 14 " + desk.Run, queueId = ReportDesk.NewQueue(queue);
        string first = NewTicket(admin, "Lena Log " + desk.Run, "0", queueId), second = NewTicket(admin, "Otto Log " + desk.Run, "0", queueId), third = NewTicket(admin, "Pia Phone " + desk.Run, "0", queueId);
        // the first ticket came in yesterday; the log shows the newest day first, then the newest ticket; the other two are phone tickets (no e-mail)
        Site.Sql("update Ticket_Master set Start_Date=DATEADD(day,-1,Start_Date) where ticket_unique_id=@id; update Ticket_Master set [from]='' where ticket_unique_id in (@b,@c)", ("@id", Int(first)), ("@b", Int(second)), ("@c", Int(third)));
        Assert.Contains("WS_TMS_Log", admin.Get("tms_log.aspx"));
        // The new queue must appear in the queue list the log page offers the admin.
        Assert.Contains(queue, Column(admin.Call("WS_TMS_Log", "BindQueueUserWise", Form(new { }))["Data"]["Table"], "name"));

        string yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
        // With a page size of 2, the three tickets fill page 1 with two rows and page 2 with one;
        // Table1 carries the total RecordCount.
        JToken Page(int index) => admin.Call("WS_TMS_Log", "SearchLogRecords", Form(new { queue_id = queueId, fromdate = yesterday, todate = Today, PageIndex = index, PageSize = 2 }))["Data"];
        Assert.Equal(3, (int)Page(1)["Table1"][0]["RecordCount"]);
        // Today's tickets come first, newest first (third, then second); yesterday's ticket is
        // alone on page 2.
        Assert.Equal(new[] { third, second }, Column(Page(1)["Table"], "TicketId"));
        Assert.Equal(new[] { first }, Column(Page(2)["Table"], "TicketId"));
        // The export is unpaged: all three tickets in the order first, second, third, and no
        // Table1 count.
        var export = admin.Call("WS_TMS_Log", "SearchLogRecords", Form(new { queue_id = queueId, fromdate = yesterday, todate = Today, ExportToExcel = "1" }));
        Assert.Equal(new[] { first, second, third }, Column(export["Data"]["Table"], "TicketId"));
        Assert.Null(export["Data"]["Table1"]);
        // A range ending yesterday leaves out the two tickets started today.
        var before = admin.Call("WS_TMS_Log", "SearchLogRecords", Form(new { queue_id = queueId, fromdate = "2000-01-01", todate = yesterday, PageIndex = 1, PageSize = 10 }));
        Assert.Equal(new[] { first }, Column(before["Data"]["Table"], "TicketId"));

        // In ViewTicket, Table holds the ticket and Table1 its mails; this ticket has one mail,
        // with the subject "Help for <customer>".
        var view = admin.Call("WS_TMS_Log", "ViewTicket", Form(new { ticket_unique_id = first }))["Data"];
        Assert.Equal("Lena Log " + desk.Run, (string)view["Table"][0]["customer_name"]);
        Assert.Equal(new[] { "Help for Lena Log " + desk.Run }, Column(view["Table1"], "subject"));

        // The printable report is addressed by ticket_unique_id but shows the display ticket_id.
        // The expected address is the customer name with dots in place of spaces.
        string report = admin.Get("TmsLogReport.aspx?TKT=" + first);
        Assert.Contains(">" + (string)view["Table"][0]["ticket_id"] + "<", report);
        Assert.Contains(">Lena Log " + desk.Run + "<", report);
        Assert.Contains(">" + queue + "<", report);
        Assert.Contains("Help for Lena Log " + desk.Run, report);
        Assert.Contains(">Lena.Log." + desk.Run + "@cust.test<", report);
        // The phone ticket, with an empty [from], still prints its customer name.
        Assert.Contains(">Pia Phone " + desk.Run + "<", admin.Get("TmsLogReport.aspx?TKT=" + third));
    }

    [Fact]
    public void The_ticket_report_finds_a_ticket_and_shows_it_with_each_mail_s_body()
    {
        var admin = Site.Admin();
        string id = NewTicket(admin, "Rita Report " + desk.Run);
        Assert.Contains("ReportSearchTicket", admin.Get("ReportSearchTicket.aspx"));
        // Table3 of BindAllDropDown is the queue list.
        Assert.Contains(desk.Queue, Column(admin.Call("ReportSearchTicket", "BindAllDropDown")["Data"]["Table3"], "name"));
        // The shared ticket search is used with Url naming the report page. Every filter is empty
        // except the customer name, and queue_id "0" is passed.
        var found = admin.Call("WS_SearchTicket", "SearchRecords", Form(new
        {
            ticketid = "", uniqueid = "", customer_id = "", customer_name = "Rita Report " + desk.Run, from = "", queue_id = "0", PageIndex = 1, PageSize = 10, Url = "ReportSearchTicket.aspx"
        }));
        Assert.Equal(new[] { id }, Column(found["Data"]["Table"], "ticket_unique_id"));

        var view = admin.Call("ReportSearchTicket", "ViewTicket", Form(new { ticket_unique_id = id }))["Data"];
        // Table5 carries the ticket's queue; Table6 has one row per mail, and Single requires
        // exactly one.
        Assert.Equal(desk.QueueId, (string)view["Table5"][0]["queue_id"]);
        Assert.Contains("Rita Report " + desk.Run + " needs help", (string)view["Table6"].Single()["email_conversation"]);
    }

    [Fact]
    public void The_login_log_lists_an_agent_s_logins_and_logouts_in_detail_and_summed_up()
    {
        // Two logins, each in its own Site session; only the second logs off, giving 2 logins and
        // 1 logout.
        for (int i = 0; i < 2; i++)
        {
            var agent = new Site();
            agent.Login(desk.Agent, desk.Agent);
            Assert.EndsWith("Home.aspx", agent.Url.AbsolutePath);
            if (i == 1) agent.Get("Logoff.aspx");
        }
        var admin = Site.Admin();
        Assert.Contains("UserLogin_Log", admin.Get("UserLoginLog.aspx"));
        // The fixture agent is the only user offered for the fixture queue.
        Assert.Equal(new[] { desk.AgentId }, Column(admin.Call("UserLogin_Log", "User_BindDropDown", Form(new { queue_id = desk.QueueId }))["Data"]["Table"], "user_id"));

        // ReportType 1 is the detail list: 3 events in total, with 2 rows on a page of size 2.
        var detail = admin.Call("UserLogin_Log", "SearchLogRecords", Form(new { queue_id = "0", UserId = Int(desk.AgentId), ReportType = 1, fromdate = Today, todate = Today, PageIndex = 1, PageSize = 2 }))["Data"];
        Assert.Equal(3, (int)detail["Table1"][0]["RecordCount"]);
        Assert.Equal(2, detail["Table"].Count());
        // ReportType 2 sums the events per user into a single row.
        var summary = admin.Call("UserLogin_Log", "SearchLogRecords", Form(new { queue_id = desk.QueueId, UserId = Int(desk.AgentId), ReportType = 2, fromdate = Today, todate = Today, PageIndex = 1, PageSize = 10 }))["Data"]["Table"].Single();
        Assert.Equal(desk.Agent, (string)summary["name"]);
        Assert.Equal(2, (int)summary["Login_Count"]);
        Assert.Equal(1, (int)summary["Logout_Count"]);
        var export = admin.Call("UserLogin_Log", "SearchLogRecords", Form(new { queue_id = "0", UserId = Int(desk.AgentId), ReportType = 1, fromdate = Today, todate = Today, ExportToExcel = "1" }))["Data"];
        // The states are sorted because the order of the export rows is not asserted.
        Assert.Equal(new[] { "Login", "Login", "Logout" }, Column(export["Table"], "State").OrderBy(s => s));
        Assert.Null(export["Table1"]);
        var agentSite = new Site();
        agentSite.Login(desk.Agent, desk.Agent);
        // The agent's own call gets Message "999" instead of data. This login comes after the
        // counts above, so it does not change them.
        Assert.Equal("999", (string)agentSite.Call("UserLogin_Log", "SearchLogRecords", Form(new { queue_id = "0", ReportType = 1, fromdate = Today, todate = Today, PageIndex = 1, PageSize = 2 }))["Message"]);
    }

    [Fact]
    public void The_SLA_report_counts_an_agent_s_tickets_by_user_and_by_day_and_lists_the_tickets_behind_a_count()
    {
        var admin = Site.Admin();
        // A separate user, so the tickets counted below are only this test's two.
        var agentName = desk.Agent + "x";
        // the agent's own type may open the SLA report only
        Site.Sql("insert into UserType_Master(UserType) values(@a); insert into UserTypeRights(Form_Id,UserType_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) select m.Form_Id,t.id,1,0,0,0,0 from Menu_Master m, UserType_Master t where m.Form_Url='SLAReport.aspx' and t.UserType=@a; " +
                 "insert into user_master(name,user_name,password,user_type,active,manager_id) select @a, @a, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @a), id, 1, 1 from UserType_Master where UserType=@a",
                 ("@a", agentName));
        string agentId = Site.Sql("select user_id from user_master where user_name=@a", ("@a", agentName)).Rows[0][0].ToString();
        string one = NewTicket(admin, "Sid SLA " + desk.Run, agentId), two = NewTicket(admin, "Sue SLA " + desk.Run, agentId);
        Assert.Contains("WS_SLAReport", admin.Get("SLAReport.aspx"));
        Assert.Contains("Normal", Column(admin.Call("WS_SLAReport", "Priority_BindDropDown")["Data"]["Table"], "name"));
        Assert.Contains(agentName, Column(admin.Call("WS_SLAReport", "User_BindDropDown", Form(new { queue_id = "0" }))["Data"]["Table"], "User_name"));
        var own = new Site();
        own.Login(agentName, agentName);
        Assert.Contains("Normal", Column(own.Call("WS_SLAReport", "Priority_BindDropDown")["Data"]["Table"], "name"));
        // For this user, the priority list returns rows, while the user list call is answered with
        // Message "101".
        Assert.Equal("101", (string)own.Call("WS_SLAReport", "User_BindDropDown", Form(new { queue_id = "0" }))["Message"]);

        // By user: 2 tickets in total, 2 open and 0 closed.
        var byUser = admin.Call("WS_SLAReport", "SearchLogRecords", Form(new { queue_id = "0", UserId = Int(agentId), UserName = agentName, ReportType = 1, fromdate = Today, todate = Today }));
        var row = byUser["Data"]["Table"].Single();
        Assert.Equal(new[] { 2, 2, 0 }, new[] { (int)row["TotalTicket"], (int)row["OpenTicket"], (int)row["ClosedTicket"] });
        // By day: one row per date and priority; both tickets are Normal and from today.
        var byDay = admin.Call("WS_SLAReport", "SearchLogRecords", Form(new { queue_id = desk.QueueId, UserId = Int(agentId), UserName = agentName, ReportType = 2, fromdate = Today, todate = Today }));
        var day = byDay["Data"]["Table"].Single();
        Assert.Equal(new[] { Today, "Normal" }, new[] { (string)day["Date"], (string)day["Priority"] });
        Assert.Equal(2, (int)day["OpenTicket"]);

        // LogSearchedRecoerds lists the tickets behind one count chosen by TicketStatus. With
        // ReportType 1 it takes the date range; with ReportType 2 it takes Tdate and Priority.
        var tickets = admin.Call("WS_SLAReport", "LogSearchedRecoerds", Form(new { queue_id = "0", TicketStatus = "OPENTICKET", ReportType = 1, UserId = Int(agentId), UserName = agentName, fromdate = Today, todate = Today }));
        Assert.Equal(new[] { one, two }, Column(tickets["Data"]["Table"], "TicketId"));
        tickets = admin.Call("WS_SLAReport", "LogSearchedRecoerds", Form(new { queue_id = desk.QueueId, TicketStatus = "TOTALTICKET", ReportType = 2, Tdate = Today, Priority = "Normal", UserId = Int(agentId), UserName = agentName }));
        Assert.Equal(new[] { one, two }, Column(tickets["Data"]["Table"], "TicketId"));
    }

    [Fact]
    public void The_SLA_counts_split_closed_tickets_within_and_outside_the_SLA()
    {
        var admin = Site.Admin();
        // Three tickets for the fixture agent; the third stays open.
        string quick = NewTicket(admin, "Quick SLA " + desk.Run, desk.AgentId), slow = NewTicket(admin, "Slow SLA " + desk.Run, desk.AgentId);
        NewTicket(admin, "Open SLA " + desk.Run, desk.AgentId);
        // the slow ticket came in 30 hours ago, past the 10 hours of a queue with no escalation matrix
        Site.Sql("update Ticket_Master set Start_Date=DATEADD(hour,-30,GETDATE()) where ticket_unique_id=@id", ("@id", Int(slow)));
        // Closing now keeps the quick ticket within 10 hours and puts the slow one at about 30
        // hours.
        Close(admin, quick);
        Close(admin, slow);

        // Starting two days back keeps the slow ticket in range; for example, at 01:00 today, 30
        // hours back is 19:00 two days ago.
        string from = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
        var row = admin.Call("WS_SLAReport", "SearchLogRecords", Form(new { queue_id = desk.QueueId, UserId = Int(desk.AgentId), UserName = desk.Agent, ReportType = 1, fromdate = from, todate = Today }))["Data"]["Table"].Single();
        // The counts add up: 3 in total = 2 closed + 1 open, and the 2 closed = 1 within SLA + 1
        // outside it.
        Assert.Equal(new[] { 3, 2, 1, 1, 1 }, new[] { "TotalTicket", "ClosedTicket", "ClosedTicketWithinSLA", "ClosedTicketOutOfSLA", "OpenTicket" }.Select(c => (int)row[c]));
        JToken List(string kind) => admin.Call("WS_SLAReport", "LogSearchedRecoerds", Form(new { queue_id = desk.QueueId, TicketStatus = kind, ReportType = 1, UserId = Int(desk.AgentId), UserName = desk.Agent, fromdate = from, todate = Today }))["Data"]["Table"];
        Assert.Equal(new[] { quick }, Column(List("CLOSEDTICKETWITHINSLA"), "TicketId"));
        Assert.Equal(new[] { slow }, Column(List("CLOSEDTICKETOUTOFSLA"), "TicketId"));
    }

    [Fact]
    public void Old_ticket_log_rows_are_deleted_with_their_count_and_a_recent_date_is_refused()
    {
        var admin = Site.Admin();
        string id = NewTicket(admin, "Dora Delete " + desk.Run);
        // Moves this ticket's action-log rows 30 days back, past the 10-day cutoff used below.
        Site.Sql("update Ticket_Action_Log set log_date=DATEADD(day,-30,GETDATE()) where ticket_id=@id", ("@id", Int(id)));
        // The date is in dd/MM/yyyy form for the form's date box.
        string cutoff = DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        admin.Get("deletelogs.aspx");
        // A date only 3 days back is refused, because the cutoff must lie more than 7 days back,
        // and the rows remain.
        admin.Post(new Dictionary<string, string> { ["ddlSelectLog"] = "1", ["txtfromdate"] = DateTime.Today.AddDays(-3).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) }, "btnSearch");
        Assert.Equal("Date should be greater than 7 Days from Today", admin.Message);
        Assert.NotEqual(0, Site.Sql("select count(1) from Ticket_Action_Log where ticket_id=@id", ("@id", Int(id))).Rows[0][0]);

        // The expected count is taken just before the delete, using the same rule: log date on or
        // before the cutoff day. The message is then "<count> Rows affected".
        object old = Site.Sql("select count(1) from Ticket_Action_Log where convert(date,log_date) <= DATEADD(day,-10,convert(date,GETDATE()))").Rows[0][0];
        admin.Post(new Dictionary<string, string> { ["ddlSelectLog"] = "1", ["txtfromdate"] = cutoff }, "btnSearch");
        Assert.Equal(old + " Rows affected", admin.Message);
        // The moved rows are gone.
        Assert.Equal(0, Site.Sql("select count(1) from Ticket_Action_Log where ticket_id=@id", ("@id", Int(id))).Rows[0][0]);
    }

    [Fact]
    public void The_database_update_runs_its_script_with_the_admin_password_and_shows_its_date()
    {
        var admin = Site.Admin();
        admin.Get("update.aspx");
        // btnOk is posted first; the password then goes with btnConfirmOk.
        admin.Post(submit: "btnOk");
        // Both a plainly wrong value and one carrying today's date get the same "Please Provide
        // Password." reply.
        foreach (string wrong in new[] { "not the password", "PWDPATTERN_PLACEHOLDER" + DateTime.Today.ToString("yyyyMMdd") })
        {
            admin.Post(new Dictionary<string, string> { ["txtPassword"] = wrong }, "btnConfirmOk");
            Assert.Equal("Please Provide Password.", admin.Message);
        }
        admin.Post(new Dictionary<string, string> { ["txtPassword"] = "admin" }, "btnConfirmOk");
        Assert.Equal("Database Updated Successfully", admin.Message);
        // This is a regex match: today in MM/dd/yyyy form, followed by a space, in the update
        // label.
        Assert.Matches("lblUpdatedOn\">" + DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " ", admin.Html);
        Assert.Contains("lblUpdatedBy\">admin<", admin.Html);
    }
}
