namespace App.Controls {
    /// <summary>
    /// <para xml:lang="en">Theme sizing parameters, rounded corners, segmented tab indicator, and focus affordances.</para>
    /// <para xml:lang="tr">Tema boyutlandırma parametreleri, yuvarlatılmış köşeler, segmentli sekme göstergesi ve odak ipuçları.</para>
    /// </summary>
    /// <param name="Id">
    /// <para xml:lang="en">Target theme identifier.</para>
    /// <para xml:lang="tr">Hedef tema tanımlayıcısı.</para>
    /// </param>
    /// <param name="ButtonCornerRadiusLogical">
    /// <para xml:lang="en">Logical (device-independent) corner radius for buttons.</para>
    /// <para xml:lang="tr">Düğmeler için mantıksal (aygıttan bağımsız) köşe yarıçapı.</para>
    /// </param>
    /// <param name="TabCornerRadiusLogical">
    /// <para xml:lang="en">Logical corner radius for tab headers.</para>
    /// <para xml:lang="tr">Sekme başlıkları için mantıksal köşe yarıçapı.</para>
    /// </param>
    /// <param name="TabSelectionIndicator">
    /// <para xml:lang="en">Selected tab indicator style.</para>
    /// <para xml:lang="tr">Seçili sekme gösterge biçimi.</para>
    /// </param>
    /// <param name="DrawButtonAccentEdge">
    /// <para xml:lang="en">When true, paints an inner accent rim on buttons.</para>
    /// <para xml:lang="tr">Doğruysa düğmelerde iç vurgu kenarı çizilir.</para>
    /// </param>
    /// <param name="DrawSoftFocusHalo">
    /// <para xml:lang="en">When true, paints a soft focus halo.</para>
    /// <para xml:lang="tr">Doğruysa yumuşak bir odak halesi çizilir.</para>
    /// </param>
    internal sealed record class ControlStyle(ThemeVariant Id, int ButtonCornerRadiusLogical, int TabCornerRadiusLogical, FillStyle TabSelectionIndicator, bool DrawButtonAccentEdge, bool DrawSoftFocusHalo);
}
