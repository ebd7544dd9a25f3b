namespace App.Validation;

/// <summary>
/// Marks a quarantine implementation; IQuarantineService lists its operations.
/// </summary>
public interface IQuarantineCore
{
}
