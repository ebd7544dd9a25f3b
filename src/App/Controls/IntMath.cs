/*
 * Converts sizes between device pixels and 96-DPI logical units, and derives window and shell
 * layout from the logical screen size. GetWindowLayout and GetShellMetrics both convert the device
 * size first, then classify it as Compact, Standard or Expanded, and that density picks the
 * preferred size, sidebar width and spacing. MeasureFlow wraps item sizes into rows to find the
 * needed and visible height. The other helpers reject negative or out-of-range input with
 * ArgumentOutOfRangeException, and checked arithmetic makes overflow throw instead of wrapping.
 */
using App.Resources;
using System;
using System.Drawing;
namespace App.Controls {
	internal static class IntMath {
		internal const int LogicalDpi = 96;
		internal static readonly Size BaselineScreen = new Size(1920, 1080);
		internal static readonly Size DefaultWindowSize = new Size(1280, 820);
		internal static readonly Size MinimumWindowSize = new Size(960, 640);
		private static readonly Size MaximumWindowSize = new Size(1920, 1200);
		private const int CompactWidthThreshold = 1600;
		private const int CompactHeightThreshold = 900;
		private const int SpaciousWidthThreshold = 2400;
		private const int SpaciousHeightThreshold = 1350;
		private const double MaximumSpaciousScale = 1.5;
		/// <summary>
		/// Integer division truncates, then the count is clamped to 1..maximum; e.g. available 500,
		/// itemSize 120, maximum 3 gives 500/120 = 4, clamped to 3.
		/// </summary>
		internal static int FitCount(int available, int itemSize, int maximum) {
			if (available <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(422));
			if (itemSize <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(423));
			if (maximum <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(424));
			return Math.Clamp(available / itemSize, 1, maximum);
		}
		internal static WindowLayoutInfo GetWindowLayout(Size deviceSize, int dpi) {
			Size logical = ToLogicalSize(deviceSize, dpi);
			DensityMode density = GetDensity(logical);
			Size preferred = GetPreferredSize(logical, density);
			// The minimum window never exceeds the logical screen, so an 800x600 logical screen
			// gets an 800x600 minimum instead of 960x640.
			Size minimum = new Size(Math.Min(MinimumWindowSize.Width, logical.Width), Math.Min(MinimumWindowSize.Height, logical.Height));
			return new WindowLayoutInfo(logical, preferred, minimum, density, density == DensityMode.Compact);
		}
		internal static ShellLayoutMetrics GetShellMetrics(Size deviceSize, int dpi) {
			Size logical = ToLogicalSize(deviceSize, dpi);
			DensityMode density = GetDensity(logical);
			bool compact = density == DensityMode.Compact;
			bool expanded = density == DensityMode.Expanded;
			// Every non-compact layout shows the sidebar; a compact one shows it only when the
			// logical width is at least 1120.
			bool showSidebar = !compact || logical.Width >= 1120;
			// A hidden sidebar gets 0; compact gets 232 at widths of 1240 or more and 190 below
			// that; others get 320. E.g. 1366x768 logical is compact because its height is under
			// 900, and since 1366 >= 1240 the width is 232.
			int sidebarWidth = !showSidebar ? 0 : compact ? logical.Width >= 1240 ? 232 : 190 : 320;
			return new ShellLayoutMetrics(logical, density, sidebarWidth, 40, compact ? 22 : 27, 10f, compact ? 4 : 6, compact ? 6 : 10, showSidebar, !showSidebar, !compact || logical.Width >= 1200, true, true, !compact, compact ? 10 : expanded ? 22 : 18, compact ? 260 : expanded ? 132 : 180);
		}
		internal static Size ToLogicalSize(Size deviceSize, int dpi) {
			ValidateSize(deviceSize, EncryptedStrings.Lookup(425)); ValidateDpi(dpi);
			// The multiplication runs in long before dividing and truncates, e.g. 2880x1620 at 144
			// dpi gives 1920x1080; the checked cast throws if the result does not fit in an int.
			return checked(new Size((int) ((long) deviceSize.Width * LogicalDpi / dpi), (int) ((long) deviceSize.Height * LogicalDpi / dpi)));
		}
		internal static Size ToDeviceSize(Size logicalSize, int dpi) {
			ValidateSize(logicalSize, EncryptedStrings.Lookup(426)); ValidateDpi(dpi);
			// Scale rounds up while ToLogicalSize truncates, so a round trip can differ: 1001 at
			// 120 dpi becomes 1252, which converts back to 1001 only after truncating 1001.6.
			return new Size(Scale(logicalSize.Width, dpi), Scale(logicalSize.Height, dpi));
		}
		internal static int GetMinimumHeight(int contentHeight, int chromeHeight, int minimumLogicalHeight, int dpi) {
			if (contentHeight < 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(427), EncryptedStrings.Lookup(428));
			if (chromeHeight < 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(429), EncryptedStrings.Lookup(430));
			if (minimumLogicalHeight <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(379), EncryptedStrings.Lookup(431));
			ValidateDpi(dpi);
			int minimum = Scale(minimumLogicalHeight, dpi);
			int padding = Scale(10, dpi);
			int required = checked(contentHeight + chromeHeight + padding);
			// E.g. at 144 dpi a minimum of 400 scales to 600 and padding 10 to 15, so content 500
			// plus chrome 80 gives 595 and the result is 600.
			return Math.Max(minimum, required);
		}
		internal static bool ShouldCollapse(DensityMode density, int required, int available) {
			if (required < 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(432), EncryptedStrings.Lookup(433));
			if (available <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(422), EncryptedStrings.Lookup(434));
			// Compact density always collapses, but only after both arguments pass validation.
			if (density == DensityMode.Compact) return true;
			return required > available;
		}
		internal static int InnerExtent(int outer, int padding) {
			if (outer <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(435), EncryptedStrings.Lookup(436));
			// The padding must leave at least one unit: outer 100 with padding 50 throws, while
			// padding 49 leaves 2.
			if (padding < 0 || checked(padding * 2) >= outer) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(437), EncryptedStrings.Lookup(438));
			return checked(outer - padding * 2);
		}
		internal static int Sum(ReadOnlySpan<int> values, int start) {
			if (start < 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(439), EncryptedStrings.Lookup(440));
			// The total begins at start, so an empty span returns start unchanged.
			int total = start;
			foreach (int value in values) {
				if (value < 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(441), EncryptedStrings.Lookup(442));
				total = checked(total + value);
			}
			return total;
		}
		internal static int GetVisibleFlowHeight(int width, ReadOnlySpan<Size> items, int horizontalGap, int verticalGap, int horizontalPadding, int verticalPadding, int maximumHeight) {
			return MeasureFlow(width, items, horizontalGap, verticalGap, horizontalPadding, verticalPadding, maximumHeight).VisibleHeight;
		}
		internal static FlowMeasurement MeasureFlow(int width, ReadOnlySpan<Size> items, int horizontalGap, int verticalGap, int horizontalPadding, int verticalPadding, int maximumHeight) {
			if (width <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(443), EncryptedStrings.Lookup(434));
			if (horizontalGap < 0 || verticalGap < 0 || horizontalPadding < 0 || verticalPadding < 0 || maximumHeight <= 0) throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(444), EncryptedStrings.Lookup(445));
			// The usable width is kept at least 1 even when padding uses the whole width, in which
			// case every item counts as wider than the row.
			int available = Math.Max(1, width - checked(horizontalPadding * 2));
			// Top and bottom padding are counted up front, so a flow without visible items still
			// measures 2 * verticalPadding.
			int height = checked(verticalPadding * 2);
			int rowWidth = 0;
			int rowHeight = 0;
			int rowCount = 0;
			bool overflowsHorizontally = false;
			foreach (Size item in items) {
				ValidateSize(item, EncryptedStrings.Lookup(446));
				// Items with a zero dimension take no space and add no gap.
				if (item.Width == 0 || item.Height == 0) continue;
				// An item wider than the row sets the horizontal flag but is still placed, alone
				// in its own row.
				overflowsHorizontally |= item.Width > available;
				int nextWidth = rowWidth == 0 ? item.Width : checked(rowWidth + horizontalGap + item.Width);
				if (rowWidth != 0 && nextWidth > available) {
					// The first item of a row adds no gap; when the next item would exceed the
					// width, the finished row's height is added, with a vertical gap before every
					// row except the first. E.g. width 300, gap 10, widths 100, 150, 80: 100, then
					// 260, then 350 > 300 wraps, so 80 starts row two.
					height = checked(height + (rowCount == 0 ? 0 : verticalGap) + rowHeight); ++rowCount; rowWidth = item.Width; rowHeight = item.Height; continue;
				}
				rowWidth = nextWidth;
				rowHeight = Math.Max(rowHeight, item.Height);
			}
			// The last row is still open after the loop and is added here; rowHeight is 0 only
			// when no item had a size.
			if (rowHeight > 0) height = checked(height + (rowCount == 0 ? 0 : verticalGap) + rowHeight);
			// E.g. a required height of 420 with maximum 300 gives visible 300 and a vertical
			// scroll.
			return new FlowMeasurement(height, Math.Min(height, maximumHeight), height > maximumHeight, overflowsHorizontally);
		}
		private static Size GetPreferredSize(Size logical, DensityMode density) {
			int width = DefaultWindowSize.Width; int height = DefaultWindowSize.Height;
			if (density == DensityMode.Expanded) {
				// Scale is the smaller of the width and height ratios to 1920x1080, clamped to
				// 1..1.5, then capped by the largest window size; e.g. 2560x1440 gives 1.333 and
				// 1707x1093.
				double scale = Math.Clamp(Math.Min(logical.Width / (double) BaselineScreen.Width, logical.Height / (double) BaselineScreen.Height), 1d, MaximumSpaciousScale); width = Math.Min(MaximumWindowSize.Width, checked((int) Math.Round(width * scale, MidpointRounding.AwayFromZero))); height = Math.Min(MaximumWindowSize.Height, checked((int) Math.Round(height * scale, MidpointRounding.AwayFromZero)));
			}
			// The preferred size never exceeds the logical screen in either dimension.
			return new Size(Math.Min(width, logical.Width), Math.Min(height, logical.Height));
		}
		private static DensityMode GetDensity(Size logical) {
			// Either dimension below 1600x900 makes it compact, and both must reach 2400x1350 for
			// expanded, so 1600x900 is standard.
			if (logical.Width < CompactWidthThreshold || logical.Height < CompactHeightThreshold) return DensityMode.Compact;
			if (logical.Width >= SpaciousWidthThreshold && logical.Height >= SpaciousHeightThreshold) return DensityMode.Expanded;
			return DensityMode.Standard;
		}
		private static int Scale(int value, int dpi) {
			if (value == 0) return 0;
			// Integer division rounded up: 10 at 120 dpi is 12.5 and gives 13, while 10 at 144 dpi
			// is exactly 15.
			return checked((int) (((long) value * dpi + LogicalDpi - 1) / LogicalDpi));
		}
		private static void ValidateDpi(int dpi) {
			if (dpi > 0) return;
			throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(381), EncryptedStrings.Lookup(449));
		}
		private static void ValidateSize(Size size, string paramName) {
			// Zero dimensions pass; only negative ones throw.
			if (size.Width < 0 || size.Height < 0) throw new ArgumentOutOfRangeException(paramName, EncryptedStrings.Lookup(450));
		}
	}
}
