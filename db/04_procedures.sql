-- TMS dashboard procedures (Home.aspx through WS_Home): ticket tiles, doughnut, agent tiles and graphs, one result set each.
CREATE PROCEDURE dbo.USP_SET_TicketCount
    @user_id int,
    @from date,
    @to date,
    @queues varchar(max),
    @user_type varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT COUNT(t.ticket_unique_id) AS Total,
        COUNT(CASE WHEN s.status_type = 'Initial Status' THEN 1 END) AS Initial,
        COUNT(CASE WHEN s.status_type = 'Non Final Status' THEN 1 END) AS Pending,
        COUNT(CASE WHEN s.status_type = 'Final Status' THEN 1 END) AS Closed,
        COUNT(CASE WHEN ISNULL(t.Assigned_To, 0) = 0 THEN 1 END) AS Unassigned
    FROM dbo.Ticket_Master t
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    WHERE t.queue_id IN (SELECT Data FROM dbo.Split(@queues, ','))
        AND CONVERT(date, t.Start_Date) BETWEEN @from AND @to
        AND (@user_type <> 'agent' OR t.Assigned_To = @user_id)
END
GO
CREATE PROCEDURE dbo.TicketCountForDoughnutChart
    @user_id int,
    @from date,
    @to date,
    @queues varchar(max),
    @user_type varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT s.status, s.Color, COUNT(t.ticket_unique_id) AS Total
    FROM dbo.status_master s
    LEFT JOIN dbo.Ticket_Master t ON t.Status_Id = s.status_id
        AND t.queue_id IN (SELECT Data FROM dbo.Split(@queues, ','))
        AND CONVERT(date, t.Start_Date) BETWEEN @from AND @to
        AND (@user_type <> 'agent' OR t.Assigned_To = @user_id)
    GROUP BY s.status, s.Color, s.order_no
    ORDER BY s.order_no
END
GO
CREATE PROCEDURE dbo.sp_AgentDashboard_Count
    @USER_ID varchar(10),
    @Condition varchar(50),
    @from varchar(10),
    @to varchar(10),
    @QueueList varchar(max)
AS
BEGIN
    SET NOCOUNT ON
    IF ISNULL(@QueueList, '') = '' OR @QueueList = '0'
    BEGIN
        SET @QueueList = NULL
        SELECT @QueueList = COALESCE(@QueueList + ',', '') + CAST(queue_id AS varchar(10)) FROM dbo.queue_master
    END
    SELECT * FROM dbo.FN_USER_TICKET_COUNT(@USER_ID, @QueueList, @from, @to)
END
GO
CREATE PROCEDURE dbo.USP_SEL_GRAPH
    @GraphType varchar(50),
    @user_id int,
    @queues varchar(max),
    @user_type varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    IF @GraphType = 'Monthly'
        SELECT CONVERT(varchar(7), t.Start_Date, 120) AS Period, COUNT(1) AS Total
        FROM dbo.Ticket_Master t
        WHERE t.queue_id IN (SELECT Data FROM dbo.Split(@queues, ','))
            AND t.Start_Date >= DATEADD(month, -12, GETDATE())
            AND (@user_type <> 'agent' OR t.Assigned_To = @user_id)
        GROUP BY CONVERT(varchar(7), t.Start_Date, 120)
        ORDER BY Period
    ELSE
        SELECT CONVERT(varchar(10), t.Start_Date, 120) AS Period, COUNT(1) AS Total
        FROM dbo.Ticket_Master t
        WHERE t.queue_id IN (SELECT Data FROM dbo.Split(@queues, ','))
            AND t.Start_Date >= DATEADD(day, -30, GETDATE())
            AND (@user_type <> 'agent' OR t.Assigned_To = @user_id)
        GROUP BY CONVERT(varchar(10), t.Start_Date, 120)
        ORDER BY Period
