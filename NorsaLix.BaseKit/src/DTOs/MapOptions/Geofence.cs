/*
 * Plain model of a selectable geofence with an id, display text and a selection flag that starts
 * false.
 */
namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    public class Geofence
    {
        #region Public Properties

        public string Text { get; set; }
        public string Id { get; set; }
        public bool IsSelected { get; set; }

        #endregion

        #region Public Constructors

        public Geofence()
        {
        }

        /// <summary>
        /// The id comes first and the text second; swapping the arguments stores each value in the
        /// other property.
        /// </summary>
        public Geofence(string id, string text)
        {
            Id = id;
            Text = text;
        }

        #endregion
    }
}
