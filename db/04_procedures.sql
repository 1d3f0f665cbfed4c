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
-- API.aspx CreateAgent, after InsertAgentRight: update.aspx's InsertQueueRight (the queue Support) and
-- InsertActionPermission (the actions Reply, Forward and Closed), each only where the user has no row for it yet.
CREATE PROCEDURE dbo.InsertQueueRight
    @userId int = 0
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.queuerights_master (queue_id, user_id, queue_view)
    SELECT queue_id, @userId, 1 FROM dbo.queue_master
    WHERE name = 'Support'
        AND queue_id NOT IN (SELECT queue_id FROM dbo.queuerights_master WHERE user_id = @userId)
END
GO
CREATE PROCEDURE dbo.InsertActionPermission
    @userId int = 0
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.actionrights_master (action_id, user_id, action_view)
    SELECT action_id, @userId, 1 FROM dbo.Action_master
    WHERE name IN ('Reply', 'Forward', 'Closed')
        AND action_id NOT IN (SELECT action_id FROM dbo.actionrights_master WHERE user_id = @userId)
END
GO
-- The phone app's service (DeviceAPI through DataLayer): each answers in @result, or with its result sets.
-- Login: the user's id when the name and password are right (the device is kept and the user is logged in), else 202.
CREATE PROCEDURE dbo.API_CHECK_LOGIN
    @username varchar(80),
    @password varchar(30),
    @deviceid varchar(200),
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    BEGIN TRY
        DECLARE @user_id int
        SELECT TOP 1 @user_id = user_id FROM dbo.user_master
        WHERE user_name = @username AND active = 1
            AND CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', password)) COLLATE SQL_Latin1_General_CP1_CS_AS = @password
        IF @user_id IS NULL
            SET @result = '202'
        ELSE
        BEGIN
            UPDATE dbo.user_master SET DeviceID = @deviceid, Is_login = 1 WHERE user_id = @user_id
            INSERT INTO dbo.userlogin_log (user_id, Last_Login, ActionBy) VALUES (@user_id, GETDATE(), @user_id)
            SET @result = CAST(@user_id AS varchar(20))
        END
    END TRY
    BEGIN CATCH
        SET @result = '404'
    END CATCH
END
GO
CREATE PROCEDURE dbo.API_CHECK_LOGOUT
    @USER_ID int,
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.user_master SET Is_login = 0 WHERE user_id = @USER_ID
    INSERT INTO dbo.userlogin_log (user_id, Logout, ActionBy) VALUES (@USER_ID, GETDATE(), @USER_ID)
    SET @result = '101'
END
GO
-- A token holds: 101 while its user is active and logged in on its device.
CREATE PROCEDURE dbo.API_USERID_EXISTS
    @USER_ID int,
    @deviceid varchar(200),
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM dbo.user_master WHERE user_id = @USER_ID AND active = 1 AND Is_login = 1 AND DeviceID = @deviceid)
        SET @result = '101'
    ELSE
        SET @result = '304'
END
GO
-- Closing from the app: 1 the ticket is closed already, 2 its queue asks for a happy code and none came, 3 the code
-- is wrong; else the mobile number of the user who closes it.
CREATE PROCEDURE dbo.API_GET_AGENT_MOBILENO
    @USER_ID int,
    @ticketid varchar(20),
    @happycode varchar(10),
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @code varchar(10), @needs_code bit, @closed bit
    SELECT TOP 1 @code = CAST(t.Happy_Code AS varchar(10)), @needs_code = ISNULL(q.IsHappyCode, 0),
        @closed = CASE WHEN s.status = 'closed' THEN 1 ELSE 0 END
    FROM dbo.Ticket_Master t
    LEFT JOIN dbo.queue_master q ON q.queue_id = t.queue_id
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    WHERE CAST(t.ticket_unique_id AS varchar(20)) = @ticketid
    IF @closed = 1
        SET @result = '1'
    ELSE IF @needs_code = 1 AND ISNULL(@happycode, '') = ''
        SET @result = '2'
    ELSE IF @needs_code = 1 AND ISNULL(@code, '') <> @happycode
        SET @result = '3'
    ELSE
        SELECT @result = ISNULL(phoneno, '') FROM dbo.user_master WHERE user_id = @USER_ID
