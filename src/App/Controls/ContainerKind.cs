namespace App.Controls;

/// <summary>
/// What kind of tool built or wrapped an identified file.
/// </summary>
internal enum ContainerKind
{
    Unknown,
    Compiler,
    Runtime,
    AlternativeRuntime,
    Framework,
    DotNet,
    Installer,
    Packer,
    Protector,
    Overlay
}
