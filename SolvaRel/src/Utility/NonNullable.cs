/*
 * Runs the Throw.ArgumentNull.IsNull check on the value before assigning it to the referenced
 * field.
 */
#region Using Directives

using System;

#endregion

namespace SolvaRel.Utility {
	public static class NonNullable {
		public static void Set<T>(ref T field, T value, String paramName = "value", String message = "") where T : class {
			Throw.ArgumentNull.IsNull(value, paramName, message);
			field = value;
		}
	}
}
