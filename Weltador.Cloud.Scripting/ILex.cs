/*
 * Lexer contract: advance to the next token code, read its text, or get a snippet for error
 * messages.
 */
namespace Weltador.Cloud.Scripting
{
    public interface ILex
    {
        int GetNextToken();
        string GetSnippet(int snippetSize);
        bool UseDataRowTerminator { get; }
        string Value { get; }
        string CustomerUplinkVersion { get; set; }
    }
}
