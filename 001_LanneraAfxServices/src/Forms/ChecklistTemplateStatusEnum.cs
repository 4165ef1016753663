/*
 * Lifecycle states of a checklist template, explicitly numbered from one.
 */
namespace Lannera.Afx.Services.Forms
{
    public enum ChecklistTemplateStatusEnum
    {
        Pending = 1,
        Active = 2,
        InActive = 3,
        Cancelled = 4
    }
}
