namespace Lannera.Afx.Services.Forms.Entities
{
    using System;
    
    /// <summary>
    /// Link attached to a record, keyed by the pair EntityID and ItemID rather than by a typed
    /// foreign key.
    /// </summary>
    public class HyperLink
    {
        public long HyperLinkID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
        public bool OpenInNewWindow { get; set; }
        public int OrderBy { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
        public bool IsCancelled { get; set; }
    
        /// <summary>
        /// Not marked ScriptIgnore, so serializing a link also writes both user rows, less the
        /// password and fingerprint values that HyperLinkUser keeps out.
        /// </summary>
        public virtual HyperLinkUser UserCreatedBy { get; set; }
        public virtual HyperLinkUser UserUpdatedBy { get; set; }
    }
}
