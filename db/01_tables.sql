-- TMS schema: the tables, columns and indexes the site's code reads and writes.
CREATE TABLE dbo.Company_Setup (
    Company_Id int IDENTITY(1,1) PRIMARY KEY,
    Company_Name nvarchar(200) NULL,
    Company_Email varchar(100) NULL,
    PhoneNo varchar(50) NULL,
    Website varchar(200) NULL,
    Address nvarchar(500) NULL,
    DefaultEmailServer int NULL,
    Paging varchar(100) NULL,
    SMS_Api varchar(1000) NULL,
    agent_Maillimit int NULL,
    ticket_prefix varchar(50) NULL,
    isqueuewiseprefix bit NULL,
    AssignTimeGap int NULL,
    AutoReplyDisable varchar(500) NULL,
    DontGenerateTicket varchar(500) NULL,
    Access_Token varchar(100) NULL,
    IsManual_Assign bit NULL,
    IsAPI_Active bit NULL,
    Server_key varchar(400) NULL,
    Sender_Id varchar(400) NULL,
    SMTP_Port int NULL,
    Enable_Ssl bit NULL,
    Max_Agent varchar(100) NULL,
    Software_Key varchar(100) NULL,
    SW_Modules varchar(100) NULL,
    AMC_Upto varchar(100) NULL,
    Start_Date varchar(100) NULL,
    Created_Date datetime NULL,
    Created_By int NULL,
    Modified_Date datetime NULL,
    Modified_By int NULL
)
GO
CREATE TABLE dbo.Company (
    Software_Key varchar(100) NULL,
    AMC_Upto varchar(100) NULL
)
GO
CREATE TABLE dbo.UserType_Master (
    id int IDENTITY(1,1) PRIMARY KEY,
    UserType varchar(50) NULL,
    created_date datetime NULL,
    created_by int NULL
)
GO
CREATE TABLE dbo.user_master (
    user_id int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(100) NULL,
    user_name varchar(80) NULL,
    email varchar(100) NULL,
    phoneno varchar(20) NULL,
    password varbinary(max) NULL,
    user_type int NULL,
    active bit NULL,
    manager_id int NULL,
    Shift_id int NULL,
    User_Profile varchar(200) NULL,
    Assign_Upper_Level bit NULL,
    signature nvarchar(max) NULL,
    AutoAssign bit NULL,
    LastAssignTime datetime NULL,
    Ticket_Assigned int NULL,
    Is_login bit NULL,
    DeviceID varchar(200) NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.userlogin_log (
    ID int IDENTITY(1,1) PRIMARY KEY,
    user_id int NULL,
    Last_Login datetime NULL,
    Logout datetime NULL,
    Ip_address varchar(50) NULL,
    ActionBy int NULL
)
GO
CREATE TABLE dbo.Menu_Master (
    Form_Id int PRIMARY KEY,
    Menu_Name varchar(100) NULL,
    Form_Url varchar(200) NULL,
    parent_menu_id int NULL,
    mainmenuicon varchar(100) NULL,
    mainmenuicon_color varchar(50) NULL,
    submenuicon varchar(100) NULL,
    submenuicon_color varchar(50) NULL,
    isactive bit NULL,
    mainmenuorder int NULL,
    submenuorder int NULL
)
GO
CREATE TABLE dbo.Rights_Master (
    Form_Id int NULL,
    User_Id int NULL,
    Form_Open bit NULL,
    Form_Insert bit NULL,
    Form_Update bit NULL,
    Form_Delete bit NULL,
    exportto_excel bit NULL
)
GO
CREATE TABLE dbo.UserTypeRights (
    Form_Id int NULL,
    UserType_Id int NULL,
    Form_Open bit NULL,
    Form_Insert bit NULL,
    Form_Update bit NULL,
    Form_Delete bit NULL,
    exportto_excel bit NULL
)
GO
CREATE TABLE dbo.Action_master (
    action_id int PRIMARY KEY,
    name varchar(100) NULL
)
GO
CREATE TABLE dbo.actionrights_master (
    action_id int NULL,
    user_id int NULL,
    action_view bit NULL
)
GO
CREATE TABLE dbo.statustype_master (
    statustype_id int IDENTITY(1,1) PRIMARY KEY,
    status_type varchar(50) NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.status_master (
    status_id int IDENTITY(1,1) PRIMARY KEY,
    status varchar(50) NULL,
    Color varchar(20) NULL,
    order_no int NULL,
    status_type varchar(50) NULL,
    statustype_id int NULL,
    Queue_Id int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.priority_master (
    priority_id int IDENTITY(1,1) PRIMARY KEY,
    name varchar(50) NULL,
    Color varchar(20) NULL,
    order_no int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.category_master (
    category_id int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(100) NULL,
    Queue_Id int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.subcategory_master (
    subcategory_id int IDENTITY(1,1) PRIMARY KEY,
    category_id int NULL,
    name nvarchar(100) NULL,
    Queue_Id int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.Shift_Master (
    Id int IDENTITY(1,1) PRIMARY KEY,
    ShiftName varchar(100) NULL,
    TimeFrom time NULL,
    TimeTo time NULL,
    IsActive bit NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.emailaccount_master (
    emailaccount_id int IDENTITY(1,1) PRIMARY KEY,
    email_id varchar(100) NULL,
    display_name varchar(100) NULL,
    user_name varchar(100) NULL,
    password varchar(100) NULL,
    IncomingMailServer varchar(100) NULL,
    Incoming_Port int NULL,
    Incoming_Enable_SSL bit NULL,
    OutgoingMailServer varchar(100) NULL,
    Outgoing_Port int NULL,
    Outgoing_Enable_SSL bit NULL,
    Security_Protocol varchar(50) NULL,
    ServerType varchar(50) NULL,
    Stop_Incoming bit NULL,
    Stop_Outgoing bit NULL,
    IsActive bit NULL,
    outgoing_user_name varchar(50) NULL,
    outgoing_password nvarchar(25) NULL,
    Exchange_Version int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.queue_master (
    queue_id int IDENTITY(1,1) PRIMARY KEY,
    name varchar(100) NULL,
    ticket_prefix varchar(50) NULL,
    isplaintext bit NULL,
    isactive bit NULL,
    color varchar(20) NULL,
    parent_id int NULL,
    AutoAssign bit NULL,
    AutoReplyDisable varchar(500) NULL,
    DontGenerateTicket varchar(500) NULL,
    DefaultPriority int NULL,
    IsHappyCode bit NULL,
    Incoming_Close_Status int NULL,
    AutoReplyStop bit NULL,
    DontGenerateBefore datetime NULL,
    AutoReplyDisable_Domain varchar(500) NULL,
    DontGenerateTicket_Domain varchar(500) NULL,
    Category varchar(200) NULL,
    Status varchar(200) NULL,
    SMS_API varchar(1000) NULL,
    Assign_On_View bit NULL,
    Closing_Mail varchar(500) NULL,
    Is_Escalation bit NULL,
    Before_Assign_Shift_Min int NULL,
    Assign_Shift_Wise bit NULL,
    SubjectDaysBefore int NULL,
    default_account_id int NULL,
    Send_Account_Id int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.queue_account_master (
    queue_id int NULL REFERENCES dbo.queue_master ON DELETE CASCADE,
    default_account_id int NULL,
    send_account_id int NULL,
    id int IDENTITY(1,1) PRIMARY KEY
)
GO
CREATE TABLE dbo.queue_emailaccount (
    queue_id int NULL,
    account_id int NULL
)
GO
CREATE TABLE dbo.queuerights_master (
    queue_id int NULL,
    user_id int NULL,
    queue_view bit NULL
)
GO
CREATE TABLE dbo.queue_escalationmatrix (
    id int IDENTITY(1,1) PRIMARY KEY,
    queue_id int NULL,
    escalation_level int NULL,
    escalation_days int NULL,
    escalation_hours int NULL,
    escalation_mins int NULL,
    email_id varchar(500) NULL,
    priority_id int NULL,
    Template_id int NULL,
    Shift_id int NULL,
    Active bit NULL,
    Is_EMail bit NULL,
    Is_SMS bit NULL,
    Phone_No varchar(100) NULL
)
GO
CREATE TABLE dbo.template_master (
    template_id int IDENTITY(1,1) PRIMARY KEY,
    template_name varchar(100) NULL,
    email_subject nvarchar(250) NULL,
    email_subject_user nvarchar(250) NULL,
    template_body nvarchar(max) NULL,
    template_body_user nvarchar(max) NULL,
    sms_template_body nvarchar(max) NULL,
    sms_template_body_user nvarchar(max) NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.Queue_Template_Grid (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Queue_Id int NULL REFERENCES dbo.queue_master ON DELETE CASCADE,
    Template_Id int NULL,
    Actions varchar(50) NULL,
    IsCustomerEmail bit NULL,
    IsCustomerSMS bit NULL,
    IsUserEmail bit NULL,
    IsUserSMS bit NULL,
    Created_date datetime NULL,
    Created_by int NULL
)
GO
CREATE TABLE dbo.Ticket_Master (
    ticket_unique_id int IDENTITY(1,1) PRIMARY KEY,
    ticket_id varchar(100) NULL,
    ticket_prefix varchar(50) NULL,
    Is_new bit NULL,
    Incoming_Mail_id varchar(100) NULL,
    Happy_Code int NULL,
    CAREATE_DATE datetime NULL,
    queue_id int NULL,
    Subject nvarchar(1000) NULL,
    Start_Date datetime NULL,
    [From] varchar(500) NULL,
    [To] varchar(2000) NULL,
    cc varchar(2000) NULL,
    bcc varchar(2000) NULL,
    Start_Mode varchar(50) NULL,
    Status_Id int NULL,
    priority_id int NULL,
    category_id int NULL,
    subcategory_id int NULL,
    customer_name nvarchar(200) NULL,
    unique_id varchar(100) NULL,
    phone_no varchar(50) NULL,
    isAssigned bit NULL,
    Assigned_To int NULL,
    Assigned_By int NULL,
    Assigned_On datetime NULL,
    ticket_created_by int NULL,
    Last_Updated_By int NULL,
    Last_Updated_On datetime NULL,
    read_by int NULL,
    ISRepliedMail bit NULL,
    ISForwardMail bit NULL,
    Log_id varchar(100) NULL,
    Escalation_id int NULL,
    Last_Escalation_On datetime NULL,
    Hold_Date datetime NULL
)
GO
CREATE TABLE dbo.conversation_master (
    conversation_id int IDENTITY(1,1) PRIMARY KEY,
    xml_file_name varchar(100) NULL,
    Fetch_XML_UID nvarchar(200) NULL,
    conversation_date datetime NULL,
    conversation_type varchar(100) NULL,
    ticket_unique_id int NULL,
    ticket_id varchar(100) NULL,
    phone_no varchar(50) NULL,
    account_id int NULL,
    [from] varchar(500) NULL,
    [to] varchar(4000) NULL,
    cc varchar(4000) NULL,
    bcc varchar(4000) NULL,
    subject nvarchar(1000) NULL,
    category_id int NULL,
    subcategory_id int NULL,
    status_id int NULL,
    priority_id int NULL,
    queue_id int NULL,
    login_id int NULL,
    email_status varchar(20) NULL,
    no_of_try int NULL,
    max_try int NULL,
    sms_conversation nvarchar(max) NULL,
    sms_status varchar(20) NULL,
    SMS_no_of_try int NULL,
    SMS_max_try int NULL,
    email_message_id varchar(250) NULL,
    Hold_Date datetime NULL,
    Old_Seal_Number nvarchar(50) NULL,
    Old_Smart_Meter_Type nvarchar(50) NULL,
    Old_Smart_Meter_Make nvarchar(50) NULL,
    Old_Meter_No nvarchar(50) NULL,
    Old_Sim_Number nvarchar(50) NULL,
    Old_Module_No nvarchar(50) NULL,
    New_Seal_Number nvarchar(50) NULL,
    New_Smart_Meter_Type nvarchar(50) NULL,
    New_Smart_Meter_Make nvarchar(50) NULL,
    New_Meter_Number nvarchar(50) NULL,
    New_Sim_Number nvarchar(50) NULL,
    New_Module_No nvarchar(50) NULL,
    Sealing_certificate_No nvarchar(50) NULL,
    Old_meter_reading nvarchar(50) NULL,
    New_meter_reading nvarchar(50) NULL,
    meter_install_date datetime NULL
)
GO
CREATE INDEX conversation_master_ticket_unique_id ON dbo.conversation_master (ticket_unique_id)
GO
CREATE TABLE dbo.conversation_attachements (
    Ticked_Id varchar(100) NULL,
    conversation_id int NULL,
    Attachement_Name nvarchar(500) NULL,
    Content_Type varchar(200) NULL,
    Attachement_FilePath nvarchar(1000) NULL
)
GO
CREATE TABLE dbo.junk_ticket_master (
    ticket_unique_id int PRIMARY KEY,
    ticket_id varchar(100) NULL,
    ticket_prefix varchar(50) NULL,
    Is_new bit NULL,
    Incoming_Mail_id varchar(100) NULL,
    Happy_Code int NULL,
    CAREATE_DATE datetime NULL,
    queue_id int NULL,
    Subject nvarchar(1000) NULL,
    Start_Date datetime NULL,
    [From] varchar(500) NULL,
    [To] varchar(2000) NULL,
    cc varchar(2000) NULL,
    bcc varchar(2000) NULL,
    Start_Mode varchar(50) NULL,
    Status_Id int NULL,
    priority_id int NULL,
    category_id int NULL,
    subcategory_id int NULL,
    customer_name nvarchar(200) NULL,
    unique_id varchar(100) NULL,
    phone_no varchar(50) NULL,
    isAssigned bit NULL,
    Assigned_To int NULL,
    Assigned_By int NULL,
    Assigned_On datetime NULL,
    ticket_created_by int NULL,
    Last_Updated_By int NULL,
    Last_Updated_On datetime NULL,
    read_by int NULL,
    ISRepliedMail bit NULL,
    ISForwardMail bit NULL,
    Log_id varchar(100) NULL,
    Escalation_id int NULL,
    Last_Escalation_On datetime NULL,
    Hold_Date datetime NULL
)
GO
CREATE TABLE dbo.junk_conversation_master (
    conversation_id int PRIMARY KEY,
    xml_file_name varchar(100) NULL,
    Fetch_XML_UID nvarchar(200) NULL,
    conversation_date datetime NULL,
    conversation_type varchar(100) NULL,
    ticket_unique_id int NULL,
    ticket_id varchar(100) NULL,
    phone_no varchar(50) NULL,
    account_id int NULL,
    [from] varchar(500) NULL,
    [to] varchar(4000) NULL,
    cc varchar(4000) NULL,
    bcc varchar(4000) NULL,
    subject nvarchar(1000) NULL,
    category_id int NULL,
    subcategory_id int NULL,
    status_id int NULL,
    priority_id int NULL,
    queue_id int NULL,
    login_id int NULL,
    email_status varchar(20) NULL,
    no_of_try int NULL,
    max_try int NULL,
    sms_conversation nvarchar(max) NULL,
    sms_status varchar(20) NULL,
    SMS_no_of_try int NULL,
    SMS_max_try int NULL,
    email_message_id varchar(250) NULL,
    Hold_Date datetime NULL,
    Old_Seal_Number nvarchar(50) NULL,
    Old_Smart_Meter_Type nvarchar(50) NULL,
    Old_Smart_Meter_Make nvarchar(50) NULL,
    Old_Meter_No nvarchar(50) NULL,
    Old_Sim_Number nvarchar(50) NULL,
    Old_Module_No nvarchar(50) NULL,
    New_Seal_Number nvarchar(50) NULL,
    New_Smart_Meter_Type nvarchar(50) NULL,
    New_Smart_Meter_Make nvarchar(50) NULL,
    New_Meter_Number nvarchar(50) NULL,
    New_Sim_Number nvarchar(50) NULL,
    New_Module_No nvarchar(50) NULL,
    Sealing_certificate_No nvarchar(50) NULL,
    Old_meter_reading nvarchar(50) NULL,
    New_meter_reading nvarchar(50) NULL,
    meter_install_date datetime NULL
)
GO
CREATE TABLE dbo.junk_conversation_attachements (
    Ticked_Id varchar(100) NULL,
    conversation_id int NULL,
    Attachement_Name nvarchar(500) NULL,
    Content_Type varchar(200) NULL,
    Attachement_FilePath nvarchar(1000) NULL
)
GO
CREATE TABLE dbo.AssignLogs (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TicketId int NULL,
    AssignedBy int NULL,
    AssignedTo int NULL,
    LastAssigned int NULL,
    AssignedOn datetime NULL
)
GO
CREATE TABLE dbo.UnreadConversationCount (
    Id int IDENTITY(1,1) PRIMARY KEY,
    ticket_unique_id int NULL,
    ticket_id varchar(50) NULL,
    Conversation_date datetime NULL,
    UserId int NULL,
    [Subject] nvarchar(2000) NULL,
    ConversationType varchar(10) NULL
)
GO
CREATE TABLE dbo.Ticket_Action_Log (
    log_date datetime NULL,
    ticket_id int NULL,
    login_id int NULL,
    log_Action varchar(100) NULL,
    Action_Detail varchar(500) NULL
)
GO
CREATE INDEX IDX_Log_Date ON dbo.Ticket_Action_Log (log_date, ticket_id)
GO
CREATE TABLE dbo.TMS_Ticket_Log (
    Log_Date datetime NULL,
    Ticket_Id int NULL,
    Login_Id int NULL,
    Log_Action varchar(100) NULL,
    Action_Detail varchar(500) NULL
)
GO
CREATE TABLE dbo.User_Log (
    User_Id varchar(50) NULL,
    Log_Date datetime NULL,
    Log_Desc varchar(500) NULL
)
GO
CREATE TABLE dbo.Email_Log (
    Log_Date datetime NULL,
    From_Email varchar(500) NULL,
    To_EMail varchar(4000) NULL,
    Subject nvarchar(1000) NULL,
    EMail_Message nvarchar(max) NULL,
    Status varchar(200) NULL,
    User_Id varchar(50) NULL
)
GO
CREATE TABLE dbo.Ticket_Response_Log (
    Log_Date datetime NULL,
    From_Email varchar(500) NULL,
    To_EMail varchar(4000) NULL,
    Subject nvarchar(1000) NULL,
    EMail_Message nvarchar(max) NULL,
    Status varchar(200) NULL
)
GO
CREATE TABLE dbo.SMS_Log (
    Log_Date datetime NULL,
    Phone_No varchar(50) NULL,
    SMS_Message nvarchar(max) NULL,
    Delivery_Status varchar(200) NULL,
    User_Id varchar(50) NULL,
    User_Name varchar(100) NULL,
    Pid varchar(50) NULL
)
GO
CREATE TABLE dbo.UpdateDatabase (
    ID int IDENTITY(1,1) PRIMARY KEY,
    UserId int NULL,
    UpdatedOn datetime NULL,
    Record varchar(100) NULL
)
GO
CREATE TABLE dbo.rule_master (
    rule_id int IDENTITY(1,1) PRIMARY KEY,
    rule_name varchar(100) NULL,
    match_any_condition bit NULL,
    match_all_condition bit NULL,
    order_no int NULL,
    created_date datetime NULL,
    created_by int NULL,
    modified_date datetime NULL,
    modified_by int NULL
)
GO
CREATE TABLE dbo.rule_conditions (
    rule_id int NULL,
    evaluate_on varchar(50) NULL,
    operator varchar(50) NULL,
    evaluate_value nvarchar(500) NULL
)
GO
CREATE TABLE dbo.rule_actions (
    rule_id int NULL,
    action_name varchar(100) NULL,
    action_value varchar(100) NULL
)
GO
CREATE TABLE dbo.Custom_Report_Master (
    Report_Id int IDENTITY(1,1) PRIMARY KEY,
    Report_Name varchar(200) NULL,
    Report_Query nvarchar(max) NULL,
    Allow_Export bit NULL,
    Custom_Query bit NULL,
    Rdlc_Report varchar(200) NULL,
    time_stamp rowversion
)
GO
CREATE TABLE dbo.Custom_Report_Details (
    Report_Id int NULL,
    Field_Name varchar(500) NULL,
    Field_Formula nvarchar(max) NULL,
    Field_Type varchar(50) NULL,
    Function_Name varchar(50) NULL,
    Display_Name varchar(200) NULL,
    Order_By bit NULL,
    Criteria nvarchar(max) NULL,
    Visible_Field bit NULL,
    Field_Serial_No int NULL,
    Order_No int NULL,
    Grand_Total varchar(50) NULL,
    Group_By bit NULL
)
GO
CREATE TABLE dbo.Custom_Report_Tables (
    Report_Id int NULL,
    LEFT_TABLE_NAME varchar(200) NULL,
    Left_Column_Name varchar(200) NULL,
    Join_Name varchar(50) NULL,
    Right_Table_Name varchar(200) NULL,
    Right_Column_Name varchar(200) NULL,
    Order_No int NULL
)
GO
CREATE TABLE dbo.Custom_report_SearchFields (
    Report_Id int NULL,
    Click_Value nvarchar(max) NULL,
    By_On_Click bit NULL,
    Search_Field varchar(500) NULL,
    Display_Field varchar(200) NULL,
    Default_Value varchar(500) NULL,
    Allow_Null bit NULL,
    By_Other_Db bit NULL,
    Control_Type varchar(50) NULL,
    Combo_Value nvarchar(max) NULL,
    Default_Operator varchar(50) NULL,
    Order_No int NULL,
    Parameter varchar(200) NULL
)
GO
CREATE TABLE dbo.Custom_Report_User (
    Report_Id int NULL,
    User_Id int NULL
)
GO
-- The phone app's lists of smart meter types and makes (DeviceAPI MeterTypeList/MeterMakeList), and the positions
-- its agents send (UpdateLatLong).
CREATE TABLE dbo.Meter_Type_Master (
    id int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(50) NULL
)
GO
CREATE TABLE dbo.Meter_Make_Master (
    id int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(50) NULL
)
GO
CREATE TABLE dbo.User_Lat_Long (
    id int IDENTITY(1,1) PRIMARY KEY,
    user_id int NULL,
    latitude varchar(30) NULL,
    longitude varchar(30) NULL,
    created_date datetime NULL
)
GO
