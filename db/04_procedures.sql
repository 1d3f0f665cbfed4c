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