END
GO
CREATE PROCEDURE dbo.USP_SEL_STATUSWISEGRAPH
    @GraphType varchar(50),
    @user_id int,
    @queues varchar(max),
    @user_type varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT s.status, s.Color, COUNT(t.ticket_unique_id) AS Total
    FROM dbo.status_master s
    LEFT JOIN dbo.Ticket_Master t ON t.Status_Id = s.status_id
        AND t.queue_id IN (SELECT Data FROM dbo.Split(@queues, ','))
        AND t.Start_Date >= CASE WHEN @GraphType = 'Monthly' THEN DATEADD(month, -12, GETDATE()) ELSE DATEADD(day, -30, GETDATE()) END
        AND (@user_type <> 'agent' OR t.Assigned_To = @user_id)
    GROUP BY s.status, s.Color, s.order_no
    ORDER BY s.order_no
END
GO
-- Escalation matrix page (WS_escalation.saveEscalation): the queue's rows become those of @xml,
-- <rows><row escalation_level=".." escalation_days=".." .. /></rows> with BindEscalation's columns.
CREATE PROCEDURE dbo.USP_INS_Escalation
    @queue_id int,
    @xml xml
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM dbo.queue_escalationmatrix WHERE queue_id = @queue_id
    INSERT INTO dbo.queue_escalationmatrix (queue_id, escalation_level, escalation_days, escalation_hours, escalation_mins, email_id, priority_id, Template_id, Shift_id, Active, Is_EMail, Is_SMS, Phone_No)
    SELECT @queue_id, r.value('@escalation_level', 'int'), r.value('@escalation_days', 'int'), r.value('@escalation_hours', 'int'),
        r.value('@escalation_mins', 'int'), r.value('@email_id', 'varchar(500)'), r.value('@priority_id', 'int'), r.value('@Template_id', 'int'),
        r.value('@Shift_id', 'int'), r.value('@Active', 'bit'), r.value('@Is_EMail', 'bit'), r.value('@Is_SMS', 'bit'), r.value('@Phone_No', 'varchar(100)')
    FROM @xml.nodes('/rows/row') AS t(r)
    SELECT '101'
END
GO
-- The rights a new agent starts with (UserMaster.aspx on saving an agent, API.aspx CreateAgent): the form rights
-- of his user type, and, as update.aspx's InsertQueueRight/InsertActionPermission give them, the queue Support
-- and the actions Reply, Forward and Closed; each only where he has no row for it yet.
CREATE PROCEDURE dbo.InsertAgentRight
    @userId int = 0
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.Rights_Master (Form_Id, User_Id, Form_Open, Form_Insert, Form_Update, Form_Delete, exportto_excel)
    SELECT r.Form_Id, u.user_id, r.Form_Open, r.Form_Insert, r.Form_Update, r.Form_Delete, r.exportto_excel
    FROM dbo.user_master u
    JOIN dbo.UserTypeRights r ON r.UserType_Id = u.user_type
    WHERE u.user_id = @userId
        AND r.Form_Id NOT IN (SELECT Form_Id FROM dbo.Rights_Master WHERE User_Id = @userId)
    INSERT INTO dbo.queuerights_master (queue_id, user_id, queue_view)
    SELECT queue_id, @userId, 1 FROM dbo.queue_master
    WHERE name = 'Support'
        AND queue_id NOT IN (SELECT queue_id FROM dbo.queuerights_master WHERE user_id = @userId)
    INSERT INTO dbo.actionrights_master (action_id, user_id, action_view)
    SELECT action_id, @userId, 1 FROM dbo.Action_master
    WHERE name IN ('Reply', 'Forward', 'Closed')
        AND action_id NOT IN (SELECT action_id FROM dbo.actionrights_master WHERE user_id = @userId)
END
GO
-- TMS ticket procedures (Tickets menu through WS_SearchTicket, WS_NewTicket, WS_TMS_Log, ReportSearchTicket, TmsLogReport, ruletest, DeviceAPI).
-- The ticket's action log: the action is a text such as 'New Ticket', or a status id (logged as the status's name). No result set.
CREATE PROCEDURE dbo.USP_INS_TICKET_LOG
    @ticket_unique_id int,
    @user_id int,
    @action varchar(100),
    @detail varchar(500)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.Ticket_Action_Log (log_date, ticket_id, login_id, log_Action, Action_Detail)
    SELECT GETDATE(), @ticket_unique_id, @user_id, ISNULL((SELECT TOP 1 status FROM dbo.status_master WHERE CAST(status_id AS varchar(20)) = @action), @action), @detail
