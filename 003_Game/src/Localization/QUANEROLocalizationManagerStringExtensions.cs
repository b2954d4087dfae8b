/*
 * Extension methods on string that treat the string as a localization key and forward it to the
 * manager held by the QUANEROLocalizationGlobal singleton. Each call reads Manager, so a manager
 * must be assigned on that singleton before any of them run.
 */
using UnityEngine;

namespace Localization {
	public static class QUANEROLocalizationManagerStringExtensions
	{
		/// <summary>
		/// The argument order flips here: the manager takes the configuration name first and the
		/// key second.
		/// </summary>
		public static bool Localize_TryGet<TSourceType>(this string key, string configurationName, out TSourceType result)
		{
			return QUANEROLocalizationGlobal.Manager.tryGet<TSourceType>(configurationName, key, out result);
		}

		public static bool Localize_TryGet(this string key, string configurationName, out string result)
		{
			return QUANEROLocalizationGlobal.Manager.tryGet(configurationName, key, out result);
		}

		/// <summary>
		/// The source is likewise passed before the key, here and in the other WithSource variants.
		/// </summary>
		public static string Localize_GetWithSource<TSourceType>(this string key, string source)
		{
			return QUANEROLocalizationGlobal.Manager.getWithSource<TSourceType>(source, key);
		}

		public static string Localize_GetWithSource(this string key, string source)
		{
			return QUANEROLocalizationGlobal.Manager.getWithSource(source, key);
		}

		/// <summary>
		/// The localizers call this with the asset type; the untyped overload below serves strings.
		/// </summary>
		public static TSourceType Localize_Get<TSourceType>(this string key)
		{
			return QUANEROLocalizationGlobal.Manager.get<TSourceType>(key);
		}

		public static string Localize_Get(this string key)
		{
			return QUANEROLocalizationGlobal.Manager.get(key);
		}

		public static bool Localize_HasWithSource<TSourceType>(this string key, string source)
		{
			return QUANEROLocalizationGlobal.Manager.hasWithSource<TSourceType>(source, key);
		}

		public static bool Localize_Has<TSourceType>(this string key)
		{
			return QUANEROLocalizationGlobal.Manager.has<TSourceType>(key);
		}

		public static bool Localize_Has(this string key)
		{
			return QUANEROLocalizationGlobal.Manager.has(key);
		}
	}
}
