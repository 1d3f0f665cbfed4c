/*
 * Drives the admin master-data pages as a browser would, through Site's Get and Post postbacks,
 * and checks the message, HTML and form values each postback leaves. A shared helper takes one
 * page through add, search, edit and delete, changing tabs before each step by posting
 * TabContainer1 with a tab index. Five Fact methods pass it each page's control names and the
 * extra fields its save needs. Two more tests check refusals: validation messages for bad input,
 * and permission messages for a user created in SQL without insert or update rights.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>The status, status type, priority, category and subcategory pages, through their own postbacks.</summary>
public class MasterDataPageTests
{
    /// <summary>Adds a row on the Add tab, finds it by search, edits it, deletes it.</summary>
    static void AddFindEditDelete(string page, string nameBox, string searchBox, Dictionary<string, string> fields)
    {
        // Both names come from the page, so each page gets its own rows; for example "status.aspx"
        // gives "status-new" and "status-renamed".
        string name = page.Replace(".aspx", "") + "-new", renamed = page.Replace(".aspx", "") + "-renamed";
        var site = Site.Admin();
        site.Get(page);
        // Tab index 1 is the Add tab; index 0, posted further down, is the list tab with the
        // search box.
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        // This writes into the caller's dictionary, so the one save post carries the page-specific
        // fields plus the name.
        fields[nameBox] = name;
        site.Post(fields, "btnsave");
        Assert.Equal("Record Saved Successfully.", site.Message);

        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { [searchBox] = name }, "btnsearchrecord");
        // The ">name<" pattern requires the name to be the whole text of an element, not part of a
        // longer value.
        Assert.Contains(">" + name + "<", site.Html);

        // Posts the edit link of the row showing the name; the next assert then requires the edit
        // to have loaded that row's name into the name box.
        site.Post(eventTarget: site.RowLink(name, "lnkedit"));
        Assert.Equal(name, site.Form[site.Name(nameBox)]);
        site.Post(new Dictionary<string, string> { [nameBox] = renamed }, "btnupate");
        Assert.Equal("Record Saved Successfully.", site.Message);

        // Return to the list tab before searching again, because the update leaves the form in
        // edit mode.
        site.Post(eventTarget: "TabContainer1", eventArgument: "0");
        site.Post(new Dictionary<string, string> { [searchBox] = renamed }, "btnsearchrecord");
        site.Post(eventTarget: site.RowLink(renamed, "lnkdelete"));
        // The search is repeated after the delete so that the HTML checked below shows the table
        // as it is after the deletion.
        site.Post(new Dictionary<string, string> { [searchBox] = renamed }, "btnsearchrecord");
        Assert.DoesNotContain(">" + renamed + "<", site.Html);
        Assert.DoesNotContain(">" + name + "<", site.Html);
    }

    /// <summary>
    /// A status save needs a colour, a status type and an order number besides its name.
    /// </summary>
    [Fact]
    public void Status_rows_are_added_found_edited_and_deleted() =>
        AddFindEditDelete("status.aspx", "txtstatus", "txtsearchstatus",
            new Dictionary<string, string> { ["txtStatusColor"] = "#ff0000", ["ddlstatustype"] = "Non Final Status", ["txtorderno"] = "7" });

    /// <summary>
    /// A status type needs only its name, so no extra fields are passed.
    /// </summary>
    [Fact]
    public void Status_type_rows_are_added_found_edited_and_deleted() =>
        AddFindEditDelete("statustype.aspx", "txtstatustype", "txtsearchstatustype", new Dictionary<string, string>());

    [Fact]
    public void Priority_rows_are_added_found_edited_and_deleted() =>
        AddFindEditDelete("priority.aspx", "txtpriority", "txtsearchpriority",
            new Dictionary<string, string> { ["txtPriorityColor"] = "#00ff00", ["txtorderno"] = "5" });

    /// <summary>
    /// The category's queue uses the lowest queue_id in the database, so the drop-down value always
    /// exists; the subcategory test below does the same with category_id.
    /// </summary>
    [Fact]
    public void Category_rows_are_added_found_edited_and_deleted() =>
        AddFindEditDelete("category.aspx", "txtcategory", "txtsearchcategory",
            new Dictionary<string, string> { ["ddlQueue"] = Site.Sql("select min(queue_id) from queue_master").Rows[0][0].ToString() });

    [Fact]
    public void Subcategory_rows_are_added_found_edited_and_deleted() =>
        AddFindEditDelete("subcategory.aspx", "txtsubcategory", "txtsearchsubcategory",
            new Dictionary<string, string> { ["ddlcategory"] = Site.Sql("select min(category_id) from category_master").Rows[0][0].ToString() });

    [Fact]
    public void A_save_with_the_required_field_empty_or_an_unknown_color_is_refused()
    {
        var site = Site.Admin();
        site.Get("priority.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        site.Post(new Dictionary<string, string> { ["txtpriority"] = "", ["txtPriorityColor"] = "#0000ff", ["txtorderno"] = "1" }, "btnsave");
        Assert.Equal("Priority is Required.", site.Message);
        site.Get("status.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        // A colour name such as "light green" is refused with "Invalid Color.", while the hex
        // values used above are accepted.
        site.Post(new Dictionary<string, string> { ["txtstatus"] = "Light", ["txtStatusColor"] = "light green", ["ddlstatustype"] = "Non Final Status", ["txtorderno"] = "8" }, "btnsave");
        Assert.Equal("Invalid Color.", site.Message);
        site.Get("status.aspx");
        // Reloading and then counting 'Light' rows shows that the refused save wrote nothing.
        Assert.Equal(0, Site.Sql("select count(1) from status_master where status='Light'").Rows[0][0]);
    }

    [Fact]
    public void A_user_without_the_add_or_edit_right_gets_no_save_or_update()
    {
        // The same twelve pages feed both the rights insert and the loop below.
        string[] pages = { "status.aspx", "statustype.aspx", "priority.aspx", "category.aspx", "subcategory.aspx", "queue.aspx", "templatemaster.aspx",
            "Emailaccounts.aspx", "ShiftMaster.aspx", "Rule.aspx", "usertypemaster.aspx", "UserMaster.aspx" };
        // Creates the agent-type user 'noadd' and gives it a rights row for each listed page, with
        // open, delete and export set to 1 and insert and update set to 0. The page list is joined
        // into the IN clause as ('status.aspx','statustype.aspx',…).
        Site.Sql("insert into user_master(name,user_name,password,user_type,active,manager_id) " +
                 "select 'No Add', 'noadd', ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', 'noadd'), id, 1, 1 from UserType_Master where UserType='agent'; " +
                 "insert into Rights_Master(User_Id,Form_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel) " +
                 "select u.user_id, m.Form_Id, 1, 0, 0, 1, 1 from user_master u, Menu_Master m where u.user_name='noadd' and m.Form_Url in ('" + string.Join("','", pages) + "')");
        // A fresh Site rather than Site.Admin, so the session belongs to the restricted user.
        var site = new Site();
        site.Login("noadd", "noadd");
        foreach (string page in pages)
        {
            // the list tab is open (Edit mode): the hidden save and update buttons still post
            site.Get(page);
            site.Post(submit: "btnsave");
            // Prefixing the page to both sides makes a failed assert name the page.
            Assert.Equal(page + ": you don't have permission to Add Record.", page + ": " + site.Message);
            site.Post(submit: "btnupate");
            Assert.Equal(page + ": you don't have permission to Edit Record.", page + ": " + site.Message);
        }
        // The user-type rights update is a separate edit button, so it gets its own check.
        site.Get("usertypemaster.aspx");
        site.Post(submit: "btnRightsUpdate");
        Assert.Equal("you don't have permission to Edit Record.", site.Message);
        site.Get("priority.aspx");
        site.Post(eventTarget: "TabContainer1", eventArgument: "1");
        // The refusal also applies to a complete, valid form on the Add tab, and no row is
        // written.
        site.Post(new Dictionary<string, string> { ["txtpriority"] = "Not allowed", ["txtPriorityColor"] = "#0000ff", ["txtorderno"] = "1" }, "btnsave");
        Assert.Equal("you don't have permission to Add Record.", site.Message);
        Assert.Equal(0, Site.Sql("select count(1) from priority_master where name='Not allowed'").Rows[0][0]);
    }
}
