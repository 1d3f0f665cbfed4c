/*
 * Runs the phone app's web service end to end over HTTP against a live site and database. A class
 * fixture inserts one queue with its mailbox, SMS gateway, "Pending" template and phone-carrying
 * agent before the first test, and every test reads those ids through the constructor. Each test
 * makes its own tickets through the admin site, logs the agent in with a device id of its own to
 * get a token, and calls service methods as JSON posts carrying that token header. It then checks
 * both the JSON answer and the rows the service wrote, reading them back directly with Site.Sql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A queue of this class's own (mailbox, happy code, SMS gateway, a "Pending" template for the customer and
/// the agent), and an agent on it with a phone.</summary>
public class DeviceQueue
{
    /// <summary>
    /// Filled once in the constructor from the rows just inserted, and kept as strings because the
    /// tests send them back as form and JSON values.
    /// </summary>
    public readonly string QueueId, AccountId, AgentId;

    public DeviceQueue()
    {
        // One batch does the whole setup. The later insert-selects find the earlier rows by their
        // fixed names, so the statements must stay in this order. SMS_API is a URL template with
        // {0} for the number and {1} for the text. The grid row binds the "Pending" action with
        // customer email, customer SMS and user email on and user SMS off, which is the set of
        // rows the CloseTicket test expects. Template text is stored HTML-escaped, and '' is SQL's
        // escaped quote.
        Site.Sql("insert into emailaccount_master(email_id,display_name,IsActive) values('desk17@tms.test','Desk 17',1); " +
                 "insert into queue_master(name,ticket_prefix,isactive,IsHappyCode,Category,Status,SMS_API) " +
                 "select 'Desk 17','D17##yyMMdd',1,1,(select min(category_id) from category_master),'1,2,3,4','" + Api.SmsGateway + "send?to={0}&text={1}'; " +
                 "insert into queue_account_master(queue_id,default_account_id,send_account_id) " +
                 "select q.queue_id,e.emailaccount_id,e.emailaccount_id from queue_master q, emailaccount_master e where q.name='Desk 17' and e.email_id='desk17@tms.test'; " +
                 "insert into template_master(template_name,email_subject,template_body,sms_template_body,email_subject_user,template_body_user) " +
                 "values('Pending 17','Ticket ##ticketid## won''t wait','&lt;p&gt;Dear ##CustomerName##, ticket ##ticketid## waits for parts.&lt;/p&gt;##Email_Message##','Ticket ##ticketid## pending'," +
                 "'Pending ##ticketid##, it''s yours','&lt;p&gt;##Agent_Name##, ##ticketid## is pending.&lt;/p&gt;'); " +
                 "insert into Queue_Template_Grid(Queue_Id,Template_Id,Actions,IsCustomerEmail,IsCustomerSMS,IsUserEmail,IsUserSMS) " +
                 "select q.queue_id,t.template_id,'Pending',1,1,1,0 from queue_master q, template_master t where q.name='Desk 17' and t.template_name='Pending 17'; " +
                 "insert into user_master(name,user_name,email,phoneno,password,user_type,active,manager_id,Ticket_Assigned) " +
                 "select 'Agent Seventeen','agent17','agent17@tms.test','9170000001',ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','agent17'),id,1,1,0 from UserType_Master where UserType='agent'; " +
                 "insert into queuerights_master(queue_id,user_id,queue_view) select q.queue_id,u.user_id,1 from queue_master q, user_master u where q.name='Desk 17' and u.user_name='agent17'");
        // Rows[0] throws if the batch above inserted nothing, so a failed setup stops every test
        // in the class here.
        QueueId = Site.Sql("select queue_id from queue_master where name='Desk 17'").Rows[0][0].ToString();
        AccountId = Site.Sql("select emailaccount_id from emailaccount_master where email_id='desk17@tms.test'").Rows[0][0].ToString();
        AgentId = Site.Sql("select user_id from user_master where user_name='agent17'").Rows[0][0].ToString();
    }
}

/// <summary>The phone app's service (DeviceAPI.asmx), called as the app calls it: JSON and the token header.</summary>
public class DeviceApiTests : IClassFixture<DeviceQueue>
{
    readonly DeviceQueue q;
    public DeviceApiTests(DeviceQueue queue) { q = queue; }

    /// <summary>
    /// One client serves all tests. BaseAddress lets App post to relative paths such as
    /// "DeviceAPI.asmx/Login".
    /// </summary>
    static readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Site.Root), Timeout = TimeSpan.FromMinutes(3) };

    /// <summary>A DeviceAPI method with its arguments as JSON and the token header; returns the method's JSON answer.</summary>
    static JObject App(string method, string token, object args = null)
    {
        // The method name may carry a query string, as "SearchTicket?type=A" does. Null args
        // become {}, so the body is always a JSON object.
        var request = new HttpRequestMessage(HttpMethod.Post, "DeviceAPI.asmx/" + method)
        { Content = new StringContent(JObject.FromObject(args ?? new { }).ToString(), System.Text.Encoding.UTF8, "application/json") };
        // Login and the token-less tests pass null, so no header is sent at all, which is a
        // different case from an empty one.
        if (token != null) request.Headers.Add("token", token);
        // Blocks on .Result so each test runs as straight-line synchronous code.
        var response = http.SendAsync(request).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        // Puts the status code and the raw body into the failure message, so a server error shows
        // its own text.
        Assert.True(response.IsSuccessStatusCode, method + " answered " + (int)response.StatusCode + ": " + text);
        // The script service wraps the answer as {"d": "..."} whose value is itself a JSON string,
        // so the text is parsed twice.
        return JObject.Parse((string)JObject.Parse(text)["d"]);
    }

    /// <summary>
    /// Returns null rather than throwing when the answer has no Token, so a failed login shows up
    /// later as a 303 or 304.
    /// </summary>
    static string Login(string device) => (string)App("Login", null, new { username = "agent17", password = "agent17", deviceid = device })["Token"];

    /// <summary>A ticket of customer (a name without digits: the thread masks the happy code) for phone on the class's queue,
    /// assigned to agent17, made as the New Ticket page makes it.</summary>
    string NewTicket(string phone, string customer) => Site.Admin().NewTicket(customer, new { queue = q.QueueId, phoneno = phone, fromemailId = q.AccountId,
        fromemail = "desk17@tms.test", emailto = "c" + phone + "@cust.test", assignedto = q.AgentId, conversation = "<p>" + customer + "s meter shows no power</p>", subject = "Meter of " + customer }).Id;

    /// <summary>
    /// Returns the status name rather than its id. Rows[0] throws for an unknown ticket.
    /// </summary>
    static string Status(string id) => (string)Site.Sql("select s.status from Ticket_Master t join status_master s on s.status_id=t.Status_Id where ticket_unique_id=@id", ("@id", id)).Rows[0][0];

    static string StatusId(string name) => Site.Sql("select status_id from status_master where status=@s", ("@s", name)).Rows[0][0].ToString();

    /// <summary>
    /// Takes the last thread row of the given conversation_type in the order the service returns
    /// them. Last throws if there is none, which fails the test.
    /// </summary>
    static string Body(string token, string id, string type) =>
        (string)App("TicketConversation", token, new { ticketid = id })["data"]["Table"].Last(r => (string)r["conversation_type"] == type)["email_conversation"];

    [Fact]
    public void Login_answers_a_token_a_wrong_password_202_and_Logout_logs_the_agent_out()
    {
        // "202" is a wrong password, and "102" just below is the right password with an empty
        // device id.
        Assert.Equal("202", (string)App("Login", null, new { username = "agent17", password = "agent18", deviceid = "dev-17a" })["Code"]);
        Assert.Equal("102", (string)App("Login", null, new { username = "agent17", password = "agent17", deviceid = "" })["Code"]);
        var login = App("Login", null, new { username = "agent17", password = "agent17", deviceid = "dev-17a" });
        Assert.Equal("101", (string)login["Code"]);
        // A successful login records the device id on the agent's row and sets Is_login.
        var user = Site.Sql("select Is_login,DeviceID from user_master where user_name='agent17'").Rows[0];
        // The bit column comes back boxed as bool, so it is compared to true rather than 1.
        Assert.Equal(new object[] { true, "dev-17a" }, new[] { user[0], user[1] });
        Assert.Equal("101", (string)App("Logout", (string)login["Token"])["Code"]);
        Assert.Equal(false, Site.Sql("select Is_login from user_master where user_name='agent17'").Rows[0][0]);
    }

    [Fact]
    public void The_agent_sees_the_statuses_his_dashboard_his_tickets_and_a_ticket_with_its_thread()
    {
        string id = NewTicket("9171000001", "Ada");
        string token = Login("dev-17b");
        var statuses = App("StatusList", token)["data"]["Table"].Select(r => (string)r["status"]);
        Assert.Contains("Pending", statuses);
        Assert.Contains("Closed", statuses);

        // Counts every ticket assigned to the agent across all tests, as a string so it compares
        // directly to the JSON "Total".
        string mine = Site.Sql("select count(*) from Ticket_Master where Assigned_To=@a", ("@a", q.AgentId)).Rows[0][0].ToString();
        Assert.Equal(mine, (string)App("DashBoard", token, new { from = "", to = "" })["data"]["Table"][0]["Total"]);

        // type=A asks for the caller's own tickets. The total comes back in items.message and the
        // rows in items.data.
        var search = App("SearchTicket?type=A", token, new { ticketid = "", from = "", to = "", pageindex = "1", pagesize = "50" });
        Assert.Equal("101", (string)search["response_code"]);
        Assert.Equal(mine, (string)search["items"]["message"]);
        Assert.Contains(id, search["items"]["data"].Select(r => (string)r["ticket_unique_id"]));
        // an agent's list stays his own whatever user id the query string names
        Site.Admin().NewTicket("Unassigned Ada", new { queue = q.QueueId, phoneno = "9171000002", fromemailId = q.AccountId, fromemail = "desk17@tms.test" });
        // The new ticket has no assignee, so the count stays equal to the earlier count only if
        // the list is still filtered to the token's agent despite id=1.
        Assert.Equal(mine, (string)App("SearchTicket?type=A&id=1", token, new { ticketid = "", from = "", to = "", pageindex = "1", pagesize = "50" })["items"]["message"]);

        // Single asserts that the detail answer holds exactly one row.
        var detail = App("TicketDetail", token, new { ticketid = id })["data"]["Table"].Single();
        Assert.Equal(new[] { "Meter of Ada", "Open", "Agent Seventeen" }, new[] { (string)detail["subject"], (string)detail["status"], (string)detail["assigned_to"] });
        // "On Call" is the thread row the New Ticket page writes with the ticket's first message.
        Assert.Equal("<p>Adas meter shows no power</p>", Body(token, id, "On Call").Trim());
    }

    [Fact]
    public void CloseTicket_queues_a_status_change_and_closes_only_with_the_happy_code()
    {
        string id = NewTicket("9172000001", "Bea");
        string token = Login("dev-17c");
        // Moving to "Pending" is accepted with an empty happy code, because the code is checked
        // only when closing.
        Assert.Equal("101", (string)App("CloseTicket", token, new { ticketid = id, happycode = "", statusid = StatusId("Pending") })["Code"]);
        Assert.Equal("Pending", Status(id));
        // The LIKE pattern matches both "Status Changed" and "Agent Status Changed". Ordering by
        // conversation_id puts the customer row first and the agent row second.
        var rows = Site.Sql("select conversation_type,[to],email_status,sms_status,sms_conversation,subject from conversation_master where ticket_unique_id=@id and conversation_type like '%Status Changed' order by conversation_id", ("@id", id)).Rows;
        // ticket_id is the display number that the templates put in place of ##ticketid##.
        string ticketId = (string)Site.Sql("select ticket_id from Ticket_Master where ticket_unique_id=@id", ("@id", id)).Rows[0][0];
        // Checks columns 0, 1, 2, 4 and 5 of the customer row and leaves sms_status for the next
        // line. The subject carries the quote that was written as '' in the fixture SQL.
        Assert.Equal(new object[] { "Status Changed", "c9172000001@cust.test", "NEW", "Ticket " + ticketId + " pending", "Ticket " + ticketId + " won't wait" }, new[] { rows[0][0], rows[0][1], rows[0][2], rows[0][4], rows[0][5] });
        Assert.Contains((string)rows[0][3], new[] { "NEW", "Sent" });   // the mail service may have sent it already
        // The agent row is checked without its SMS column, because the grid turns user SMS off.
        Assert.Equal(new object[] { "Agent Status Changed", "agent17@tms.test", "NEW", "Pending " + ticketId + ", it's yours" }, new[] { rows[1][0], rows[1][1], rows[1][2], rows[1][5] });
        // The customer body is filled from ##CustomerName##, and the next line shows that
        // ##Email_Message## brings in the ticket's first message.
        Assert.Contains("Dear Bea, ticket " + ticketId + " waits", Body(token, id, "Status Changed"));
        Assert.Contains("Beas meter shows no power", Body(token, id, "Status Changed"));
        Assert.Contains("Agent Seventeen, " + ticketId + " is pending", Body(token, id, "Agent Status Changed"));

        string code = Site.Sql("select Happy_Code from Ticket_Master where ticket_unique_id=@id", ("@id", id)).Rows[0][0].ToString();
        string closed = StatusId("Closed");
        // Picks a code that surely differs from the real one: if the ticket's code is 1000 it
        // sends 1001, and otherwise it sends 1000.
        Assert.Equal("Invalid Happy Code", (string)App("CloseTicket", token, new { ticketid = id, happycode = code == "1000" ? "1001" : "1000", statusid = closed })["Message"]);
        Assert.Equal("Happy Code is Required", (string)App("CloseTicket", token, new { ticketid = id, happycode = "", statusid = closed })["Message"]);
        // Neither refused close changed the status.
        Assert.Equal("Pending", Status(id));
        Assert.Equal("101", (string)App("CloseTicket", token, new { ticketid = id, happycode = code, statusid = closed })["Code"]);
        Assert.Equal("Closed", Status(id));
        // A second close with the right code is refused because the ticket is already closed.
        Assert.Equal("Ticket Already Closed", (string)App("CloseTicket", token, new { ticketid = id, happycode = code, statusid = closed })["Message"]);
    }

    [Fact]
    public void The_agent_updates_the_meter_sends_his_position_reads_the_meter_lists_and_resends_the_happy_code()
    {
        string id = NewTicket("9173000001", "Cyd");
        string token = Login("dev-17d");
        // UpdateTicket takes the old and new meter details in one call, keyed by the ticket's
        // unique id.
        var update = App("UpdateTicket", token, new
        {
            ticket_id = id, Old_Seal_Number = "S-1", Old_Smart_Meter_Type = "Type 17", Old_Smart_Meter_Make = "Make 17", Old_Meter_No = "M-1", Old_Sim_Number = "",
            Old_Module_No = "", New_Seal_Number = "S-2", New_Smart_Meter_Type = "Type 17", New_Smart_Meter_Make = "Make 17", New_Meter_Number = "M-2", New_Sim_Number = "SIM-2",
            New_Module_No = "", Sealing_certificate_No = "C-17", Old_meter_reading = "1200", New_meter_reading = "0", meter_install_date = "2026-01-15", Remark = "Old meter burnt, replaced"
        });
        Assert.Equal("101", (string)update["Code"]);
        // The details are stored on a "Details Updated" conversation row. Style 120 formats the
        // date as yyyy-mm-dd so it compares as text.
        var row = Site.Sql("select Old_Meter_No,New_Meter_Number,Sealing_certificate_No,CONVERT(varchar(10),meter_install_date,120) from conversation_master where ticket_unique_id=@id and conversation_type='Details Updated'", ("@id", id)).Rows[0];
        Assert.Equal(new object[] { "M-1", "M-2", "C-17", "2026-01-15" }, row.ItemArray);
        // The Remark becomes that row's thread body.
        Assert.Equal("Old meter burnt, replaced", Body(token, id, "Details Updated").Trim());

        // No user id is sent, so the stored row can only be linked to the agent through the token.
        Assert.Equal("101", (string)App("UpdateLatLong", token, new { latitude = "12.9716", longitude = "77.5946" })["Code"]);
        // Takes the newest row by id, in case earlier runs left positions for this agent.
        Assert.Equal(new object[] { "12.9716", "77.5946" }, Site.Sql("select top 1 latitude,longitude from User_Lat_Long where user_id=@a order by id desc", ("@a", q.AgentId)).Rows[0].ItemArray);
        Assert.Contains("Single Phase", App("MeterTypeList", token)["data"]["Table"].Select(r => (string)r["name"]));
        Assert.Contains("Genus", App("MeterMakeList", token)["data"]["Table"].Select(r => (string)r["name"]));

        Assert.Equal("Resend", (string)App("ResendHappyCode", token, new { ticketid = id })["Message"]);
        string code = Site.Sql("select Happy_Code from Ticket_Master where ticket_unique_id=@id", ("@id", id)).Rows[0][0].ToString();
        Assert.Equal("Your Happy Code is : - " + code, (string)Api.Sms("9173000001").Single()["query"]["text"]);
    }

    [Fact]
    public void GetLat_Long_pushes_to_every_device_with_a_device_id()
    {
        // GetLat_Long without a token answers 303, like any other method.
        Assert.Equal("303", (string)App("GetLat_Long", null)["Code"]);
        Assert.Equal("101", (string)App("GetLat_Long", Login("dev-17e"))["Code"]);
        JObject push = null;
        // Polls up to 50 times with 100 ms sleeps, about five seconds in all, for the newest push
        // whose registration_ids include this test's device.
        for (int i = 0; i < 50 && push == null; i++, Thread.Sleep(100))
            push = Api.Received("push").Select(p => JObject.Parse((string)p["body"])).LastOrDefault(p => p["registration_ids"].Any(d => (string)d == "dev-17e"));
        Assert.NotNull(push);
        var devices = Site.Sql("select DeviceID from user_master where DeviceID is not null").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]);
        // Assert.Subset takes the superset first, so every DeviceID in user_master must appear
        // among the push's registration ids.
        Assert.Subset(new HashSet<string>(push["registration_ids"].Select(d => (string)d)), new HashSet<string>(devices));
    }

    [Fact]
    public void A_call_without_a_token_answers_303_and_with_an_unknown_one_304()
    {
        Assert.Equal("303", (string)App("TicketDetail", null, new { ticketid = "1" })["Code"]);
        // Built from colon-separated fields naming the real agent but a device that never logged
        // in, so it is unknown to the service.
        string forged = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("x:agent17:dev-unknown:" + q.AgentId + ":1"));
        Assert.Equal("304", (string)App("TicketDetail", forged, new { ticketid = "1" })["Code"]);
        // a logged-in device's token with another signature
        string token = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Login("dev-17g")));
        // Keeps everything from the first colon on and replaces only the leading field, so the
        // result still names a logged-in device.
        string resigned = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("x" + token.Substring(token.IndexOf(':'))));
        Assert.Equal("304", (string)App("StatusList", resigned)["Code"]);
    }

    [Fact]
    public void A_token_stops_working_after_Logout()
    {
        string token = Login("dev-17f");
        Assert.Equal("101", (string)App("StatusList", token)["Code"]);
        App("Logout", token);
        // The same token that worked before Logout now answers 304.
        Assert.Equal("304", (string)App("StatusList", token)["Code"]);
    }
}
