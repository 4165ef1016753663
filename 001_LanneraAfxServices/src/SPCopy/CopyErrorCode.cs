using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Lannera.Afx.Services.SPCopy
{
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.18034")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public enum CopyErrorCode
    {
        Success,
        DestinationInvalid,
        DestinationMWS,
        SourceInvalid,
        DestinationCheckedOut,
        InvalidUrl,
        Unknown,
    }
}
