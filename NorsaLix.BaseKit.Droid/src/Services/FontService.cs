/*
 * Loads font families from app assets and returns Android typefaces by asset path and style. Init
 * must run before any lookup. For each asset path, it derives Bold, BoldItalic and Italic variants
 * by replacing "Regular" in the path, leaves a variant null when it fails to load, and stores the
 * set in a static dictionary keyed by that path. GetTypeface then picks the variant that matches
 * the requested attributes and falls back to Regular.
 */
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class AndroidFontService
    {
        private static Dictionary<string, AndroidTypeFace> Mapping { get; set; }

        /// <summary>
        /// Each call replaces the whole mapping, and only the values of the given dictionary are
        /// used. For example, "OpenSans-Regular.ttf" yields "OpenSans-Bold.ttf",
        /// "OpenSans-BoldItalic.ttf" and "OpenSans-Italic.ttf".
        /// </summary>
        public static void Init(AssetManager assetManager, Dictionary<string, string> mapping)
        {
            Mapping = new Dictionary<string, AndroidTypeFace>();
            foreach (var data in mapping)
            {
                var typeString = new AndroidTypeFace();
                try
                {
                    typeString.Bold = Typeface.CreateFromAsset(assetManager, data.Value.Replace("Regular", "Bold"));
                }
                catch (System.Exception ex)
                {
                    typeString.BoldItalic = null;
                }
                try
                {
                    typeString.BoldItalic = Typeface.CreateFromAsset(assetManager, data.Value.Replace("Regular", "BoldItalic"));
                }
                catch (System.Exception ex)
                {
                    typeString.BoldItalic = null;
                }
                try
                {
                    typeString.Italic = Typeface.CreateFromAsset(assetManager, data.Value.Replace("Regular", "Italic"));
                }
                catch (System.Exception ex)
                {
                    typeString.Italic = null;
                }
                // The regular face is not wrapped in try/catch, so a missing regular asset throws
                // out of Init and stops the loop.
                typeString.Regular = Typeface.CreateFromAsset(assetManager, data.Value);
              
                Mapping[data.Value] = typeString;
            }
            
        }

        /// <summary>
        /// A key that was not registered in Init throws KeyNotFoundException.
        /// </summary>
        public static Typeface GetTypeface(string key)
        {
            return Mapping[key].Regular;
        }

        public static Typeface GetTypeface(string key, FontAttributes fontAttrs)
        {
            Typeface typeFace = null;
            if (string.IsNullOrEmpty(key))
            {
                // An empty key falls back to this asset, which must have been registered in Init,
                // or the lookups below throw.
                key = "OpenSans-Regular.ttf";
            }
            if (fontAttrs.HasFlag(FontAttributes.Bold) && fontAttrs.HasFlag(FontAttributes.Italic))
            {
                typeFace = Mapping[key].BoldItalic;
            }
            else if (fontAttrs.HasFlag(FontAttributes.Bold))
            {
                typeFace = Mapping[key].Bold;
            }
            else if (fontAttrs.HasFlag(FontAttributes.Italic))
            {
                typeFace = Mapping[key].Italic;
            }

            // Variants that failed to load in Init are null and fall back to the regular face;
            // FontAttributes.None also ends up here.
            return typeFace == null ? Mapping[key].Regular : typeFace;
        }

       
    }

    public class AndroidTypeFace
    {
        public Typeface Bold { get; set; }

        public Typeface BoldItalic { get; set; }

        public Typeface Italic { get; set; }

        public Typeface Regular { get; set; }
    }
}
