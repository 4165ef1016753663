using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public enum ParameterTypeEnum
    {
        Boolean = 0,
        DateTime = 1,
        Integer = 2,
        Float = 3,
        String = 4,
    }
}
