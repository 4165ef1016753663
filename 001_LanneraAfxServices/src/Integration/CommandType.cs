/*
 * Lookup entity pairing a short ID with a title; its DataSources collection starts as an empty set
 * and is left out of JavaScriptSerializer output.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lannera.Afx.Services.Integration
{
    public class CommandType
    {
        public CommandType()
        {
            this.DataSources = new HashSet<DataSource>();
        }
    
        public short CommandTypeID { get; set; }
        public string Title { get; set; }
    
        [ScriptIgnore]
        public virtual ICollection<DataSource> DataSources { get; set; }
    }
}
