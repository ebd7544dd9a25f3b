namespace App.Controls {
    /// <summary>
    /// <para xml:lang="en">Resolved theme colors for default, hover, and pressed control states.</para>
    /// <para xml:lang="tr">Varsayılan, üzerine gelme ve basılı denetim durumları için çözümlenmiş tema renkleri.</para>
    /// </summary>
    /// <param name="Background">
    /// <para xml:lang="en">Default control background.</para>
    /// <para xml:lang="tr">Varsayılan denetim arka planı.</para>
    /// </param>
    /// <param name="Foreground">
    /// <para xml:lang="en">Default control text color.</para>
    /// <para xml:lang="tr">Varsayılan denetim metin rengi.</para>
    /// </param>
    /// <param name="Border">
    /// <para xml:lang="en">Control border color.</para>
    /// <para xml:lang="tr">Denetim çerçeve rengi.</para>
    /// </param>
    /// <param name="Hover">
    /// <para xml:lang="en">Background while the pointer hovers over the control.</para>
    /// <para xml:lang="tr">İşaretçi denetimin üzerindeyken arka plan.</para>
    /// </param>
    /// <param name="Pressed">
    /// <para xml:lang="en">Background while the control is pressed.</para>
    /// <para xml:lang="tr">Denetim basılıyken arka plan.</para>
    /// </param>
    internal sealed record class StateColors(System.Drawing.Color Background, System.Drawing.Color Foreground, System.Drawing.Color Border, System.Drawing.Color Hover, System.Drawing.Color Pressed);
}
