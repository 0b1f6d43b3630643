/*
 * Base for typed input views that keeps form state in a key-value store under the container's
 * FormKey and, for JSON-backed containers, posts the current value as client data. GetInitialValue
 * and SaveToKeyValueStore are the load/save pair used by subclasses, and both do nothing with the
 * store when FormKey is blank. Subclasses supply the typed value, its string form, validation and
 * reset. The workflow view reaches these through IFormElement.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public abstract class AbstractInputView<T> : AbstractDataView<InputContainer, InputResponse<T>, ClientDataInputResponse<T>>, IFormElement
    {
        /// <summary>
        /// Resolved from the XLabs container on first access and cached in the backing field.
        /// </summary>
        protected IKeyValueStoreService KeyValueStoreService
        {
            get
            {
                if (keyValueStoreService == null)
                {
                    keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();
                }
                return keyValueStoreService;
            }
        }
        private IKeyValueStoreService keyValueStoreService;

        /// <summary>
        /// -1 and an empty column id mean no client data row or column is known yet.
        /// SpecialFormHandling reloads data first when either still holds this default.
        /// </summary>
        public long ClientDataRowId = -1;
        public string ClientDataColumnId = "";

        public AbstractInputView(InputContainer container) : base(container) { }

        public abstract T GetValue();
        public abstract string GetFormValue();
        public abstract void ResetFormValue();

        /// <summary>
        /// Only containers with the JSON backend type post anything. The request carries the
        /// container id, column id, row id and the current GetValue result.
        /// </summary>
        public virtual async Task SpecialFormHandling()
        {
            if (Container.BackendDataType == BackendDataType.JSON)
            {
                if (ClientDataRowId == -1 || string.IsNullOrEmpty(ClientDataColumnId))
                {
                    await ReloadDataAsync();
                }
                InputRequestClient<T> request = new InputRequestClient<T>()
                {
                    Id = Container.Id,
                    ColumnId = ClientDataColumnId,
                    RowId = ClientDataRowId,
                    Value = GetValue()
                };
                await PostClientData(request);
            }
        }

        public abstract Task<bool> IsInputValid();

        protected void SaveToKeyValueStore()
        {
            // Nothing is persisted when FormKey is blank.
            if (!string.IsNullOrWhiteSpace(Container.FormKey))
            {
                KeyValueStoreService.Save(Container.FormKey, GetFormValue());
            }
        }

        protected string GetInitialValue()
        {
            string initialValue = Container.DefaultValue;

            // A stored value takes precedence over the default, even an empty one, because only
            // null falls through to the default.
            if (!string.IsNullOrWhiteSpace(Container.FormKey))
            {
                string storedValue = KeyValueStoreService.Load(Container.FormKey);
                if (storedValue != null)
                {
                    initialValue = storedValue;
                }
                else if (!string.IsNullOrEmpty(initialValue) && initialValue.StartsWith(DefaultSettings.UrlDelimiter0) && initialValue.EndsWith(DefaultSettings.UrlDelimiter1))
                {
                    // When nothing is stored, a default enclosed in UrlDelimiter0 and
                    // UrlDelimiter1 is cleared to an empty string. Without a FormKey, such a
                    // default is returned unchanged.
                    initialValue = "";
                }
            }

            return initialValue;
        }

        public string GetFormKey()
        {
            return Container.FormKey;
        }

        public string GetValidationErrorMessage()
        {
            // Supplies the message the workflow view collects when IsInputValid returns false.
            return Container.Formcheck.Message;
        }

        protected string CurrentAppId
        {
            get
            {
                // Returns an id only when the current page is a ContentUIPage with a non-null
                // LandaRialication; in every other case it returns an empty string.
                if(BaseContentPage.Current is ContentUIPage contentPage)
                {
                    if(contentPage.LandaRialication != null)
                    {
                        return contentPage.LandaRialication.Id;
                    }
                }
                return "";
            }
        }
    }
}
