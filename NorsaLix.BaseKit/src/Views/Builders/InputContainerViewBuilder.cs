/*
 * Picks the input view matching the container's data type name and passes the container to it;
 * unsupported type names and a missing data type both produce a label with a localized
 * not-supported message instead.
 */
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views.Builders
{
	internal class InputContainerViewBuilder : ViewBuilder<InputContainer>
	{
		/// <summary>
		/// Resolved via the XLabs resolver on first access and cached in a static field shared by
		/// all instances.
		/// </summary>
		private static ILocaService loca;
		public static ILocaService Loca
		{
			get
			{
				if (loca == null)
				{
					loca = Resolver.Resolve<ILocaService>();
				}
				return loca;
			}
		}

		public InputContainerViewBuilder(InputContainer container) : base(container)
		{
		}

		public override View Build()
		{
			if (Container.DataType != null)
			{
				switch (Container.DataType.TypeName)
				{
					case InputDataType.InputDataTypeName.Location:
						return new InputTextLocationView(Container);
					case InputDataType.InputDataTypeName.DeviceName:
						return new InputTextDeviceView(Container);
					case InputDataType.InputDataTypeName.Text:
						return new InputTextView(Container);
					case InputDataType.InputDataTypeName.Number:
						return new InputNumberView(Container);
					case InputDataType.InputDataTypeName.Date:
						return new InputDateView(Container);
					case InputDataType.InputDataTypeName.Time:
						return new InputTimeView(Container);
                    case InputDataType.InputDataTypeName.TextArea:
                        return new InputTextAreaView(Container);
                    case InputDataType.InputDataTypeName.Rating:
                        return new InputRatingView(Container);
                    // Any type name without a case here shows the localized message followed by
                    // the type name.
                    default:
                        return new Label
                        {
                            Text = Language.Language.Instance.GetText("INPUT_CONTAINER_DATA_TYPE_NOT_SUPPORTED") + Container.DataType.TypeName.ToString()
                        };
				}
			}
			else
			{
				// With no data type the null-conditional yields null, which string concatenation
				// treats as empty, so only the message is shown.
				return new Label
				{
					Text = Language.Language.Instance.GetText("INPUT_CONTAINER_DATA_TYPE_NOT_SUPPORTED") + Container.DataType?.ToString()
				};
			}
		}
	}
}
