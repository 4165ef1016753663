using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Lannera.Afx.Services.ReportingServices
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void LogoffCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
