/*
 * Plain model pairing an event id with its display text.
 */
namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    public class EventDto
    {
        public string Text { get; set; }
        public string Id { get; set; }
    }
}
