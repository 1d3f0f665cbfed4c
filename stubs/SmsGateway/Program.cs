// Stand-in for an SMS gateway (the URL in a queue's SMS_API setting; no gateway can be had here).
//   SmsGateway --port 8025 --out .run/sms/received.txt
// FunciotnClass.SendSMS sends an SMS as a GET of the queue's SMS_API template, {0} the phone number and {1} the
// URL-encoded text, e.g. http://127.0.0.1:8025/send?to={0}&text={1}. Each request is kept as one JSON line in the
// out file (its number, time, path and the query's values decoded) and answered with the message's number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Web;

public static class Program
{
    static readonly JsonSerializerOptions Readable = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        string port = "8025", output = "received.txt";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = args[i + 1];
            if (args[i] == "--out") output = args[i + 1];
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        int count = 0;
        while (true)
        {
            var context = listener.GetContext();
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            var values = new Dictionary<string, string>();
            foreach (string key in query.AllKeys) values[key ?? ""] = query[key];
            string id = (++count).ToString();
            File.AppendAllText(output, JsonSerializer.Serialize(new { id, time = DateTime.Now.ToString("s"), path = context.Request.Url.AbsolutePath, query = values }, Readable) + "\n");
            byte[] answer = System.Text.Encoding.UTF8.GetBytes("OK " + id);
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
