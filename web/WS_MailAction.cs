/*
 * Reports which named actions the session user may perform. User "1" gets Message "1" and no data,
 * which stands for every action. Any other user gets table 0 listing each action name with its
 * action_view flag from actionrights_master.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Data;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_MailAction : System.Web.Services.WebService
{
    public WS_MailAction()
    {
        FunctionClassObj.CheckSession();
    }
    FunciotnClass FunctionClassObj = new FunciotnClass();
    DataSet dataset = new DataSet();
    string Response = String.Empty;

    [WebMethod(EnableSession = true)]
    public string Rights()
    {
        try
        {
            string Query = string.Empty;
            string user_id = HttpContext.Current.Session["user_id"].ToString();
            if (user_id == "1")
            {
                // Clients must treat Message "1" as full rights, because this path sends no Data.
                Response = "1";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
            }

            // The inner join leaves out actions that have no rights row for this user.
            Query ="select A.name,action_view  from Action_master A JOIN actionrights_master B ON A.action_id=B.action_id WHERE B.user_id='"+ user_id + "'";
            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + Newtonsoft.Json.JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
}
