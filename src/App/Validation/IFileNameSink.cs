/*
 * Declares a sink that accepts one operation identifier string.
 */
namespace App.Validation;

public interface IFileNameSink
{
    void Accept(string operationId);
}
