/*
 * Holds one flow-layout measurement: the height the items need, the height actually shown after
 * capping, and whether vertical or horizontal scrolling is needed. IntMath.MeasureFlow creates it,
 * and callers read the heights or RequiresScroll, or deconstruct it into its four values.
 * Equality, hashing and the text form all cover the same four fields in the same order.
 */
using App.Resources;
using System;
using System.Text;
namespace App.Controls {
	internal readonly struct FlowMeasurement : IEquatable<FlowMeasurement> {
		private readonly int _requiredHeight;
		private readonly int _visibleHeight;
		private readonly bool _requiresVerticalScroll;
		private readonly bool _requiresHorizontalScroll;
		/// <summary>
		/// Stores the values as given without checking them; the init accessors let a
		/// with-expression replace single values and keep the rest.
		/// </summary>
		public FlowMeasurement(int requiredHeight, int visibleHeight, bool requiresVerticalScroll, bool requiresHorizontalScroll) {
			_requiredHeight = requiredHeight;
			_visibleHeight = visibleHeight;
			_requiresVerticalScroll = requiresVerticalScroll;
			_requiresHorizontalScroll = requiresHorizontalScroll;
		}
		public int RequiredHeight {
			get => _requiredHeight;
			init => _requiredHeight = value;
		}
		public int VisibleHeight {
			get => _visibleHeight;
			init => _visibleHeight = value;
		}
		public bool RequiresVerticalScroll {
			get => _requiresVerticalScroll;
			init => _requiresVerticalScroll = value;
		}
		public bool RequiresHorizontalScroll {
			get => _requiresHorizontalScroll;
			init => _requiresHorizontalScroll = value;
		}
		/// <summary>
		/// True when either axis overflows, so a caller needs one check to decide whether any
		/// scrolling is required.
		/// </summary>
		internal bool RequiresScroll => RequiresVerticalScroll || RequiresHorizontalScroll;
		/// <summary>
		/// PrintMembers always returns true, so a space always comes before the closing brace after
		/// the two looked-up prefix strings.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			builder.Append(EncryptedStrings.Lookup(417));
			builder.Append(EncryptedStrings.Lookup(63));
			if (PrintMembers(builder)) builder.Append(' ');
			builder.Append('}');
			return builder.ToString();
		}
		private bool PrintMembers(StringBuilder builder) {
			// Each value follows its own looked-up label string; the two flags print as True or
			// False.
			builder.Append(EncryptedStrings.Lookup(418)); builder.Append(RequiredHeight.ToString()); builder.Append(EncryptedStrings.Lookup(419)); builder.Append(VisibleHeight.ToString()); builder.Append(EncryptedStrings.Lookup(420)); builder.Append(RequiresVerticalScroll.ToString()); builder.Append(EncryptedStrings.Lookup(421)); builder.Append(RequiresHorizontalScroll.ToString());
			return true;
		}
		public static bool operator != (FlowMeasurement left, FlowMeasurement right) {
			// Defined as the negation of ==, so the two operators can never disagree.
			return left == right == false;
		}
		public static bool operator ==(FlowMeasurement left, FlowMeasurement right) {
			return left.Equals(right);
		}
		public override int GetHashCode() {
			// Folds the four fields in declaration order by multiplying the running value by
			// -1521134295 and adding the next field's hash, so equal measurements always give
			// equal hashes.
			return ((((((global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_requiredHeight) * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_visibleHeight)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_requiresVerticalScroll)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_requiresHorizontalScroll));
		}
		public override bool Equals(object obj) {
			// Returns false for null and for any object that is not a FlowMeasurement, then defers
			// to the typed comparison.
			return obj is FlowMeasurement && Equals((FlowMeasurement) obj);
		}
		public bool Equals(FlowMeasurement other) {
			return global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_requiredHeight, other._requiredHeight)
				&& global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_visibleHeight, other._visibleHeight)
				&& global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_requiresVerticalScroll, other._requiresVerticalScroll)
				&& global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_requiresHorizontalScroll, other._requiresHorizontalScroll);
		}
		public void Deconstruct(out int requiredHeight, out int visibleHeight, out bool requiresVerticalScroll, out bool requiresHorizontalScroll) {
			requiredHeight = RequiredHeight;
			visibleHeight = VisibleHeight;
			requiresVerticalScroll = RequiresVerticalScroll;
			requiresHorizontalScroll = RequiresHorizontalScroll;
		}
	}
}
