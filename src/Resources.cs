/*
 * Provides localized string lookups that pass LocalizedStrings's own type, an id and a string s to
 * the shared StringManager.
 */
using System.Resources;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
	public class Resources {
	}

	internal abstract class LocalizedStrings:TELTATRO.CoreKit.StringManager {
		public static string Get(int id, string s) {
			return TELTATRO.CoreKit.StringManager.Get(typeof (LocalizedStrings), id, s);
		}
		/// <summary>
		/// This overload also passes the given language list langs to the lookup.
		/// </summary>
		public static string Get(
			TELTATRO.CoreKit.StringList langs, int id, string s
		) {
			return TELTATRO.CoreKit.StringManager.Get(
				langs, typeof (LocalizedStrings), id, s
			);
		}
		public static string GetSL(int id, string s) {
			return TELTATRO.CoreKit.StringManager.GetSL(
				typeof (LocalizedStrings), id, s
			);
		}
	}
}
