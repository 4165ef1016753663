/*
 * Exposes two operations of the SharePoint Lists SOAP service. Each sends its arguments as a
 * wrapped literal body and hands back the raw XML reply from Invoke's first result. No address is
 * set here, so Url must be set before a call; SPListService sets it to the library's service URL
 * each time.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Lannera.Afx.Services.SPLists
{
    /// <summary>
    /// SOAP client of the SharePoint Lists web service (lists.asmx), with the operations that
    /// SPListService calls.
    /// </summary>
    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [DesignerCategory("code")]
    public class Lists : SoapHttpClientProtocol
    {
        private const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>
        /// The reply is not parsed here. SPListService reads the result rows of the batch itself
        /// and throws on the first row that reports an error.
        /// </summary>
        [SoapDocumentMethod(SoapNamespace + "UpdateListItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            object[] results = Invoke("UpdateListItems", new object[] { listName, updates });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetListItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            object[] results = Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID });
            return (XmlNode)results[0];
        }
    }
}
