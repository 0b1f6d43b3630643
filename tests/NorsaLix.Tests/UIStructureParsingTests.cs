using System.Linq;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Views.Builders;
using Xunit;

namespace NorsaLix.Tests
{
    public class UIStructureParsingTests
    {
        [Fact]
        public void ContainerTypesBecomeTheirRegisteredClassesAndUnknownOnesInvalid()
        {
            ComponentRegistrationOffice.InitializeTheOffice();
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new JsonStringToContainerTypeConverter());
            const string json = @"{""type"":""container"",""id"":""home"",""containers"":[
                {""type"":""Text"",""id"":""t1"",""text"":""Hello"",""size"":{""x-absolute"":120,""y-absolute"":40,""is-using-absolute-values"":true}},
                {""type"":""form"",""id"":""f1"",""containers"":[
                    {""type"":""input"",""id"":""in1"",""key"":""driver""},
                    {""type"":""button"",""id"":""b1"",""link"":""home""}]},
                {""type"":""no-such-type"",""id"":""x1""},
                {""id"":""x2""}]}";

            var root = JsonConvert.DeserializeObject<ViewContainer>(json, settings);

            Assert.IsType<BaseContainer>(root);
            Assert.Collection(root.Children,
                text => Assert.IsType<TextContainer>(text),
                form => Assert.Equal(new[] { typeof(InputContainer), typeof(ButtonContainer) }, Assert.IsType<FormContainer>(form).Children.Select(c => c.GetType())),
                unknown => Assert.Equal("invalid", Assert.IsType<InvalidContainer>(unknown).ContainerType),
                untyped => Assert.Equal("invalid", Assert.IsType<InvalidContainer>(untyped).ContainerType));

            // A size in absolute values stays absolute, on a container as on a submit button.
            var submit = JsonConvert.DeserializeObject<SubmitAttribute>(@"{""size"":{""x-absolute"":120,""y-absolute"":40,""is-using-absolute-values"":true}}");
            foreach (var size in new[] { root.Children[0].Size, submit.Size })
            {
                Assert.Equal((120.0, 40.0), (size.Width, size.Height));
                Assert.True(size.isUsingAbsoluteValues);
            }
        }
    }
}
