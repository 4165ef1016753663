/*
 * Lookup entity pairing a short ID with a title; its Connections collection starts as an empty set
 * and is left out of JavaScriptSerializer output.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Integration
{
    public class AuthType
    {
        public AuthType()
        {
            this.Connections = new HashSet<Connection>();
        }
    
        public short AuthTypeID { get; set; }
        public string Title { get; set; }
    
        [ScriptIgnore]
        public virtual ICollection<Connection> Connections { get; set; }
    }
}
