/*
 * Json.NET base model for view containers, with a type string that defaults to
 * Constants.ContainerTypeName and a generic lookup by type.
 */
using System;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ViewContainer
    {
        #region Public Properties

        [JsonProperty("type")]
        public virtual string ContainerType { get; set; } = Constants.ContainerTypeName;

        #endregion

        #region Public Methods

        public T GetByType<T>()
        {
            // Type.ToString gives the full type name, namespace included, and that is what the
            // switch compares with Constants.ImageContainerType.
            var type = typeof(T).ToString();
            // A new T is built before the switch for the default branch, so T needs a public
            // parameterless constructor or Activator throws.
            var newObj = (T)Activator.CreateInstance(typeof(T));
            switch (type)
            {
                case Constants.ImageContainerType:
                    // This yields the current instance when it is an ImageContainer, and null
                    // otherwise.
                    var image = this as ImageContainer;
                    return (T)Convert.ChangeType(image, typeof(T));

                default:
                    return newObj;
            }
        }

        #endregion
    }
}
