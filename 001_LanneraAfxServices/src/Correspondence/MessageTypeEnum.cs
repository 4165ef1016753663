/*
 * Message channels, email and SMS, explicitly numbered from one.
 */
namespace Lannera.Afx.Services.Correspondence
{
    public enum MessageTypeEnum
    {
        Email = 1,
        Sms = 2
    }
}
