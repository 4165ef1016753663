using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Lannera.Afx.Services.SPLists
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void DeleteAttachmentCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