END
GO
-- One ticket with its names, in exactly one result set. code is the happy code times 8 (ViewTicket_XmlPath divides it back).
CREATE PROCEDURE dbo.GetTicketDetails
    @ticket_unique_id int
AS
BEGIN
    SET NOCOUNT ON
    SELECT t.ticket_unique_id, t.ticket_id, t.start_mode, t.[from], t.[to], t.cc, t.bcc, t.subject,
        t.customer_name, t.unique_id, t.phone_no, t.Incoming_Mail_id, CONVERT(varchar(25), t.start_date, 120) AS start_date,
        t.queue_id, q.name AS queue, t.category_id, c.name AS category, t.subcategory_id, sc.name AS subcategory,
        t.Priority_id, p.name AS priority, t.status_id, s.status,
        ISNULL(t.assigned_to, 0) AS assigned_to_id, ua.user_name AS assigned_to, ub.user_name AS assigned_by, CONVERT(varchar(25), t.assigned_on, 120) AS assigned_on,
        uu.user_name AS last_updated_by, CONVERT(varchar(25), t.last_updated_on, 120) AS last_updated_on,
        ISNULL(t.Happy_Code, 0) * 8 AS code, ISNULL(q.IsHappyCode, 0) AS IsHappyCode
    FROM dbo.Ticket_Master t
    LEFT JOIN dbo.queue_master q ON q.queue_id = t.queue_id
    LEFT JOIN dbo.category_master c ON c.category_id = t.category_id
    LEFT JOIN dbo.subcategory_master sc ON sc.subcategory_id = t.subcategory_id
    LEFT JOIN dbo.priority_master p ON p.priority_id = t.priority_id
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    LEFT JOIN dbo.user_master ua ON ua.user_id = t.Assigned_To
    LEFT JOIN dbo.user_master ub ON ub.user_id = t.Assigned_By
    LEFT JOIN dbo.user_master uu ON uu.user_id = t.Last_Updated_By
    WHERE t.ticket_unique_id = @ticket_unique_id
END
GO
-- The ticket search. '' or '0' is "any" for the lists and ids; dates before 1900 are "no date". Queue '' or '0' is the
-- user's own queues. An agent sees the tickets he holds or handed on, unless @Unassign asks for the unassigned ones.
-- @AgentType is a condition that the caller writes on Ticket_Master and status_master. @PageSize 0 gives every row
-- without the count (the export); otherwise the page's rows, then RecordCount, PageSize, PageIndex.
CREATE PROCEDURE dbo.SearchTicket
    @PageIndex int,
    @PageSize int,
    @ticketid varchar(100),
    @uniqueid varchar(100),
    @customer_id varchar(100),   -- Ticket_Master has no customer_id any more (update.aspx drops it): not a filter
    @customer_name nvarchar(200),
    @queue_id varchar(max),
    @category_id varchar(20),
    @status_id varchar(20),
    @priority_id varchar(20),
    @assigned_to varchar(20),
    @from varchar(500),
    @phone_no varchar(50),
    @subject nvarchar(1000),
    @fromdate date,
    @todate date,
    @user_id int,
    @AgentType varchar(max),
    @user_type varchar(50),
    @Unassign bit = 0
