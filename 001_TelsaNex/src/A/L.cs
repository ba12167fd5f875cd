/*
 * The hidden-string look-ups L.A(n) and A.L.A(n). Their string table is missing, so nothing is
 * decoded: every look-up gives an empty string, no key comparison can match, and the licence check
 * stays in force.
 */
internal sealed class L {
	internal static string A(int index) {
		return string.Empty;
	}
}

namespace A {
	internal sealed class L {
		internal static string A(int index) {
			return string.Empty;
		}
	}
}
