// Stand-in for the game server that RalvarenWebRequest posts to. A small HTTP program on 127.0.0.1:
// it reads the game's form (serviceName, function, data, length), decrypts data with MadUtil.MadCrypt
// and the game's key, and answers each function with the JSON its callback reads, encrypted the
// same way. Mail and coupons come from data.json beside it; backups, confirmed mail and used coupons
// are kept per user in a state file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using MadUtil;

public class GameServer
{
    // RalvarenWebRequest.ivSize, private there.
    const int IvSize = 32;

    /// <summary>Mail (for every user) and coupons.</summary>
    public static string DataPath = Path.Combine(AppContext.BaseDirectory, "data.json");

    /// <summary>The address to post to (GAME_SERVER_URL).</summary>
    public string Url { get; private set; }

    HttpListener m_listener = new HttpListener();
    JsonObject m_data;
    // { "backups": { uid: data }, "done": { uid: [ "mail:<id>", "coupon:<code>" ] } }
    JsonObject m_state;
    string m_statePath;
    // Added to the server's clock, so that getCurrentTime can reach any hour.
    TimeSpan m_clockOffset;

    /// <summary>Serves on a free port of 127.0.0.1 until Stop.</summary>
    public static GameServer Start(string statePath, TimeSpan clockOffset = default(TimeSpan))
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        GameServer server = new GameServer();
        server.m_clockOffset = clockOffset;
        server.m_statePath = statePath;
        server.m_data = JsonNode.Parse(File.ReadAllText(DataPath)).AsObject();
        server.m_state = File.Exists(statePath) ? JsonNode.Parse(File.ReadAllText(statePath)).AsObject() : new JsonObject();
        server.Url = "http://127.0.0.1:" + port + "/";
        server.m_listener.Prefixes.Add(server.Url);
        server.m_listener.Start();

        Thread thread = new Thread(server.Serve);
        thread.IsBackground = true;
        thread.Start();
        return server;
    }

    public void Stop()
    {
        m_listener.Close();
    }

    /// <summary>Settings: GAME_SERVER_STATE (the state file, default gameserver.json in the current
    /// folder), GAME_SERVER_TIME_OFFSET (a TimeSpan such as "5:00" or "-1.02:00"). Prints the URL,
    /// then serves until killed.</summary>
    public static void Main(string[] args)
    {
        string offset = Environment.GetEnvironmentVariable("GAME_SERVER_TIME_OFFSET") ?? "0";
        GameServer server = Start(Environment.GetEnvironmentVariable("GAME_SERVER_STATE") ?? "gameserver.json",
            TimeSpan.Parse(offset, CultureInfo.InvariantCulture));
        Console.WriteLine(server.Url);
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            int status = 200;
            string body = string.Empty;
            try
            {
                // The client writes the Base64 data into the form without URL-encoding, so the fields are
                // read raw ('+' stays '+').
                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (string pair in new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd().Split('&'))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0)
                    {
                        form[pair.Substring(0, i)] = pair.Substring(i + 1);
                    }
                }

                string json = MadCrypt.AESDecrypt256(form["data"], RalvarenWebRequest.ralvarenKey, IvSize);
                JsonObject answer = null;
                if (form["serviceName"] != RalvarenWebRequest.serviceName || json.Length != int.Parse(form["length"]))
                {
                    status = 400;
                }
                else if ((answer = Answer(form["function"], JsonNode.Parse(json).AsObject())) == null)
                {
                    status = 404;
                }
                else
                {
                    body = MadCrypt.AESEncrypt256(answer.ToJsonString(), RalvarenWebRequest.ralvarenKey, IvSize);
                }
            }
            catch (Exception)
            {
                status = 400;
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>The answer to one function, or null for an unknown function.</summary>
    JsonObject Answer(string function, JsonObject request)
    {
        switch (function)
        {
            case "cryptTest":
                return request;
            case "getCurrentTime":
                return new JsonObject { ["currentTime"] = (DateTimeOffset.UtcNow + m_clockOffset).ToUnixTimeMilliseconds() };
            case "getMailList":
                {
                    string uid = (string)request["userId"];
                    JsonArray list = new JsonArray();
                    foreach (JsonNode mail in m_data["mails"].AsArray())
                    {
                        if (!Done(uid).Contains("mail:" + mail["id"]))
                        {
                            list.Add(new JsonObject
                            {
                                ["mailId"] = mail["id"] + ":" + uid,
                                ["message"] = (string)mail["message"],
                                ["sender"] = (string)mail["sender"],
                                ["confirmation"] = false,
                                ["item"] = mail["item"].DeepClone(),
                            });
                        }
                    }
                    return new JsonObject { ["result"] = list };
                }
            case "confirmMail":
            case "deleteMail":
                {
                    // mailId = "<mail id>:<uid>": the request names no user.
                    string mailId = (string)request["mailId"];
                    int i = mailId.IndexOf(':');
                    bool success = i > 0 && Find("mails", "id", mailId.Substring(0, i)) != null
                        && Mark(mailId.Substring(i + 1), "mail:" + mailId.Substring(0, i));
                    return new JsonObject { ["success"] = success };
                }
            case "confirmCoupon":
                {
                    // detail: 0 redeemed, 1 no such coupon, 2 already used by this user, 3 expired.
                    string code = (string)request["coupon"];
                    string uid = (string)request["userId"];
                    JsonNode coupon = Find("coupons", "code", code);
                    int detail = coupon == null ? 1
                        : Done(uid).Contains("coupon:" + code) ? 2
                        : coupon["expires"] != null && DateTimeOffset.Parse((string)coupon["expires"], CultureInfo.InvariantCulture) < DateTimeOffset.UtcNow + m_clockOffset ? 3
                        : 0;
                    if (detail == 0)
                    {
                        Mark(uid, "coupon:" + code);
                    }
                    return new JsonObject { ["success"] = detail == 0, ["detail"] = detail, ["item"] = detail == 0 ? coupon["item"].DeepClone() : null };
                }
            case "userDataBackup":
                Table("backups")[(string)request["uid"]] = (string)request["data"];
                Save();
                return new JsonObject { ["success"] = true, ["info"] = 0 };
            case "userDataRestore":
                {
                    string data = (string)Table("backups")[(string)request["uid"]];
                    return new JsonObject { ["success"] = data != null, ["info"] = 0, ["detail"] = data ?? string.Empty };
                }
            case "inputGooglePayLoad":
            case "verifyiOSPurchase":
                return new JsonObject { ["success"] = true };
            default:
                return null;
        }
    }

    JsonNode Find(string list, string key, string value)
    {
        foreach (JsonNode item in m_data[list].AsArray())
        {
            if ((string)item[key] == value)
            {
                return item;
            }
        }
        return null;
    }

    JsonObject Table(string name)
    {
        if (m_state[name] == null)
        {
            m_state[name] = new JsonObject();
        }
        return m_state[name].AsObject();
    }

    HashSet<string> Done(string uid)
    {
        HashSet<string> done = new HashSet<string>();
        foreach (JsonNode key in Table("done")[uid]?.AsArray() ?? new JsonArray())
        {
            done.Add((string)key);
        }
        return done;
    }

    /// <summary>Records that the user has used key; false when already used.</summary>
    bool Mark(string uid, string key)
    {
        if (Done(uid).Contains(key))
        {
            return false;
        }
        if (Table("done")[uid] == null)
        {
            Table("done")[uid] = new JsonArray();
        }
        Table("done")[uid].AsArray().Add(key);
        Save();
        return true;
    }

    void Save()
    {
        File.WriteAllText(m_statePath, m_state.ToJsonString());
    }
}