AS
BEGIN
    SET NOCOUNT ON
    IF ISNULL(@queue_id, '') IN ('', '0')
    BEGIN
        SET @queue_id = NULL
        SELECT @queue_id = COALESCE(@queue_id + ',', '') + CAST(queue_id AS varchar(10)) FROM dbo.queue_master WHERE @user_id = 1
        SELECT @queue_id = COALESCE(@queue_id + ',', '') + CAST(queue_id AS varchar(10)) FROM dbo.queuerights_master WHERE @user_id <> 1 AND user_id = @user_id AND queue_view = 1
    END
    IF OBJECT_ID('tempdb..#found') IS NOT NULL DROP TABLE #found
    SELECT t.ticket_unique_id INTO #found
    FROM dbo.Ticket_Master t
    WHERE t.queue_id IN (SELECT Data FROM dbo.Split(@queue_id, ','))
        AND (ISNULL(@ticketid, '') = '' OR CHARINDEX(@ticketid, t.ticket_id) > 0 OR CAST(t.ticket_unique_id AS varchar(20)) = @ticketid)
        AND (ISNULL(@uniqueid, '') = '' OR t.unique_id LIKE '%' + @uniqueid + '%')
        AND (ISNULL(@customer_name, '') = '' OR t.customer_name LIKE '%' + @customer_name + '%')
        AND (ISNULL(@category_id, '') IN ('', '0') OR CAST(t.category_id AS varchar(20)) = @category_id)
        AND (ISNULL(@status_id, '') IN ('', '0') OR CAST(t.Status_Id AS varchar(20)) = @status_id)
        AND (ISNULL(@priority_id, '') IN ('', '0') OR CAST(t.priority_id AS varchar(20)) = @priority_id)
        AND (ISNULL(@assigned_to, '') IN ('', '0') OR CAST(t.Assigned_To AS varchar(20)) = @assigned_to)
        AND (ISNULL(@from, '') = '' OR t.[From] LIKE '%' + @from + '%')
        AND (ISNULL(@phone_no, '') = '' OR t.phone_no LIKE '%' + @phone_no + '%')
        AND (ISNULL(@subject, '') = '' OR t.Subject LIKE '%' + @subject + '%')
        AND (ISNULL(@fromdate, '1900-01-01') <= '1900-01-01' OR CONVERT(date, t.Start_Date) >= @fromdate)
        AND (ISNULL(@todate, '1900-01-01') <= '1900-01-01' OR CONVERT(date, t.Start_Date) <= @todate)
        AND (@Unassign = 0 OR ISNULL(t.Assigned_To, 0) = 0)
        AND (@Unassign = 1 OR ISNULL(@user_type, '') <> 'agent' OR t.Assigned_To = @user_id OR t.Assigned_By = @user_id)
    IF ISNULL(@AgentType, '') <> ''
        EXEC ('DELETE FROM #found WHERE ticket_unique_id NOT IN (SELECT Ticket_Master.ticket_unique_id FROM dbo.Ticket_Master Ticket_Master LEFT JOIN dbo.status_master status_master ON status_master.status_id = Ticket_Master.Status_Id WHERE 1 = 1 ' + @AgentType + ')')
    SELECT t.ticket_unique_id, t.ticket_id, t.subject, t.customer_name, t.[from], t.phone_no, t.unique_id,
        q.name AS queue, c.name AS category, s.status, s.Color AS status_color, p.name AS priority, p.Color AS priority_color,
        u.user_name AS assigned_to, CONVERT(varchar(25), t.start_date, 120) AS start_date, CONVERT(varchar(25), t.last_updated_on, 120) AS last_updated_on
    FROM #found f
    JOIN dbo.Ticket_Master t ON t.ticket_unique_id = f.ticket_unique_id
    LEFT JOIN dbo.queue_master q ON q.queue_id = t.queue_id
    LEFT JOIN dbo.category_master c ON c.category_id = t.category_id
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    LEFT JOIN dbo.priority_master p ON p.priority_id = t.priority_id
    LEFT JOIN dbo.user_master u ON u.user_id = t.Assigned_To
    ORDER BY t.ticket_unique_id DESC
    OFFSET CASE WHEN @PageSize > 0 THEN (CASE WHEN @PageIndex > 1 THEN @PageIndex - 1 ELSE 0 END) * @PageSize ELSE 0 END ROWS
    FETCH NEXT CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END ROWS ONLY
    IF @PageSize > 0
        SELECT COUNT(1) AS RecordCount, @PageSize AS PageSize, @PageIndex AS PageIndex FROM #found
    DROP TABLE #found
