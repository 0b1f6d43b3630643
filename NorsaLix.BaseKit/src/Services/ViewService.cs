/*
 * Shared instance holding per-view flags, keyed first by view id and then by property name.
 * LoadProperties merges incoming flags into it, and both getters fall back to true, so any id or
 * property never loaded counts as set.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services
{
    public class ViewService
    {
        /// <summary>
        /// Created lazily by Instance on first access.
        /// </summary>
        protected internal static ViewService _instance;
        Dictionary<string, Dictionary<string, bool>> _viewPropertyMapping;
        public const string ReadOnly = "read-only";
        public const string Visible = "visible";

        ViewService()
        {
            _viewPropertyMapping = new Dictionary<string, Dictionary<string, bool>>();
        }

        public static ViewService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ViewService();
                }
                return _instance;
            }
        }


        public void LoadProperties(Dictionary<string, Dictionary<string, bool>> viewProperties)
        {
            if (viewProperties != null)
            {
                foreach (var pair in viewProperties)
                {
                    // A new id gets a copy of its inner dictionary, so later changes to the
                    // caller's dictionary don't reach the stored flags.
                    if (!_viewPropertyMapping.ContainsKey(pair.Key))
                    {

                        var copy = new Dictionary<string, bool>();
                        foreach (var pair2 in pair.Value)
                        {
                            copy.Add(pair2.Key, pair2.Value);
                        }
                        _viewPropertyMapping.Add(pair.Key, copy);
                    }
                    else
                    {
                        // An existing id is merged: incoming properties overwrite matching ones
                        // and the rest stay. For example, stored {visible:false} plus
                        // {read-only:true} keeps both.
                        foreach (var pair2 in pair.Value)
                        {
                            _viewPropertyMapping[pair.Key][pair2.Key] = pair2.Value;
                        }
                    }
                }
            }
        }


        public bool GetVisibility(string id)
        {
            return !_viewPropertyMapping.ContainsKey(id) || !_viewPropertyMapping[id].ContainsKey(Visible) || _viewPropertyMapping[id][Visible];
        }

        /// <summary>
        /// Defaults to true, so a view with no read-only entry is treated as read-only.
        /// </summary>
        public bool GetReadOnly(string id)
        {
            return !_viewPropertyMapping.ContainsKey(id) || !_viewPropertyMapping[id].ContainsKey(ReadOnly) || _viewPropertyMapping[id][ReadOnly];
        }
    }
}
