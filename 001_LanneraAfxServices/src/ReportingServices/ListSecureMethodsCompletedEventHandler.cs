using System.CodeDom.Compiler;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ListSecureMethodsCompletedEventHandler(object sender, ListSecureMethodsCompletedEventArgs e);
}