END
GO
-- The search's export: SearchTicket's filters, every row.
CREATE PROCEDURE dbo.SearchTicketExcel
    @ticketid varchar(100),
    @uniqueid varchar(100),
    @customer_id varchar(100),
    @customer_name nvarchar(200),
    @queue_id varchar(max),
    @category_id varchar(20),
    @status_id varchar(20),
    @priority_id varchar(20),
    @assigned_to varchar(20),
    @from varchar(500),
    @phone_no varchar(50),
    @subject nvarchar(1000),
    @fromdate date,
    @todate date,
    @user_id int,
    @AgentType varchar(max),
    @user_type varchar(50),
    @Unassign bit = 0
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.SearchTicket 1, 0, @ticketid, @uniqueid, @customer_id, @customer_name, @queue_id, @category_id, @status_id, @priority_id,
        @assigned_to, @from, @phone_no, @subject, @fromdate, @todate, @user_id, @AgentType, @user_type, @Unassign
END
GO
-- A rule's action on a ticket (FunctionClass.CheckRules), as the rules page offers them: the action's name, the ticket and
-- the chosen value (a priority, sub-category, status or agent id; '1' or '0' for Move To Junk and Delete Ticket).
-- The rule engine acts as login 0. No result set.
CREATE PROCEDURE dbo.sp_PerformRulesAction
    @action_name varchar(100),
    @ticket_unique_id int,
    @action_value varchar(100)
AS
BEGIN
    SET NOCOUNT ON
    IF @action_name = 'Set Priority as'
    BEGIN
        UPDATE dbo.Ticket_Master SET priority_id = @action_value WHERE ticket_unique_id = @ticket_unique_id
        EXEC dbo.USP_INS_TICKET_LOG @ticket_unique_id, 0, 'Priority Change', 'Priority Change using Rules'
    END
    ELSE IF @action_name = 'Set Sub Category as'
        UPDATE dbo.Ticket_Master SET subcategory_id = @action_value,
            category_id = (SELECT category_id FROM dbo.subcategory_master WHERE subcategory_id = @action_value)
        WHERE ticket_unique_id = @ticket_unique_id
    ELSE IF @action_name = 'Set Status as'
    BEGIN
        UPDATE dbo.Ticket_Master SET Status_Id = @action_value WHERE ticket_unique_id = @ticket_unique_id
        EXEC dbo.USP_INS_TICKET_LOG @ticket_unique_id, 0, 'Status Change', 'Status Change using Rules'
    END
    ELSE IF @action_name = 'Assigned To Agent'
    BEGIN
        INSERT INTO dbo.AssignLogs (TicketId, AssignedBy, AssignedTo, LastAssigned, AssignedOn)
        SELECT ticket_unique_id, 0, @action_value, Assigned_To, GETDATE() FROM dbo.Ticket_Master WHERE ticket_unique_id = @ticket_unique_id
        UPDATE dbo.Ticket_Master SET Assigned_To = @action_value, Assigned_By = 0, isAssigned = 1, Assigned_On = GETDATE() WHERE ticket_unique_id = @ticket_unique_id
        EXEC dbo.USP_INS_TICKET_LOG @ticket_unique_id, 0, 'Assigned', 'Ticket Assigned using Rules'
    END
    ELSE IF @action_name = 'Move To Junk' AND @action_value = '1'
    BEGIN
        EXEC dbo.SP_Move_Inbox_to_Junk @ticket_unique_id
        EXEC dbo.USP_INS_TICKET_LOG @ticket_unique_id, 0, 'InboxToJunk', 'Move Inbox to Junk using Rules'
    END
    ELSE IF @action_name = 'Delete Ticket' AND @action_value = '1'
    BEGIN
        DELETE FROM dbo.conversation_attachements WHERE conversation_id IN (SELECT conversation_id FROM dbo.conversation_master WHERE ticket_unique_id = @ticket_unique_id)
        DELETE FROM dbo.conversation_master WHERE ticket_unique_id = @ticket_unique_id
        DELETE FROM dbo.Ticket_Master WHERE ticket_unique_id = @ticket_unique_id
        EXEC dbo.USP_INS_TICKET_LOG @ticket_unique_id, 0, 'Delete Ticket', 'Delete Ticket from Inbox using Rules'
    END
END
GO
