using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public enum ParameterStateEnum
    {
        HasValidValue = 0,
        MissingValidValue = 1,
        HasOutstandingDependencies = 2,
        DynamicValuesUnavailable = 3,
    }
}
