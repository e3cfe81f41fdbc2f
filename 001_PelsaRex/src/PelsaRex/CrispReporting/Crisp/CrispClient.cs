using H.Socket.IO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using VD.Core.Common;
using VD.Core.Helpers;
using VD.Core.FunctionalityManagement;
using VD.Core.Settings;
using PelsaRex.CrispReporting.Core;
using PelsaRex.FreshdeskReporting;
using static PelsaRex.Licensing.LicenseFactory;
using PelsaRex.UI.Helpers;

namespace PelsaRex.CrispReporting.Crisp
{
    // https://docs.crisp.chat/references/rest-api/v1/
    // https://docs.crisp.chat/references/bucket-api/v1/

    internal class CrispClient : ISupportClient
    {
        #region .Ctor
        private const string Identifier = "YOUR_CRISP_PLUGIN_IDENTIFIER";
        private const string Key = "YOUR_CRISP_PLUGIN_KEY";
        private const string WebSiteAPI = "YOUR_CRISP_WEBSITE_ID";

        private string _pluginID = null;

        /// <summary>
        /// The lazy singleton is not locked; two threads reaching Instance together can each build
        /// a separate client with separate duplicate timestamps.
        /// </summary>
        private static CrispClient _instance;

        private readonly Dictionary<string, DateTime> _timestamps = new Dictionary<string, DateTime>();

        private CrispClient() { }

        public static CrispClient Instance
        {
            get
            {
                if (_instance == null) _instance = new CrispClient();
                return _instance;
            }
        }

        /// <summary>
        /// Fetched once and cached; a failed lookup leaves it null, so the next read asks the
        /// service again.
        /// </summary>
        private string PluginID
        {
            get
            {
                if (string.IsNullOrEmpty(_pluginID))
                {
                    _pluginID = GetPluginInfo();
                }

                NLog.Fluent.Log.Trace($"Crisp PluginID is '{_pluginID}'");
                return _pluginID;
            }
        }
        #endregion

        #region ISupportClient
        /// <summary>
        /// Only probes the website endpoint; the returned value is always null, and failures are
        /// logged, not thrown.
        /// </summary>
        public string Authenticate()
        {
            string ret = null;

            try
            {
                string result = SendRequest(CrispApiURL, null, null);
            }
            catch (CrispException ce)
            {
                NLog.Fluent.Log.Error($"Crisp Authenticate crisp exceptio: {ce.Message}");
            }
            catch (Exception ex)
            {
                NLog.Fluent.Log.Error($"Crisp Authenticate exception: {ex.Message}");
            }
            return ret;
        }

