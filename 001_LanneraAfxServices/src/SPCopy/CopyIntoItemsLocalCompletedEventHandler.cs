using System.CodeDom.Compiler;

namespace Lannera.Afx.Services.SPCopy
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CopyIntoItemsLocalCompletedEventHandler(object sender, CopyIntoItemsLocalCompletedEventArgs e);
}