END
GO
CREATE PROCEDURE dbo.API_STATUS
AS
BEGIN
    SET NOCOUNT ON
    SELECT status_id, status, Color, status_type FROM dbo.status_master ORDER BY order_no
END
GO
-- A ticket's thread, oldest first; date and xml_file tell where each mail's XML is kept (EmailFolder\date\xml_file.xml).
CREATE PROCEDURE dbo.API_TICKETCONVERSATION
    @TICKETID varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    SELECT c.conversation_id, c.conversation_type, CONVERT(varchar(20), c.conversation_date, 100) AS conversation_date,
        c.[from], c.[to], c.cc, c.subject, c.email_message_id, t.Happy_Code,
        CONVERT(varchar(8), c.conversation_date, 112) AS date, COALESCE(c.xml_file_name, c.email_message_id) AS xml_file,
        c.Old_Seal_Number, c.Old_Smart_Meter_Type, c.Old_Smart_Meter_Make, c.Old_Meter_No, c.Old_Sim_Number, c.Old_Module_No,
        c.New_Seal_Number, c.New_Smart_Meter_Type, c.New_Smart_Meter_Make, c.New_Meter_Number, c.New_Sim_Number, c.New_Module_No,
        c.Sealing_certificate_No, c.Old_meter_reading, c.New_meter_reading, c.meter_install_date
    FROM dbo.conversation_master c
    JOIN dbo.Ticket_Master t ON t.ticket_unique_id = c.ticket_unique_id
    WHERE CAST(c.ticket_unique_id AS varchar(20)) = @TICKETID
    ORDER BY c.conversation_id
END
GO
CREATE PROCEDURE dbo.API_TICKETDETAIL
    @ticketid varchar(10)
AS
BEGIN
    SET NOCOUNT ON
    SELECT t.ticket_unique_id, t.ticket_id, t.subject, t.customer_name, t.phone_no, t.[from], t.Start_Mode,
        CONVERT(varchar(20), t.Start_Date, 100) AS start_date, q.name AS queue, c.name AS category, t.Status_Id AS status_id,
        s.status, p.name AS priority, u.name AS assigned_to
    FROM dbo.Ticket_Master t
    LEFT JOIN dbo.queue_master q ON q.queue_id = t.queue_id
    LEFT JOIN dbo.category_master c ON c.category_id = t.category_id
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    LEFT JOIN dbo.priority_master p ON p.priority_id = t.priority_id
    LEFT JOIN dbo.user_master u ON u.user_id = t.Assigned_To
    WHERE CAST(t.ticket_unique_id AS varchar(20)) = @ticketid
END
GO
CREATE PROCEDURE dbo.API_UPDATE_LAT_LONG
    @USER_ID varchar(10),
    @lat varchar(30),
    @long varchar(30),
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.User_Lat_Long (user_id, latitude, longitude, created_date) VALUES (@USER_ID, @lat, @long, GETDATE())
    SET @result = '101'
END
GO
CREATE PROCEDURE dbo.API_MeterType
AS
BEGIN
    SET NOCOUNT ON
    SELECT id, name FROM dbo.Meter_Type_Master ORDER BY name
END
GO
CREATE PROCEDURE dbo.API_MeterMake
AS
BEGIN
    SET NOCOUNT ON
    SELECT id, name FROM dbo.Meter_Make_Master ORDER BY name
