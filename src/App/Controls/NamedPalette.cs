namespace App.Controls {
    /// <summary>
    /// <para xml:lang="en">Named color pair: label, readable text, and fill.</para>
    /// <para xml:lang="tr">Adlandırılmış renk çifti: etiket, okunabilir metin ve dolgu.</para>
    /// </summary>
    /// <param name="Name">
    /// <para xml:lang="en">Palette identifier.</para>
    /// <para xml:lang="tr">Palet tanımlayıcısı.</para>
    /// </param>
    /// <param name="Foreground">
    /// <para xml:lang="en">Readable text color.</para>
    /// <para xml:lang="tr">Okunabilir metin rengi.</para>
    /// </param>
    /// <param name="Background">
    /// <para xml:lang="en">Fill color.</para>
    /// <para xml:lang="tr">Dolgu rengi.</para>
    /// </param>
    internal readonly record struct NamedPalette(string Name, System.Drawing.Color Foreground, System.Drawing.Color Background);
}
