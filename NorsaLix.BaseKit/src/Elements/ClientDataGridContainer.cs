using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Data grid
    /// </summary>
    public class ClientDataGridContainer : ContainerDataAware
    {
        /// <summary>
        /// The index of the column that has the label text
        /// </summary>
        [JsonProperty("column-index")]
        public int ColumnIndex { get; set; }
        /// <summary>
        /// default container size
        /// </summary>
        public override Size DefaultSize
        {
            // Computed on every read from DefaultSizes.Grid. Grid containers therefore start from
            // the grid default, not the general container default that ComponentContainer reports.
            get => DefaultSizes.Grid;
        }
        /// <summary>
        /// SearchBox Configuration Items
        /// </summary>
        [JsonProperty("search-box")]
        public SearchBox SearchBox { get; set; }
        /// <summary>
        /// Border color
        /// </summary>
        [JsonProperty("border-color")]
        public string BorderColor { get; set; }
        /// <summary>
        /// Title of 1 column
        /// </summary>
        [JsonProperty("col1-label")]
        public string Col1Label { get; set; }
        /// <summary>
        /// Title of 2 columns
        /// </summary>
        [JsonProperty("col2-label")]
        public string Col2Label { get; set; }
        /// <summary>
        /// Whether to transpose the data
        /// </summary>
        [JsonProperty("transpose")]
        public bool IsTransposed { get; set; }
        /// <summary>
        /// Whether to allow resizing columns
        /// </summary>
        [JsonProperty("allow-resizing-column")]
        public bool AllowResizingColumn { get; set; }
        /// <summary>
        /// Configuration of interaction behavior
        /// </summary>
        [JsonProperty("interaction-behavior")]
        public InteractionBehaviorSpec InteractionBehavior { get; set; }
        /// <summary>
        /// Configuration of selection behavior
        /// </summary>
        [JsonProperty("selection-behavior")]
        public SelectionBehaviorSpec SelectionBehavior { get; set; } = new SelectionBehaviorSpec();
        /// <summary>
        /// Template configuration
        /// </summary>
        [JsonProperty("template-settings")]
        public TemplateSettingsInfo TemplateSettings { get; set; } = new TemplateSettingsInfo();
        /// <summary>
        /// Allowed editing for column fields
        /// </summary>
        [JsonProperty("field-spec")]
        public Dictionary<string, FieldSpec> FieldSpecs { get; set; } = new Dictionary<string, FieldSpec>();

        /// <summary>
        /// Configuration of interaction behavior
        /// </summary>
        public class InteractionBehaviorSpec
        {
            /// <summary>
            /// Specification of behavior for restore operation
            /// </summary>
            [JsonProperty("restore")]
            public RestoreSpec Restore { get; set; }
            /// <summary>
            /// Specification of behavior for clone operation
            /// </summary>
            [JsonProperty("clone")]
            public CloneSpec Clone { get; set; }
            /// <summary>
            /// Specification of behavior for deletion operation
            /// </summary>
            [JsonProperty("delete")]
            public DeleteSpec Delete { get; set; }
            /// <summary>
            /// Specification of behavior for renaming operation
            /// </summary>
            [JsonProperty("rename")]
            public RenameSpec Rename { get; set; }
            /// <summary>
            /// Specification of behavior for add operation
            /// </summary>
            [JsonProperty("add")]
            public AddSpec AddNew { get; set; }

            /// <summary>
            /// Specification of behavior for add operation
            /// </summary>
            public class AddSpec
            {
                /// <summary>
                /// add button text
                /// </summary>
                [JsonProperty("add-button-text")]
                public string AddButtonText { get; set; }
                /// <summary>
                /// Interpret
                /// </summary>
                [JsonProperty("add-explanation-text")]
                public string AddExplanationText { get; set; }
                /// <summary>
                ///Input box prompt text
                /// </summary>
                [JsonProperty("add-placeholder-text")]
                public string AddPlaceholderText { get; set; }
            }

            /// <summary>
            /// Specification of behavior for clone operation
            /// </summary>
            public class CloneSpec
            {
                /// <summary>
                /// Clone button text
                /// </summary>
                [JsonProperty("clone-button-text")]
                public string CloneButtonText { get; set; }
                /// <summary>
                /// Clone interpretation
                /// </summary>
                [JsonProperty("clone-explanation-text")]
                public string CloneExplanationText { get; set; }
                /// <summary>
                ///Input box prompt text
                /// </summary>
                [JsonProperty("clone-placeholder-text")]
                public string ClonePlaceholderText { get; set; }
            }

            /// <summary>
            /// Specification of behavior for renaming operation
            /// </summary>
            public class RenameSpec
            {
                /// <summary>
                /// Rename button text
                /// </summary>
                [JsonProperty("rename-button-text")]
                public string RenameButtonText { get; set; }

                /// <summary>
                /// Rename interpret
                /// </summary>
                [JsonProperty("rename-explanation-text")]
                public string RenameExplanationText { get; set; }
                /// <summary>
                ///Input box prompt text
                /// </summary>
                [JsonProperty("rename-placeholder-text")]
                public string RenamePlaceholderText { get; set; }
            }

            /// <summary>
            /// Specification of behavior for restore operation
            /// </summary>
            public class RestoreSpec
            {
                /// <summary>
                /// Restore confirmation text
                /// </summary>
                [JsonProperty("restore-question")]
                public string RestoreQuestion { get; set; }
                /// <summary>
                /// Restore button text
                /// </summary>
                [JsonProperty("restore-button-text")]
                public string RestoreButtonText { get; set; }
            }

            /// <summary>
            /// Specification of behavior for deletion operation
            /// </summary>
            public class DeleteSpec
            {
                /// <summary>
                /// Delete button text
                /// </summary>
                [JsonProperty("delete-button-text")]
                public string DeleteButtonText { get; set; }
                /// <summary>
                /// Delete confirmation text
                /// </summary>
                [JsonProperty("delete-confirm-question")]
                public string DeleteConfirmQuestion { get; set; }
            }
        }

        /// <summary>
        /// Configuration of selection behavior
        /// </summary>
        public class SelectionBehaviorSpec
        {
            /// <summary>
            /// filter column
            /// </summary>
            [JsonProperty("filter-column")]
            public string FilterColumn { get; set; } = "0";
            /// <summary>
            /// Selection mode
            /// </summary>
            [JsonProperty("selection-mode")]
            public SelectionEnum SelectionMode { get; set; } = SelectionEnum.CHECKBOX;

            /// <summary>
            /// Selection mode
            /// </summary>
            public enum SelectionEnum
            {
                /// <summary>
                /// NONE
                /// </summary>
                NONE,
                /// <summary>
                /// CHECKBOX
                /// </summary>
                CHECKBOX,
                /// <summary>
                /// DROPDOWN
                /// </summary>
                DROPDOWN
            }
        }

        /// <summary>
        /// Template configuration
        /// </summary>
        public class TemplateSettingsInfo
        {
            /// <summary>
            /// templte id
            /// </summary>
            [JsonProperty("template-id")]
            public int TemplateId { get; set; }
            /// <summary>
            /// Instance Name
            /// </summary>
            [JsonProperty("instance-name")]
            public string InstanceName { get; set; }
            /// <summary>
            /// Template data interface address
            /// </summary>
            [JsonProperty("template-url")]
            public string TemplateUrl { get; set; }
            /// <summary>
            /// Add data row interface address
            /// </summary>
            [JsonProperty("add-row-url")]
            public string AddRowUrl { get; set; }
            /// <summary>
            /// Grid update URL template
            /// </summary>
            [JsonProperty("callback-url-template")]
            public string CallbackUrlTemplate { get; set; } = $"m_clientdata/api/v2/relations/{InstanceKeyStoreName}/data/?limit=1000";
            /// <summary>
            /// Instance creation mode
            /// </summary>
            [JsonProperty("create-instance")]
            public InstanceCreationEnum InstanceCreationMode { get; set; } = InstanceCreationEnum.ALWAYS;

            /// <summary>
            /// Instance creation mode
            /// </summary>
            public enum InstanceCreationEnum
            {
                /// <summary>
                /// NO
                /// </summary>
                NEVER,
                /// <summary>
                /// YES
                /// </summary>
                ALWAYS
            }

            /// <summary>
            /// Instance store name
            /// </summary>
            [JsonIgnore]
            public static readonly string InstanceKeyStoreName = "instance-id";
        }

        /// <summary>
        /// Column field information
        /// </summary>
        public class FieldSpec
        {
            /// <summary>
            /// The default value for the column is empty when creating a new one
            /// </summary>
            public static readonly string DEFALT_UNIQUE = "unique()";
            /// <summary>
            /// The label of the column
            /// </summary>
            [JsonProperty("label")]
            public string ColumnLabel { get; set; }
            /// <summary>
            /// Unit
            /// </summary>
            [JsonProperty("unit")]
            public string UnitLabel { get; set; }
            /// <summary>
            /// Whether the column is editable
            /// </summary>
            [JsonProperty("is-editable")]
            public bool IsEditable { get; set; }
            /// <summary>
            /// Starts at int.MinValue, so a field whose JSON omits "min" or sets it to null has no
            /// lower bound in effect.
            /// </summary>
            int _min = int.MinValue;
            /// <summary>
            /// If it is of type NUMBER, the minimum value of the value
            /// </summary>
            [JsonProperty("min")]
            public int? Min
            {
                // Always returns a number, never null, so Min.HasValue is always true and an
                // unconfigured bound reads as int.MinValue. Serializing writes "min": -2147483648
                // when no minimum was given.
                get
                {
                    return _min;
                }
                // The setter takes int? so that a JSON null deserializes without a conversion
                // error; Newtonsoft.Json rejects null for a plain int property.
                set
                {
                    // A JSON null is ignored instead of clearing the bound, so the earlier value,
                    // or int.MinValue, stays in place.
                    if (value.HasValue)
                    {
                        // Any int is stored as given, with no comparison to Max; the two bounds
                        // are set independently.
                        _min = value.Value;
                    }
                }
            }
            /// <summary>
            /// Starts at int.MaxValue, so an absent or null "max" leaves the field unbounded above.
            /// </summary>
            int _max = int.MaxValue;
            /// <summary>
            /// If it is of type NUMBER, the maximum value of the value
            /// </summary>
            [JsonProperty("max")]
            public int? Max
            {
                // Like Min, this never returns null; an unset maximum serializes as "max":
                // 2147483647.
                get
                {
                    return _max;
                }
                set
                {
                    // Null is ignored here too, so once a maximum is set, assigning int.MaxValue
                    // is the only way to make it unbounded again.
                    if (value.HasValue)
                    {
                        _max = value.Value;
                    }
                }
            }
            /// <summary>
            /// If it is of type NUMBER, specify a field name (after the template instance name is replaced with the actual value)
            /// The minimum value of the content of the body is used as the minimum value
            /// </summary>
            [JsonProperty("ref-min")]
            public string RefMin { get; set; }
            /// <summary>
            /// If it is of type NUMBER, specify a field name (after the template instance name is replaced with the actual value)
            /// The maximum value of the content of the body is used as the maximum value
            /// </summary>
            [JsonProperty("ref-max")]
            public string RefMax { get; set; }
            /// <summary>
            /// Field name whose content is used as the maximum text length
            /// </summary>
            [JsonProperty("ref-max-char")]
            public string RefMaxChar { get; set; }
            /// <summary>
            /// If it is of the BOOL type, specify the default Boolean value
            /// </summary>
            [JsonProperty("valid-bool")]
            public bool? ValidBool { get; set; }
            /// <summary>
            /// Field name whose content is used as the Boolean value
            /// </summary>
            [JsonProperty("ref-valid-bool")]
            public string RefValidBool { get; set; }
            /// <summary>
            /// The default value actually used will be modified by the template to manually input the default value
            /// </summary>
            [JsonProperty("default")]
            public string Default { get; set; }
            /// <summary>
            /// If it is of TEXT type, it is the maximum length of the text (if it is not limited, -1 is entered)
            /// </summary>
            [JsonProperty("max-char")]
            public int MaxChar { get; set; } = 100;
            /// <summary>
            /// The type of the column
            /// </summary>
            [JsonProperty("type")]
            public FieldTypeEnum FieldType { get; set; } = FieldTypeEnum.TEXT;
            /// <summary>
            /// If it is of the LIST type, specify the drop-down box candidate list
            /// </summary>
            [JsonProperty("select-list")]
            public List<string> SelectionList { get; set; } = new List<string>();

            /// <summary>
            /// The type of the column
            /// </summary>
            public enum FieldTypeEnum
            {
                /// <summary>
                /// List type (i.e. dropdown box)
                /// </summary>
                LIST,
                /// <summary>
                /// Number type
                /// </summary>
                NUMBER,
                /// <summary>
                /// Text type
                /// </summary>
                TEXT,
                /// <summary>
                /// Boolean type
                /// </summary>
                BOOL
            }
        }
    }
}
