/*
 * Holds the computed shell sizes and visibility flags for one layout as an immutable value.
 */
using System.Drawing;

namespace App.Controls;

internal readonly record struct ShellLayoutMetrics(
    Size LogicalClientSize,
    DensityMode ViewportClass,
    int SidebarWidth,
    int NavigationButtonHeight,
    int NavigationIconSize,
    float NavigationFontSize,
    int NavigationButtonGap,
    int NavigationHorizontalPadding,
    bool ShowSidebar,
    bool ShowCompactNavigation,
    bool ShowBrandText,
    bool ShowHeaderEdition,
    bool ShowFooterDetails,
    bool ShowDashboardHero,
    int ContentPadding,
    int MaxActionBarHeight)
{
    /// <summary>
    /// True when either the sidebar or the compact navigation is shown.
    /// </summary>
    internal bool IsCompactNavigationActive => ShowSidebar || ShowCompactNavigation;
}
