using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A browser on the running site: one session's cookies, the last page and its form.</summary>
public class Site
{
    public static readonly string Root = Environment.GetEnvironmentVariable("TMS_URL") ?? "http://127.0.0.1:8080/";
    public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=tms;User ID=tms;Password=tms;Encrypt=False";
    readonly HttpClient http;
    public string Html = "";
    public Uri Url;
    public Dictionary<string, string> Form = new Dictionary<string, string>();

    public Site()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Root), Timeout = TimeSpan.FromMinutes(3) };
    }

    /// <summary>A site with the seed admin logged in.</summary>
    public static Site Admin()
    {
        var site = new Site();
        site.Login("admin", "admin");
        Assert.EndsWith("Home.aspx", site.Url.AbsolutePath);
        return site;
    }

    public string Login(string user, string password)
    {
        Get("Login.aspx");
        return Post(new Dictionary<string, string> { ["txtUserName"] = user, ["txtPassword"] = password }, "btnLogin");
    }

    public string Get(string path) => Read(http.GetAsync(path).Result);

    /// <summary>Posts the last page's form back with the given fields changed (names or name endings), as a click on submit
    /// (a button's name ending) or as __EVENTTARGET/__EVENTARGUMENT when eventTarget is given.</summary>
    public string Post(Dictionary<string, string> fields = null, string submit = null, string eventTarget = null, string eventArgument = "",
        (string field, string name, string type, byte[] data)? file = null)
    {
        var form = new Dictionary<string, string>(Form);
        foreach (var f in fields ?? new Dictionary<string, string>()) form[Name(f.Key)] = f.Value;
        if (submit != null) form[Name(submit)] = Buttons[Name(submit)];
        if (eventTarget != null) { form["__EVENTTARGET"] = Name(eventTarget); form["__EVENTARGUMENT"] = eventArgument; }
        if (file == null) return Read(http.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
        // a form with a file input goes as multipart/form-data
        var multipart = new MultipartFormDataContent();
        foreach (var f in form) multipart.Add(new StringContent(f.Value), "\"" + f.Key + "\"");
        var part = new ByteArrayContent(file.Value.data);
        part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.Value.type);
        multipart.Add(part, "\"" + Name(file.Value.field) + "\"", "\"" + file.Value.name + "\"");
        return Read(http.PostAsync(Url, multipart).Result);
    }

    /// <summary>A control's posted name from the end of its name (ctl00$ContentPlaceHolder2$...$txtName).</summary>
    public string Name(string end)
    {
        var all = Form.Keys.Concat(Buttons.Keys).Concat(Regex.Matches(HttpUtility.HtmlDecode(Html), "name=\"([^\"]+)\"|__doPostBack\\('([^']+)'").Cast<Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value));
        return all.FirstOrDefault(n => n == end || n.EndsWith("$" + end)) ?? end;
    }

    /// <summary>The postback name of the link linkId in the grid row that shows text.</summary>
    public string RowLink(string text, string linkId)
    {
        var row = Regex.Matches(HttpUtility.HtmlDecode(Html), "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().First(m => m.Value.Contains(">" + text + "<"));
        return Regex.Match(row.Value, "__doPostBack\\('([^']+\\$" + linkId + ")'").Groups[1].Value;
    }

    /// <summary>The text of the master page's message banner.</summary>
    public string Message => HttpUtility.HtmlDecode(Regex.Replace(Regex.Match(Html, "<span id=\"[^\"]*msg\"[^>]*>(.*?)</span>\\s*</div>", RegexOptions.Singleline).Groups[1].Value, "<[^>]*>", "")).Trim();

    public Dictionary<string, string> Buttons = new Dictionary<string, string>();

    string Read(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        Url = response.RequestMessage.RequestUri;
        Assert.True(response.IsSuccessStatusCode, Url + " answered " + (int)response.StatusCode + ": " + Html);
        Form.Clear();
        Buttons.Clear();
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>", RegexOptions.IgnoreCase))
        {
            string name = Attr(m.Value, "name"), type = (Attr(m.Value, "type") ?? "text").ToLower();
            if (name == null) continue;
            if (type == "submit" || type == "image") Buttons[name] = Attr(m.Value, "value") ?? "";
            else if ((type != "checkbox" && type != "radio") || Regex.IsMatch(m.Value, "checked", RegexOptions.IgnoreCase)) Form[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
        }
        foreach (Match m in Regex.Matches(Html, "<textarea[^>]*>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            if (Attr(m.Value, "name") != null) Form[Attr(m.Value, "name")] = HttpUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "^\r?\n", ""));
        foreach (Match m in Regex.Matches(Html, "<select[^>]*>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            var options = Regex.Matches(m.Groups[1].Value, "<option(?:[^>\"]|\"[^\"]*\")*>", RegexOptions.IgnoreCase).Cast<Match>().Select(o => o.Value).ToList();
            var selected = options.FirstOrDefault(o => o.Contains("selected")) ?? options.FirstOrDefault();
            if (selected != null && Attr(m.Value, "name") != null) Form[Attr(m.Value, "name")] = Attr(selected, "value") ?? "";
        }
        return Html;
    }

    static string Attr(string tag, string attr)
    {
        var m = Regex.Match(tag, "\\s" + attr + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    /// <summary>Calls a JSON web method as the pages' script does and returns the service's reply.</summary>
    public JObject Call(string service, string method, object args = null, string query = "")
    {
        var body = new StringContent(JObject.FromObject(args ?? new { }).ToString(), System.Text.Encoding.UTF8, "application/json");
        var response = http.PostAsync(service + ".asmx/" + method + query, body).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, service + "." + method + " answered " + (int)response.StatusCode + ": " + text);
        var d = JObject.Parse(text)["d"];
        return d.Type == JTokenType.String ? JObject.Parse((string)d) : (JObject)d;
    }

    /// <summary>Posts fields and files as multipart form data to a web method that reads Request.Form and Request.Files, as
    /// the pages' tms.send does, and returns the service's reply (the JSON inside its XML string).</summary>
    public JObject Send(string service, string method, Dictionary<string, string> fields, params (string Name, string Text)[] files)
    {
        var content = new MultipartFormDataContent();
        foreach (var f in fields) content.Add(new StringContent(f.Value), f.Key);
        foreach (var f in files)
        {
            var file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(f.Text));
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            content.Add(file, "files", f.Name);
        }
        var response = http.PostAsync(service + ".asmx/" + method, content).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, service + "." + method + " answered " + (int)response.StatusCode + ": " + text);
        return JObject.Parse(System.Xml.Linq.XElement.Parse(text).Value);
    }

    /// <summary>Makes a ticket as the New Ticket page does, with the given fields (queue, fromemailId, fromemail, ...) over its
    /// defaults; returns the customer's newest ticket_unique_id and the reply's message.</summary>
    public (string Id, string Message) NewTicket(string customer, object fields, params (string, string)[] files)
    {
        var form = new Dictionary<string, string>
        {
            ["status"] = "1", ["conversationmode"] = "On Call", ["customername"] = customer, ["uniqueid"] = "", ["category"] = "0", ["subcategory"] = "0",
            ["emailto"] = customer.Replace(" ", ".").Replace("'", "") + "@cust.test", ["emailcc"] = "", ["emailbcc"] = "", ["priority"] = "1", ["assignedto"] = "0",
            ["conversation"] = "<p>" + customer + " needs help</p>", ["subject"] = "Help for " + customer, ["other"] = ""
        };
        foreach (var f in JObject.FromObject(fields).Properties()) form[f.Name] = (string)f.Value;
        string message = (string)Send("WS_NewTicket", "CreateNewTicket", form, files)["Message"];
        return (Sql("select max(ticket_unique_id) from Ticket_Master where customer_name=@c", ("@c", customer)).Rows[0][0].ToString(), message);
    }

    /// <summary>Runs SQL on the site's database (through the SQL Server stand-in), for setup and checks.</summary>
    public static DataTable Sql(string sql, params (string, object)[] parameters)
    {
        using (var con = new SqlConnection(ConnectionString))
        {
            var da = new SqlDataAdapter(sql, con);
            foreach (var p in parameters) da.SelectCommand.Parameters.AddWithValue(p.Item1, p.Item2);
            var dt = new DataTable();
            da.Fill(dt);
            return dt;
        }
    }
}

/// <summary>What the script pages send a JSON service: the form's fields as one JSON string.</summary>
public static class Service
{
    public static object Form(object o) => new { formData = JsonConvert.SerializeObject(o) };
}
