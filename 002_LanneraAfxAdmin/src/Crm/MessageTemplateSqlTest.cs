/*
 * One row of Pr_MessageTemplateSqlTester output, filled by matching column names onto these
 * properties.
 */
using System;

namespace Lannera.Afx.Admin.Crm
{
    public class MessageTemplateSqlTest
    {
        public Nullable<long> MessageTemplateSqlTesterID { get; set; }
        public string Recipients { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }

    }
}
