/*
 * Exercises the template, e-mail account, queue, company setup and shift pages through Site
 * postbacks, checking results on the page and with Site.Sql, and reads the local mail server over
 * POP3 to see that a test mail arrived. AddTab opens a page's Add tab in a fresh admin session.
 * Edit and ExportAndDelete go back to the list tab, search, and click links in grid rows. Account
 * and Template insert setup rows directly. Within each test the steps run add, edit, export and
 * delete in that order, because each later step searches for the names that earlier steps saved or
 * renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>The template, e-mail account, queue, company setup and shift pages, and the local mail server.</summary>
public class SetupPageTests
{
    /// <summary>
    /// Builds a field map from alternating names and values, e.g. F("a","1","b","2") gives a=1 and
    /// b=2; a repeated name keeps its last value, and an odd count throws on the missing value.
    /// </summary>
    static Dictionary<string, string> F(params string[] pairs)
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
        return d;
    }

    /// <summary>Opens the Add tab of a list page.</summary>
    static Site AddTab(string page)
    {
        // Each call logs in a new session.
        var site = Site.Admin();
        site.Get(page);
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        return site;
    }

    static void ToList(Site site)
    {
        // Decodes the page first, because the tab's postback script appears entity-encoded in the
        // markup; the list tab is posted only when the page carries a postback to tab '0',
        // otherwise the page is left as it is.
        if (System.Web.HttpUtility.HtmlDecode(site.Html).Contains("TabContainer1','0'")) site.Post(eventTarget: "TabContainer1", eventArgument: "0");
    }

    /// <summary>Back on the list tab (from the Add tab when it is open), searches and opens the row that shows text.</summary>
    static void Edit(Site site, string searchBox, string search, string text)
    {
        ToList(site);
        // RowLink then takes the edit link of the first grid row whose cell text is exactly the
        // given text.
        site.Post(F(searchBox, search), "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(text, "lnkedit"));
    }

    static void ExportAndDelete(Site site, string searchBox, string search, string text, string exported, string notExported = null)
    {
        ToList(site);
        site.Post(F(searchBox, search), "btnsearchrecord");
        site.Post(eventTarget: "lnkexporttoexcel");
        // The export's reply is what Read stored in Html.
        Assert.Contains(exported, site.Html);
        if (notExported != null) Assert.DoesNotContain(notExported, site.Html);
        // The export reply replaced the form that Post carries, so the same page is loaded again;
        // TrimStart keeps the path relative, because a leading '/' would resolve against the host
        // root and drop any path in Root.
        site.Get(site.Url.AbsolutePath.TrimStart('/'));
        site.Post(F(searchBox, search), "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(text, "lnkdelete"));
        // The search is repeated after the delete, so the check runs on the filtered list.
        site.Post(F(searchBox, search), "btnsearchrecord");
        Assert.DoesNotContain(">" + text + "<", site.Html);
    }

    /// <summary>The mails in a mailbox of the local mail server, read over POP3.</summary>
    static List<string> Mailbox(string address)
    {
        // The mailbox password "tms" matches what Account stores for every account it creates.
        using (var tcp = new TcpClient("127.0.0.1", 110))
        {
            var reader = new StreamReader(tcp.GetStream());
            var writer = new StreamWriter(tcp.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            // Sends one command and returns its one-line reply; the message bodies of RETR are
            // read separately.
            Func<string, string> say = c => { writer.WriteLine(c); return reader.ReadLine(); };
            // Discards the server's greeting.
            reader.ReadLine();
            say("USER " + address);
            Assert.StartsWith("+OK", say("PASS tms"));
            var mails = new List<string>();
            // The message count is the second token of the STAT reply, e.g. "+OK 2 840" gives n =
            // 2; messages are numbered from 1.
            for (int i = 1, n = int.Parse(say("STAT").Split(' ')[1]); i <= n; i++)
            {
                // The status line of RETR is consumed by say, and the loop then reads until a line
                // consisting of a single ".".
                say("RETR " + i);
                var mail = new StringBuilder();
                for (string line; (line = reader.ReadLine()) != ".";) mail.AppendLine(line);
                mails.Add(mail.ToString());
            }
            // No DELE is sent, so the mails stay in the box and later reads see them again.
            say("QUIT");
            return mails;
        }
    }

    static int Account(string email, string serverType) => (int)Site.Sql(
        "insert into emailaccount_master(email_id,display_name,user_name,password,IncomingMailServer,Incoming_Port,OutgoingMailServer,Outgoing_Port,ServerType,outgoing_user_name,outgoing_password,Exchange_Version,IsActive) " +
        "values(@e,@e,@e,'tms','127.0.0.1',110,'127.0.0.1',25,@t,@e,'tms',4,1); select cast(scope_identity() as int)", ("@e", email), ("@t", serverType)).Rows[0][0];

    static int Template(string name) => (int)Site.Sql(
        "insert into template_master(template_name,email_subject,email_subject_user,template_body) values(@n,'Ticket ##ticketid##','Ticket ##ticketid##','Hello'); select cast(scope_identity() as int)", ("@n", name)).Rows[0][0];

    [Fact]
    public void Templates_are_added_edited_exported_and_deleted()
    {
        var site = AddTab("templatemaster.aspx");
        // Both bodies hold markup and ##...## placeholders, which must come back unchanged.
        site.Post(F("txttemplatename", "Welcome10", "txtemailsubject", "Ticket ##ticketid## opened", "txtemailcontent", "<p>Dear ##CustomerName##, ticket ##ticketid##</p>",
            "txtsmstemplatebody", "Ticket ##ticketid##", "txtemailsubject_Agent", "New ticket ##ticketid##", "txtemailcontent_Agent", "<b>Yours: ##subject##</b>",
            "txtsmstemplatebody_Agent", "Agent ##ticketid##"), "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);

        Edit(site, "txtsearchtemplatename", "Welcome10", "Welcome10");
        Assert.Equal("<p>Dear ##CustomerName##, ticket ##ticketid##</p>", site.Form[site.Name("txtemailcontent")]);
        Assert.Equal("<b>Yours: ##subject##</b>", site.Form[site.Name("txtemailcontent_Agent")]);
        // Only two fields change; every other field is posted as the edit form rendered it.
        site.Post(F("txttemplatename", "Welcome10b", "txtsmstemplatebody", "It's ##ticketid##"), "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);
        // The SMS bodies are stored encoded, so both are decoded and joined with '|' to check the
        // new customer text with its apostrophe and the agent text left as it was.
        Assert.Equal("It's ##ticketid##|Agent ##ticketid##", Site.Sql("select dbo.HtmlDecode(sms_template_body)+'|'+dbo.HtmlDecode(sms_template_body_user) from template_master where template_name='Welcome10b'").Rows[0][0]);

        ExportAndDelete(site, "txtsearchtemplatename", "Welcome10b", "Welcome10b", "Dear ##CustomerName##");
    }

    [Fact]
    public void Email_accounts_are_added_switched_edited_exported_and_deleted()
    {
        var site = AddTab("Emailaccounts.aspx");
        // Changing the server type posts back: for Exchange the incoming port box must render
        // disabled, and for POP3 it must not.
        site.Post(F("ddlServerType", "Exchange"), eventTarget: "ddlServerType");
        Assert.Matches("<input[^>]*txtincomingport\"[^>]*disabled", site.Html);
        site.Post(F("ddlServerType", "POP3"), eventTarget: "ddlServerType");
        Assert.DoesNotMatch("<input[^>]*txtincomingport\"[^>]*disabled", site.Html);
        site.Post(F("txtEmailId", "accounts10@tms.test", "txtdisplayname", "Accounts", "txtUsername", "accounts10@tms.test", "txtpassword", "Pw10",
            "txtOutUsername", "accounts10@tms.test", "txtOutPassword", "Pw10", "txtincomingmailserver", "127.0.0.1", "txtincomingport", "110",
            "txtoutgoingmailserver", "127.0.0.1", "txtoutgoingport", "25", "ddlServerType", "POP3", "chkisactive", "on"), "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // the passwords reach neither the page, its view state nor the export; an empty box keeps them
        Edit(site, "txtsearchemailid", "accounts10@tms.test", "accounts10@tms.test");
        Assert.Equal("110", site.Form[site.Name("txtincomingport")]);
        // The view state is base64, so its bytes are decoded as UTF-8 text and searched for the
        // password together with the page.
        Assert.DoesNotContain("Pw10", site.Html + Encoding.UTF8.GetString(Convert.FromBase64String(site.Form["__VIEWSTATE"])));
        // The password boxes are posted as rendered, and the check below requires both stored
        // passwords to be unchanged.
        site.Post(F("txtdisplayname", "Accounts Desk"), "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);
        // ItemArray puts the IsActive bit as true alongside both passwords, found under the new
        // display name.
        Assert.Equal(new object[] { true, "Pw10", "Pw10" }, Site.Sql("select IsActive,password,outgoing_password from emailaccount_master where display_name='Accounts Desk'").Rows[0].ItemArray);

        ExportAndDelete(site, "txtsearchemailid", "accounts10@tms.test", "accounts10@tms.test", "Accounts Desk", "Pw10");
    }

    [Fact]
    public void An_exchange_accounts_test_mail_arrives_in_its_mailbox_and_a_chilkat_account_stops_at_the_licence()
    {
        Account("exchange10@tms.test", "Exchange");
        Account("pop10@tms.test", "POP3");
        var site = Site.Admin();
        site.Get("Emailaccounts.aspx");
        Edit(site, "txtsearchemailid", "exchange10@tms.test", "exchange10@tms.test");
        // Runs the account test on the Exchange account, which must report success.
        site.Post(eventTarget: "lnktestaccount");
        Assert.Equal("All tests completed successfully.", site.Message);
        // Delivery may lag: the mailbox is polled up to 50 times at 200 ms, about 10 seconds, and
        // Single then requires exactly one mail.
        for (int i = 0; i < 50 && Mailbox("exchange10@tms.test").Count == 0; i++) Thread.Sleep(200);
        var mail = Assert.Single(Mailbox("exchange10@tms.test"));
        Assert.Contains("TMS Test Email", mail);
        Assert.Contains("From: exchange10@tms.test", mail);

        Edit(site, "txtsearchemailid", "pop10@tms.test", "pop10@tms.test");
        site.Post(eventTarget: "lnktestaccount");
        // The POP3 account's outgoing test must fail with the UnlockComponent key error.
        Assert.Contains("Outgoing Mail Server tests failed.Error in Key :UnlockComponent", site.Message);
        // Checked once, without waiting, for no mail.
        Assert.Empty(Mailbox("pop10@tms.test"));
    }

    [Fact]
    public void An_account_without_e_mail_id_and_a_queue_prefix_without_one_hash_pair_are_refused()
    {
        var site = AddTab("Emailaccounts.aspx");
        site.Post(F("txtdisplayname", "Nobody", "ddlServerType", "POP3"), "btnsave");
        Assert.Equal("Email Id is Required.", site.Message);

        // An account must exist so that the queue form has one to pick.
        Account("prefix10@tms.test", "POP3");
        site = AddTab("queue.aspx");
        // Both prefixes must be refused: one has a single '#' and the other has two "##" pairs,
        // while NewQueue's accepted "BIL##yyyyMMdd" has exactly one pair.
        foreach (string prefix in new[] { "BIL#yyyyMMdd", "B##IL##yyyyMMdd" })
        {
            site.Post(F("txtqueuename", "Prefix10", "txtprefix", prefix, "ddlDefPriority", "1", "txtDontGenerateBefore", "01/01/2024",
                "default_account_id", Account10("prefix10@tms.test"), "send_account_id", Account10("prefix10@tms.test")), "btnsave");
            Assert.Equal("Ticket Prefix is incorrect", site.Message);
        }
        // Neither attempt may have stored the queue.
        Assert.Equal(0, Site.Sql("select count(1) from queue_master where name='Prefix10'").Rows[0][0]);
    }

    static string Account10(string email) => Site.Sql("select emailaccount_id from emailaccount_master where email_id=@e", ("@e", email)).Rows[0][0].ToString();

    /// <summary>Saves a new queue with its account and the template for "Open" through the page; returns the new queue's id.</summary>
    static int NewQueue(Site site, string name, int account, int template)
    {
        // Row 0 of the template grid gets the template with the customer e-mail box checked.
        site.Post(F("txtqueuename", name, "txtprefix", "BIL##yyyyMMdd", "ddlDefPriority", "1", "txtDontGenerateBefore", "01/01/2024", "chkactive", "on",
            "ddlCategory", "1", "ddlStatus", "2", "default_account_id", account.ToString(), "send_account_id", account.ToString(),
            "ddlTemplate_0", template.ToString(), "cbCustomerEmail_0", "on"), "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        // The id is found by name, so queue names must be unique here.
        return (int)Site.Sql("select queue_id from queue_master where name=@n", ("@n", name)).Rows[0][0];
    }

    [Fact]
    public void Queues_are_added_edited_exported_and_deleted()
    {
        // queueOne records queue 1's template grid as "templateId,action" pairs joined by ';', so
        // it can be compared after the new queue is saved.
        int account = Account("billing10@tms.test", "POP3"), template = Template("Billing Open10");
        string queueOne = string.Join(";", Site.Sql("select Template_Id, Actions from Queue_Template_Grid where Queue_Id=1 order by Id").Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "," + r[1]));
        var site = AddTab("queue.aspx");
        int id = NewQueue(site, "Billing10", account, template);
        // its templates and account mapping go under its own id
        Assert.Equal(template, Site.Sql("select Template_Id from Queue_Template_Grid where Queue_Id=@q and Actions='Open'", ("@q", id)).Rows[0][0]);
        // The new queue must own six grid rows.
        Assert.Equal(6, Site.Sql("select count(1) from Queue_Template_Grid where Queue_Id=@q", ("@q", id)).Rows[0][0]);
        var mapping = Site.Sql("select queue_id, send_account_id from queue_account_master where default_account_id=@a", ("@a", account));
        // Assert.Single requires exactly one mapping row for the account and returns it; its
        // queue_id must be the new id.
        Assert.Equal(id, Assert.Single(mapping.Rows.Cast<System.Data.DataRow>())[0]);
        // Saving another queue must leave queue 1's grid exactly as it was.
        Assert.Equal(queueOne, string.Join(";", Site.Sql("select Template_Id, Actions from Queue_Template_Grid where Queue_Id=1 order by Id").Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "," + r[1])));

        Edit(site, "txtsearchqueuename", "Billing10", "Billing10");
        Assert.Equal("BIL##yyyyMMdd", site.Form[site.Name("txtprefix")]);
        Assert.Equal("01/01/2024", site.Form[site.Name("txtDontGenerateBefore")]);
        Assert.Equal(account.ToString(), site.Form[site.Name("default_account_id")]);
        Assert.Equal(account.ToString(), site.Form[site.Name("send_account_id")]);
        Assert.Equal(template.ToString(), site.Form[site.Name("ddlTemplate_0")]);
        // Regex returns group 1 of the first match, or "" when nothing matches.
        Assert.Equal("Open", Regex(site.Html, "lblAction_0\">([^<]*)<"));
        // The update text differs from the save text on this page.
        site.Post(F("txtprefix", "BL##yyMMdd", "ddlTemplate_1", template.ToString()), "btnupate");
        Assert.Equal("Record Updated Successfully.", site.Message);
        Assert.Equal("BL##yyMMdd", Site.Sql("select ticket_prefix from queue_master where name='Billing10'").Rows[0][0]);
        // a queue opened after another shows its own statuses only
        Edit(site, "txtsearchqueuename", "Support", "Support");
        Edit(site, "txtsearchqueuename", "Billing10", "Billing10");
        string statuses = Regex(site.Html, "(?s)<select[^>]*name=\"[^\"]*ddlStatus\"[^>]*>(.*?)</select>");
        // The pattern needs "selected" to come before value inside each option tag.
        Assert.Equal(new[] { "2" }, System.Text.RegularExpressions.Regex.Matches(statuses, "<option[^>]*selected[^>]*value=\"([^\"]*)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));

        ExportAndDelete(site, "txtsearchqueuename", "Billing10", "Billing10", "billing10@tms.test");
        // A new queue with the same account and template must still save after the delete.
        NewQueue(AddTab("queue.aspx"), "Billing10b", account, template);
    }

    static string Regex(string text, string pattern) => System.Text.RegularExpressions.Regex.Match(text, pattern).Groups[1].Value;

    [Fact]
    public void Company_settings_are_saved_with_a_logo()
    {
        var site = Site.Admin();
        site.Get("companysetup.aspx");
        // Expects the paging list as it stands on first load.
        Assert.Equal("10,25,50", site.Form[site.Name("txtpaging")]);
        // a PNG of this run: bytes after its end mark do not change the picture
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")
            .Concat(Encoding.ASCII.GetBytes(DateTime.Now.Ticks.ToString())).ToArray();
        // The file goes as multipart under FileUpload1; since the bytes differ every run, the byte
        // check below only passes for this upload.
        site.Post(F("txtcompanyemail", "support@tms.test", "txtaddress", "1 Setup Street", "txtwebsite", "tms.test"), eventTarget: "lnksave", file: ("FileUpload1", "Logo.PNG", "image/png", png));
        Assert.Equal("Record Updated Sucessfully.", site.Message);
        Assert.Equal("1 Setup Street", Site.Sql("select top 1 Address from Company_Setup order by company_id desc").Rows[0][0]);
        // The page must point at Images/logo.png in lower case; the Get also reloads the form that
        // is read on the last line.
        Assert.Contains("src=\"Images/logo.png\"", site.Get("companysetup.aspx"));
        // A separate client without the session's cookies fetches the logo, and its bytes must
        // equal the uploaded ones.
        Assert.Equal(png, new System.Net.Http.HttpClient { BaseAddress = new Uri(Site.Root) }.GetByteArrayAsync("Images/logo.png").Result);
        Assert.Equal("1 Setup Street", site.Form[site.Name("txtaddress")]);
    }

    [Fact]
    public void Shifts_are_added_edited_exported_and_deleted()
    {
        var site = AddTab("ShiftMaster.aspx");
        // Times are entered as hours and minutes.
        site.Post(F("txtshift", "Day10", "txtFromTime", "09:00", "txtToTime", "17:00", "cbActive", "on"), "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);

        Edit(site, "txtsearchshift", "Day10", "Day10");
        // They come back with seconds added.
        Assert.Equal("09:00:00", site.Form[site.Name("txtFromTime")]);
        Assert.Equal("17:00:00", site.Form[site.Name("txtToTime")]);
        site.Post(F("txtToTime", "18:30"), "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // The export must show the updated end time with seconds.
        ExportAndDelete(site, "txtsearchshift", "Day10", "Day10", "18:30:00");
    }
}
