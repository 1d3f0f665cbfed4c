/*
 * Evaluates stored ticket rules against one ticket and applies the actions of each rule that
 * matches. CheckRules loads the rules in order_no order and reads the ticket's from, to, cc,
 * subject and priority once. It then tests each rule's conditions through checkCondition, in
 * either match-any or match-all mode. A matching rule goes to PerformRuleAction, which dispatches
 * each of its rule_actions rows by name to a helper that updates, moves or deletes the ticket,
 * most of them also writing an action log entry. SqlText and SqlNumber prepare the values that are
 * concatenated into SQL text.
 */
using System;
using System.Net.Mail;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>
/// Session state is required here because the action helpers read Session["user_id"] for the log
/// entries they write.
/// </summary>
public class RuleTest : MyDataPage, IRequiresSessionState
{
    protected HtmlForm form1;

    /// <summary>
    /// Typed view of the request's profile; the cast throws if the context holds a profile of
    /// another type.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Runs every rule in turn against the ticket given as a string id. A rule fires when its
    /// conditions pass under its own mode. Rules do not stop one another, so several rules can act
    /// on the same ticket in one call.
    /// </summary>
    protected void CheckRules(string TicketId)
    {
        DataTable dtDetails = new DataTable();
        bool IsActionMatch = false;
        bool IsActionMatchAll = false;
        // Ordering by order_no fixes the sequence in which matching rules apply their actions, so
        // a later rule's update overwrites an earlier one on the same column.
        dtDetails = fobj.GetData("select rule_id,match_any_condition,match_all_condition from rule_Master order by order_no");
        if (dtDetails.Rows.Count > 0)
        {
            // The conditions are evaluated on the ticket's own sender, recipients, subject and priority.
            long ticketNumber;
            // A non-numeric id leaves ticketNumber at 0, and the lookup then searches for ticket
            // 0.
            long.TryParse(TicketId, out ticketNumber);
            DataTable dtTicket = fobj.GetData("select [from],[to],[cc],[subject],[Priority_id] from Ticket_Master where ticket_unique_id=@id", new System.Data.SqlClient.SqlParameter("@id", ticketNumber));
            // The ticket is read once, before any rule runs, so later rules are tested against
            // these original values even after an earlier rule changed or deleted the ticket. If
            // no row is found, the blank row's DBNull fields convert to empty strings. For
            // example, "Subject IS NOT Hello" then compares "" with "Hello" and passes.
            DataRow ticket = dtTicket.Rows.Count > 0 ? dtTicket.Rows[0] : dtTicket.NewRow();
            for (int i = 0; i < dtDetails.Rows.Count; i++)
            {
                string RuleId;
                RuleId = dtDetails.Rows[i]["rule_id"].ToString();
                // Both flags are reset for each rule so that a match from the previous rule cannot
                // trigger this rule's actions.
                IsActionMatch = false;
                IsActionMatchAll = false;
                DataTable dtConditions = new DataTable();
                dtConditions = fobj.GetData("select * from rule_conditions where rule_id='" + SqlText(RuleId) + "'");
                // When both columns hold "1", only the match-any branch runs. When neither does,
                // both flags stay false and the rule never fires.
                if (dtDetails.Rows[i]["match_any_condition"].ToString() == "1")
                {
                    for (int j = 0; j < dtConditions.Rows.Count; j++)
                    {
                        // These names are compared case-sensitively, unlike the match-all branch,
                        // which upper-cases them first. An unknown evaluate_on value is skipped.
                        switch (dtConditions.Rows[j]["evaluate_on"].ToString())
                        {
                            case "From Email":
                                if (checkCondition(Convert.ToString(ticket["from"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatch = true;
                                }
                                break;
                            case "To Email":
                                if (checkCondition(Convert.ToString(ticket["to"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatch = true;
                                }
                                break;
                            case "CC Email":
                                if (checkCondition(Convert.ToString(ticket["cc"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatch = true;
                                }
                                break;
                            case "Subject":
                                if (checkCondition(Convert.ToString(ticket["subject"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatch = true;
                                }
                                break;
                            case "Priority":
                                if (checkCondition(Convert.ToString(ticket["Priority_id"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatch = true;
                                }
                                break;
                        }
                        // The first passing condition is enough, so the remaining conditions are
                        // not tested.
                        if (IsActionMatch)
                            break;
                    }
                }
                else if (dtDetails.Rows[i]["match_all_condition"].ToString() == "1")
                {
                    // Each recognised condition sets the flag, and the first that fails ends the
                    // loop, so the rule fires only when all of them hold. Unrecognised ones leave
                    // it unchanged.
                    for (int j = 0; j < dtConditions.Rows.Count; j++)
                    {
                        // Upper-casing lets "Subject", "subject" and "SUBJECT" all select the same
                        // branch.
                        switch (dtConditions.Rows[j]["evaluate_on"].ToString().ToUpper())
                        {
                            case "FROM EMAIL":
                                if (checkCondition(Convert.ToString(ticket["from"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatchAll = true;
                                }
                                else
                                {
                                    IsActionMatchAll = false;
                                }

                                break;
                            case "TO EMAIL":
                                if (checkCondition(Convert.ToString(ticket["to"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatchAll = true;
                                }
                                else
                                {
                                    IsActionMatchAll = false;
                                }

                                break;
                            case "CC EMAIL":
                                if (checkCondition(Convert.ToString(ticket["cc"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatchAll = true;
                                }
                                else
                                {
                                    IsActionMatchAll = false;
                                }

                                break;
                            case "SUBJECT":
                                if (checkCondition(Convert.ToString(ticket["subject"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatchAll = true;
                                }
                                else
                                {
                                    IsActionMatchAll = false;
                                }

                                break;

                            case "PRIORITY":
                                if (checkCondition(Convert.ToString(ticket["Priority_id"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                {
                                    IsActionMatchAll = true;
                                }
                                else
                                {
                                    IsActionMatchAll = false;
                                }

                                break;
                        }
                        // An unrecognised condition in first place ends the loop at once with the
                        // flag still false. For example, conditions [Unknown, Subject IS x] make
                        // the rule fail, while [Subject IS x, Unknown] pass when the subject is x.
                        // A rule with no condition rows also fails.
                        if (!IsActionMatchAll)
                            break;
                    }

                }

                // At most one flag can be true, because only one branch ran for this rule.
                if (IsActionMatch || IsActionMatchAll)
                {
                    PerformRuleAction(TicketId, RuleId);
                }
            }
        }
    }

    /// <summary>
    /// Compares one ticket field with a rule value. The operator name is matched
    /// case-insensitively, but the values are compared case-sensitively and ordinally, so "IS" with
    /// "High" against "high" is false. Any other operator name, including a blank one, returns
    /// false.
    /// </summary>
    private bool checkCondition(string EvaluateOn, string Operator, string EvaluateValue)
    {
        bool result = false;
        if (Operator.ToUpper() == "IS")
        {
            if (EvaluateOn == EvaluateValue)
            {
                result = true;
            }
        }
        else if (Operator.ToUpper() == "IS NOT")
        {
            if (EvaluateOn != EvaluateValue)
            {
                result = true;
            }
        }
        else if (Operator.ToUpper() == "CONTAINS")
        {
            // Every string contains the empty string, so a blank evaluate_value makes CONTAINS
            // pass for every ticket and DOES NOT CONTAINS fail for every ticket.
            if (EvaluateOn.Contains(EvaluateValue))
            {
                result = true;
            }
        }
        else if (Operator.ToUpper() == "DOES NOT CONTAINS")
        {
            if (!EvaluateOn.Contains(EvaluateValue))
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Applies each action row of the rule to the ticket. The ticket details are fetched once and
    /// handed to every helper.
    /// </summary>
    protected void PerformRuleAction(string TicketId, string RuleId)
    {
        DataTable dtDetails = FunctionClassObj.GetData("exec GetTicketDetails " + SqlNumber(TicketId));
        DataTable dtActions = FunctionClassObj.GetData("select * from rule_actions where rule_id='" + SqlText(RuleId) + "'");
        if (dtActions.Rows.Count > 0)
        {
            for (int i = 0; i < dtActions.Rows.Count; i++)
            {
                // Action names must match exactly, including case and spacing. A row with any
                // other name is passed over without error.
                if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Set Priority as")
                {
                    SetPriority(TicketId, Convert.ToString(dtActions.Rows[i]["action_value"]), dtDetails);
                }
                else if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Set Status as")
                {
                    SetStatus(TicketId, Convert.ToString(dtActions.Rows[i]["action_value"]), dtDetails);
                }
                else if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Assigned To Agent")
                {
                    AssignedTo(TicketId, Convert.ToString(dtActions.Rows[i]["action_value"]), dtDetails);
                }
                else if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Move To Junk")
                {
                    MoveToJunk(TicketId, dtDetails);
                }
                else if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Delete Ticket")
                {
                    DeleteTicket(TicketId, dtDetails);
                }
                else if (Convert.ToString(dtActions.Rows[i]["action_name"]) == "Set Sub Category as")
                {
                    SetSubCategory(TicketId, Convert.ToString(dtActions.Rows[i]["action_value"]), dtDetails);
                }
            }
        }
    }

    /// <summary>
    /// The priority is written back as text inside quotes. The log entry is attributed to the
    /// session's user_id.
    /// </summary>
    private void SetPriority(string TicketId, string PriorityId, DataTable dtDetails)
    {
        FunctionClassObj.ExecuteCommand("update Ticket_Master set priority_id='" + SqlText(PriorityId) + "' where ticket_unique_id='" + SqlText(TicketId) + "'");
        AddTicketActionLog(TicketId, Convert.ToString(Session["user_id"]), "Priority Change", "Priority Change using Rules");
    }

    private void SetStatus(string TicketId, string StatusId, DataTable dtDetails)
    {
        FunctionClassObj.ExecuteCommand("update Ticket_Master set status_id='" + SqlText(StatusId) + "' where ticket_unique_id='" + SqlText(TicketId) + "'");
        AddTicketActionLog(TicketId, Convert.ToString(Session["user_id"]), "Status Change", "Status Change using Rules");
    }

    /// <summary>
    /// Reassigns the ticket and records the change in AssignLogs and in the ticket action log.
    /// assigned_by is stored as 0.
    /// </summary>
    private void AssignedTo(string TicketId, string AssignedId, DataTable dtDetails)
    {
        // The current assignee has to be read before the update overwrites it, or LastAssigned
        // would record the new agent.
        string lastAssigned = FunctionClassObj.ExecuteScalarString("select assigned_to from Ticket_Master where ticket_unique_id='" + SqlText(TicketId) + "'");
        FunctionClassObj.ExecuteCommand("update Ticket_Master set assigned_to='" + SqlText(AssignedId) + "',assigned_by='0',isassigned=1,assigned_on=getdate() where ticket_unique_id='" + SqlText(TicketId) + "'");
        // SqlNumber turns a missing or non-numeric previous assignee into NULL, so a ticket that
        // was never assigned still gets a log row.
        FunctionClassObj.ExecuteCommand("insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn) values(" + SqlNumber(TicketId) + ",0," + SqlNumber(AssignedId) + "," + SqlNumber(lastAssigned) + ",getdate())");
        AddTicketActionLog(TicketId, Convert.ToString(Session["user_id"]), "Assigned to " + AssignedId, "Ticket Assigned to " + AssignedId);
    }

    /// <summary>
    /// Unlike the update helpers, this logs the move under user id "0" rather than the session
    /// user.
    /// </summary>
    private void MoveToJunk(string TicketId, DataTable dtDetails)
    {
        FunctionClassObj.ExecuteCommand("EXEC SP_Move_Inbox_to_Junk " + SqlNumber(TicketId));
        AddTicketActionLog(TicketId, "0", "InboxToJunk", "Move Inbox to Junk using Rules");

    }

    /// <summary>
    /// Removes the ticket from the inbox tables if it is there. Only if it is absent there does it
    /// look in the junk tables. At most one of the two sets of deletes runs per call.
    /// </summary>
    private void DeleteTicket(string TicketId, DataTable dtDetails)
    {
        string ticketNumber = SqlNumber(TicketId);
        // A non-numeric id becomes NULL here, and under SQL null comparison
        // "ticket_unique_id=NULL" matches no row, so neither branch deletes anything.
        if (FunctionClassObj.ExecuteScalar("if exists(select 1 from ticket_master where ticket_unique_id=" + ticketNumber + ")" + "select 1 else select 0") == 1)
        {
            FunctionClassObj.ExecuteCommand("delete from Ticket_Master where ticket_unique_id=" + ticketNumber);
            // Attachments are removed before the conversation rows because their subquery finds
            // them through conversation_master; deleting those rows first would leave the
            // attachments behind.
            FunctionClassObj.ExecuteCommand("delete from conversation_attachements where conversation_id in (select conversation_id from conversation_master where ticket_unique_id =" + ticketNumber + ")");
            FunctionClassObj.ExecuteCommand("delete from conversation_master where ticket_unique_id =" + ticketNumber);
            AddTicketActionLog(TicketId, "0", "Delete Ticket", "Delete Ticket from Inbox");
        }
        else if (FunctionClassObj.ExecuteScalar("if exists(select * from Junk_Ticket_Master where ticket_unique_id=" + ticketNumber + ")" + "select 1 else select 0") == 1)
        {
            FunctionClassObj.ExecuteCommand("delete from Junk_Ticket_Master where ticket_unique_id=" + ticketNumber);
            // The junk tables are cleared in the same order as the inbox tables, attachments
            // before conversations.
            FunctionClassObj.ExecuteCommand("delete from Junk_conversation_attachements where conversation_id in (select conversation_id from Junk_conversation_master where ticket_unique_id =" + ticketNumber + ")");
            FunctionClassObj.ExecuteCommand("delete from Junk_conversation_master where ticket_unique_id =" + ticketNumber);
            AddTicketActionLog(TicketId, "0", "Delete Ticket", "Delete Ticket from junk");
        }
    }

    /// <summary>
    /// Looks up the parent category of the chosen subcategory and writes both in one update, so the
    /// two columns stay consistent. No action log entry is written for this action.
    /// </summary>
    private void SetSubCategory(string TicketId, string SubCategoryId, DataTable dtDetails)
    {
        string CategoryId = FunctionClassObj.ExecuteScalarString("select category_id from subcategory_master where subcategory_id='" + SqlText(SubCategoryId) + "'");
        FunctionClassObj.ExecuteCommand("update Ticket_Master set  category_id='" + SqlText(CategoryId) + "' ,subcategory_id='" + SqlText(SubCategoryId) + "' where ticket_unique_id='" + SqlText(TicketId) + "'");
    }

    /// <summary>
    /// Doubles each single quote so the value can be placed inside a quoted SQL literal. For
    /// example, O'Neil becomes O''Neil. Null passes through as null.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Returns the value re-rendered as a plain integer, or the literal NULL when it does not
    /// parse. For example, "00123" gives "123" and "abc" gives "NULL".
    /// </summary>
    private static string SqlNumber(string value)
    {
        long number;
        return long.TryParse(value, out number) ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";
    }

    /// <summary>
    /// Data access object used by CheckRules for the rule, condition and ticket queries.
    /// </summary>
    private FunciotnClass fobj = new FunciotnClass();
}
