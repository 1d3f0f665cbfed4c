// Stand-in for the push service (Firebase Cloud Messaging's legacy HTTP endpoint; it can't be had here).
//   PushService --port 8026 --out .run/push/received.txt
// FunciotnClass.SendNotification* POST the push to the URL of the PushServiceUrl app setting: JSON with the devices
// in registration_ids (or to), with the headers Authorization: key=<Server_key> and Sender: id=<Sender_Id>. Each push
// is kept as one JSON line in the out file (time, path, key, sender, body) and answered as the service answers:
// a multicast id, the count of devices and a message id for each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;

public static class Program
{
    static readonly JsonSerializerOptions Readable = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        string port = "8026", output = "received.txt";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = args[i + 1];
            if (args[i] == "--out") output = args[i + 1];
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        long multicast = DateTime.Now.Ticks;
        while (true)
        {
            var context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            File.AppendAllText(output, JsonSerializer.Serialize(new { time = DateTime.Now.ToString("s"), path = context.Request.Url.AbsolutePath,
                key = context.Request.Headers["Authorization"], sender = context.Request.Headers["Sender"], body }, Readable) + "\n");
            var results = new List<object>();
            try
            {
                var push = JsonDocument.Parse(body).RootElement;
                if (push.TryGetProperty("registration_ids", out var ids) && ids.ValueKind == JsonValueKind.Array)
                    foreach (var device in ids.EnumerateArray()) results.Add(new { message_id = "0:" + (++multicast) });
                else if (push.TryGetProperty("to", out _)) results.Add(new { message_id = "0:" + (++multicast) });
            }
            catch (JsonException) { context.Response.StatusCode = 400; }
            byte[] answer = JsonSerializer.SerializeToUtf8Bytes(new { multicast_id = ++multicast, success = results.Count, failure = 0, canonical_ids = 0, results });
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
