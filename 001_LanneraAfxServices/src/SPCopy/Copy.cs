/*
 * Turns two operations of the SharePoint Copy SOAP service into typed methods. Each method passes
 * its arguments to SoapHttpClientProtocol.Invoke and unpacks the returned object array into the
 * return code and the out arguments. FieldInformation carries one field value of an item, and
 * CopyResult gives the outcome for one destination URL.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Lannera.Afx.Services.SPCopy
{
    /// <summary>
    /// SOAP client of the SharePoint Copy web service (copy.asmx), with the operations that
    /// SPListService calls. The address defaults to the Lannera_Afx_Services_Data_SPCopy_Copy
    /// setting.
    /// </summary>
    [WebServiceBinding(Name = "CopySoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [DesignerCategory("code")]
    public class Copy : SoapHttpClientProtocol
    {
        private const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

        public Copy()
        {
            // This is only the starting address: SPListService sets Url to the library's Copy
            // service address before each call.
            Url = Properties.Settings.Default.Lannera_Afx_Services_Data_SPCopy_Copy;
        }

        /// <summary>
        /// In wrapped literal style each parameter is sent as a child element named after it, so
        /// the parameter names must keep the exact spelling and casing that the service expects.
        /// </summary>
        [SoapDocumentMethod(SoapNamespace + "CopyIntoItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] byte[] Stream, out CopyResult[] Results)
        {
            // Invoke looks up this method's SOAP settings by the name given. It returns the return
            // value first, then each out parameter in the order they are declared.
            object[] results = Invoke("CopyIntoItems", new object[] { SourceUrl, DestinationUrls, Fields, Stream });
            Results = (CopyResult[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetItem", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetItem(string Url, out FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] out byte[] Stream)
        {
            // The array holds the return code, then Fields, then Stream; SPListService treats a
            // nonzero code as an unreadable file.
            object[] results = Invoke("GetItem", new object[] { Url });
            Fields = (FieldInformation[])results[1];
            Stream = (byte[])results[2];
            return (uint)results[0];
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class FieldInformation
    {
        [XmlAttribute]
        public FieldType Type { get; set; }
        [XmlAttribute]
        public string DisplayName { get; set; }
        [XmlAttribute]
        public string InternalName { get; set; }
        [XmlAttribute]
        public Guid Id { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class CopyResult
    {
        [XmlAttribute]
        public CopyErrorCode ErrorCode { get; set; }
        [XmlAttribute]
        public string ErrorMessage { get; set; }
        [XmlAttribute]
        public string DestinationUrl { get; set; }
    }
}
