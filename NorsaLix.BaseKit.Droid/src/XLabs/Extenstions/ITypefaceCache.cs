using NorsaLix.BaseKit.Interfaces;
using Android.Graphics;

namespace XLabs.Extenstions {
	/// <summary>
	/// A Wrapper class to resolve Typefaces from a generic type to call methods 
	/// on the native font data.
	/// </summary>
	public interface ITypefaceCache {
		/// <summary>
		/// Stores given Typeface under a specific key in the Cache.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="typeface">Typeface.</param>
		void StoreTypeface(string key, Typeface typeface);

		/// <summary>
		/// Removes Typeface by key.
		/// </summary>
		/// <param name="key">Key.</param>
		void RemoveTypeface(string key);

		/// <summary>
		/// Returns the Typeface for the given FontFamily.
		/// </summary>
		/// <returns>The typeface.</returns>
		/// <param name="key">Key.</param>
		Typeface RetrieveTypeface(string key);
	}
}
