/*
 * Plain model for a selectable device: an id, display text and a selection flag that starts false.
 */
namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    public class BaseDeviceDto
    {
        public string Text { get; set; }
        public string Id { get; set; }
        public bool IsSelected { get; set; }

        public BaseDeviceDto()
        {
        }

        /// <summary>
        /// The constructor takes the id first and the text second, the opposite of the property
        /// order.
        /// </summary>
        public BaseDeviceDto(string id, string text)
        {
            Id = id;
            Text = text;
        }
    }
}
