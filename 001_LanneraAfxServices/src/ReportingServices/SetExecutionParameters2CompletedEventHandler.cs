using System.CodeDom.Compiler;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SetExecutionParameters2CompletedEventHandler(object sender, SetExecutionParameters2CompletedEventArgs e);
}