        /// <summary>
        /// Returns the people_id of the profile whose email matches exactly, creating a profile
        /// when none matches; returns null on any failure.
        /// </summary>
        public string FindAndRegisterPeople(string email)
        {
            string people_id = null;

            try
            {
                // Search text is URL-encoded because the address may contain '+' or other reserved
                // characters.
                string response = SendRequest(string.Format(SearchPeopleURLTemplate, email.UrlEncode()));

                if (response != null)
                {
                    JObject peopleJobject = JObject.Parse(response);

                    if (peopleJobject["data"] != null)
                    {
                        bool need_register = false;

                        var dataNode = peopleJobject["data"];
                        var childrens = dataNode.Children();
                        string nickName = null;

                        foreach (var child in childrens)
                        {
                            if (child["email"].Value<string>() == email)
                            {
                                people_id = child["people_id"].Value<string>();
                                // Despite its name, a true value means a profile already exists,
                                // so no new one is posted.
                                need_register = true;

                                try
                                {
                                    nickName = child["person"]["nickname"].Value<string>();
                                }
                                catch { }

                                break;
                            }
                        }

                        string body = JsonHelpers.SerializeObject(new
                        {
                            email = email,
                            person = new
                            {
                                nickname = nickName == null ? (!string.IsNullOrEmpty(email) ? email.Split('@')[0] : "Unknown user") : nickName,
                                title = LicenseHelper.GetAppTitle() + " application user"
                            }
                        });

                        if(need_register == false)
                        {
                            try
                            {
                                string result = SendRequest("https://api.crisp.chat/v1/website/YOUR_CRISP_WEBSITE_ID/people/profile", body, null, "POST");

                                JObject resultJson = JObject.Parse(result);

                                if (resultJson["data"] != null)
                                {
                                    var data = resultJson["data"];

                                    if (data != null && resultJson["error"].Value<bool>() == false)
                                    {
                                        people_id = data["people_id"].Value<string>();
                                    }
                                }
                            }
                            catch (CrispException ce)
                            {
                                NLog.Fluent.Log.Error($"Crisp FindAndRegisterPeople exception {ce.Message}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Crisp PostTicket FindAndRegisterPeople exception #2 {ex.Message}");
            }

            return people_id;
        }

        public string GetPluginInfo()
        {
            string ret = null;

            try
            {
                string result = SendRequest(CrispPluginInfoURL);

                if (!string.IsNullOrEmpty(result))
                {
                    JObject resultJson = JObject.Parse(result);

                    ret = resultJson["data"]["plugin_id"].Value<string>();
                }
            }
            catch (Exception ex)
            {
                NLog.Fluent.Log.Error($"Crisp exception {ex.Message}");
            }

            return ret;
        }

        /// <summary>
        /// Each step logs its own failures, so a ticket can end up only partly posted with no error
        /// reaching the caller.
        /// </summary>
        public void PostTicket(SupportTicket ticket)
        {
            string authToken = Authenticate();
            string peopleId = FindAndRegisterPeople(ticket.From);

            // A ticket whose Subject was posted less than three minutes ago is dropped without any
            // notice.
            if (IsDuplicated(ticket) == false)
            {
                string session_id = null;

                try
                {
                    //1. Create a new conversation
                    string response = SendRequest(CreateConversationURL, null, null, "POST");

                    //2. Read new session Id
                    if (response != null)
                    {
                        JObject conversationCreation = JObject.Parse(response);

                        try
                        {
                            if (conversationCreation["data"] != null && conversationCreation["data"]["session_id"] != null)
                            {
                                // Store new session
                                session_id = conversationCreation["data"]["session_id"].Value<string>();
                            }
                        }
                        catch { }

                        

                        if (string.IsNullOrEmpty(session_id) == false)
                        {
                            // Sets the contact, language and segments before any fields or
                            // messages are added to the new conversation.
                            UpdateMetaForConversation(session_id, ticket);

                            // Subject
                            if (string.IsNullOrEmpty(ticket.Subject) == false)
                            {
                                CrispContentField subjectField = new CrispContentField()
                                {
                                    id = string.Format("{0}{1}{2}", DateTime.Now.Ticks, ticket.From, ticket.Name),
                                    text = "Title",
                                    explain = "Name of the issue",
                                    value = ticket.Subject,
                                    type = "field"
                                };
                                AddFieldToConversation(session_id, subjectField);

                            }

                            // Message
                            if (string.IsNullOrEmpty(ticket.Message) == false)
                            {
                                CrispContentField messageField = new CrispContentField()
                                {
                                    id = string.Format("{0}{1}{2}", DateTime.Now.Ticks, ticket.From, ticket.Name),
                                    text = "Description",
                                    explain = "Description of the issue",
                                    value = ticket.Message,
                                    type = "field"
                                };
                                AddFieldToConversation(session_id, messageField);                                
                            }

                            if(string.IsNullOrEmpty(ticket.AppVersion) == false)
                            {
                                CrispClient.CrispContentField appVersionField = new CrispClient.CrispContentField()
                                {
                                    id = string.Format("{0}{1}{2}", DateTime.Now.Ticks, ticket.From, ticket.Name),
                                    text = "Version",
                                    explain = "Application Version",
                                    value = ticket.AppVersion,
                                    type = "field"
                                };

                                AddFieldToConversation(session_id, appVersionField);
                            }

                            if (ticket.Type != null)
                            {
                                CrispClient.CrispContentField typeField = new CrispClient.CrispContentField()
                                {
                                    id = string.Format("{0}{1}{2}", DateTime.Now.Ticks, ticket.From, ticket.Name),
                                    text = "Type",
                                    explain = "Ticket Type",
                                    value = EnumHelper.ToString(ticket.Type),
                                    type = "field"
                                };

                                AddFieldToConversation(session_id, typeField);
                            }

                            if (ticket.ResponderId != null)
                            {
                                CrispClient.CrispContentField responderIdField = new CrispClient.CrispContentField()
                                {
                                    id = string.Format("{0}{1}{2}", DateTime.Now.Ticks, ticket.From, ticket.Name),
                                    text = "ResponderId",
                                    explain = "Ticket ResponderId",
                                    value = ticket.ResponderId.ToString(),
                                    type = "field"
                                };

                                AddFieldToConversation(session_id, responderIdField);
                            }

                            // The text message posted here carries the Subject, not the Message
                            // body; the body goes only in the Description field.
                            AddMessageToConversation(session_id, ticket);

                            if(ticket.Attachments != null)
                            {
                                UploadFileToCrisp(session_id, ticket.Attachments, ticket.From);
                            }
                        }
                    }
                }
                catch (CrispException ce)
                {
                    NLog.Fluent.Log.Error($"Crisp PostTicket CrispException {ce.Message}");
                }
                catch (Exception e)
                {
                    NLog.Fluent.Log.Error($"Crisp PostTicket #2 exception {e.Message}");
                }
                
                // Recorded even when posting failed, so a failed ticket blocks a retry with the
                // same Subject for three minutes; a ticket with no Subject is not recorded.
                if (ticket.Subject == null)
                    return;
                if (_timestamps.ContainsKey(ticket.Subject))
                    _timestamps[ticket.Subject] = DateTime.Now;
                else
                    _timestamps.Add(ticket.Subject, DateTime.Now);
            }
        }
        #endregion

        #region AddItemToConversation

        struct CrispError
        {
            public string reason;
            public bool error;
        }

        /// <summary>
        /// async void: the caller cannot await it and exceptions after the first await are not seen
        /// by PostTicket; the socket is never disconnected here.
        /// </summary>
        public async void UploadFileToCrisp(string session_id, List<TicketAttachment> ticketAttachments, string senderEmail)
        {
            var client = new SocketIoClient();

            client.Connected += (sender, args) =>
            {
                var loginParam = new
                {
                    token = Identifier,
                    key = Key,
                    tier = "plugin",
                    events = new string[]
                     {
                        "message:send",
                        "message:received",
                        "message:updated",
                        "bucket:url:upload:generated"
                     }
                };

                client.Emit("authentication", loginParam);
            };                

            client.ErrorReceived += (sender, args) =>
            {
                NLog.Fluent.Log.Error($"Crisp RTM ErrorReceived Namespace: {args.Namespace}, Value: {args.Value}");
            };

            client.ExceptionOccurred += (sender, args) =>
            {
                NLog.Fluent.Log.Error($"Crisp RTM ExceptionOccurred Value: {args.Exception}");
            };

            foreach (var attachment in ticketAttachments)
            {
                // Null or empty attachments are skipped; a null Content throws.
                if(attachment == null || attachment.Content.Length == 0) continue;

                // One handler per attachment, so a single "authenticated" event asks for one
                // upload address per file.
                client.On("authenticated", (string message) =>
                {
                    RequestBucket(senderEmail, attachment.Name, attachment.MimeType);
                });
            }
            
            client.On("bucket:url:upload:generated", (string message) =>
            {
                JObject bucketOJbect = JObject.Parse(message);

                string resource = bucketOJbect["url"]["resource"].Value<string>();
                string signed   = bucketOJbect["url"]["signed"].Value<string>();

                foreach (TicketAttachment ticketAttachment in ticketAttachments)
                {
                    // Addresses are matched to files by the lowercase name part before the first
                    // dot; two files sharing that part both get uploaded to the same address.
                    string first_part = ticketAttachment.Name.Split('.')[0].ToLower();

                    if (resource.Contains(first_part))
                    {
                        if (signed != null)
                        {
                            HttpUploadFile(signed, ticketAttachment.Name, ticketAttachment.Content, ticketAttachment.MimeType);

                            // We can upload more than one file, but API return just the last one and not specify what file was added.
                            // So we need add one per time.

                            AddFileToConversation(session_id, ticketAttachment.Name, resource, ticketAttachment.MimeType);
                        }
                    }
                }
            });

            // Handlers are registered before connecting so the "authenticated" reply cannot arrive
            // before they exist.
            var connectResult = await client.ConnectAsync(new Uri("https://app.relay.crisp.chat/"));
            if (connectResult)
            {
                Debug.WriteLine("UploadFileToCrisp Connected");
            }
            else
            {
                Debug.WriteLine("UploadFileToCrisp Not Connected");
            }
        }

        /// <summary>
        /// Sends the raw file bytes with PUT to the signed address; the multipart content type is
        /// declared but no multipart boundary is written into the body.
        /// </summary>
        private static void HttpUploadFile(string url, string fileName, byte[] bytes, string contentType)
        {
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "PUT";
            request.KeepAlive = true;
            request.Credentials = CredentialCache.DefaultCredentials;

            Stream requestStream = request.GetRequestStream();                       

            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();            

            WebResponse webResponse = null;

            try
            {
                webResponse = request.GetResponse();

                Stream responseStream = webResponse.GetResponseStream();
                StreamReader stream = new StreamReader(responseStream);

            }
            catch (Exception ex)
            {
                NLog.Fluent.Log.Error("Crisp error uploading file: " + ex.Message);

                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
            }
            finally
            {
                request = null;
            }
        }

        public struct CrispContentField
        {
            public string id;
            public string name;
            public string text;
            public string explain;
            public string type;
            public string url;
            public string value;
        }

        private void AddFieldToConversation(string session_id, CrispContentField contentField)
        {
            if (string.IsNullOrEmpty(session_id))
                throw new ArgumentException("session_id");

            // Fields, files and text are all posted to the same message endpoint, differing only
            // in the "type" value.
            string requestURL = string.Format(CreateMessageURLTemplate, session_id);

            var content = new
            {
                type = "field",
                from = "user",
                origin = "email",
                content = contentField
            };

            string contentJSON = JsonHelpers.SerializeObject(content);

            AddItemToConversation(requestURL, contentJSON);
        }

        private void AddFileToConversation(string session_id, string fileName, string fileUrl, string fileMimeType)
        {
            if (string.IsNullOrEmpty(session_id))
                throw new ArgumentException("session_id");

            string requestURL = string.Format(CreateMessageURLTemplate, session_id);

            var content = new
            {
                type = "file",
                from = "user",
                origin = "email",
                content = new
                {
                    name = fileName,
                    url = fileUrl,
                    type = fileMimeType
                }
            };

            string contentJSON = JsonHelpers.SerializeObject(content);

            AddItemToConversation(requestURL, contentJSON);
        }

        private void AddItemToConversation(string requestURL, string contentJSON)
        {
            try
            {
                string result = SendRequest(requestURL, contentJSON, null, "POST");
            }
            catch (CrispException ce)
            {
                NLog.Fluent.Log.Error($"Crisp PostTicket AddItemToConversation exception {ce.Message}");
            }
        }
        #endregion

        #region Auxiliar Methods

        /// <summary>
        /// Adds Message to conversation.
        /// </summary>
        /// <param name="session_id">Conversation id</param>
        /// <param name="ticket">Packaged message to be send</param>
        private void AddMessageToConversation(string session_id, SupportTicket ticket)
        {
            if (string.IsNullOrEmpty(session_id))
                throw new ArgumentException("session_id");

            

            string requestURL = string.Format(CreateMessageURLTemplate, session_id);

            Dictionary<string, string> headerReferences = new Dictionary<string, string>();

            var content = new
            {
                type = "text",
                from = "user",
                origin = "email",
                content = ticket.Subject
            };

            string contentJSON = JsonHelpers.SerializeObject(content);

            try
            {
                string result = SendRequest(requestURL, contentJSON, null, "POST");
            }
            catch (CrispException ce)
            {
                NLog.Fluent.Log.Error($"Crisp PostTicket AddMessageToConversation exception {ce.Message}");
            }
        }

        /// <summary>
        /// Check if content is duplicated.
        /// </summary>
        private bool IsDuplicated(SupportTicket ticket)
        {
            bool isDuplicated = false;

            if (ticket.Subject != null && _timestamps.ContainsKey(ticket.Subject))
            {
                DateTime lastSend = _timestamps[ticket.Subject];

                // Duplicates are keyed by Subject alone, within a three-minute window measured on
                // local time.
                if (DateTime.Now.Subtract(lastSend) < TimeSpan.FromMinutes(3))
                    isDuplicated = true;
            }

            return isDuplicated;
        }

        private static string CrispApiURL = "https://api.crisp.chat/v1/website/YOUR_CRISP_WEBSITE_ID";
        private static string CrispPluginInfoURL = "https://api.crisp.chat/v1/plugin/connect/account";
        private static string CreateConversationURL = $"{CrispApiURL}/conversation";

        /// <summary>
        /// Doubled braces keep "{0}" in the template for a later string.Format call.
        /// </summary>
        private static string SearchPeopleURLTemplate = $"{CrispApiURL}/people/profiles?search_text={{0}}";

        private static string UpdateConversationMetaURLTemplate = $"{CreateConversationURL}/{{0}}/meta";

        private static string CreateMessageURLTemplate = $"{CreateConversationURL}/{{0}}/message";

        private static string CreateSegmentURLTemplate = $"{CreateConversationURL}/{{0}}/session";

        /// <summary>
        /// The upload address does not come back from this request; it arrives later as a
        /// "bucket:url:upload:generated" socket event.
        /// </summary>
        private void RequestBucket(string senderEmail, string fileName, string mimeType)
        {
            try
            {
                var request = new
                {
                    type = "upload",
                    source = "plugin",
                    source_id = PluginID,
                    session_id = $"{senderEmail}{DateTime.Now.Ticks}",
                    resource = new
                    {
                        filename = fileName,
                        mime_type = mimeType
                    }
                };

                string body = JsonHelpers.SerializeObject(request);

                string result = SendRequest("https://api.crisp.chat/v1/bucket/url/generate", body, null, "POST");
            }
            catch (Exception ex)
            {
                NLog.Fluent.Log.Error("Crisp RequestBucket exception " + ex.Message);
            }
        }

        private string SendRequest(string endpoint, string body = null, Dictionary<string, string> headers = null, string requestMethod = null)
        {
            // A null or "get" method becomes GET; any other value is upper-cased.
            string method = (requestMethod == null || requestMethod.ToLower() == "get") ? "GET" : requestMethod.ToUpper();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endpoint);
            request.Headers.Clear();
            request.Method = method;
            request.ContentType = "application/json";
            request.Accept = "*/*";

            string authInfo = $"{Identifier}:{Key}";
            // Basic authentication uses the plugin identifier and key joined by a colon, then
            // base64-encoded.
            request.Headers[HttpRequestHeader.Authorization] = "BASIC " + authInfo.ToBase64();
            request.Headers["X-Crisp-Tier"] = "plugin";

            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    request.Headers[key] = headers[key];
                }
            }

            // Compares the raw argument, so a body is written whenever one is given unless the
            // caller passed exactly "GET".
            if (requestMethod != "GET" && body != null)
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(body);
                }
            }

