/*
 * Carries the working area, client sizes, density class and maximize choice.
 */
using System.Drawing;

namespace App.Controls;

internal readonly record struct WindowLayoutInfo(
    Size LogicalWorkingArea,
    Size PreferredLogicalClientSize,
    Size MinimumLogicalClientSize,
    DensityMode ViewportClass,
    bool StartMaximized);
