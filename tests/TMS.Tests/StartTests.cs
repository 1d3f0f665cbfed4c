/*
 * Drives the site the way a browser would, through Site sessions, to check login, the dashboard
 * and its menu script, log off and the WS_Home services. Several tests first put rows straight
 * into the database with Site.Sql. They then read the JSON replies: a Message code plus Data
 * tables. Each request body for those calls is built by AllTime.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Log in, the dashboard and its menu, log off.</summary>
public class StartTests
{
    /// <summary>
    /// Builds the WS_Home request body. It is a filter from 1999-01-01 to 9999-01-01 on queue "0",
    /// with any properties of extra laid over it, turned into a string and sent as formData.
    /// </summary>
    static object AllTime(object extra = null)
    {
        var filter = JObject.FromObject(new { FromDate = "1999-01-01", ToDate = "9999-01-01", Queue = "0", LoginType = "" });
        // Merge replaces values that have the same name. So AllTime(new { FromDate = "2090-01-01",
        // ToDate = "2090-01-01" }) narrows both dates to that one day and keeps Queue "0" and
        // LoginType. A new property such as userid is simply added.
        if (extra != null) filter.Merge(JObject.FromObject(extra));
        return new { formData = filter.ToString() };
    }

    [Fact]
    public void Login_opens_the_dashboard_with_the_menu()
    {
        var site = Site.Admin();
        Assert.Contains("Dashboard", site.Html);
        Assert.Contains("JSON/admin_Json.js", site.Html);
        string json = site.Get("JSON/admin_Json.js");
        Assert.Contains("var Menu=", json);
        Assert.Contains("\"form_url\":\"status.aspx\"", json);
    }

    [Fact]
    public void A_wrong_or_empty_password_is_refused()
    {
        var site = new Site();
        site.Login("admin", "Admin");
        // A refused login stays on Login.aspx and shows the error. An empty password gets a
        // different message.
        Assert.EndsWith("Login.aspx", site.Url.AbsolutePath);
        Assert.Contains("Invalid user name or password.", site.Html);
        site.Login("admin", "");
        Assert.Contains("Enter the user name and the password.", site.Html);
        // Neither attempt opened a session, so asking for Home.aspx still ends on Login.aspx.
        site.Get("Home.aspx");
        Assert.EndsWith("Login.aspx", site.Url.AbsolutePath);
    }

    [Fact]
    public void The_dashboard_counts_follow_the_tickets()
    {
        var site = Site.Admin();
        var day = AllTime(new { FromDate = "2090-01-01", ToDate = "2090-01-01" });   // a day no other test's tickets fall on
        // The count is read first so tickets already on that day don't matter; only the rise is
        // checked.
        int before = (int)site.Call("WS_Home", "TotalCount", day)["Data"]["Table"][0]["Total"];
        // The ticket is inserted directly, on the lowest queue id, with the Open status and the
        // queried day as start date. The total should therefore rise by exactly one.
        Site.Sql("insert into Ticket_Master(ticket_id,queue_id,Subject,Start_Date,CAREATE_DATE,Status_Id) " +
                 "select 'TKT-DASH', min(queue_id), 'Dashboard count', '2090-01-01', GETDATE(), (select status_id from status_master where status='Open') from queue_master");
        var reply = site.Call("WS_Home", "TotalCount", day);
        Assert.Equal("101", (string)reply["Message"]);
        Assert.Equal(before + 1, (int)reply["Data"]["Table"][0]["Total"]);
    }

    [Fact]
    public void The_admin_logs_an_agent_out_and_the_dashboard_shows_it()
    {
        // The password is the user name encrypted in SQL, so the agent logs in with agentlogout as
        // both name and password.
        Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select 'Agent Logout', @name, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @name), id, 1, 1 from UserType_Master where UserType='agent'", ("@name", "agentlogout"));
        int agentId = (int)Site.Sql("select user_id from user_master where user_name='agentlogout'").Rows[0][0];
        var agent = new Site();
        agent.Login("agentlogout", "agentlogout");
        Assert.EndsWith("Home.aspx", agent.Url.AbsolutePath);

        var admin = Site.Admin();
        // Reads the agent's State from the Table1 rows of TotalCount over all dates. Single throws
        // unless exactly one row names agentlogout.
        string State() => (string)admin.Call("WS_Home", "TotalCount", AllTime())["Data"]["Table1"]
            .Single(r => (string)r["Agent"] == "agentlogout")["State"];
        Assert.Equal("On Work", State());
        // The admin logs the agent out by posting his user id. The same State lookup then gives
        // Logout instead of On Work.
        Assert.Equal("101", (string)admin.Call("WS_Home", "AgentLogOut", new { formData = JsonConvert.SerializeObject(new { userid = agentId }) })["Message"]);
        Assert.Equal("Logout", State());
    }

    [Fact]
    public void Log_off_ends_the_session()
    {
        var site = Site.Admin();
        site.Get("Logoff.aspx");
        Assert.EndsWith("Login.aspx", site.Url.AbsolutePath);
        site.Get("Home.aspx");
        Assert.EndsWith("Login.aspx", site.Url.AbsolutePath);
    }

    [Fact]
    public void A_manager_s_team_list_keeps_to_his_own_hierarchy()
    {
        // Seeds three managers, each with his name as password: boss5 and other5 under admin, and
        // member5 under other5. The cross join supplies the manager type id and the parent's user
        // id.
        foreach (var (name, manager) in new[] { ("boss5", "admin"), ("other5", "admin"), ("member5", "other5") })
            Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id) select @n, @n, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @n), t.id, 1, m.user_id " +
                     "from UserType_Master t, user_master m where t.UserType='manager' and m.user_name=@m", ("@n", name), ("@m", manager));
        int other = (int)Site.Sql("select user_id from user_master where user_name='other5'").Rows[0][0];
        var boss = new Site();
        boss.Login("boss5", "boss5");
        // other5 is not below boss5, so boss5 gets no rows for other5's team. The admin gets
        // other5's single member.
        Assert.Empty(boss.Call("WS_Home", "GetChilsUser", AllTime(new { userid = other }))["Data"]["Table"]);
        Assert.Equal("member5", (string)Site.Admin().Call("WS_Home", "GetChilsUser", AllTime(new { userid = other }))["Data"]["Table"].Single()["Agent"]);
    }
}
