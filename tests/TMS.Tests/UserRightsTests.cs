/*
 * Checks the user, user type and rights pages by posting their WebForms as a browser would. That
 * means tab switches through TabContainer1 postbacks, grid row links found by RowLink, and
 * checkboxes found by Box. Rows are seeded and results checked with SQL through NewUser, OpenUsers
 * and One. Run adds a per-start suffix to every name, so the tests can share a database without
 * their users or types clashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

/// <summary>Users, user types and rights, through their pages.</summary>
public class UserRightsTests
{
    /// <summary>
    /// Ticks count 100 ns units, so dividing by 10000 gives milliseconds, and % 1000000 keeps the
    /// last six digits. For example, 6380000001234567890 ticks becomes 638000000123456 ms and then
    /// 123456. The value is static readonly, so every test in a run gets the same suffix and sets
    /// itself apart with its own prefix.
    /// </summary>
    static readonly string Run = (DateTime.Now.Ticks / 10000 % 1000000).ToString();

    /// <summary>A user made in the database, of the named type, with his name as password; returns his id.</summary>
    static int NewUser(string name, string type)
    {
        Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select @name, @name, ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', @name), id, 1, 1 from UserType_Master where UserType=@type",
                 ("@name", name), ("@type", type));
        return (int)Site.Sql("select user_id from user_master where user_name=@name", ("@name", name)).Rows[0][0];
    }

    /// <summary>The posted name of the checkbox id in the grid row that shows text.</summary>
    static string Box(Site site, string text, string id)
    {
        var row = Regex.Matches(HttpUtility.HtmlDecode(site.Html), "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().First(m => m.Value.Contains(">" + text + "<"));
        return Regex.Match(row.Value, "name=\"([^\"]+\\$" + id + ")\"").Groups[1].Value;
    }

    /// <summary>
    /// Gives the user every right on UserMaster.aspx, so he can open the page and save on it.
    /// </summary>
    static void OpenUsers(int userId) => Site.Sql("insert into Rights_Master(User_Id,Form_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) select @u, Form_Id, 1, 1, 1, 1, 1 from Menu_Master where Form_Url='UserMaster.aspx'", ("@u", userId));

    /// <summary>
    /// The first cell of the first row, for counts and single values.
    /// </summary>
    static object One(string sql, params (string, object)[] parameters) => Site.Sql(sql, parameters).Rows[0][0];

    [Fact]
    public void User_types_are_added_found_edited_and_deleted()
    {
        string name = "type" + Run, renamed = "retype" + Run;
        var site = Site.Admin();
        site.Get("usertypemaster.aspx");
        // Tab 2 holds the add form, and tab 0 holds the search grid.
        site.Post(eventTarget: "TabContainer1", eventArgument: "2");
        site.Post(new Dictionary<string, string> { ["txtUserType"] = name }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        // The same name in upper case is refused, so the duplicate check ignores case.
        site.Post(new Dictionary<string, string> { ["txtUserType"] = name.ToUpper() }, "btnsave");
        Assert.Equal("Record Already Exists.", site.Message);

        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { ["txtUserTypeSearch"] = name }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(name, "lnkedit"));
        Assert.Equal(name, site.Form[site.Name("txtUserType")]);
        site.Post(new Dictionary<string, string> { ["txtUserType"] = renamed }, "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);

        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { ["txtUserTypeSearch"] = renamed }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(renamed, "lnkdelete"));
        Assert.Equal("Record Deleted Successfully.", site.Message);
        Assert.Equal(0, One("select count(1) from UserType_Master where UserType in (@a, @b)", ("@a", name), ("@b", renamed)));
    }

    [Fact]
    public void A_types_rights_reach_its_users_and_their_menu()
    {
        string type = "rights" + Run, user = "righted" + Run;
        // The type is seeded in SQL so the test can go straight to editing its rights on tab 1.
        Site.Sql("insert into UserType_Master(UserType,created_date,created_by) values(@t,GETDATE(),1)", ("@t", type));
        int userId = NewUser(user, type);
        var site = Site.Admin();
        site.Get("usertypemaster.aspx");
        site.Post(new Dictionary<string, string> { ["txtUserTypeSearch"] = type }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(type, "lnkedit"));
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        // Ticking insert without open is refused, and the message names the form.
        site.Post(new Dictionary<string, string> { [Box(site, "Priority", "chkinsert")] = "on" }, "btnRightsUpdate");
        Assert.Equal("Open rights are must for Insert/Update/Delete rights for Priority", site.Message);
        // Only the open boxes are posted. Yet the expected rows show Priority's insert, ticked in
        // the refused post, saved as well, while Status has no insert.
        site.Post(new Dictionary<string, string> { [Box(site, "Priority", "chkopen")] = "on", [Box(site, "Status", "chkopen")] = "on" }, "btnRightsUpdate");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // The rights given to the type show up as rows for its user, ordered by form URL.
        var rights = Site.Sql("select m.Form_Url, r.Form_Insert from Rights_Master r join Menu_Master m on m.Form_Id=r.Form_Id where r.User_Id=@u and r.Form_Open=1 order by 1", ("@u", userId));
        Assert.Equal(new[] { "priority.aspx True", "status.aspx False" }, rights.Rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + r[1]));

        var typed = new Site();
        typed.Login(user, user);
        string json = typed.Get("JSON/" + user + "_Json.js");
        // Reads the form_url values in order from the user's menu script, from "var Menu=" onward.
        // The menu lists status before priority.
        var menu = Regex.Matches(json.Substring(json.IndexOf("var Menu=")), "\"form_url\":\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "status.aspx", "priority.aspx" }, menu);
    }

    [Fact]
    public void Users_are_added_with_the_agent_rights_edited_and_deleted()
    {
        string user = "agent" + Run;
        var site = Site.Admin();
        site.Get("UserMaster.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        string agentType = One("select id from UserType_Master where UserType='agent'").ToString();
        var fields = new Dictionary<string, string> { ["txtname"] = "Agent " + Run, ["txtusername"] = "", ["txtpassword"] = "secret", ["ddlusertype"] = agentType, ["txtsignature"] = "<b>Regards</b>" };
        // An empty user name is refused before any row is written.
        site.Post(fields, "btnsave");
        Assert.Equal("User Name is Required.", site.Message);
        fields["txtusername"] = user;
        site.Post(fields, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        int userId = (int)One("select user_id from user_master where user_name=@n", ("@n", user));
        // The new agent gets a view right on the Support queue and the Closed, Forward and Reply
        // actions. The actions are joined in name order.
        Assert.Equal(1, One("select count(1) from queuerights_master q join queue_master m on m.queue_id=q.queue_id where q.user_id=@u and m.name='Support' and q.queue_view=1", ("@u", userId)));
        Assert.Equal("Closed,Forward,Reply", string.Join(",", Site.Sql("select m.name from actionrights_master a join Action_master m on m.action_id=a.action_id where a.user_id=@u and a.action_view=1 order by 1", ("@u", userId)).Rows.Cast<System.Data.DataRow>().Select(r => r[0])));

        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { ["txtsearchusername"] = user }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(user, "lnkedit"));
        // The edit form shows the saved signature and the default profile picture, and it never
        // echoes the password.
        Assert.Equal("<b>Regards</b>", site.Form[site.Name("txtsignature")]);
        Assert.Contains("src=\"UserProfile/default-user.png\"", site.Html);
        Assert.DoesNotContain("secret", site.Html);
        NewUser("taken" + Run, "agent");
        // A user name that belongs to another user is refused on update.
        site.Post(new Dictionary<string, string> { ["txtusername"] = "taken" + Run }, "btnupate");
        Assert.Equal("User Name is Already Exists.", site.Message);
        site.Post(new Dictionary<string, string> { ["txtname"] = "Renamed " + Run, ["txtusername"] = user }, "btnupate");
        Assert.Equal("Record Updated Successfully.", site.Message);
        Assert.Equal("Renamed " + Run, One("select name from user_master where user_id=@u", ("@u", userId)));

        var agent = new Site();
        agent.Login(user, "secret");
        Assert.EndsWith("Home.aspx", agent.Url.AbsolutePath);
        // With rights on UserMaster.aspx the agent can open the add form. His post leaves out the
        // user type and is refused, and no row is written.
        OpenUsers(userId);
        agent.Get("UserMaster.aspx");
        agent.Post(eventTarget: "TabContainer1", eventArgument: "1");
        agent.Post(new Dictionary<string, string> { ["txtname"] = "Sub", ["txtusername"] = "sub" + Run, ["txtpassword"] = "secret" }, "btnsave");
        Assert.Equal("User Type is Required.", agent.Message);
        Assert.Equal(0, One("select count(1) from user_master where user_name=@n", ("@n", "sub" + Run)));

        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { ["txtsearchusername"] = user }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(user, "lnkdelete"));
        Assert.Equal("Record Deleted Successfully.", site.Message);
        Assert.Equal(0, One("select count(1) from user_master where user_id=@u", ("@u", userId)));
    }

    [Fact]
    public void A_manager_lists_only_his_own_team()
    {
        // The manager gets UserMaster.aspx rights. The other agent is created under user 1, not
        // under him.
        int managerId = NewUser("boss" + Run, "manager");
        OpenUsers(managerId);
        NewUser("notteam" + Run, "agent");
        var site = Site.Admin();
        site.Get("UserMaster.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        site.Post(new Dictionary<string, string> { ["txtname"] = "Team", ["txtusername"] = "teamof" + Run, ["txtpassword"] = "secret", ["ddlmanager"] = managerId.ToString(),
            ["ddlusertype"] = One("select id from UserType_Master where UserType='agent'").ToString() }, "btnsave");
        var manager = new Site();
        manager.Login("boss" + Run, "boss" + Run);
        manager.Get("UserMaster.aspx");
        // Searching by Run would match both users, so the result shows the manager's list is cut
        // to his own team.
        manager.Post(new Dictionary<string, string> { ["txtsearchusername"] = Run }, "btnsearchrecord");
        Assert.Contains(">teamof" + Run + "<", manager.Html);
        Assert.DoesNotContain(">notteam" + Run + "<", manager.Html);
    }

    [Fact]
    public void User_permission_saves_a_users_form_rights()
    {
        int userId = NewUser("permitted" + Run, "agent");
        var site = Site.Admin();
        site.Get("UserPermission.aspx");
        // The user list posts back on change, which loads that user's rights grid.
        site.Post(new Dictionary<string, string> { ["ddlusers"] = userId.ToString() }, eventTarget: "ddlusers");
        site.Post(new Dictionary<string, string> { [Box(site, "Priority", "chkopen")] = "on", [Box(site, "Priority", "chkexporttoexcelall")] = "on" }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        var row = Site.Sql("select r.Form_Open, r.Form_Insert, r.exportto_excel from Rights_Master r join Menu_Master m on m.Form_Id=r.Form_Id where r.User_Id=@u and m.Form_Url='priority.aspx'", ("@u", userId)).Rows.Cast<System.Data.DataRow>().Single();
        // Only the ticked boxes come back true; insert, which was not ticked, stays false.
        Assert.Equal(new object[] { true, false, true }, row.ItemArray);
    }

    [Fact]
    public void Queue_permission_saves_the_queues_a_user_may_see()
    {
        int userId = NewUser("queued" + Run, "agent");
        var site = Site.Admin();
        site.Get("queuepermission.aspx");
        // The admin is not offered in the user list.
        Assert.DoesNotContain(">admin</option>", site.Html);
        site.Post(new Dictionary<string, string> { ["ddlusers"] = userId.ToString() }, eventTarget: "ddlusers");
        site.Post(new Dictionary<string, string> { [Box(site, "Support", "chkqueueview")] = "on" }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        Assert.Equal(1, One("select count(1) from queuerights_master q join queue_master m on m.queue_id=q.queue_id where q.user_id=@u and m.name='Support' and q.queue_view=1", ("@u", userId)));
    }

    [Fact]
    public void Action_permission_saves_the_actions_a_user_may_use()
    {
        int userId = NewUser("acting" + Run, "agent");
        var site = Site.Admin();
        site.Get("Actionpermission.aspx");
        Assert.DoesNotContain(">admin</option>", site.Html);
        site.Post(new Dictionary<string, string> { ["ddlusers"] = userId.ToString() }, eventTarget: "ddlusers");
        site.Post(new Dictionary<string, string> { [Box(site, "Reply", "chkactionview")] = "on" }, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);
        Assert.Equal("Reply", string.Join(",", Site.Sql("select m.name from actionrights_master a join Action_master m on m.action_id=a.action_id where a.user_id=@u and a.action_view=1", ("@u", userId)).Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
    }

    [Fact]
    public void A_changed_password_replaces_the_old_one()
    {
        string user = "changer" + Run;
        NewUser(user, "agent");
        var site = new Site();
        site.Login(user, user);
        site.Get("Changepassword.aspx");
        // Mismatched new passwords are refused with a message. Matching ones save and send the
        // user back to Login.aspx.
        site.Post(new Dictionary<string, string> { ["txtoldpassword"] = user, ["txtnewpassword"] = "new1", ["txtconfirmnewpassword"] = "new2" }, eventTarget: "lnksave");
        Assert.Equal("password and confirm password should be same", site.Message);
        site.Post(new Dictionary<string, string> { ["txtoldpassword"] = user, ["txtnewpassword"] = "new1", ["txtconfirmnewpassword"] = "new1" }, eventTarget: "lnksave");
        Assert.EndsWith("Login.aspx", site.Url.AbsolutePath);

        // After the change the old password is refused and the new one works.
        site.Login(user, user);
        Assert.Contains("Invalid user name or password.", site.Html);
        site.Login(user, "new1");
        Assert.EndsWith("Home.aspx", site.Url.AbsolutePath);
    }

    [Fact]
    public void A_page_without_a_session_or_the_right_to_open_it_ends_on_unauthorize()
    {
        var anonymous = new Site();
        anonymous.Get("UserMaster.aspx");
        Assert.EndsWith("unauthorize.aspx", anonymous.Url.AbsolutePath);

        int userId = NewUser("closed" + Run, "agent");
        // A rights row with open set to 0 sends the user to unauthorize.aspx, and so does a page
        // he has no row for at all.
        Site.Sql("insert into Rights_Master(User_Id,Form_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) select @u, Form_Id, 0, 0, 0, 0, 0 from Menu_Master where Form_Url='status.aspx'", ("@u", userId));
        var user = new Site();
        user.Login("closed" + Run, "closed" + Run);
        user.Get("status.aspx");
        Assert.EndsWith("unauthorize.aspx", user.Url.AbsolutePath);
        user.Get("usertypemaster.aspx");
        Assert.EndsWith("unauthorize.aspx", user.Url.AbsolutePath);
        // a rights row with a right left empty: the script pages' check refuses
        Site.Sql("insert into Rights_Master(User_Id,Form_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) select @u, Form_Id, 1, NULL, 1, 1, 1 from Menu_Master where Form_Url='SearchTicket.aspx'", ("@u", userId));
        // IsAuthenticated reports Status false for that page.
        Assert.False((bool)user.Call("WS_IsAuthenticatedUser", "IsAuthenticated", new { Url = "SearchTicket.aspx" })["Status"]);
    }
}
