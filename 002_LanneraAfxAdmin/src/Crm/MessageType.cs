/*
 * A lookup row for message types, with the Message rows that use it.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Admin.Crm
{
    public class MessageType
    {
        public MessageType()
        {
            Messages = new HashSet<Message>();
        }
    
        public byte MessageTypeID { get; set; }
        public string Description { get; set; }
    
        /// <summary>
        /// ScriptIgnore keeps JavaScriptSerializer from writing this collection, which breaks the
        /// loop from Message.MessageType back to its Messages.
        /// </summary>
        [ScriptIgnore]
        public virtual ICollection<Message> Messages { get; set; }
    }
}
