using System.CodeDom.Compiler;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void Render2CompletedEventHandler(object sender, Render2CompletedEventArgs e);
}