END
GO
-- The app's meter update: a 'Details Updated' conversation with the meter fields; @result is the name of its XML
-- (the caller saves the remark under it), or 404.
CREATE PROCEDURE dbo.API_UPDATE_TICKET
    @USER_ID int,
    @ticket_id nvarchar(50),
    @Old_Meter_No nvarchar(50),
    @Old_meter_reading nvarchar(50),
    @Old_Module_No nvarchar(50),
    @Old_Seal_Number nvarchar(50),
    @Old_Sim_Number nvarchar(50),
    @Old_Smart_Meter_Make nvarchar(50),
    @Old_Smart_Meter_Type nvarchar(50),
    @New_Meter_Number nvarchar(50),
    @New_meter_reading nvarchar(50),
    @New_Module_No nvarchar(50),
    @New_Seal_Number nvarchar(50),
    @New_Sim_Number nvarchar(50),
    @New_Smart_Meter_Make nvarchar(50),
    @New_Smart_Meter_Type nvarchar(50),
    @meter_install_date datetime,
    @Sealing_certificate_No nvarchar(50),
    @result varchar(200) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    BEGIN TRY
        DECLARE @file varchar(100)
        SET @file = REPLACE(CAST(NEWID() AS varchar(36)), '-', '')
        INSERT INTO dbo.conversation_master (xml_file_name, conversation_date, conversation_type, ticket_unique_id, ticket_id, phone_no,
            subject, category_id, subcategory_id, status_id, priority_id, queue_id, login_id, email_status, no_of_try, max_try,
            Old_Seal_Number, Old_Smart_Meter_Type, Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No,
            New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make, New_Meter_Number, New_Sim_Number, New_Module_No,
            Sealing_certificate_No, Old_meter_reading, New_meter_reading, meter_install_date)
        SELECT @file, GETDATE(), 'Details Updated', t.ticket_unique_id, t.ticket_id, t.phone_no,
            t.Subject, t.category_id, t.subcategory_id, t.Status_Id, t.priority_id, t.queue_id, @USER_ID, 'None', 0, 0,
            @Old_Seal_Number, @Old_Smart_Meter_Type, @Old_Smart_Meter_Make, @Old_Meter_No, @Old_Sim_Number, @Old_Module_No,
            @New_Seal_Number, @New_Smart_Meter_Type, @New_Smart_Meter_Make, @New_Meter_Number, @New_Sim_Number, @New_Module_No,
            @Sealing_certificate_No, @Old_meter_reading, @New_meter_reading, @meter_install_date
        FROM dbo.Ticket_Master t
        WHERE CAST(t.ticket_unique_id AS varchar(20)) = @ticket_id
        SET @result = CASE WHEN @@ROWCOUNT = 0 THEN '404' ELSE @file END
    END TRY
    BEGIN CATCH
        SET @result = '404'
    END CATCH
