/*
 * Json.NET converter that picks a ViewContainer subclass by a JSON object's "type" through
 * ContainerFactory.Instance, then fills it from the same JSON. An unmapped type, or any exception
 * during creation, gives an InvalidContainer marked "invalid" that keeps the unsupported name.
 * ReadJson uses the two-argument Create, because the inherited Create and AddContainer throw
 * NotImplementedException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Views.Builders;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public class JsonStringToContainerTypeConverter : CustomCreationConverter<ViewContainer>, IContainerViewCreation
    {
        public void AddContainer<Container>(ContainerType container) where Container : ViewContainer
        {
            throw new NotImplementedException();
        }

        public override ViewContainer Create(Type objectType)
        {
            throw new NotImplementedException();
        }


        public ViewContainer Create(Type objectType, JObject jObject)
        {
            // A missing "type" leaves s null, which ends in an InvalidContainer.
            string s = (string)jObject.Property("type");

            // The lowered name is both the lookup key and the stored ContainerType, so "Grid" in
            // JSON is looked up and recorded as "grid".
            s = s?.ToLower();
            string invalidType = s;

            try
            {
                if (ContainerFactory.Instance.ContainerMappings.ContainsKey(s))
                {
                    var t = ContainerFactory.Instance.ContainerMappings[s];
                    var container = ContainerFactory.Instance.Create(s);
                    container.ContainerType = s;
                    return container;
                }
                else
                {
                    return new InvalidContainer { UnsupportedContainerType = invalidType, ContainerType = "invalid" };
                }
            }
            catch (Exception)
            {
            }
            return new InvalidContainer { UnsupportedContainerType = invalidType, ContainerType = "invalid" };
        }


        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            ViewContainer target = null;
            target = Create(objectType, jObject);

            // JObject.Load has already consumed the reader, so a fresh reader over the loaded
            // object feeds Populate.
            serializer.Populate(jObject.CreateReader(), target);
            // A container whose ContainerType reads "invalid" after population, without being an
            // InvalidContainer, is replaced by one tagged "InvalidJSON".
            if ((target == null || (target.ContainerType == "invalid" && !(target is InvalidContainer))))
            {
                target = new InvalidContainer
                {
                    UnsupportedContainerType = "InvalidJSON",
                    ContainerType = "invalid"
                };
            }

            return target;
        }
    }
}