            string responseString = null;

            try
            {
                var response = (HttpWebResponse)request.GetResponse();

                using (Stream stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            responseString = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Transport and HTTP errors are logged and give a null response; only an error
                // flag in a readable JSON reply becomes a CrispException.
                NLog.Fluent.Log.Error("Crisp SendRequest exception " + ex.Message);
            }

            if (string.IsNullOrEmpty(responseString) == false)
            {
                JObject jsonResult = JObject.Parse(responseString);

                // An error is only recognised when the reply also has a "data" node; a reply with
                // only "error" and "reason" is returned as is.
                if (jsonResult["data"] != null)
                {
                    var data = jsonResult["data"];

                    string reason = null;

                    try
                    {
                        if (jsonResult != null && jsonResult["error"].Value<bool>() == true)
                        {
                            reason = jsonResult["reason"].Value<string>();
                        }
                    }
                    catch { }

                    if (string.IsNullOrEmpty(reason) == false)
                    {
                        throw new CrispException(reason, endpoint);
                    }
                }
            }

            return responseString;
        }

        struct UpdateContentField
        {
            public string name;
            public string value;
        }

        private void UpdateMetaForConversation(string session_id, SupportTicket ticket)
        {
            if (string.IsNullOrEmpty(session_id)) throw new ArgumentException("session_id");
            if (string.IsNullOrEmpty(ticket.From)) throw new ArgumentException("From");

            string requestURL = string.Format(UpdateConversationMetaURLTemplate, session_id);

            // The conversation nickname is the sender's Name, not the ticket Subject.
            string subject = ticket.Name;

            var content = new
            {                
                nickname = subject,
                email = ticket.From,
                
                data = new
                {
                    language = GetUserLanguage()
                },                

                segments = GetSegmentList(ticket)
            };

            string contentJSON = JsonHelpers.SerializeObject(content);

            try
            {
                string result = SendRequest(requestURL, contentJSON, null, "PATCH");
            }
            catch (CrispException ce)
            {
                NLog.Fluent.Log.Error($"Crisp UpdateMetaForConversation exception {ce.Message}");
            }
        }

