// Stand-in for the web application's API, which can't be reached here: an HttpListener on the Local
// environment's address that answers the add-in's calls in the JsonWrapper envelope from meetings
// kept in memory, and prints each call.
using MinoVan.AddIns.Outlook.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Xml.Serialization;

namespace WebApi
{
    public class Meeting
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public bool IsExchangeOnline { get; set; }

        [XmlAttribute]
        public bool Published { get; set; }

        [XmlAttribute]
        public string AppointmentId { get; set; }
    }

    public class WebApiServer
    {
        private readonly HttpListener listener = new HttpListener();

        public WebApiServer(List<Meeting> meetings, string prefix = "http://localhost:5080/")
        {
            this.Meetings = meetings;
            this.listener.Prefixes.Add(prefix);
        }

        public List<Meeting> Meetings { get; }

        public static List<Meeting> Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (List<Meeting>)new XmlSerializer(typeof(List<Meeting>), new XmlRootAttribute("Meetings")).Deserialize(stream);
            }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (this.listener.IsListening)
                {
                    try
                    {
                        this.Handle(this.listener.GetContext());
                    }
                    catch (Exception) when (!this.listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var authorization = request.Headers["Authorization"] ?? "";
            var path = request.HttpMethod + " " + request.Url.AbsolutePath.ToLowerInvariant();
            Guid id;
            var meeting = Guid.TryParse(request.QueryString["meetingId"], out id) ? this.Meetings.FirstOrDefault(item => item.Id == id) : null;

            Console.WriteLine($"WebApi: {request.HttpMethod} {request.Url.PathAndQuery}");

            if (path != "GET /api/1.2.0/version/checkexchangeversion" && path != "POST /api/1.2.0/meetings/update" && path != "POST /api/1.2.0/meetings/unpublish")
            {
                Write(context, 404, new JsonWrapper<object>(new FriendlyException("No such call: " + path)));
            }
            else if (!authorization.StartsWith("Bearer ") || authorization.Trim() == "Bearer"
                || (request.HttpMethod == "POST" && string.IsNullOrEmpty(request.Headers["ExchangeAccessToken"])))
            {
                Write(context, 401, new JsonWrapper<object>(new FriendlyException("Not signed in.")));
            }
            else if (meeting == null)
            {
                Write(context, 404, new JsonWrapper<object>(new FriendlyException("Unknown meeting: " + request.QueryString["meetingId"])));
            }
            else if (path.EndsWith("checkexchangeversion"))
            {
                Write(context, 200, new JsonWrapper<ExchangeVersionResponse>(new ExchangeVersionResponse { IsExchangeOnline = meeting.IsExchangeOnline }));
            }
            else if (path.EndsWith("update"))
            {
                meeting.AppointmentId = request.QueryString["globalAppointmentId"];
                Write(context, 200, new JsonWrapper<UpdateResult>(new UpdateResult()));
            }
            else
            {
                var wasPublished = meeting.Published;
                meeting.Published = false;
                Write(context, 200, new JsonWrapper<bool>(wasPublished));
            }
        }

        private static void Write<T>(HttpListenerContext context, int statusCode, JsonWrapper<T> body)
        {
            Console.WriteLine($"WebApi: {statusCode} {body.ErrorMessage}");

            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            new DataContractJsonSerializer(typeof(JsonWrapper<T>)).WriteObject(context.Response.OutputStream, body);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            var server = new WebApiServer(Load(args[0]));
            server.Start();
            Console.WriteLine("WebApi: listening on http://localhost:5080/ (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