END
GO
-- Junk tickets (junkticket.aspx through WS_JunkTicket; WS_SearchTicket.MoveToJunk; the rules' "Move To Junk").
-- Moves a ticket whole, with its conversations and their attachments, from the inbox tables to the junk tables, under
-- the same ids. No result set; the callers write the ticket log.
CREATE PROCEDURE dbo.SP_Move_Inbox_to_Junk
    @ticket_unique_id int
AS
BEGIN
    SET NOCOUNT ON
    SET XACT_ABORT ON
    BEGIN TRANSACTION
    INSERT INTO dbo.junk_ticket_master (ticket_unique_id, ticket_id, ticket_prefix, Is_new, Incoming_Mail_id, Happy_Code, CAREATE_DATE, queue_id, Subject,
        Start_Date, [From], [To], cc, bcc, Start_Mode, Status_Id, priority_id, category_id, subcategory_id, customer_name, unique_id, phone_no, isAssigned,
        Assigned_To, Assigned_By, Assigned_On, ticket_created_by, Last_Updated_By, Last_Updated_On, read_by, ISRepliedMail, ISForwardMail, Log_id,
        Escalation_id, Last_Escalation_On, Hold_Date)
    SELECT ticket_unique_id, ticket_id, ticket_prefix, Is_new, Incoming_Mail_id, Happy_Code, CAREATE_DATE, queue_id, Subject,
        Start_Date, [From], [To], cc, bcc, Start_Mode, Status_Id, priority_id, category_id, subcategory_id, customer_name, unique_id, phone_no, isAssigned,
        Assigned_To, Assigned_By, Assigned_On, ticket_created_by, Last_Updated_By, Last_Updated_On, read_by, ISRepliedMail, ISForwardMail, Log_id,
        Escalation_id, Last_Escalation_On, Hold_Date
    FROM dbo.Ticket_Master WHERE ticket_unique_id = @ticket_unique_id
    INSERT INTO dbo.junk_conversation_master (conversation_id, xml_file_name, Fetch_XML_UID, conversation_date, conversation_type, ticket_unique_id, ticket_id,
        phone_no, account_id, [from], [to], cc, bcc, subject, category_id, subcategory_id, status_id, priority_id, queue_id, login_id, email_status, no_of_try,
        max_try, sms_conversation, sms_status, SMS_no_of_try, SMS_max_try, email_message_id, Hold_Date, Old_Seal_Number, Old_Smart_Meter_Type,
        Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No, New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make, New_Meter_Number,
        New_Sim_Number, New_Module_No, Sealing_certificate_No, Old_meter_reading, New_meter_reading, meter_install_date)
    SELECT conversation_id, xml_file_name, Fetch_XML_UID, conversation_date, conversation_type, ticket_unique_id, ticket_id,
        phone_no, account_id, [from], [to], cc, bcc, subject, category_id, subcategory_id, status_id, priority_id, queue_id, login_id, email_status, no_of_try,
        max_try, sms_conversation, sms_status, SMS_no_of_try, SMS_max_try, email_message_id, Hold_Date, Old_Seal_Number, Old_Smart_Meter_Type,
        Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No, New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make, New_Meter_Number,
        New_Sim_Number, New_Module_No, Sealing_certificate_No, Old_meter_reading, New_meter_reading, meter_install_date
    FROM dbo.conversation_master WHERE ticket_unique_id = @ticket_unique_id
    INSERT INTO dbo.junk_conversation_attachements (Ticked_Id, conversation_id, Attachement_Name, Content_Type, Attachement_FilePath)
    SELECT a.Ticked_Id, a.conversation_id, a.Attachement_Name, a.Content_Type, a.Attachement_FilePath
    FROM dbo.conversation_attachements a JOIN dbo.conversation_master c ON c.conversation_id = a.conversation_id
    WHERE c.ticket_unique_id = @ticket_unique_id
    DELETE a FROM dbo.conversation_attachements a JOIN dbo.conversation_master c ON c.conversation_id = a.conversation_id WHERE c.ticket_unique_id = @ticket_unique_id
    DELETE FROM dbo.conversation_master WHERE ticket_unique_id = @ticket_unique_id
    DELETE FROM dbo.Ticket_Master WHERE ticket_unique_id = @ticket_unique_id
    COMMIT TRANSACTION
END
GO
-- Moves a junk ticket whole back to the inbox tables, under its own ids. One result set, one value: '101', or '202'
-- when the junk has no such ticket (WS_JunkTicket.MoveToInbox hands it on as the message).
CREATE PROCEDURE dbo.SP_Move_Junk_to_Inbox
    @ticket_unique_id int
AS
BEGIN
    SET NOCOUNT ON
    SET XACT_ABORT ON
    IF NOT EXISTS (SELECT 1 FROM dbo.junk_ticket_master WHERE ticket_unique_id = @ticket_unique_id)
    BEGIN
        SELECT '202' AS Message
        RETURN
    END
    BEGIN TRANSACTION
    SET IDENTITY_INSERT dbo.Ticket_Master ON
    INSERT INTO dbo.Ticket_Master (ticket_unique_id, ticket_id, ticket_prefix, Is_new, Incoming_Mail_id, Happy_Code, CAREATE_DATE, queue_id, Subject,
        Start_Date, [From], [To], cc, bcc, Start_Mode, Status_Id, priority_id, category_id, subcategory_id, customer_name, unique_id, phone_no, isAssigned,
        Assigned_To, Assigned_By, Assigned_On, ticket_created_by, Last_Updated_By, Last_Updated_On, read_by, ISRepliedMail, ISForwardMail, Log_id,
        Escalation_id, Last_Escalation_On, Hold_Date)
    SELECT ticket_unique_id, ticket_id, ticket_prefix, Is_new, Incoming_Mail_id, Happy_Code, CAREATE_DATE, queue_id, Subject,
        Start_Date, [From], [To], cc, bcc, Start_Mode, Status_Id, priority_id, category_id, subcategory_id, customer_name, unique_id, phone_no, isAssigned,
        Assigned_To, Assigned_By, Assigned_On, ticket_created_by, Last_Updated_By, Last_Updated_On, read_by, ISRepliedMail, ISForwardMail, Log_id,
        Escalation_id, Last_Escalation_On, Hold_Date
    FROM dbo.junk_ticket_master WHERE ticket_unique_id = @ticket_unique_id
    SET IDENTITY_INSERT dbo.Ticket_Master OFF
    SET IDENTITY_INSERT dbo.conversation_master ON
    INSERT INTO dbo.conversation_master (conversation_id, xml_file_name, Fetch_XML_UID, conversation_date, conversation_type, ticket_unique_id, ticket_id,
        phone_no, account_id, [from], [to], cc, bcc, subject, category_id, subcategory_id, status_id, priority_id, queue_id, login_id, email_status, no_of_try,
        max_try, sms_conversation, sms_status, SMS_no_of_try, SMS_max_try, email_message_id, Hold_Date, Old_Seal_Number, Old_Smart_Meter_Type,
        Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No, New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make, New_Meter_Number,
        New_Sim_Number, New_Module_No, Sealing_certificate_No, Old_meter_reading, New_meter_reading, meter_install_date)
    SELECT conversation_id, xml_file_name, Fetch_XML_UID, conversation_date, conversation_type, ticket_unique_id, ticket_id,
        phone_no, account_id, [from], [to], cc, bcc, subject, category_id, subcategory_id, status_id, priority_id, queue_id, login_id, email_status, no_of_try,
        max_try, sms_conversation, sms_status, SMS_no_of_try, SMS_max_try, email_message_id, Hold_Date, Old_Seal_Number, Old_Smart_Meter_Type,
        Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No, New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make, New_Meter_Number,
        New_Sim_Number, New_Module_No, Sealing_certificate_No, Old_meter_reading, New_meter_reading, meter_install_date
    FROM dbo.junk_conversation_master WHERE ticket_unique_id = @ticket_unique_id
    SET IDENTITY_INSERT dbo.conversation_master OFF
    INSERT INTO dbo.conversation_attachements (Ticked_Id, conversation_id, Attachement_Name, Content_Type, Attachement_FilePath)
    SELECT a.Ticked_Id, a.conversation_id, a.Attachement_Name, a.Content_Type, a.Attachement_FilePath
    FROM dbo.junk_conversation_attachements a JOIN dbo.junk_conversation_master c ON c.conversation_id = a.conversation_id
    WHERE c.ticket_unique_id = @ticket_unique_id
    DELETE a FROM dbo.junk_conversation_attachements a JOIN dbo.junk_conversation_master c ON c.conversation_id = a.conversation_id WHERE c.ticket_unique_id = @ticket_unique_id
    DELETE FROM dbo.junk_conversation_master WHERE ticket_unique_id = @ticket_unique_id
    DELETE FROM dbo.junk_ticket_master WHERE ticket_unique_id = @ticket_unique_id
    COMMIT TRANSACTION
    SELECT '101' AS Message
END
GO
-- One junk ticket with its names, in exactly one result set, as GetTicketDetails gives an inbox ticket.
CREATE PROCEDURE dbo.GetJunkTicketDetails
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
        ISNULL(t.Happy_Code, 0) * 8 AS code
    FROM dbo.junk_ticket_master t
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
-- The junk search, with SearchTicket's filters on the junk tickets of the user's queues. @condition is a condition that the
-- caller writes on Ticket_Master and status_master, or 'NOT' for the unassigned ones. @PageSize 0 gives every row without
-- the count (the export); otherwise the page's rows, then RecordCount, PageSize, PageIndex.
CREATE PROCEDURE dbo.SearchJunkTicket
    @PageIndex int,
    @PageSize int,
    @ticketid varchar(100),
    @uniqueid varchar(100),
    @customer_id varchar(100),   -- no customer_id column: not a filter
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
    @condition varchar(max)
AS
BEGIN
    SET NOCOUNT ON
    IF ISNULL(@queue_id, '') IN ('', '0')
    BEGIN
        SET @queue_id = NULL
        SELECT @queue_id = COALESCE(@queue_id + ',', '') + CAST(queue_id AS varchar(10)) FROM dbo.queue_master WHERE @user_id = 1
        SELECT @queue_id = COALESCE(@queue_id + ',', '') + CAST(queue_id AS varchar(10)) FROM dbo.queuerights_master WHERE @user_id <> 1 AND user_id = @user_id AND queue_view = 1
    END
    IF @condition = 'NOT' SET @condition = ' and isnull(Ticket_Master.assigned_to,0)=0 '
    IF OBJECT_ID('tempdb..#junk') IS NOT NULL DROP TABLE #junk
    SELECT t.ticket_unique_id INTO #junk
    FROM dbo.junk_ticket_master t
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
    IF ISNULL(@condition, '') <> ''
        EXEC ('DELETE FROM #junk WHERE ticket_unique_id NOT IN (SELECT Ticket_Master.ticket_unique_id FROM dbo.junk_ticket_master Ticket_Master LEFT JOIN dbo.status_master status_master ON status_master.status_id = Ticket_Master.Status_Id WHERE 1 = 1 ' + @condition + ')')
    SELECT t.ticket_unique_id, t.ticket_id, t.subject, t.customer_name, t.[from], t.phone_no, t.unique_id,
        q.name AS queue, c.name AS category, s.status, s.Color AS status_color, p.name AS priority, p.Color AS priority_color,
        u.user_name AS assigned_to, CONVERT(varchar(25), t.start_date, 120) AS start_date, CONVERT(varchar(25), t.last_updated_on, 120) AS last_updated_on
    FROM #junk f
    JOIN dbo.junk_ticket_master t ON t.ticket_unique_id = f.ticket_unique_id
    LEFT JOIN dbo.queue_master q ON q.queue_id = t.queue_id
    LEFT JOIN dbo.category_master c ON c.category_id = t.category_id
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    LEFT JOIN dbo.priority_master p ON p.priority_id = t.priority_id
    LEFT JOIN dbo.user_master u ON u.user_id = t.Assigned_To
    ORDER BY t.ticket_unique_id DESC
    OFFSET CASE WHEN @PageSize > 0 THEN (CASE WHEN @PageIndex > 1 THEN @PageIndex - 1 ELSE 0 END) * @PageSize ELSE 0 END ROWS
    FETCH NEXT CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END ROWS ONLY
    IF @PageSize > 0
        SELECT COUNT(1) AS RecordCount, @PageSize AS PageSize, @PageIndex AS PageIndex FROM #junk
    DROP TABLE #junk
END
GO
-- The junk search's export: SearchJunkTicket's filters, every row.
CREATE PROCEDURE dbo.SearchJunkTicketExcel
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
    @user_id int
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.SearchJunkTicket 1, 0, @ticketid, @uniqueid, @customer_id, @customer_name, @queue_id, @category_id, @status_id, @priority_id,
        @assigned_to, @from, @phone_no, @subject, @fromdate, @todate, @user_id, ''
END
GO
-- SLA report (WS_SLAReport). The tickets a user may report on: every ticket for the admin (user 1), otherwise those held
-- by him or by the users under him; @QueueId '' or '0' is every queue. A ticket's SLA is the escalation hours of its
-- queue and priority at the lowest escalation level, 10 hours without one; a ticket is closed at its last conversation.
-- One row a user ('User Wise', held tickets only) or a start day and priority ('Date Wise'), with a count for each of
-- the kinds SP_CR_SLA_Ticket_log lists. @UserType is not needed: the hierarchy of @UserId decides.
CREATE PROCEDURE dbo.Sp_CR_SLA_Report
    @FromDate date,
    @ToDate date,
    @UserId int,
    @UserName varchar(80),
    @ReportType varchar(20),
    @UserType varchar(50),
    @QueueId varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    IF OBJECT_ID('tempdb..#sla') IS NOT NULL DROP TABLE #sla
    SELECT t.ticket_unique_id, t.Start_Date, CONVERT(date, t.Start_Date) AS StartDay, s.status, p.name AS priority, u.user_id, u.user_name,
        conv.conversation_date, esc.escalation_hours
    INTO #sla
    FROM dbo.Ticket_Master t
    LEFT JOIN dbo.status_master s ON s.status_id = t.Status_Id
    LEFT JOIN dbo.priority_master p ON p.priority_id = t.priority_id
    LEFT JOIN dbo.user_master u ON u.user_id = t.Assigned_To
    LEFT JOIN (SELECT ticket_unique_id, MAX(conversation_date) AS conversation_date FROM dbo.conversation_master GROUP BY ticket_unique_id) conv ON conv.ticket_unique_id = t.ticket_unique_id
    OUTER APPLY (SELECT TOP 1 e.escalation_hours FROM dbo.queue_escalationmatrix e WHERE e.queue_id = t.queue_id AND e.priority_id = t.priority_id ORDER BY e.escalation_level) esc
    WHERE (@UserId = 1 OR t.Assigned_To IN (SELECT user_id FROM dbo.FN_SEL_HIERARCHY(@UserId)))
        AND (ISNULL(@QueueId, '') IN ('', '0') OR CAST(t.queue_id AS varchar(20)) = @QueueId)
        AND CONVERT(date, t.Start_Date) BETWEEN @FromDate AND @ToDate
        AND (ISNULL(@UserName, '') = '' OR u.user_name = @UserName)
    IF @ReportType = 'Date Wise'
        SELECT CONVERT(varchar(10), StartDay, 120) AS [Date], priority AS Priority,
            COUNT(CASE WHEN status IS NOT NULL OR status <> '' THEN 1 END) AS TotalTicket,
            COUNT(CASE WHEN status = 'Open' THEN 1 END) AS OpenTicket,
            COUNT(CASE WHEN status = 'Pending' THEN 1 END) AS PendingTicket,
            COUNT(CASE WHEN status = 'Closed' THEN 1 END) AS ClosedTicket,
            COUNT(CASE WHEN status = 'Reopen' THEN 1 END) AS ReopenTicket,
            COUNT(CASE WHEN ISNULL(status, 'Open') = 'Closed' AND DATEDIFF(hour, Start_Date, conversation_date) <= ISNULL(escalation_hours, 10) THEN 1 END) AS ClosedTicketWithinSLA,
            COUNT(CASE WHEN ISNULL(status, 'Open') = 'Closed' AND DATEDIFF(hour, Start_Date, conversation_date) > ISNULL(escalation_hours, 10) THEN 1 END) AS ClosedTicketOutOfSLA,
            COUNT(CASE WHEN status = 'Open' AND DATEDIFF(hour, Start_Date, GETDATE()) > ISNULL(escalation_hours, 10) THEN 1 END) AS OpenTicketOutOfSLA,
            COUNT(CASE WHEN status = 'Pending' AND DATEDIFF(hour, Start_Date, GETDATE()) > ISNULL(escalation_hours, 10) THEN 1 END) AS PendingTicketOutOfSLA
        FROM #sla
        GROUP BY StartDay, priority
        ORDER BY StartDay, priority
    ELSE
        SELECT user_id AS UserId, user_name AS UserName,
            COUNT(CASE WHEN status IS NOT NULL OR status <> '' THEN 1 END) AS TotalTicket,
            COUNT(CASE WHEN status = 'Open' THEN 1 END) AS OpenTicket,
            COUNT(CASE WHEN status = 'Pending' THEN 1 END) AS PendingTicket,
            COUNT(CASE WHEN status = 'Closed' THEN 1 END) AS ClosedTicket,
            COUNT(CASE WHEN status = 'Reopen' THEN 1 END) AS ReopenTicket,
            COUNT(CASE WHEN ISNULL(status, 'Open') = 'Closed' AND DATEDIFF(hour, Start_Date, conversation_date) <= ISNULL(escalation_hours, 10) THEN 1 END) AS ClosedTicketWithinSLA,
            COUNT(CASE WHEN ISNULL(status, 'Open') = 'Closed' AND DATEDIFF(hour, Start_Date, conversation_date) > ISNULL(escalation_hours, 10) THEN 1 END) AS ClosedTicketOutOfSLA,
            COUNT(CASE WHEN status = 'Open' AND DATEDIFF(hour, Start_Date, GETDATE()) > ISNULL(escalation_hours, 10) THEN 1 END) AS OpenTicketOutOfSLA,
            COUNT(CASE WHEN status = 'Pending' AND DATEDIFF(hour, Start_Date, GETDATE()) > ISNULL(escalation_hours, 10) THEN 1 END) AS PendingTicketOutOfSLA
        FROM #sla
        WHERE user_id IS NOT NULL
        GROUP BY user_id, user_name
        ORDER BY user_name
    DROP TABLE #sla
END
GO
-- The tickets behind one count of Sp_CR_SLA_Report: the same tickets, narrowed by @Condition, which the caller writes on
-- ticket_master, status_master, priority_master, user_master (the holder), conversation_date and escalation_hours.
CREATE PROCEDURE dbo.SP_CR_SLA_Ticket_log
    @UserId int,
    @Condition varchar(max),
    @QueueId varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @sql nvarchar(max)
    SET @sql = N'SELECT ticket_master.ticket_unique_id AS TicketId, ticket_master.ticket_id AS Ticket, ticket_master.Subject, ticket_master.customer_name AS Customer,
        status_master.status AS Status, priority_master.name AS Priority, user_master.user_name AS AssignedTo,
        CONVERT(varchar(20), ticket_master.Start_Date, 120) AS StartDate, CONVERT(varchar(20), conversation_date, 120) AS LastConversation,
        ISNULL(escalation_hours, 10) AS SLAHours
    FROM dbo.Ticket_Master ticket_master
    LEFT JOIN dbo.status_master status_master ON status_master.status_id = ticket_master.Status_Id
    LEFT JOIN dbo.priority_master priority_master ON priority_master.priority_id = ticket_master.priority_id
    LEFT JOIN dbo.user_master user_master ON user_master.user_id = ticket_master.Assigned_To
    LEFT JOIN (SELECT ticket_unique_id, MAX(conversation_date) AS conversation_date FROM dbo.conversation_master GROUP BY ticket_unique_id) conv ON conv.ticket_unique_id = ticket_master.ticket_unique_id
    OUTER APPLY (SELECT TOP 1 e.escalation_hours FROM dbo.queue_escalationmatrix e WHERE e.queue_id = ticket_master.queue_id AND e.priority_id = ticket_master.priority_id ORDER BY e.escalation_level) esc
    WHERE (@UserId = 1 OR ticket_master.Assigned_To IN (SELECT user_id FROM dbo.FN_SEL_HIERARCHY(@UserId)))
        AND (ISNULL(@QueueId, '''') IN ('''', ''0'') OR CAST(ticket_master.queue_id AS varchar(20)) = @QueueId) ' + ISNULL(@Condition, '') + N'
    ORDER BY ticket_master.ticket_unique_id'
    EXEC sp_executesql @sql, N'@UserId int, @QueueId varchar(20)', @UserId, @QueueId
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
