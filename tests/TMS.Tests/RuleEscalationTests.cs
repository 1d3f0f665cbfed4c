/*
 * Drives the rules page and the escalation web service end to end through Site, which posts
 * WebForms postbacks in one logged-in session, and uses Site.Sql for setup and direct database
 * checks. Lookups seeds an agent and a priority under a per-test tag. AddRule walks the Add tab
 * through the postbacks that build two action rows, saves the rule and returns to the list tab.
 * The tests cover add, search, edit, export and delete, conditions and actions coming back on
 * edit, the required name, and escalation rows saved and read back for a queue.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The rules page (Rule.aspx) and the escalation matrix page (WS_escalation).</summary>
public class RuleEscalationTests
{
    /// <summary>
    /// Returns the first cell of the first row as text; it throws when the query returns no rows.
    /// </summary>
    static string Id(string sql, params (string, object)[] parameters) => Site.Sql(sql, parameters).Rows[0][0].ToString();

    /// <summary>An agent and a priority of the test's own, for the action value lists.</summary>
    static (string agent, string priority) Lookups(string tag)
    {
        // One batch makes both rows: the user takes its type id from the 'agent' row and gets
        // manager 1, and the priority gets order 9; if no 'agent' type exists no user is inserted,
        // and the lookup below then throws.
        Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select @n, @n, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @n), id, 1, 1 from UserType_Master where UserType='agent'; " +
                 "insert into priority_master(name,order_no) values(@n, 9)", ("@n", tag));
        // Both ids are returned as strings because they are posted as the values of the action
        // lists.
        return (Id("select user_id from user_master where user_name=@n", ("@n", tag)), Id("select priority_id from priority_master where name=@n", ("@n", tag)));
    }

    /// <summary>Opens the Add tab and saves a rule matching any of: From Email CONTAINS value; with the actions
    /// Set Priority as priority and Assigned To Agent agent, each action's value chosen from the list its action brings.</summary>
    static Site AddRule(string name, string value, string priority, string agent)
    {
        var site = Site.Admin();
        site.Get("Rule.aspx");
        // Tab argument "1" shows the Add tab; "0" returns to the list.
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        // Picking the first row's action is a postback of its own, so the page can fill that row's
        // value list before a value is chosen.
        site.Post(new Dictionary<string, string> { ["ctl02$action_name"] = "Set Priority as" }, eventTarget: "ctl02$action_name");
        // The priority is sent together with the add-row link, so the first row keeps its value
        // while the second row (ctl03) is added.
        site.Post(new Dictionary<string, string> { ["ctl02$action_value"] = priority }, eventTarget: "lnkactionsaddnewrow");
        site.Post(new Dictionary<string, string> { ["ctl03$action_name"] = "Assigned To Agent" }, eventTarget: "ctl03$action_name");
        // The save sends the name, the match mode, the order number, the single condition and the
        // second row's value; the first row's value is carried in the form as the last reply
        // rendered it.
        site.Post(new Dictionary<string, string>
        {
            ["txtrulename"] = name, ["match"] = "rdbmatchanyofthebelow", ["txtorderno"] = "3",
            ["evaluate_on"] = "From Email", ["operator"] = "CONTAINS", ["evaluate_value"] = value, ["ctl03$action_value"] = agent
        }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        // Returns to the list tab so callers can search straight away.
        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        return site;
    }

    [Fact]
    public void A_rule_is_added_found_edited_exported_and_deleted()
    {
        var (agent, priority) = Lookups("rule-agent-1");
        var site = AddRule("Rule VIP", "@vip.test", priority, agent);
        site.Post(new Dictionary<string, string> { ["txtsearchrulename"] = "Rule VIP" }, "btnsearchrecord");
        Assert.Contains(">Rule VIP<", site.Html);

        // RowLink finds the grid row showing the text and returns the postback name of its edit
        // link.
        site.Post(eventTarget: site.RowLink("Rule VIP", "lnkedit"));
        Assert.Equal("Rule VIP", site.Form[site.Name("txtrulename")]);
        site.Post(new Dictionary<string, string> { ["txtrulename"] = "Rule VIP renamed" }, "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // the export follows the search: this rule, none of the others, no statuses
        AddRule("Rule other", "@other.test", priority, agent);
        // AddRule used a session of its own, so this session is still on the edit view and must go
        // back to the list before searching.
        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { ["txtsearchrulename"] = "Rule VIP" }, "btnsearchrecord");
        string export = site.Post(eventTarget: "lnkexporttoexcel");
        Assert.Contains("Rule VIP renamed", export);
        Assert.DoesNotContain("Rule other", export);
        Assert.DoesNotContain("Pending", export);

        // Post builds on the last reply's form and URL, so after the export the page is fetched
        // again before searching.
        site.Get("Rule.aspx");
        site.Post(new Dictionary<string, string> { ["txtsearchrulename"] = "Rule VIP" }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink("Rule VIP renamed", "lnkdelete"));
        Assert.DoesNotContain(">Rule VIP renamed<", site.Html);
        // Checks the table directly; the LIKE pattern matches both the original name and the
        // renamed one.
        Assert.Equal(0, Site.Sql("select count(1) from rule_master where rule_name like 'Rule VIP%'").Rows[0][0]);
    }

    [Fact]
    public void A_rules_conditions_and_actions_come_back_on_edit()
    {
        var (agent, priority) = Lookups("rule-agent-2");
        // The apostrophe checks that quoting survives both the save and the edit.
        var site = AddRule("Rule edit back", "O'Neil@back.test", priority, agent);
        site.Post(new Dictionary<string, string> { ["txtsearchrulename"] = "Rule edit back" }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink("Rule edit back", "lnkedit"));
        Assert.Equal("rdbmatchanyofthebelow", site.Form[site.Name("match")]);
        Assert.Equal("From Email", site.Form[site.Name("evaluate_on")]);
        Assert.Equal("CONTAINS", site.Form[site.Name("operator")]);
        Assert.Equal("O'Neil@back.test", site.Form[site.Name("evaluate_value")]);
        // ctl02 and ctl03 are the two action rows built by AddRule, in that order.
        Assert.Equal("Set Priority as", site.Form[site.Name("ctl02$action_name")]);
        Assert.Equal(priority, site.Form[site.Name("ctl02$action_value")]);
        Assert.Equal("Assigned To Agent", site.Form[site.Name("ctl03$action_name")]);
        Assert.Equal(agent, site.Form[site.Name("ctl03$action_value")]);
    }

    [Fact]
    public void A_rule_with_no_name_is_refused()
    {
        var site = Site.Admin();
        site.Get("Rule.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        site.Post(new Dictionary<string, string> { ["txtrulename"] = "", ["evaluate_on"] = "Subject", ["operator"] = "IS", ["evaluate_value"] = "x" }, "btnsave");
        Assert.Equal("Rule Name is Required.", site.Message);
    }

    [Fact]
    public void Escalation_rows_saved_for_a_queue_come_back()
    {
        var site = Site.Admin();
        // Call unwraps the reply's "d" value; here Data holds the priority list under Table and
        // the queues under Table2.
        var lists = site.Call("WS_escalation", "BindPriority")["Data"];
        // First throws if no queue is named "Support".
        string queue = (string)lists["Table2"].First(q => (string)q["name"] == "Support")["queue_id"].ToString();
        string priority = lists["Table"][0]["priority_id"].ToString();
        // Row 1 is active with e-mail only; row 2 is inactive with SMS and a phone number, and its
        // &amp; is XML escaping that must read back as a single &.
        string xml = "<rows><row escalation_level=\"1\" escalation_days=\"0\" escalation_hours=\"4\" escalation_mins=\"0\" email_id=\"lead@tms.test\" priority_id=\"" + priority
            + "\" Template_id=\"0\" Shift_id=\"0\" Active=\"1\" Is_EMail=\"1\" Is_SMS=\"0\" Phone_No=\"\" />"
            + "<row escalation_level=\"2\" escalation_days=\"1\" escalation_hours=\"0\" escalation_mins=\"30\" email_id=\"head&amp;co@tms.test\" priority_id=\"" + priority
            + "\" Template_id=\"0\" Shift_id=\"0\" Active=\"0\" Is_EMail=\"0\" Is_SMS=\"1\" Phone_No=\"5550100\" /></rows>";
        // The XML is HTML-encoded before it goes into the formData JSON, so "&amp;" is sent as
        // "&amp;amp;".
        var saved = site.Call("WS_escalation", "saveEscalation", new { formData = new JObject { ["Queue_id"] = queue, ["xml"] = System.Net.WebUtility.HtmlEncode(xml) }.ToString() });
        Assert.Equal("101", (string)saved["Message"]);

        var rows = site.Call("WS_escalation", "BindEscalation", new { formData = new JObject { ["Queue_id"] = queue }.ToString() })["Data"]["Table"];
        // Exactly two rows, so any other escalation rows stored for this queue would fail the
        // check.
        Assert.Equal(2, rows.Count());
        // Active="1" must come back as true and Is_SMS="0" as false; the check relies on level 1
        // being returned first.
        Assert.Equal(new object[] { 1, 4, "lead@tms.test", true, true, false }, new object[] { (int)rows[0]["escalation_level"], (int)rows[0]["escalation_hours"], (string)rows[0]["email_id"], (bool)rows[0]["Active"], (bool)rows[0]["Is_EMail"], (bool)rows[0]["Is_SMS"] });
        Assert.Equal(new object[] { 2, 1, 30, "head&co@tms.test", "5550100", true }, new object[] { (int)rows[1]["escalation_level"], (int)rows[1]["escalation_days"], (int)rows[1]["escalation_mins"], (string)rows[1]["email_id"], (string)rows[1]["Phone_No"], (bool)rows[1]["Is_SMS"] });
    }
}