        /// <summary>
        /// Segments are always the licence tier ("Plus", "Trial" or "Free"), then app version and
        /// problem type when present.
        /// </summary>
        private ArrayList GetSegmentList(SupportTicket ticket)
        {
            ArrayList segmentsArray = new ArrayList();

            string appTypeName = FunctionalityManagementCore.Instance.Version == VD.Core.FunctionalityManagement.ApplicationVersion.Plus ? "Plus" :
                FunctionalityManagementCore.Instance.Version == VD.Core.FunctionalityManagement.ApplicationVersion.Trial ? "Trial" :
                "Free";

            segmentsArray.Add(appTypeName);

            if (string.IsNullOrEmpty(ticket.AppVersion) == false)
            {
                segmentsArray.Add(ticket.AppVersion);
            }
                                    
            if (ticket.Type != null)
            {
                segmentsArray.Add(EnumHelper.ToString(ticket.Type));
            }            

            return segmentsArray;
        }

        /// <summary>
        /// The interface language is used, falling back to CCLanguageSelected when that is empty.
        /// </summary>
        private ArrayList GetUserLanguage()
        {
            ArrayList recArray = new ArrayList();

            string currencyLanguage = ApplicationSettings.Instance.Language;

            if (!string.IsNullOrEmpty(currencyLanguage))
                recArray.Add(currencyLanguage);
            else
                recArray.Add(ApplicationSettings.Instance.CCLanguageSelected);

            return recArray;
        }
        #endregion
    }
}
