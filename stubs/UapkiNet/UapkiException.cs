using System;

namespace UapkiNet;

/// <summary>A library failure the user should read: its message says what went wrong.</summary>
public class UapkiException : Exception
{
    public UapkiException(string message) : base(message) { }
    public UapkiException(string message, Exception inner) : base(message, inner) { }

    /// <summary>Set when a storage could not be opened with the password given.</summary>
    public bool IsWrongPassword { get; init; }
}
