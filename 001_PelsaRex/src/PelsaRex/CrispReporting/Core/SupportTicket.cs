using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PelsaRex.FreshdeskReporting;

namespace PelsaRex.CrispReporting.Core
{
    public class StringValue : System.Attribute
    {
        public string Text { get; private set; }

        public StringValue(string text)
        {
            this.Text = text;
        }
    }
    
    /// <summary>
    /// Marks a string property with a regex it must match; Failure is the message reported when it
    /// does not.
    /// </summary>
    public class Validate : Attribute
    {
        public Regex Expression { get; private set; }
        public String Failure { get; private set; }

        public Validate(String pattern)
        {
            Expression = new Regex(pattern);
        }

        public Validate(string pattern, string failure)
            : this(pattern)
        {
            Failure = failure;
        }
    }

    public class SupportTicket
    {
        internal class Fields
        {
            public const string Message = "message";
            public const string Subject = "subject";
            public const string ActAsType = "actAsType";
            public const string ActAsEmail = "actAsEmail";
            public const string TicketType = "type";
            public const string Name = "name";
            public const string From = "from";
            public const string Origin = "origin";
            public const string Content = "content";
            public const string Agent = "agent";
            public const string Group = "group";
            public const string Priority = "priority";
            public const string Label = "label";
            public const string Version = "version";
            public const string Attachments = "attachments[]";
        }

        public SupportTicket()
        {
            Priority = TicketPriorities.Medium;
        }
                
        [Validate("^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@((([\\-\\w]+\\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$", "It is necessary to provide a valid email")]
        public string From { get; set; }

        public string Name { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }
        
        public string AppVersion { get; set; }

        public ulong? ResponderId { get; set; }        

        public TypeOfProblem? Type { get; set; }
        
        public TicketPriorities? Priority { get; set; }

        public List<TicketAttachment> Attachments { get; set; }

        /// <summary>
        /// Checks every property marked with Validate; a null value is tested as an empty string,
        /// so a required pattern fails on null.
        /// </summary>
        public bool Validate(out string[] failures)
        {
            Type ticketType = this.GetType();

            var properties = ticketType.GetProperties();

            bool recognized = true;
            var failuresList = new List<string>();
            
            foreach (Validate validate in properties.SelectMany(propertyInfo => propertyInfo.GetCustomAttributes(typeof(Validate), false).Cast<Validate>(),
                                                                (propertyInfo, validate) => new { propertyInfo, validate })
                                                    .Where(a => !a.validate.Expression.IsMatch((string)a.propertyInfo.GetValue(this, null) ?? string.Empty))
                                                    .Select(a => a.validate))
            {
                recognized = false;

                // A failing rule with no Failure text still makes the result false but adds no
                // message.
                if (!string.IsNullOrEmpty(validate.Failure))
                    failuresList.Add(validate.Failure);
            }
            failures = failuresList.ToArray();
            return recognized;
        }
    }

    public class TicketAttachment
    {
        /// <summary>
        /// One million bytes; this class does not check it, so callers must apply it.
        /// </summary>
        public const int AttachmentSizeThreshold = 1000000; // bytes

        public byte[] Content { get; private set; }
        public string Name { get; private set; }
        public string MimeType { get; private set; }

        public TicketAttachment(string name, string mimeType, byte[] content)
        {
            this.Name = name;
            this.MimeType = mimeType;
            this.Content = content;
        }        
    }
}
