/*
 * Lookup entity pairing a byte message type ID with its description.
 */
namespace Lannera.Afx.Services.Correspondence.Entities
{
    public class MessageType
    {
        public byte MessageTypeID { get; set; }
        public string Description { get; set; }
    }
}
