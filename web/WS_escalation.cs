/*
 * Manages each queue's escalation matrix. One method returns the lookup lists the editor needs,
 * one reads the existing matrix rows of a queue, and one saves them. Saving passes the queue id
 * and an XML string to USP_INS_Escalation and returns that procedure's scalar result as the
 * Message, so save codes come from the database rather than from this class.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_escalation : System.Web.Services.WebService
{

    public WS_escalation()
    {
        // Runs CheckSession before any web method.
        FunctionClassObj.CheckSession();
    }

    FunciotnClass FunctionClassObj = new FunciotnClass();
    DataSet dataset = new DataSet();
    string Response = String.Empty;
    MyDataPage MDPobj = new MyDataPage();

    [WebMethod(EnableSession = true)]
    public string BindPriority()
    {
        try
        {
            // Returns tables in a fixed order: 0 priorities, 1 templates, 2 queues, 3 shifts. Each
            // shift label is built from the first five characters of TimeFrom and TimeTo, so
            // 09:00:00 to 18:00:00 shows as "Name (09:00 - 18:00)".
            string Query = " SELECT priority_id,name from priority_master order by name; SELECT template_id,template_name FROM Template_master;  SELECT queue_id,name FROM queue_master order by name; select id,ShiftName +' ('+LEFT(TimeFrom,5)+' - '+LEFT(TimeTo,5)+')'ShiftName from Shift_Master order by ShiftName; ";
            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    [WebMethod(EnableSession = true)]
    public string BindEscalation(string formData)
    {
        try
        {
            cls_Escalation _cls_Escalation = JsonConvert.DeserializeObject<cls_Escalation>(formData);
            // Rows are ordered by id, which is how the client receives the matrix levels. A
            // missing Queue_id makes Replace throw and returns 404.
            string Query = " select Phone_No,escalation_level,id,queue_id,escalation_days,escalation_hours,escalation_level,escalation_mins,email_id,priority_id,Template_id,Shift_id,Active,Is_EMail,Is_SMS from queue_escalationmatrix WHERE queue_id='" + _cls_Escalation.Queue_id.Replace("'", "''") + "' order by id";
            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    [WebMethod(EnableSession = true)]
    public string saveEscalation(string formData)
    {
        try
        {
            cls_Escalation _cls_Escalation = JsonConvert.DeserializeObject<cls_Escalation>(formData);
            // HTML entities such as &lt; are decoded back to characters before quotes are doubled,
            // so the procedure receives real XML markup.
            _cls_Escalation.xml = System.Web.HttpContext.Current.Server.HtmlDecode(_cls_Escalation.xml);
            // Whatever scalar the procedure returns is sent unchanged as Message.
            Response =FunctionClassObj.ExecuteScalarString("exec USP_INS_Escalation '" + _cls_Escalation.Queue_id.Replace("'", "''") + "','" + _cls_Escalation.xml.Replace("'", "''") + "'");
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    #region class
    /// <summary>
    /// Queue_id selects the matrix. xml carries the HTML-encoded matrix rows for saving and is read
    /// only by saveEscalation.
    /// </summary>
    private class cls_Escalation
    {
        public string Queue_id { get; set; }
        public string xml { get; set; }
    }
    #endregion
}
