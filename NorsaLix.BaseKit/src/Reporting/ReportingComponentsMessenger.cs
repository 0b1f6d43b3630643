/*
 * Keeps, per selector id, the active reporting configuration and the renderers bound to that
 * selector, and pushes each new configuration to those renderers. SetConfig stores the config and
 * calls OnConfigChanged on every renderer currently bound under the same selector id. BindRenderer
 * and UnbindRenderer edit the per-selector renderer table, GetConfig reads the stored config, and
 * Clear empties both tables at once.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.Reporting.Configurations;

namespace NorsaLix.BaseKit.Reporting
{
    public class ReportingComponentsMessenger
    {
        /// <summary>
        /// Latest configuration per selector id; a later SetConfig for the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, BaseReportingConfiguration> SelectorIdToActiveConfigs { get; set; }
        /// <summary>
        /// Outer key is the selector id, inner key is the renderer's RendererId, so one renderer id
        /// appears at most once per selector.
        /// </summary>
        private Dictionary<string, Dictionary<string, IReportingRenderer>> SelectorIdToRendererMapping { get; set; }

        public ReportingComponentsMessenger()
        {
            SelectorIdToActiveConfigs = new Dictionary<string, BaseReportingConfiguration>();
            SelectorIdToRendererMapping = new Dictionary<string, Dictionary<string, IReportingRenderer>>();
        }

        /// <summary>
        /// The config is stored before any renderer is called, so a renderer that calls GetConfig
        /// from OnConfigChanged already sees the new value.
        /// </summary>
        public void SetConfig(string selectorId, BaseReportingConfiguration config)
        {
            //set active config
            SelectorIdToActiveConfigs[selectorId] = config;

            // The inner dictionary is enumerated during the callbacks, so a renderer must not bind
            // or unbind on this selector inside OnConfigChanged, or the enumeration throws.
            if (SelectorIdToRendererMapping.ContainsKey(selectorId))
            {
                //if there are any renderers bound for the selector -> inform them about the changed config
                foreach (var renderer in SelectorIdToRendererMapping[selectorId])
                {
                    renderer.Value.OnConfigChanged(config);
                }
            }
        }

        /// <summary>
        /// Returns null for a selector with no stored config, including after Clear.
        /// </summary>
        public BaseReportingConfiguration GetConfig(string selectorId)
        {
            if (SelectorIdToActiveConfigs.ContainsKey(selectorId))
            {
                return SelectorIdToActiveConfigs[selectorId];
            }

            //return default
            return null;
        }

        /// <summary>
        /// The first renderer bound under an id is kept and later ones with the same id are
        /// ignored. Binding does not call OnConfigChanged, so a renderer bound after SetConfig must
        /// read GetConfig itself.
        /// </summary>
        public void BindRenderer(string selectorId, IReportingRenderer renderer)
        {
            //if mapping for selector and given id already exist -> ignore
            if (SelectorIdToRendererMapping.ContainsKey(selectorId))
            {
                if (!SelectorIdToRendererMapping[selectorId].ContainsKey(renderer.RendererId)) //selector exists, but not the renderer id
                {
                    SelectorIdToRendererMapping[selectorId][renderer.RendererId] = renderer;
                    return;
                }
            }
            else //nothing exists for the selector id -> create dictonary and dictonary entry
            {
                SelectorIdToRendererMapping[selectorId] = new Dictionary<string, IReportingRenderer>() { { renderer.RendererId, renderer } };
            }
        }

        /// <summary>
        /// Unknown selector or renderer ids are ignored; removing the last renderer leaves an empty
        /// inner dictionary under the selector id.
        /// </summary>
        public void UnbindRenderer(string selectorId, string rendererId)
        {
            if (SelectorIdToRendererMapping.ContainsKey(selectorId) && SelectorIdToRendererMapping[selectorId].ContainsKey(rendererId))
            {
                SelectorIdToRendererMapping[selectorId].Remove(rendererId);
            }
        }

        /// <summary>
        /// Drops all configs and bindings without notifying any renderer.
        /// </summary>
        public void Clear()
        {
            SelectorIdToActiveConfigs.Clear();
            SelectorIdToRendererMapping.Clear();
        }
    }
}
